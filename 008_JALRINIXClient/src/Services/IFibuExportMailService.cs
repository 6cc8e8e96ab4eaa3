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
using JALRINIX.Common.Services;
using IFibuExportServiceData = JALRINIX.Common.Services.IFibuExportServiceData;
using Microsoft.Extensions.Logging;


namespace JALRINIX.Client.Services
{
    /// <summary>
    /// PrepareMail returns exactly the parameters of the second GenerateMail overload, so its
    /// result can be passed straight through.
    /// </summary>
    public interface IFibuExportMailService
    {
        /// <summary>
        /// Erstellt und zeigt eine email mit allen verfügbaren FibuExports, nachdem der Benutzer noch ein Systemdialog mit zusätzlichen Angaben bearbeitet hat
        /// </summary>
        Task GenerateMail(IEnumerable<AgendaPoco> agendaPocos);

        /// <summary>
        /// Erstellt die email mit einem einzigen FibuExport
        /// </summary>
        Task GenerateMail(string mailMsg, List<(FibuExportPoco fibuExport, List<IFibuExportServiceData.Attachment> attachments)> exportsWithAttachments);

        /// <summary>
        /// Takes an IEnumerable here, whereas IEvidenzMailService.OpenMail takes an ICollection.
        /// </summary>
        Task OpenMail(IEnumerable<AgendaPoco> agendaPocos, bool CheckForAutoSend, bool useFKBemerkung);
        bool OpenMailCanExec(List<AgendaVM> toExecute);


        (string mailMsg, List<(FibuExportPoco fibuExport, List<IFibuExportServiceData.Attachment> attachments)> exportsWithAttachments) PrepareMail(IEnumerable<AgendaPoco> agendaPocos);

    }
}
