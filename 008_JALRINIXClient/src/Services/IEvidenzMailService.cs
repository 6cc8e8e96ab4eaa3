using System.Collections.Generic;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Repo.Repos;
using Infragistics.Shared;
using Infragistics.Windows.DataPresenter;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Web;
using JALRINIX.Client.Controls;
using JALRINIX.Common;
using System.Threading.Tasks;
using System.Collections;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Client.Settings;
using JALRINIX.Common.Model;
using JALRINIX.Contracts.Common;
using JALRINIX.Contracts.Wowi;
using Infragistics.Documents.Report.Document;
using Microsoft.Extensions.Logging;
using MoreLinq;
using Polly;
using PdfDocument;


namespace JALRINIX.Client.Services
{
    /// <summary>
    /// Works on AgendaPoco for mailing, but on AgendaVM for the can-execute check.
    /// </summary>
    public interface IEvidenzMailService
    {
        /// <summary>
        /// Bezieht die Informationen aus der Bemerkung-Box des Kontos und markiert die selktierten zur Übersendung
        /// </summary>
        /// <returns>Angepasste Bemerkung-Box</returns>
        string PrepareMail(ICollection<AgendaPoco> agendaPocos, bool useFKBemerkung);

        /// <summary>
        /// Takes pocos while OpenMailCanExec takes an AgendaVM list, so callers need both forms of
        /// the selection.
        /// </summary>
        Task OpenMail(ICollection<AgendaPoco> agendaPocos, bool checkForAutoSend, bool useFKBemerkung);
        bool OpenMailCanExec(List<AgendaVM> toExecute);
    }
}
