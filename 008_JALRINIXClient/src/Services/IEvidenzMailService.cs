/*
 * Declares the mail contract over agenda entries. PrepareMail returns the adjusted Bemerkung text,
 * as its summary states; OpenMail runs asynchronously with flags for auto-send checking and
 * useFKBemerkung; OpenMailCanExec answers whether OpenMail may run for a list of AgendaVM items.
 */
using System.Collections.Generic;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using Infragistics.Windows.DataPresenter;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Web;
using JALRINIX.Client.Controls;
using JALRINIX.Common;
using System.Threading.Tasks;
using System.Collections;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Common.Model;
using Microsoft.Extensions.Logging;
using Polly;


namespace JALRINIX.Client.Services
{
    public interface IEvidenzMailService
    {
        /// <summary>
        /// Bezieht die Informationen aus der Bemerkung-Box des Kontos und markiert die selktierten zur Übersendung
        /// </summary>
        /// <returns>Angepasste Bemerkung-Box</returns>
        string PrepareMail(ICollection<AgendaPoco> agendaPocos, bool useFKBemerkung);

        Task OpenMail(ICollection<AgendaPoco> agendaPocos, bool checkForAutoSend, bool useFKBemerkung);
        /// <summary>
        /// Takes AgendaVM view models while the other two members take AgendaPoco collections, so
        /// callers map between the two before calling OpenMail.
        /// </summary>
        bool OpenMailCanExec(List<AgendaVM> toExecute);
    }
}
