/*
 * Releases (Freigabe) either whole delivery-note headers or single positions, working from the
 * marked items in collective mode or else from the current selection. For headers it keeps only
 * those not yet released and stops if evidence suggestions are still open. It then asks for
 * confirmation about expected positions and differences, checks follow-up documents and received
 * values, and releases in a background task, either collectively or one header at a time, before
 * reloading. Positions take a shorter path that calls the service directly. Both paths publish
 * AlphascheinUpdateEvent. Exceptions are logged and shown to the user as a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Unity;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using QUAVABEX.Disposable;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        /// <summary>
        /// Any dialog answered with Cancel returns at once, before any service call has been made,
        /// so nothing is released in that case.
        /// </summary>
        protected override async Task Freigabe(IFreigabeVM freigabeVM)
        {
            try
            {
                // Passed by ref to every release call in both branches, so one instance travels
                // through all headers or positions of a run.
                MatchingRequiredInfo matchInfo = new MatchingRequiredInfo();
                // Set when any unreleased header has manual status. It suppresses the matching
                // dialog and also starts hasAnyError as true.
                bool manuellInvolviert = false;
                ChangePosition(freigabeVM);
                // Marked items are used only when collective mode is on and no freigabeVM was
                // passed; otherwise the selected or active entries are used.
                IEnumerable<AlphascheinVM> alphascheinVMs = IsSammelfreigabeActive && freigabeVM == null ? MarkedItems.OfType<AlphascheinVM>() : SelectedOrActivePositionen.OfType<AlphascheinVM>();
                // In collective mode this set is empty, so the position branch below cannot run.
                IEnumerable<AlphascheinPositionVM> posVMs = IsSammelfreigabeActive ? Enumerable.Empty<AlphascheinPositionVM>() : SelectedOrActivePositionen.OfType<AlphascheinPositionVM>();
                // Headers take precedence: positions are only handled when the selection contains
                // no header at all.
                if (alphascheinVMs.Any())
                {
                    // A lazy query, so every Any, Count and foreach below re-reads the Freigegeben
                    // flags as they are at that moment.
                    IEnumerable<AlphascheinVM> freigabeNecessary = alphascheinVMs.Where(p => !p.Freigegeben);
                    manuellInvolviert = freigabeNecessary.Any(k => k.Status.IstManuell);
                    if (freigabeNecessary.Any())
                    {
                        // A single header with open suggestions blocks the whole batch.
                        if (freigabeNecessary.Any(k => k.EvidenzVorschlaegeOffen))
                        {
                            await ShowMessageBox("Bitte bearbeiten Sie die Vorschläge zur Streichung von Evidenzen,\n" +
                                "indem Sie alle Vorschläge explizit annehmen oder ablehnen.\n\nErst danach können die" +
                                " entsprechenden Lieferscheine freigegeben werden.", MessageType.Info, "Obleza Digital", MessageBoxButton.ButtonsOK);
                            return;
                        }
                        else
                        {
                            List<AlphascheinPoco> listReload = new List<AlphascheinPoco>();
                            // Also true without collective mode once more than one header needs
                            // release, e.g. two selected unreleased headers.
                            bool isSammelfreigabe = IsSammelfreigabeActive || freigabeNecessary.Count() > 1;
                            bool msgBoxMatchingShown = false;
                            bool msgBoxDifferenzenShown = false;
                            bool hasAnyError = manuellInvolviert;
                            // True when at least one header has a type other than Lieferschein.
                            bool containsLieferschein = freigabeNecessary.Any(x => x.Typ != AlphascheinTyp.Lieferschein);
                            foreach (AlphascheinVM alphascheinVM in freigabeNecessary)
                            {
                                bool lieferschein = alphascheinVM.Typ == AlphascheinTyp.Lieferschein;
                                // Looks for unreleased positions that carry no evidence (settled
                                // or open) and are flagged as expected.
                                bool matchingsRequired = alphascheinVM.AlphascheinPositionen.Where(ap => !ap.Freigegeben
                                && !ap.HatErledigteEvidenzen && !ap.HatUnerledigteEvidenzen).Any(ap => ap.IstErwarteteAlphaPos);
                                // Skipped entirely when manual headers are involved. In collective
                                // mode msgBoxMatchingShown becomes true, so the dialog appears at
                                // most once per run.
                                if (!manuellInvolviert && (lieferschein || matchingsRequired) && !msgBoxMatchingShown)
                                {
                                    // The dialog result is compared against this instance, so only
                                    // this exact button counts as consent.
                                    MessageBoxButton buttonOK = new MessageBoxButton("Freigeben", -1, MessageBoxButtonIcon.Okay, MessageBoxButton.ButtonOK.AutomationId);
                                    msgBoxMatchingShown = isSammelfreigabe;
                                    // Reached when the current header is a Lieferschein and every
                                    // selected header is one too.
                                    if (lieferschein && !containsLieferschein)
                                    {
                                        if ((await ShowMessageBox("Unter den ausgewählten Belegen ist kein Lieferschein.\n\nWie wollen Sie fortfahren?",
                                            MessageType.Question, "Obleza Digital", new List<MessageBoxButton>() { buttonOK,
                                            MessageBoxButton.ButtonCancel }, MessageBoxButton.ButtonCancel)) != buttonOK)
                                            return;
                                    }
                                    else if (!isSammelfreigabe)
                                    {
                                        if ((await ShowMessageBox("Der Wareneingang zu diesem Lieferschein enthält auch Positionen, die lt Lieferschein nicht geliefert wurden.\n" +
                                            "Bei der Freigabe des Lieferscheins werden diese Wareneingangspositionen ebenfalls freigegeben.\n\nSoll die Freigabe durchgeführt werden?",
                                            MessageType.Question, "Obleza Digital", new List<MessageBoxButton>() { buttonOK,
                                            MessageBoxButton.ButtonCancel }, MessageBoxButton.ButtonCancel)) != buttonOK)
                                            return;
                                    }
                                    else
                                    {
                                        if ((await ShowMessageBox("Die Wareneingänge zu diesen Lieferscheinen enthalten auch Positionen, die lt Lieferscheinen nicht geliefert wurden.\n" +
                                            "Bei der Freigabe der Lieferscheine werden diese Wareneingangspositionen ebenfalls freigegeben.\n\nSoll die Freigabe durchgeführt werden?",
                                            MessageType.Question, "Obleza Digital", new List<MessageBoxButton>() { buttonOK, MessageBoxButton.ButtonCancel },
                                            MessageBoxButton.ButtonCancel)) != buttonOK)
                                            return;
                                    }
                                }
                                // The differences check also runs only until one dialog has been
                                // shown. Item1 reports whether it was shown, and Item2 whether to
                                // continue.
                                if (!msgBoxDifferenzenShown)
                                {
                                    var result = await FreigabeCheckForDifferenzenAndAskUser(alphascheinVM.AlphascheinPositionen.Where(p => !p.Freigegeben), alphascheinVM, isSammelfreigabe);
                                    msgBoxDifferenzenShown = result.Item1;
                                    if (!result.Item2)//user wollte nicht fortfahren
                                        return;
                                }
                                // Any shown dialog marks the run as having errors, which decides
                                // between collective and per-header release below.
                                hasAnyError = hasAnyError || msgBoxMatchingShown || msgBoxDifferenzenShown;
                                // A null filter state is treated as active, so the header and its
                                // positions are flagged as edited.
                                if (IsDeltaFilterActive.HasValue ? IsDeltaFilterActive.Value : true)
                                {
                                    alphascheinVM.EditedWhileFilterActive = true;
                                    alphascheinVM.AlphascheinPositionen.ForEach(p => p.EditedWhileFilterActive = true);
                                }
                                // Collects the Pocos that are both released and reloaded
                                // afterwards.
                                listReload.Add(alphascheinVM.Poco);
                            }
                            // Both checks run on the full set after the loop, before any release,
                            // so a cancel here leaves every header unreleased.
                            if (!await CheckFolgebelegeFreigeben(freigabeNecessary.ToList()))
                                return;
                            if (!await CheckUpdateValueFromReceived(listReload))
                                return;
                            // The loading flag is cleared when the scope ends, even if the release
                            // or the reload throws.
                            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
                            {
                                await Task.Run(() =>
                                {
                                    // Collective release only happens with more than one header
                                    // and at least one error. For example, two headers with no
                                    // dialogs lead to two separate Freigeben calls.
                                    if (listReload.Count > 1 & hasAnyError)
                                        _alphascheinService.SammelFreigeben(listReload, _loginService.LoggedInUser, ref matchInfo);
                                    else
                                    {
                                        foreach (AlphascheinPoco alphaKopf in listReload)
                                        {
                                            _alphascheinService.Freigeben(alphaKopf, _loginService.LoggedInUser, ref matchInfo);
                                        }
                                    }
                                });
                                // Collective mode is reset before the reload, so later selections
                                // use the normal path.
                                this.IsSammelfreigabeActive = false;
                                await LoadPositionenReloadByPK(listReload.ToArray());
                            }
                            // Notifies subscribers after the reload has finished.
                            this.EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
                        }
                    }
                }
                else if (posVMs.Any())
                {
                    // Same blocking rule as for headers; only the wording depends on how many
                    // positions are selected.
                    if (posVMs.Any(p => p.EvidenzVorschlaegeOffen))
                    {
                        if (posVMs.Count() == 1)
                            await ShowMessageBox("Bitte bearbeiten Sie die Vorschläge zur Streichung von Evidenzen,\n" +
                            "indem Sie alle Vorschläge explizit annehmen oder ablehnen.\n\nErst danach kann die Position freigegeben werden.", MessageType.Info,
                            "Obleza Digital", MessageBoxButton.ButtonsOK);
                        else
                            await ShowMessageBox("Bitte bearbeiten Sie die Vorschläge zur Streichung von Evidenzen,\nindem Sie alle Vorschläge explizit annehmen oder ablehnen.\n\nErst danach" +
                                " können die Positionen freigegeben werden.", MessageType.Info, "Obleza Digital", MessageBoxButton.ButtonsOK);
                        return;
                    }
                    IEnumerable<AlphascheinPositionVM> freigabeNecessary = posVMs.Where(p => !p.Freigegeben);
                    // Exactly one unreleased position that is expected and has no evidence:
                    // confirmation is asked unless its status is manual.
                    if (!freigabeNecessary.Skip(1).Any() && freigabeNecessary.First().IstErwarteteAlphaPos && !freigabeNecessary.First().HatUnerledigteEvidenzen
                        && !freigabeNecessary.First().HatErledigteEvidenzen)
                    {
                        if (!freigabeNecessary.First().Status.IstManuell)
                        {
                            MessageBoxButton buttonOK = new MessageBoxButton("Freigeben", -1, MessageBoxButtonIcon.Okay, MessageBoxButton.ButtonOK.AutomationId);
                            if ((await ShowMessageBox("Die Position wurde lt Lieferschein nicht geliefert.\n\nSoll die Freigabe durchgeführt werden?", MessageType.Question,
                            "Obleza Digital", new List<MessageBoxButton>() { buttonOK, MessageBoxButton.ButtonCancel }, MessageBoxButton.ButtonCancel)) != buttonOK)
                            {
                                return;
                            }
                        }
                    }
                    else if (!freigabeNecessary.All(x => x.Status.IstManuell) && freigabeNecessary.Any(ap => ap.IstErwarteteAlphaPos && !ap.HatUnerledigteEvidenzen
                        && !ap.HatErledigteEvidenzen))
                    {
                        MessageBoxButton buttonOK = new MessageBoxButton("Freigeben", -1, MessageBoxButtonIcon.Okay, MessageBoxButton.ButtonOK.AutomationId);
                        if ((await ShowMessageBox("Einige der selektierten Position wurden lt Lieferschein nicht geliefert.\n\nSoll die Freigabe durchgeführt werden?", MessageType.Question,
                        "Obleza Digital", new List<MessageBoxButton>() { buttonOK, MessageBoxButton.ButtonCancel }, MessageBoxButton.ButtonCancel)) != buttonOK)
                        {
                            return;
                        }
                    }
                    // The differences check receives either the single position or the whole
                    // sequence as its context object.
                    var enu = freigabeNecessary.Skip(1).Any() ? (object)freigabeNecessary : (object)freigabeNecessary.First();
                    // Collective wording is never used here, and only the continue flag Item2 is
                    // evaluated.
                    if (!(await FreigabeCheckForDifferenzenAndAskUser(freigabeNecessary, enu, false)).Item2)
                        return;
                    // The follow-up check and the reload both use the header of the first
                    // unreleased position.
                    AlphascheinVM alphascheinVM = freigabeNecessary.First().KopfFull;
                    // The follow-up check runs only if this release completes the header, i.e.
                    // every position has a release date or is selected. Example: three positions,
                    // one released and two selected, so the check runs.
                    if (alphascheinVM.AlphascheinPositionen.All(p => p.FreigegebenAm != null || posVMs.Any(p2 => p2.Poco.EqualsKey(p.Poco))))
                    {
                        if (!await CheckFolgebelegeFreigeben(new List<AlphascheinVM>() { alphascheinVM }))
                            return;
                    }
                    // Unlike the header branch, the service is called directly here rather than
                    // inside Task.Run, and without the loading flag.
                    _alphascheinService.Freigeben(freigabeNecessary.Select(p => p.Poco), _loginService.LoggedInUser, out var matchinfo, ref matchInfo);
                    if (IsDeltaFilterActive.HasValue ? IsDeltaFilterActive.Value : true)
                    {
                        alphascheinVM.EditedWhileFilterActive = true;
                        freigabeNecessary.ForEach(p =>
                        {
                            p.EditedWhileFilterActive = true;
                            // Positions without surcharges are skipped; when present, each
                            // surcharge is flagged as edited too.
                            if (p.Zuschlaege?.Any() ?? false)
                            {
                                p.Zuschlaege.ForEach(z => z.EditedWhileFilterActive = true);
                            }
                        });
                    }
                    // Reloads by the header key of the first released position.
                    await LoadPositionenReloadByPK(freigabeNecessary.Select(p => p.Poco).First().Kopf);
                    base.EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
                }
                // Also reached when the selection is empty or holds only released entries.
                IsSammelfreigabeActive = false;
            }
            catch (UserFriendlyErrorException exUFE)
            {
                // User-friendly errors get their own handling; all other exceptions are logged and
                // answered with a generic message.
                await this.HandleUserFriendlyErrorException(this._logger, exUFE).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Fehler bei der Freigabe eines Lieferscheines.");
                await ShowMessageBox("Bei der Freigabe ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Info);
            }
        }
    }
}
