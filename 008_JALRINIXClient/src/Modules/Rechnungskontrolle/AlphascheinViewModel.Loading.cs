using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using QUAVABEX.Collections;
using MessageBoxButton = QUAVABEX.UI.Controls.Dialogs.MessageBoxButton;
using Status = JALRINIX.Client.Modules.Common.RechnungskontrolleCommon.BelegStatus;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        private async Task<bool> CheckZusammenhaengendeBelegeAufheben(List<AlphascheinPoco> alphascheine)
        {
            // The service returns the approvals, collective delivery notes, invoices and delivery
            // notes that depend on the given approvals; if all four are empty, revoking needs no
            // confirmation.
            var (alphas, ts, rs, ls) = _alphascheinService.FindZusammenhaengendeBelegeFreigabeAufheben(alphascheine, true);
            if (!alphas.Any() && !ts.Any() && !rs.Any() && !ls.Any())
            {
                return true;
            }

            MessageBoxButton btnAufheben = new MessageBoxButton("Aufheben", -1, MessageBoxButtonIcon.Ok, "btnAufheben", null);
            var messageBoxButtons = new List<MessageBoxButton> { btnAufheben, MessageBoxButton.ButtonCancel };

            // Invoices and delivery notes are merged into one list so they are sorted together
            // with RechnungPoco.SortComparerKopf and listed under a single heading.
            var combinedRechnungenAndLieferscheine = new List<IRechnungPoco>(rs.Concat<IRechnungPoco>(ls));

            var message = new System.Text.StringBuilder();
            // The collective-approval section is written only when some returned approval carries
            // a FreigegebenNummer, because revoking one entry of a collective approval revokes all
            // its documents.
            if (alphas.Any(x => x.FreigegebenNummer != null))
            {
                message.AppendLine("Die Aufhebung einer Sammelfreigabe umfasst alle Belege der Sammelfreigabe:\n");
                foreach (AlphascheinPoco alphaschein in alphas.OrderBy(x => x, AlphascheinPoco.SortComparerKopf))
                {
                    if (alphaschein.Typ == AlphascheinTyp.Wareneingang)
                    {
                        message.AppendLine($"   • Wareneingang {alphaschein.Belegnummer} vom {alphaschein.Belegdatum:dd.MM.yyy}");
                    }
                    else
                    {
                        message.AppendLine($"   • Lieferschein {alphaschein.Belegnummer} vom {alphaschein.Belegdatum:dd.MM.yyy}");
                    }
                }
                message.AppendLine();
            }
            if (ts.Any())
            {
                message.AppendLine("Die Aufhebung von Freigaben bedingt die Aufhebung von Folgebelegen:\n");
                message.AppendLine("SAMMELLIEFERSCHEINE:");
                foreach (TageslieferscheinPoco tageslieferschein in ts.OrderBy(x => x, TageslieferscheinPoco.SortComparerKopf))
                {
                    if (tageslieferschein.Typ == TageslieferscheinTyp.Lieferschein)
                    {
                        message.AppendLine($"   • Lieferschein {tageslieferschein.Belegnummer} vom {tageslieferschein.Belegdatum:dd.MM.yyy}");
                    }
                    else
                    {
                        message.AppendLine($"   • Sammellieferschein {tageslieferschein.Belegnummer} vom {tageslieferschein.Belegdatum:dd.MM.yyy}");
                    }
                }
            }
            if (combinedRechnungenAndLieferscheine.Any())
            {
                // The shared heading is written here only if the collective delivery note section
                // did not already write it.
                if (!ts.Any())
                {
                    message.AppendLine("Die Aufhebung von Freigaben bedingt die Aufhebung von Folgebelegen:");
                }
                message.AppendLine("\nRECHNUNGEN:");
                foreach (IRechnungPoco rechnung in combinedRechnungenAndLieferscheine.OrderBy(x => x, RechnungPoco.SortComparerKopf))
                {
                    switch (rechnung)
                    {
                        // Case order matters: the first matching case wins, so non-collective
                        // invoices and delivery-note-invoices share one label, and anything
                        // matching no case falls to the expected-invoice label.
                        case RechnungPoco r when r.Typ != RechnungTyp.Sammelrechnung:
                        case TageslieferscheinPoco tr when tr.Typ == TageslieferscheinTyp.Rechnung:
                            message.AppendLine($"   • Rechnung {rechnung.Belegnummer} vom {rechnung.Belegdatum:dd.MM.yyy}");
                            break;
                        case TageslieferscheinPoco t when t.Typ == TageslieferscheinTyp.Sammellieferschein:
                            message.AppendLine($"   • Lieferschein {rechnung.Belegnummer} vom {rechnung.Belegdatum:dd.MM.yyy}");
                            break;
                        case RechnungPoco r when r.Typ == RechnungTyp.Sammelrechnung:
                            {
                                // A collective invoice is expected to hold exactly one position;
                                // Single throws otherwise. A credit/debit position decides the
                                // label, any other position is labelled as collective delivery
                                // note.
                                GutschriftPoco gutschrift = r.RechnungsPositionen.Single() as GutschriftPoco;
                                string typ = gutschrift == null ? "Sammellieferschein" : (gutschrift.IsGutschriftTyp ? "Gutschrift" : "Lastschrift");
                                message.AppendLine($"   • {typ} {rechnung.Belegnummer} vom {rechnung.Belegdatum:dd.MM.yyy}");
                                break;
                            }

                        default:
                            message.AppendLine($"   • Erwartete Rechnung für Beleg {rechnung.Belegnummer} vom {rechnung.Belegdatum:dd.MM.yyy}");
                            break;
                    }
                }
            }

            // The message can stay empty when the only dependents are approvals without a
            // FreigegebenNummer, in which case revoking proceeds without asking.
            if (message.ToString() == string.Empty)
            {
                return true;
            }

            message.AppendLine("\nWie wollen Sie fortfahren?");

            // Cancel is both the default and the escape result, so closing the box counts as
            // declining; only the explicit revoke button returns true.
            var messageBoxResult = await this.ShowMessageBox(message.ToString(), MessageType.Question, "Obleza Digital", messageBoxButtons, MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel);
            if (messageBoxResult == btnAufheben)
            {
                return true;
            }

            return false;
        }
        
        private void ReloadSpecific(object obj)
        {
            if (obj is IFreigabeVM freigabeVM && ActivePosition.Id == freigabeVM.Id &&
                freigabeVM is AlphascheinPositionVM alphascheinPositionVM)
            {
                // The reloaded data is copied into the existing position object instead of
                // replacing it, so bindings to ActivePosition stay valid; calculated fields are
                // refreshed afterwards.
                alphascheinPositionVM.Poco.CopyDeepIntoInternal((ActivePosition as AlphascheinPositionVM).Poco);
                (ActivePosition as AlphascheinPositionVM).UpdateCalcedFields();
            }
        }

        protected override async Task ReloadData()
        {
            await base.ReloadData();

            if (IsBelegketteActive && !IsDialog)
            {
                await LoadPositionenReloadByPK(BelegketteInfo.AlphascheinResult.Result.ToArray());
            }
            else
            {
                await LoadPositionenComplete(LoadDataCt);
            }
        }

        private async Task LoadPositionenComplete(CancellationToken loadCt)
        {
            await LoadPositionen((rekoLieferant, ct) =>
            {
                IEnumerable<AlphascheinPoco> alphascheine = new List<AlphascheinPoco>();

                if (IsBelegketteActive && !IsDialog)
                {
                    alphascheine = BelegketteInfo.AlphascheinResult.Result;
                }
                else if (IsFiltered && !IsDialog)
                {
                    // A checked custom filter asks for approvals without evidence; unchecked
                    // passes null, meaning no restriction. The disabled-date checkbox likewise
                    // maps to false or null.
                    bool? filterHasNoEvidence = FilterApplied.CustomFilter1IsChecked ? true : (bool?)null;
                    bool? filterContainsUnmatchedEvidence = FilterApplied.DateFilterDisabledIsChecked ? false : (bool?)null;
                    alphascheine = _alphascheinService.FindOffene(rekoLieferant, new[] { AlphascheinTyp.Freigabe, AlphascheinTyp.Wareneingang, AlphascheinTyp.Lieferschein }, filterContainsUnmatchedEvidence, FilterApplied.VonDatum, FilterApplied.BisDatum, filterHasNoEvidence);
                }
                else
                {
                    alphascheine = _alphascheinService.FindOffene(rekoLieferant,
                        new[] { AlphascheinTyp.Freigabe, AlphascheinTyp.Wareneingang, AlphascheinTyp.Lieferschein }, false);
                }

                if (IsDialog)
                {
                    // In dialog mode, positions already linked to evidence, plus the position of
                    // the triggering evidence, are removed so they cannot be selected again.
                    // Matching is by key, not by reference.
                    var alreadyLinkedPositions = _filteredOutPocos.Select(evMatch => evMatch?.AlphascheinPosition)?.ToList();
                    if (_ausloesendeEvidenz != null)
                    {
                        alreadyLinkedPositions.Add(_ausloesendeEvidenz.ZuPosition);
                    }

                    foreach (AlphascheinPositionPoco pos in alreadyLinkedPositions)
                    {
                        foreach (AlphascheinPoco alphascheinPoco in alphascheine)
                        {
                            AlphascheinPositionPoco posToBeDeleted = alphascheinPoco.AlphascheinPositionen
                                .FirstOrDefault(n => n.EqualsKey(pos));
                            if (posToBeDeleted != null)
                            {
                                alphascheinPoco.AlphascheinPositionen.Remove(posToBeDeleted);
                            }
                        }
                    }

                    // filter out alphascheine without positions 
                    // except for Lieferscheine that have no positions
                    alphascheine = alphascheine
                        .Where(a => a.AlphascheinPositionen.Count > 0 || a.Typ == AlphascheinTyp.Lieferschein)
                        .ToList();
                }

                // Cancellation is checked before building view models and after each one, so a
                // newer load can stop this one between documents.
                ct.ThrowIfCancellationRequested();
                List<AlphascheinVM> vms = new List<AlphascheinVM>();

                foreach (AlphascheinPoco alphaschein in alphascheine)
                {
                    FillAlphascheinWithFullRekoLieferant(alphaschein);

                    AlphascheinVM alphaVM = new AlphascheinVM(alphaschein);

                    foreach (AlphascheinPositionVM positionVM in alphaVM.AlphascheinPositionen)
                    {
                        positionVM.MatchingInformation = new MatchInfoTooltipContent
                        {
                            HeadlineText = "Wareneingänge",
                            GetTooltipEntries = () => _alphascheinService.GetMatchingInformation(positionVM.Poco)
                        };
                        positionVM.KopfFull = alphaVM;
                    }

                    vms.Add(alphaVM);

                    ct.ThrowIfCancellationRequested();
                }
                return vms;
            }, loadCt);
        }
        

