using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Services.Impl
{
    /// <summary>
    /// Mails the saved files of finance exports (agenda entries of kind FIBUEXPORT) to the tax
    /// adviser (SteuerberaterEmail) with the mail program of the settings (EWSManager). The mail
    /// is only prepared and shown; the user sends it.
    /// </summary>
    public class FibuExportMailService : IFibuExportMailService
    {
        private readonly IEinstellungenService _einstellungenService;
        private readonly IFibuExportService _fibuExportService;
        private readonly ILogger _logger;

        public FibuExportMailService(IEinstellungenService einstellungenService, IFibuExportService fibuExportService, ILogger logger)
        {
            _einstellungenService = einstellungenService;
            _fibuExportService = fibuExportService;
            _logger = logger;
        }

        public Task GenerateMail(IEnumerable<AgendaPoco> agendaPocos)
        {
            var (mailMsg, exportsWithAttachments) = PrepareMail(agendaPocos);
            return GenerateMail(mailMsg, exportsWithAttachments);
        }

        public Task GenerateMail(string mailMsg, List<(FibuExportPoco fibuExport, List<JALRINIX.Common.Services.IFibuExportServiceData.Attachment> attachments)> exportsWithAttachments)
        {
            if (exportsWithAttachments == null || exportsWithAttachments.Count == 0)
                return Task.CompletedTask;

            var einstellungen = _einstellungenService.GetEinstellungen();
            var manager = EWSManager.GetManager(einstellungen.OwaExchangeUrl, einstellungen.EmailAbsender, einstellungen.EmailBenutzer, einstellungen.EmailPasswort, einstellungen.EmailDienst);

            var nummern = string.Join(", ", exportsWithAttachments.Select(e => e.fibuExport.Nummer));
            if (!manager.CreateMessage(einstellungen.SteuerberaterEmail, $"Fibu-Export {nummern}", mailMsg))
                throw new InvalidOperationException("Die E-Mail für den Fibu-Export konnte nicht angelegt werden.");

            foreach (var attachment in exportsWithAttachments.SelectMany(e => e.attachments ?? new List<JALRINIX.Common.Services.IFibuExportServiceData.Attachment>()))
                manager.AddAttachmentToCurrentMail(attachment.FileName, attachment.Data);

            manager.OpenMail();
            _logger.LogInformation("E-Mail für Fibu-Export {0} geöffnet.", nummern);
            return Task.CompletedTask;
        }

        /// <summary>
        /// With checkForAutoSend the mail is only prepared when the settings ask for prepared
        /// mails (AutoPrepMail); useFKBemerkung takes the entries' SystembemerkungFK instead of
        /// their Systembemerkung into the text.
        /// </summary>
        public Task OpenMail(IEnumerable<AgendaPoco> agendaPocos, bool CheckForAutoSend, bool useFKBemerkung)
        {
            if (CheckForAutoSend && !_einstellungenService.GetEinstellungen().AutoPrepMail)
                return Task.CompletedTask;

            var agendas = agendaPocos.ToList();
            var (mailMsg, exportsWithAttachments) = PrepareMail(agendas);

            var bemerkungen = agendas.Select(a => useFKBemerkung ? a.SystembemerkungFK : a.Systembemerkung).Where(b => !string.IsNullOrWhiteSpace(b)).ToList();
            if (bemerkungen.Count > 0)
                mailMsg = string.Join(Environment.NewLine, bemerkungen) + Environment.NewLine + Environment.NewLine + mailMsg;

            return GenerateMail(mailMsg, exportsWithAttachments);
        }

        public bool OpenMailCanExec(List<AgendaVM> toExecute)
        {
            return toExecute != null && toExecute.Count > 0 && toExecute.All(a => a.Art == AgendaArt.FibuExport && a.Poco.ZuFibuExport != null);
        }

        /// <summary>
        /// One line per export (number, count of documents, gross amount), then the signature of
        /// the settings; each export comes with the files saved for it.
        /// </summary>
        public (string mailMsg, List<(FibuExportPoco fibuExport, List<JALRINIX.Common.Services.IFibuExportServiceData.Attachment> attachments)> exportsWithAttachments) PrepareMail(IEnumerable<AgendaPoco> agendaPocos)
        {
            var exports = agendaPocos
                .Where(a => a.ZuFibuExport != null)
                .Select(a => _fibuExportService.GetSavedFibuExportFile(a.ZuFibuExport))
                .ToList();

            var text = new StringBuilder();
            text.AppendLine("Sehr geehrte Damen und Herren,");
            text.AppendLine();
            text.AppendLine("anbei erhalten Sie folgende Fibu-Exporte:");
            foreach (var (fibuExport, attachments) in exports)
                text.AppendLine($"- Fibu-Export {fibuExport.Nummer}: {fibuExport.BelegMenge} Belege, Brutto {fibuExport.Brutto ?? fibuExport.Netto:N2} €, {attachments?.Count ?? 0} Dateien");

            var signatur = _einstellungenService.GetEinstellungen().EmailSignatur;
            if (!string.IsNullOrWhiteSpace(signatur))
            {
                text.AppendLine();
                text.AppendLine(signatur);
            }

            return (text.ToString(), exports);
        }
    }
}
