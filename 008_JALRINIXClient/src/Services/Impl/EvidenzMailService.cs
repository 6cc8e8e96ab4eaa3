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
    /// Prepares the claim mails of evidence agenda entries (entries with ZuEvidenz) to the claims address of the supplier (ForderungMailAdresse of its
    /// Reko configuration), one mail per supplier, with the mail program of the settings
    /// (EWSManager). The mail is only shown; the user sends it.
    /// </summary>
    public class EvidenzMailService : IEvidenzMailService
    {
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILogger _logger;

        public EvidenzMailService(IEinstellungenService einstellungenService, ILogger logger)
        {
            _einstellungenService = einstellungenService;
            _logger = logger;
        }

        /// <summary>
        /// One block per entry: task, remark and system remark (the FK remark with
        /// useFKBemerkung), and the reference; then the signature of the settings.
        /// </summary>
        public string PrepareMail(ICollection<AgendaPoco> agendaPocos, bool useFKBemerkung)
        {
            var text = new StringBuilder();
            text.AppendLine("Sehr geehrte Damen und Herren,");
            text.AppendLine();
            text.AppendLine("zu folgenden Vorgängen bitten wir um Klärung:");

            foreach (var agenda in agendaPocos)
            {
                text.AppendLine();
                text.AppendLine(agenda.Aufgabe);
                if (!string.IsNullOrWhiteSpace(agenda.Bemerkung))
                    text.AppendLine(agenda.Bemerkung);
                var systembemerkung = useFKBemerkung ? agenda.SystembemerkungFK : agenda.Systembemerkung;
                if (!string.IsNullOrWhiteSpace(systembemerkung))
                    text.AppendLine(systembemerkung);
                if (!string.IsNullOrWhiteSpace(agenda.Referenz))
                    text.AppendLine($"Referenz: {agenda.Referenz}");
            }

            var signatur = _einstellungenService.GetEinstellungen().EmailSignatur;
            if (!string.IsNullOrWhiteSpace(signatur))
            {
                text.AppendLine();
                text.AppendLine(signatur);
            }

            return text.ToString();
        }

        /// <summary>
        /// With checkForAutoSend the mails are only prepared when the settings ask for prepared
        /// mails (AutoPrepMail).
        /// </summary>
        public Task OpenMail(ICollection<AgendaPoco> agendaPocos, bool checkForAutoSend, bool useFKBemerkung)
        {
            var einstellungen = _einstellungenService.GetEinstellungen();
            if (checkForAutoSend && !einstellungen.AutoPrepMail)
                return Task.CompletedTask;

            foreach (var proLieferant in agendaPocos.GroupBy(a => a.ArchiveNode?.RekoLieferantConfig?.ForderungMailAdresse ?? string.Empty))
            {
                var agendas = proLieferant.ToList();
                var manager = EWSManager.GetManager(einstellungen.OwaExchangeUrl, einstellungen.EmailAbsender, einstellungen.EmailBenutzer, einstellungen.EmailPasswort, einstellungen.EmailDienst);
                var betreff = agendas.Count == 1 ? agendas[0].Aufgabe : $"{agendas.Count} offene Vorgänge";

                if (!manager.CreateMessage(proLieferant.Key, betreff, PrepareMail(agendas, useFKBemerkung)))
                    throw new InvalidOperationException("Die E-Mail konnte nicht angelegt werden.");

                manager.OpenMail();
                _logger.LogInformation("E-Mail für {0} Agendaeinträge an '{1}' geöffnet.", agendas.Count, proLieferant.Key);
            }

            return Task.CompletedTask;
        }

        public bool OpenMailCanExec(List<AgendaVM> toExecute)
        {
            return toExecute != null && toExecute.Count > 0 && toExecute.All(a => a.Poco?.ZuEvidenz != null);
        }
    }
}