#if ALPHASCHEIN_RELOAD_BY_PK_OLD // repeat: AlphascheinViewModel.Evidenz.cs holds the newer LoadPositionenReloadByPK
        private Task LoadPositionenReloadByPK(params AlphascheinPoco[] primaryKeys)
        {
            var oldPositions = Positionen; // need local copy for lambda capture

            return LoadPositionen((rekoLieferant, ct) =>
            {
                var fresh = _alphascheinService.FindByPrimaryKey(rekoLieferant, primaryKeys);

                foreach (var f in fresh)
                {
                    // fix positions to keep references:
                    foreach (var pos in f.AlphascheinPositionen)
                    {
                        try
                        {
                            // Single requires exactly one existing position with the same key; a
                            // missing or duplicate one throws, is written to the console, and the
                            // fresh position is kept unchanged.
                            var oldPos = oldPositions
                                .Cast<AlphascheinVM>()
                                .SelectMany(x => x.Positionen)
                                .Cast<AlphascheinPositionVM>()
                                .Single(x => x.EqualsKey(pos));

                            // Fresh data is copied into the old position object, which then
                            // replaces the fresh one, so existing references to that position keep
                            // pointing at current data.
                            pos.CopyDeepIntoInternal(oldPos.Poco);
                            oldPos.Poco.AlphascheinPosition = f;
                            oldPos.Poco.KopfFull = f;
                            f.AlphascheinPositionen.Replace(pos, oldPos.Poco);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }

                return GetAlphascheinVMsWithReloadedRekos(fresh.ToList());
            }, LoadDataCt);
        }
#endif

        private void FillAlphascheinWithFullRekoLieferant(AlphascheinPoco alphashein)
        {
            // The supplier is replaced by the full node from the archive tree; if no node is
            // found, TryGetValue yields null and RekoLieferant becomes null.
            ArchiveTreeModel.AllNodes.TryGetValue(alphashein.RekoLieferant, out var rl);
            alphashein.RekoLieferant = rl;
        }

        private async Task LoadPositionen(Func<ArchiveNodePoco, CancellationToken, List<AlphascheinVM>> getAlphascheinVMs, CancellationToken ct)
        {
            // State is captured before the background work so the log line reflects the values at
            // the start of the load.
            var rekoLieferant = RekoLieferant;
            var isBelegketteActive = IsBelegketteActive;
            var isFiltered = IsFiltered;
            var isDialog = IsDialog;

            // Positionen is cleared on entry, and change notifications are raised on exit, even if
            // loading fails or is cancelled.
            using (new ExecuteAroundLifetime(
                () => { Positionen.Clear(); },
                () =>
                {
                    OnPropertyChanged(() => Positionen);
                    OnPropertyChanged(() => HasPositionen);
                }))
            {
                await DataGridLoadingPolicy.ExecuteAsync(async t =>
                {
                    await Task.Run(() =>
                    {
                        _logger.LogInformation($"Lade Freigaben für Reko-Lieferant: {rekoLieferant}, CustomFilter1Status: {isFiltered} ({this.FilterApplied.CustomFilter1IsChecked}), Belegkettenfilter aktiv: {isBelegketteActive}");
                        JALRINIX.Common.Util.Logging.LoggingHelper.LogDuration("Freigabe-Filterübersicht",
                            () => { CreateAlphascheinFilterPoco(); }, MessageQueue);

                        var vms = JALRINIX.Common.Util.Logging.LoggingHelper.LogDuration("Freigabe-Laden",
                            () => getAlphascheinVMs(rekoLieferant, ct), MessageQueue);

                        JALRINIX.Common.Util.Logging.LoggingHelper.LogDuration("Freigabe-Anzeigen", () =>
                        {
                            Positionen.AddRange(vms);
                        }, MessageQueue);
                    }, ct);
                },ct, true);
            }

        }
        
        /// <summary>
        /// A document with nothing left to do never warns. Without a difference it warns only if
        /// evidence can be struck; with a difference it always warns.
        /// </summary>
        public static bool HasWarning(AlphascheinVM vm)
        {
            Status s = vm.Status;
            if (!s.NochEtwasZuErledigen)
            {
                return false;
            }

            if (!s.HatDifferenz)
            {
                return s.KannEvidenzenStreichen;
            }
            
            return true;
        }

        private void RaiseDependentPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
        }

        protected override bool CanExecuteWeVerschiebenZuLieferant(object parameter)
        {
            // Moving is never offered while a collective approval is active.
            if (IsSammelfreigabeActive)
            {
                return false;
            }

            if (SelectedOrActivePositionen.Any())
            {
                return SelectedOrActivePositionen.All(pos =>
                {
                    AlphascheinVM freigabeVM;

                    switch (pos)
                    {
                        case AlphascheinVM alphascheinVM:
                            freigabeVM = alphascheinVM;
                            break;
                        case AlphascheinPositionVM alphascheinPositionVM:
                            freigabeVM = alphascheinPositionVM.KopfFull;
                            break;
                        default:
                            return false;
                    }

                    // Only goods receipts that are not approved qualify, and none of their
                    // positions may be approved or already have evidence; one failing item
                    // disables the command for the whole selection.
                    if (freigabeVM.Typ != AlphascheinTyp.Wareneingang ||
                        freigabeVM.Status.Freigegeben)
                    {
                        return false;
                    }

                    if (freigabeVM.Positionen.Any(p => p.Status.Freigegeben || p.Status.EvidenzAngelegt))
                    {
                        return false;
                    }

                    return true;
                });
            }

            return false;
        }

        protected override async Task ExecuteWeVerschiebenZuLieferant(object parameter)
        {
            using (new ExecuteAroundLifetime(() =>
            {
                IsWareneingangVerschiebenZuLieferantActive = true;
            }, () =>
            {
                IsWareneingangVerschiebenZuLieferantActive = false;
            }))
            {

            ICollection<IFreigabeVM> kopfVMs;
            if (ActivePosition is AlphascheinVM)
            {
                // With a head document active, only selected goods receipts are taken; other
                // selected types are dropped silently.
                kopfVMs = SelectedOrActivePositionen
                    .Where(x => x is AlphascheinVM { Typ: AlphascheinTyp.Wareneingang }).Cast<IFreigabeVM>()
                    .ToList();
            }
            else if (ActivePosition is AlphascheinPositionVM)
            {
                // With a position active, the selection is mapped to its head documents and
                // duplicates are removed, so two positions of the same receipt yield one entry to
                // move. This cast assumes every selected item is a position when the active one
                // is.
                kopfVMs = SelectedOrActivePositionen
                    .Select(x => ((AlphascheinPositionVM)x).KopfFull).Cast<IFreigabeVM>()
                    .Distinct()
                    .ToList();
            }
            else
            {
                return;
            }

            var alphaPocos = kopfVMs.Cast<AlphascheinVM>().Select(k => k.Poco).ToList();
            try
            {
                ICollection<WareneingangPoco> warenEingaenge = new List<WareneingangPoco>();
                var checkResult = (false, string.Empty);
                using (new ExecuteAroundLifetime(() => Mouse.OverrideCursor = Cursors.Wait, () =>
                {
                    Mouse.OverrideCursor = null;
                }))
                {
                    // Loading the receipts and checking whether they can be moved runs off the UI
                    // thread while the wait cursor is shown; the cursor is reset even if a call
                    // throws.
                    await Task.Run(() =>
                    {
                        warenEingaenge = _wareneingangService.GetWareneingangForExpectedAlphaschein(alphaPocos);
                        checkResult = _wareneingangService.CheckMoveableWareneingaenge(warenEingaenge);
                    });
                }

                // Item1 true means at least one receipt cannot be moved; Item2 carries the text
                // shown to the user, and nothing is changed in that case.
                if (checkResult.Item1)
                {
                    await this.ShowMessageBox(checkResult.Item2, MessageType.Insufficient, "Obleza Digital");
                    return;
                }
            
                VerschiebenZuLieferantNotification res;
                using (new ExecuteAroundLifetime(() => { SetNavigationEnabled(false); }, () => { SetNavigationEnabled(true); }))
                {
                    res = await VerschiebenZuLieferantViewRequest.Raise(new VerschiebenZuLieferantNotification
                    {
                        Typ = VerschiebenZuLieferantTyp.Wareneingang,
                        ArchiveNodeTyp = ArchiveNodeTyp.Lieferanten,
                        QuellLieferant = RekoLieferant,
                        ZuVerschieben = kopfVMs
                    });

                    if (res.Confirmed)
                    {
                        using (new ExecuteAroundLifetime(() => { IsLoadingPositionen = true; }, () => { IsLoadingPositionen = false; }))
                        {
                            await Task.Run(() =>
                            {
                                if (res.SetDefaultLieferant)
                                {
                                    EinstellungenService.AddLiefNameToRekoLieferantConfig(res.DefaultLieferantNewName,
                                        res.ZielLieferant);
                                }

                                // Nummerierungszähler wird nur gesetzt, wenn Sonstiger Lieferant nicht Quelle ist (sonst laufen ggf.nummern durcheinander)
                                if (!(res.SetDefaultLieferant && res.QuellLieferant.SystemGuid == JALRINIX.Common.Services.Impl.ArchiveTreeService.SonstLiefGuid.Guid))
                                {
                                    _wareneingangService.MoveWareneingangLieferant(warenEingaenge, res.ZielLieferant, false);
                                }

                                // Matching is re-run after the move so evidence is matched against
                                // the receipts in their new supplier; the tree count event and
                                // ReloadData follow only after this background work completes.
                                _alphascheinService.PerformWareneingangAndEvidenzMatching();
                            });

                            EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Publish(res.ZielLieferant);
                            await ReloadData();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Verschieben von Wareneingängen zu einem anderen Lieferanten");
                await this.ShowMessageBox("Fehler beim Verschieben von Wareneingängen zu einem anderen Lieferanten", MessageType.Insufficient, "Obleza Digital");
            }
        }
        }
    }
}
