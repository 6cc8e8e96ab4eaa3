/*
 * Provides the supplier-related commands of the Alphaschein view model: moving Alphascheine of
 * type Sonstige to another supplier, creating new suppliers from the supplier names on
 * Wareneingang entries, and small helpers for the AVP calculation and the Wareneingang move mode.
 * Each Execute method has a CanExecute partner that requires the active position to be an
 * AlphascheinVM and checks the types in the selection. The move builds Beleg pocos inside a
 * callback passed to the base class, then publishes AlphascheinUpdateEvent. Supplier creation
 * checks names against the settings, asks for confirmation, creates the suppliers, reruns
 * Wareneingang and Evidenz matching, may move the one selected entry, and publishes
 * SettingsChangedEvent.
 */
using Microsoft.Extensions.Logging;
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        /// <summary>
        /// Moves the selected Alphascheine to a target supplier through the base-class overload,
        /// and does nothing unless the active position is an AlphascheinVM.
        /// </summary>
        protected override async Task ExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            ICollection<IFreigabeVM> alphaScheine;
            if (ActivePosition is AlphascheinVM)
            {
                // Only entries of type Sonstige are kept, so other AlphascheinVM entries that
                // passed CanExecuteBelegVerschiebenZuLieferant are left out of the move without
                // notice.
                alphaScheine = SelectedOrActivePositionen
                    .Where(x => x is AlphascheinVM a && a.Typ == AlphascheinTyp.Sonstige)
                    .Cast<IFreigabeVM>()
                    .ToList();
            }
            else
            {
                return;
            }

            // The pocos are collected once before the await, so the callback works on the
            // selection as it stood when the command started.
            var alphaPocos = alphaScheine
                .Cast<AlphascheinVM>()
                .Select(k => k.Poco)
                .ToList();

            // The callback runs only inside the base overload and receives its result, whose
            // ZielLieferant is the target supplier.
            await ExecuteBelegVerschiebenZuLieferant(alphaScheine, res =>
            {
                var belegPocos = alphaPocos
                    .Select(x =>
                    {
                        // Each Alphaschein is paired with its Beleg, linked back to it and synced
                        // from its Reko Beleg before the move, so the moved Belege carry current
                        // data.
                        var belegPoco = _belegService.GetBelegForLieferschein(x);
                        belegPoco.Alphaschein = x;
                        _belegService.SyncBelegFromRekoBeleg(belegPoco);

                        return belegPoco;
                    })
                    .ToList();

                // All Belege are moved in one call, under the Lieferschein archive node type.
                _belegService.MoveBelegAndRekoBeleg(belegPocos, res.ZielLieferant, ArchiveNodeTyp.Lieferschein);
            }, ArchiveNodeTyp.Lieferschein);

            // Published after the base overload has finished, so listeners see the moved state.
            EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
        }

        /// <summary>
        /// Requires every selected entry to be an AlphascheinVM that could also be deleted; the
        /// Sonstige filter is applied later, in the execute method.
        /// </summary>
        protected override bool CanExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            return ActivePosition is AlphascheinVM && SelectedOrActivePositionen.All(x => x is AlphascheinVM a && CanExecuteDeleteBeleg(a));
        }

        /// <summary>
        /// The whole operation sits in one try block, so any exception is logged and the user sees
        /// only a single generic message.
        /// </summary>
        protected override async Task ExecuteCreateLieferanten()
        {
            try
            {
                // A null RegionContext makes the comparison false, so the view then counts as a
                // normal supplier.
                var isSonstigerLieferant = RegionContext?.RekoLieferant.SystemGuid == ArchiveTreeService.SonstLiefGuid.Guid;
                var positionen = SelectedOrActivePositionen.OfType<AlphascheinVM>().ToList();

                // Under a normal supplier exactly one entry must be selected; for example, two
                // selected Wareneingänge produce this hint and nothing is created.
                if (!isSonstigerLieferant && positionen.Count != 1)
                {
                    await this.ShowMessageBox("Für das Erstellen von neuen Lieferanten darf nur ein Wareneingang ausgewählt sein.");
                    return;
                }

                // Blank names are dropped and duplicates merged, e.g. "B", "A", " ", "B" becomes
                // "A", "B"; this sorted list drives both the dialog text and the creation.
                var names = positionen
                    .Select(p => p.LieferantenName)
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Distinct()
                    .OrderBy(p => p)
                    .ToList();
                // With no usable name there is nothing to create, and the method returns without a
                // message.
                if (names.Count == 0)
                {
                    return;
                }

                var messageBuilder = new StringBuilder();

                // Each returned pair maps a requested name to the supplier it already belongs to;
                // if any pair is found, nothing is created.
                var existingLieferanten = EinstellungenService.CheckLieferantenNamesExist(names);
                if (existingLieferanten.Any())
                {
                    if (existingLieferanten.Count == 1)
                    {
                        var existingLieferant = existingLieferanten.Single();
                        // When the key equals the supplier's name, the name is itself a supplier;
                        // otherwise it is only assigned to another supplier, and the message says
                        // so.
                        if (existingLieferant.Key == existingLieferant.Value.Name)
                        {
                            messageBuilder.Append($"Der Lieferant '{existingLieferant.Key}' existiert bereits.");
                        }
                        else
                        {
                            messageBuilder
                                .AppendLine(
                                    $"Der Lieferant '{existingLieferant.Key}' ist bereits dem Lieferanten '{existingLieferant.Value.Name}' in den Einstellungen zugeordnet.")
                                .AppendLine().Append(
                                    "Sie können die Lieferanten und Zuordnungen/WaWi-Namen in den Einstellungen anpassen.");
                        }
                    }
                    else
                    {
                        messageBuilder
                            .AppendLine(
                                "Folgende Lieferanten sind bereits anderen Lieferanten in den Einstellungen zugeordnet:")
                            .AppendLine();
                        foreach (var existingLieferant in existingLieferanten)
                        {
                            messageBuilder.AppendLine($"  • '{existingLieferant.Key}' → '{existingLieferant.Value.Name}'");
                        }

                        messageBuilder.AppendLine().Append("Sie können die Zuordnungen in den Einstellungen anpassen.");
                    }

                    await this.ShowMessageBox(messageBuilder.ToString());
                    return;
                }

                messageBuilder = new StringBuilder();
                // The wording depends on the name count and the supplier: under Sonstige all
                // matching entries are meant, otherwise only the current one.
                if (names.Count == 1)
                {
                    if (isSonstigerLieferant)
                    {
                        messageBuilder.AppendLine(
                            "Wollen Sie einen neuen Lieferanten anlegen und alle passenden Wareneingänge zu diesem Lieferanten verschieben?");
                    }
                    else
                    {
                        messageBuilder.AppendLine(
                            "Wollen Sie einen neuen Lieferanten anlegen und den aktuellen Wareneingang zu diesem Lieferanten verschieben?");
                    }

                    messageBuilder.AppendLine().AppendLine($"   • {names.Single()}").AppendLine().Append(
                        "Sie können den Lieferantennamen und die Sortierung innerhalb der Lieferanten nachträglich in den Einstellungen anpassen.");
                }
                else
                {
                    messageBuilder
                        .AppendLine(
                            "Wollen Sie folgende neue Lieferanten anlegen und alle passenden Wareneingänge zu diesen Lieferanten verschieben?")
                        .AppendLine();
                    foreach (var name in names)
                    {
                        messageBuilder.AppendLine($"   • {name}");
                    }

                    messageBuilder.AppendLine().Append(
                        "Sie können die Lieferantennamen und die Sortierung innerhalb der Lieferanten nachträglich in den Einstellungen anpassen.");
                }

                // Any answer other than Yes ends the command before a supplier is created.
                if (await this.ShowMessageBox(messageBuilder.ToString(), MessageType.Question, "Obleza Digital",
                    MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes) != MessageBoxButton.ButtonYes)
                {
                    return;
                }

                // Creation runs on a worker thread so the UI stays responsive; the result is used
                // later only for the single-entry move.
                var createdLieferanten =
                    await Task.Run(() => EinstellungenService.CreateDirektLieferanten(names));

                // Matching runs in a wait dialog that cannot be cancelled, after the new suppliers
                // exist.
                var waitResult = await WaitDialogRequest.Raise(new WaitViewNotification
                {
                    Content = "Die Zuordnung der Wareneingänge und Evidenzen zu Lieferanten wird durchgeführt.",
                    Title = "Zuordnung der Wareneingänge und Evidenzen",
                    Work = (a, b) => _alphascheinService.PerformWareneingangAndEvidenzMatching(),
                    CanCancel = false
                });

                // A matching failure only shows a message, and the method goes on to the move and
                // the settings event, because the suppliers have already been created.
                if (waitResult.Exception != null)
                {
                    await this.ShowMessageBox(
                        "Fehler bei der Zuordnung der Wareneingänge und Evidenzen zu Lieferanten. Versuchen Sie es später erneut, indem Sie eine manuelle Synchronisation starten." +
                        "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                }

                // Under a normal supplier the selected entry is moved explicitly; positionen holds
                // exactly one element here because of the count check above.
                if (!isSonstigerLieferant)
                {
                    var positionToMove = positionen.Single();
                    ICollection<WareneingangPoco> warenEingaenge = new List<WareneingangPoco>();

                    (bool success, string message) checkResult = (false, string.Empty);
                    // The wait cursor is set on entry and cleared when the using block ends, which
                    // is after the awaited background work.
                    using (new ExecuteAroundLifetime(() => Mouse.OverrideCursor = Cursors.Wait, () => Mouse.OverrideCursor = null))
                    {

                        await Task.Run(() =>
                        {
                            // Lookup and check run on a worker thread, and the captured locals are
                            // read after the await.
                            warenEingaenge = _wareneingangService.GetWareneingangForExpectedAlphaschein(new[]{ positionToMove.Poco });
                            checkResult = _wareneingangService.CheckMoveableWareneingaenge(warenEingaenge);
                        });
                    }

                    if (checkResult.success)
                    {
                        await this.ShowMessageBox("Der Lieferant wurde angelegt, der aktuelle Wareneingang konnte jedoch nicht verschoben werden.", MessageType.Warning);
                    }
                    else
                    {
                        // Moves to the single created supplier with doCheckBefore false, because
                        // CheckMoveableWareneingaenge has already run above.
                        _wareneingangService.MoveWareneingangLieferant(warenEingaenge, createdLieferanten.Single(), doCheckBefore: false);
                    }
                }

                // Published on every path that gets this far, including after a matching error, so
                // listeners pick up the new suppliers.
                EventAggregator.GetEvent<SettingsChangedEvent>().Publish();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler bei der Anlage von Lieferanten aus Wareneingängen");
                await this.ShowMessageBox("Bei der Anlage von Lieferanten ist ein Fehler aufgetreten." +
                                          "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
            }
        }

        /// <summary>
        /// Enabled only when the active position is an AlphascheinVM and every selected entry is a
        /// Wareneingang; then either the Sonstige supplier is shown or exactly one entry is
        /// selected, matching the check in the execute method.
        /// </summary>
        protected override bool CanExecuteCreateLieferanten()
        {
            if (ActivePosition is AlphascheinVM)
            {
                if (SelectedOrActivePositionen.All(x => x is AlphascheinVM a && a.Typ == AlphascheinTyp.Wareneingang))
                {
                    var isSonstigerLieferant = RegionContext?.RekoLieferant.SystemGuid == ArchiveTreeService.SonstLiefGuid.Guid;

                    return isSonstigerLieferant || SelectedOrActivePositionen.Length == 1 && true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forwards to the base AVP calculation; CanRunAvpKalkulation forwards the check in the
        /// same way.
        /// </summary>
        private Task RunAvpKalkulation()
        {
            return ExecuteAvpKalkulation();
        }

        private bool CanRunAvpKalkulation()
        {
            return CanExecuteAvpKalkulation();
        }

        /// <summary>
        /// Navigation is turned off while the move mode is on and back on when it ends; the flag is
        /// set after navigation has changed.
        /// </summary>
        private void SetWareneingangVerschiebenActive(bool start)
        {
            SetNavigationEnabled(!start);

            IsWareneingangVerschiebenActive = start;
        }
    }
}
