/*
 * Handles the approval commands for delivery-note headers and positions: it asks the user before
 * taking over values, before releasing with unresolved differences and before follow-up documents
 * are re-approved, and it undoes approvals. FreigabeAufheben reads the current selection, checks
 * how old the approvals are and which documents are linked, and calls the service to undo them. It
 * then reruns matching on a background task, reloads the data and publishes AlphascheinUpdateEvent
 * unless it returned early. The helper methods return booleans or tuples that callers use to
 * decide whether to go on, and the views' flags IsDeltaFilterActive and IsLoadingPositionen are
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using QUAVABEX.LoggingMS;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{

    public partial class AlphascheinViewModel
    {
        /// <summary>
        /// Offers to take over the summed goods-receipt match value as the value of a single
        /// zero-valued delivery note. Returns false only when the user cancels and true otherwise,
        /// including when no prompt appears or the answer is No. Example: one Lieferschein with
        /// Wert 0 plus Wareneingang entries matched at 120 and 30.50 give sumMatches 150.50 and a
        /// prompt.
        /// </summary>
        private async Task<bool> CheckUpdateValueFromReceived(List<AlphascheinPoco> listReload)
        {
            // Only Lieferschein and ErwarteterLieferschein count here. The prompt needs exactly
            // one of them, and that one must be a Lieferschein with value 0, so an extra
            // ErwarteterLieferschein or a second Lieferschein suppresses it.
            var activeListReload = listReload.Where(a => a.Typ == AlphascheinTyp.Lieferschein || a.Typ == AlphascheinTyp.ErwarteterLieferschein).ToList();
            var onlyNullMetches = activeListReload.Where(a => a.Typ == AlphascheinTyp.Lieferschein && a.Wert == 0M).ToList();
            if (activeListReload.Count == 1
                && onlyNullMetches.Count == 1)
            {
                // Sums over the whole list, not the filtered one. The filter drops null and
                // non-positive Matches_Wert, so the ?? 0M fallback never adds anything.
                var sumMatches = listReload
                    .Where(a => a.Typ == AlphascheinTyp.Wareneingang && a.Matches_Wert > 0M).Sum(a => a.Matches_Wert ?? 0M);
                if (sumMatches > 0M)
                {
                    var zielLieferschein = onlyNullMetches.Single();
                    var result = await this.ShowMessageBox(
                        $"Soll der gesamte Wareneingangswert von {sumMatches:N2} als Lieferwert für den Lieferschein {zielLieferschein.Belegnummer} eingetragen werden?",
                        MessageType.Information, buttons: MessageBoxButton.ButtonsYesNoCancel,
                        defaultDialogResult: MessageBoxButton.ButtonYes);
                    if (result == MessageBoxButton.ButtonYes)
                    {
                        //Beleg reload
                        var alpha = _belegService.GetBelegForLieferschein(zielLieferschein);
                        alpha.ArchiveNode = ArchiveTreeModel.AllNodes.TryGetValue(alpha.ArchiveNode, out var archiveNode) ? archiveNode : null;
                        alpha.Alphaschein = zielLieferschein.Copy();
                        // The sync reads the header through alpha.Alphaschein, so it must run
                        // after that assignment.
                        _belegService.SyncBelegFromRekoBeleg(alpha);

                        // The document value and the invoice value both get the summed amount
                        // before the service stores the note.
                        alpha.BelegWert = alpha.BelegWertRechnung = sumMatches;
                        _alphascheinService.UpdateLieferscheinForBeleg(alpha);
                        var reloaded = _alphascheinService.FindByPkEager(zielLieferschein);
                        // IndexOf uses the original zielLieferschein reference, so the reloaded
                        // entity takes that entry's slot in the caller's list.
                        listReload.ReplaceOrAdd(listReload.IndexOf(zielLieferschein), reloaded);
                    }
                    else if (result == MessageBoxButton.ButtonCancel)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether releasing needs confirmation because of differences that have no
        /// evidence. Continue true means a dialog was shown, and Confirmed tells whether
        /// "Freigeben" was chosen. Continue false with Confirmed true means no question was needed;
        /// Continue false with Confirmed false comes only from an unrecognised freigabeObject type.
        /// </summary>
        private async Task<(bool Continue, bool Confirmed)> FreigabeCheckForDifferenzenAndAskUser(
            IEnumerable<AlphascheinPositionVM> freigabeNecessary,
            object freigabeObject, bool isSammelfreigabe = false)
        {
            // Only positions that have a difference, no evidence yet and are not expected
            // positions trigger the question; otherwise the method returns (false, true).
            if (freigabeNecessary.Where(ap => ap.Status.HatDifferenz && !ap.Status.EvidenzAngelegt && !ap.IstErwarteteAlphaPos).Any())
            {
                var continueAfterAskingUser = false;
                // The answer counts as confirmation only when it equals this custom button; Cancel
                // is the default and the cancel result in every dialog below.
                var buttonOK = new MessageBoxButton("Freigeben", -1,
                    MessageBoxButtonIcon.Preset, MessageBoxButton.ButtonOK.AutomationId);
                MessageBoxButton result;
                if (freigabeObject is AlphascheinVM)
                {
                    result = await this.ShowMessageBox(
                        "Die freizugebenden Lieferscheine weisen Differenzen auf, für die keine Evidenzen angelegt wurden.\n\nWie wollen Sie fortfahren?",
                        MessageType.Question, "Obleza Digital", new List<MessageBoxButton> { buttonOK, MessageBoxButton.ButtonCancel },
                        MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel);
                }
                else if (freigabeObject is AlphascheinPositionVM posVM)
                {
                    // An excluded position skips the question and is reported like the case with
                    // no differences.
                    if (posVM.ExcludeFromMatching) return (Continue: false, Confirmed: true);
                    result = await this.ShowMessageBox(
                        "Die Position weist eine Differenz auf, die noch nicht in Evidenz genommen wurde.\n\nWollen Sie die Position freigeben, ohne die Differenz in Evidenz zu nehmen?",
                        MessageType.Question, "Obleza Digital", new List<MessageBoxButton> { buttonOK, MessageBoxButton.ButtonCancel },
                        MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel);
                }
                else if (freigabeObject is IEnumerable<AlphascheinPositionVM> posVMs)
                {
                    // Skips only when every position is excluded, which includes an empty
                    // sequence; one non-excluded position brings up the question.
                    if (posVMs.All(p => p.ExcludeFromMatching)) return (Continue: false, Confirmed: true);
                    result = await this.ShowMessageBox(
                        "Einige Positionen weisen Differenzen auf, die noch nicht in Evidenz genommen wurden.\n\nWollen Sie die Positionen freigeben, ohne die Differenzen in Evidenz zu nehmen?",
                        MessageType.Question, "Obleza Digital", new List<MessageBoxButton> { buttonOK, MessageBoxButton.ButtonCancel },
                        MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel);
                }
                else
                {
                    _logger.LogErrorWC("Unbehandelter Fall.");
                    return (Continue: false, Confirmed: false);
                }

                continueAfterAskingUser = result == buttonOK;
                return (Continue: true, Confirmed: continueAfterAskingUser);
            }
            return (Continue: false, Confirmed: true);
        }

        protected override bool FreigabeAufhebenCanExec(IFreigabeVM freigabeVM)
        {
            // With no VM passed, the check covers the current selection or the active positions
            // instead.
            return UpdateFreigabeCanExec(false, freigabeVM != null ? new object[] { freigabeVM } : SelectedOrActivePositionen);
        }

        /// <summary>
        /// Undoes the approval of the selected headers or positions, then reruns matching and
        /// reloads. Service errors are reported and followed by a reload.
        /// </summary>
        protected override async Task FreigabeAufheben(IFreigabeVM freigabeVM)
        {
            try
            {
                // Runs before SelectedOrActivePositionen is read below.
                ChangePosition(freigabeVM);

                var matchInfo = default(MatchingRequiredInfo);

                // Both queries are lazy and reread the selection each time they are enumerated.
                var kopfVMs = SelectedOrActivePositionen.Where(x => x is AlphascheinVM).Cast<AlphascheinVM>();
                var posVMs = SelectedOrActivePositionen.Where(x => x is AlphascheinPositionVM).Cast<AlphascheinPositionVM>();

                // Undoing an approval older than three months (measured in UTC) is refused, except
                // for users for whom GetIsBridalinUser is true. One such header or position blocks
                // the whole action.
                if ((kopfVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm.Value.AddMonths(3) < DateTime.UtcNow) ||
                     posVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm.Value.AddMonths(3) < DateTime.UtcNow)) &&
                    !_loginService.GetIsBridalinUser())
                {
                    await this.ShowMessageBox("Freigaben, die mehr als drei Monate zurückliegen, können nicht mehr aufgehoben werden.",
                                              MessageType.Error, buttons: MessageBoxButton.ButtonsOK);
                    return;
                }

                var reloadPosPks = new List<AlphascheinPoco>();

                List<AlphascheinVM> toAdd;
                // With no header selected, the header of the first selected position stands in for
                // the linked-documents check.
                if (!kopfVMs.Any())
                {
                    toAdd = new List<AlphascheinVM>();
                    toAdd.Add(posVMs.First().KopfFull);
                }
                else
                    toAdd = kopfVMs.Where(k => k.Freigegeben).ToList();

                var alphascheine = toAdd;

                // Linked documents are checked before anything changes; false returns without
                // publishing the update event.
                if (!await CheckZusammenhaengendeBelegeAufheben(alphascheine.Select(x => x.Poco).ToList()))
                    return;

                // Headers take precedence: when any header is selected, the selected positions are
                // ignored. Every selected header goes to the service, but only approved ones are
                // flagged.
                if (kopfVMs.Any())
                {
                    foreach (var kopfVM in kopfVMs.Where(k => k.Freigegeben))
                    {
                        // A null IsDeltaFilterActive counts as active.
                        if (IsDeltaFilterActive ?? true)
                        {
                            kopfVM.EditedWhileFilterActive = true;
                            kopfVM.AlphascheinPositionen.ForEach(p => { p.EditedWhileFilterActive = true; });
                        }
                    }
                    // matchInfo is passed by ref so the service can record whether daily-note or
                    // invoice matching must follow.
                    var reloadedPositions = _alphascheinService
                        .FreigabeAufheben(kopfVMs.Select(x => x.Poco).ToArray(), ref matchInfo);
                    reloadPosPks.AddRange(reloadedPositions);
                }
                else if (posVMs.Any())
                {
                    // Only approved positions are sent, and the header of the first of them is
                    // flagged.
                    var posToReload = posVMs.Where(p => p.Freigegeben);

                    var alpha = posToReload.First().KopfFull;

                    if (IsDeltaFilterActive ?? true)
                    {
                        alpha.EditedWhileFilterActive = true;
                        posToReload.ForEach(p =>
                        {
                            p.EditedWhileFilterActive = true;
                            if (p.Zuschlaege?.Any() ?? false)
                                p.Zuschlaege.ForEach(z => z.EditedWhileFilterActive = true);
                        });
                    }

                    _alphascheinService.FreigabeAufheben(posToReload.Select(p => p.Poco).ToArray(), ref matchInfo);

                    reloadPosPks.AddRange(posToReload.Select(p => p.Poco.Kopf));
                }
                else
                {
                    return;
                }

                // IsLoadingPositionen stays true for the matching and the reload and is reset on
                // dispose, even when an exception passes through.
                using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
                {
                    // Matching runs off the UI thread. Goods-receipt and document matching always
                    // run; daily-note and invoice matching run only when matchInfo asks for them.
                    await Task.Run(() =>
                    {
                        _alphascheinService.PerformWareneingangMatching();
                        _evidenzService.PerformBelegMatching();

                        if (matchInfo.TlMatch)
                            _tageslieferscheinService.PerformMatching();

                        if (matchInfo.ReMatch)
                            _rechnungService.PerformMatching();
                    });

                    await ReloadData();
                }
            }
            catch (UserFriendlyErrorException ufex)
            {
                // Both catch blocks reload, so the view shows the stored state after a partial
                // failure.
                await ViewModelExtensions.HandleUserFriendlyErrorException(this, _logger, ufex);
                await ReloadData();
            }
            catch (Exception exex)
            {
                _logger.LogError(exex, "Fehler beim Aufheben der Freigabe eines Lieferscheines.");
                await this.ShowMessageBox(
                    "Beim Aufheben der Freigabe ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                    MessageType.Warning);
                await ReloadData();
            }


            // Reached after success or after a handled error, but not after the early returns
            // above.
            EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
        }

        /// <summary>
        /// Lists the follow-up documents that will be re-approved automatically and asks whether to
        /// go on. Returns true without asking when there are none. Daily notes are grouped by the
        /// three listed types, so entries of any other type are not shown.
        /// </summary>
        private async Task<bool> CheckFolgebelegeFreigeben(List<AlphascheinVM> alphascheine)
        {
            var (Tageslieferscheine, Rechnungen) = _alphascheinService.FindFolgebelegeFreigabe(alphascheine.Select(a => a.Poco).ToList());

            if (!Tageslieferscheine.Any() && !Rechnungen.Any())
                return true;

            var message = new System.Text.StringBuilder();

            foreach (var s in Tageslieferscheine.ToList().Where(t => t.Typ == TageslieferscheinTyp.ErwarteterSammellieferschein))
            {
                message.AppendLine($"   • Erwarteter Sammellieferschein {s.Belegnummer} vom {s.Belegdatum:dd.MM.yyy}");
            }

            foreach (var s in Tageslieferscheine.ToList().Where(t => t.Typ == TageslieferscheinTyp.Sammellieferschein))
            {
                message.AppendLine($"   • Sammellieferschein {s.Belegnummer} vom {s.Belegdatum:dd.MM.yyy}");
            }

            foreach (var s in Tageslieferscheine.ToList().Where(t => t.Typ == TageslieferscheinTyp.Rechnung))
            {
                message.AppendLine($"   • Rechnung {s.Belegnummer} vom {s.Belegdatum:dd.MM.yyy}");
            }

            foreach (var r in Rechnungen)
            {
                message.AppendLine($"   • Rechnung {r.Belegnummer} vom {r.Belegdatum:dd.MM.yyy}");
            }

            var result = await this.ShowMessageBox($"Die gelisteten Folgebelege werden automatisch wieder freigegeben:\n\n{message.ToString()}\nWollen Sie fortfahren?", MessageType.Question, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes, MessageBoxButton.ButtonNo);

            // Only Yes lets the caller continue.
            return result == MessageBoxButton.ButtonYes;
        }
    }
}
