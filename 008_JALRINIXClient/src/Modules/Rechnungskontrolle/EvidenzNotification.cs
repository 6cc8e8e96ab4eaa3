/*
 * Carries the input and results of an Evidenz dialog as a Prism Confirmation. The input is the
 * supplier node and the Alphaschein, Tageslieferschein, Gutschrift or position concerned; the
 * results are the agenda entries and the Evidenz that were created. OpenMail takes the created
 * agenda entries and passes those of kind Dispo, Compliance, Buchhaltung or Mangel to the mail
 * service.
 */
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public class EvidenzNotification : Confirmation {
        public bool ShowVorschlag { get; set; }
        public ArchiveNodePoco RekoLieferant { get; set; }
        public AlphascheinPositionVM Position { get; set; }
        public AlphascheinVM Alphaschein { get; set; }
        public TageslieferscheinVM Tageslieferschein { get; set; }
        public GutschriftVM Gutschrift { get; set; }
        public IEnumerable<AgendaPoco> AgendaErstellt { get; set; }

        public bool FreieEvidenzErstellen { get; set; }

        /// <summary>
        /// Wird genutzt, um freie Evidenzen zu erstellen.
        /// Wird allerdings auch intern genutzt.
        /// </summary>
        public EvidenzVM FreieEvidenz { get; set; }

        /// <summary>
        /// Intern genutzt zur einfacheren Übergabe
        /// </summary>
        public EvidenzPoco EvidenzErstellt { get; set; }

        internal static async Task OpenMail(EvidenzNotification result, QUAVABEX.UI.Base.ViewModels.IWindowViewModel windowViewModel, IEvidenzMailService _evidenzMailService, Microsoft.Extensions.Logging.ILogger _logger, ArchiveNodePoco rekoLieferant) {
            // Without created agenda entries no mail is prepared.
            if (result.AgendaErstellt != null) {
                try {
                    var sendingAgenda = result.AgendaErstellt.Where(ag => ag.Art == AgendaArt.Dispo || ag.Art == AgendaArt.Compliance || ag.Art == AgendaArt.Buchhaltung || ag.Art == AgendaArt.Mangel).ToList();

                    // Called only when at least one entry matches, with checkForAutoSend true and
                    // useFKBemerkung false.
                    if (sendingAgenda.Count > 0)
                        await _evidenzMailService.OpenMail(sendingAgenda, checkForAutoSend: true, useFKBemerkung: false);
                }
                catch (Exception ex) {
                    // Failures are logged and shown in an error box instead of reaching the
                    // caller.
                    _logger.LogError(ex, "Beim Erstellen der E-Mail-Vorlage ist ein Fehler aufgetreten.");
                    await windowViewModel.ShowMessageBox("Beim Erstellen der E-Mail-Vorlage ist ein Fehler aufgetreten.\nÜberprüfen Sie Ihre E-Mail-Einstellungen und vergewissern Sie sich,\ndass Ihr E-Mail-Programm gestartet ist.",
                                                         QUAVABEX.UI.Controls.Dialogs.MessageType.Error);
                }
            }
        }
    }
}
