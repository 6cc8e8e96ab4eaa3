/*
 * Loads, exports and deletes the delivery-note entries of this view model, and opens it as a
 * dialog. LoadPositionenAsync builds and sorts the view models on a worker thread, then sets
 * Positionen and the RegionContext counters on the dispatcher thread. ExportDokumenteAsync runs
 * the document export inside a wait dialog and keeps the result in _dokumentenExportSuccess.
 * DeleteAlphascheinAsync deletes only after the user confirms and two checks pass, then reloads
 * and publishes an update event. CreateDialogAsync switches to dialog mode and does not return
 * until tcsDialog is completed.
 */
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Clients;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Service;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBoxButton = QUAVABEX.UI.Controls.Dialogs.MessageBoxButton;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        public async Task LoadPositionenAsync(ArchiveNodePoco rekoLieferant, bool isBelegketteActive, bool isDialog,
            bool isFiltered, Func<ArchiveNodePoco, CancellationToken, List<AlphascheinVM>> getAlphascheinVMs,
            CancellationToken ct)
        {
            // The worker returns a tuple: Item1 is the full sorted collection for Positionen, and
            // Item2 is the subset used for the header counters.
            var alphascheinVMs = await Task.Run(() =>
            {
                var loadedVMs = getAlphascheinVMs(rekoLieferant, ct);
                foreach (var positionVM in loadedVMs)
                {
                    // Manually split entries keep their existing system remark, so only the other
                    // split kinds get one computed from the archive tree.
                    if (positionVM.HerausloesenArt != LieferscheinHerausloesenArt.Manuell)
                    {
                        positionVM.HerausgeloestSystembemerkung =
                            _alphascheinService.GetSplitSystembemerkung(positionVM.Poco, ArchiveTreeModel);
                    }
                    positionVM.UpdateCalcedFields();
                }

                // Cancellation is checked after the per-item loop, so a cancelled load skips the
                // sort and the filtering.
                ct.ThrowIfCancellationRequested();

                var alpahscheinVMSortet =
                    new ObservableCollection<AlphascheinVM>(loadedVMs.OrderBy(a => a.Poco,
                        AlphascheinPoco.SortComparerKopf));

                IEnumerable<AlphascheinVM> listFiltered;
                // BelegkettenView ODER DialogView soll alle Positionen SORTIERT vorbelegt werde
                // Tab-Filter ODER Search-Filter sollen eine andere ItemSource haben (die Grids gehören aber einem/demselben VM
                if (isBelegketteActive || isDialog)
                {
                    listFiltered = alpahscheinVMSortet;
                }
                else if (isFiltered)
                {
                    try
                    {
                        listFiltered = _alphascheinService
                            .FindOffene(rekoLieferant,
                                new[] { AlphascheinTyp.Unvollständig, AlphascheinTyp.Manual, AlphascheinTyp.Provisionsberechnung },
                                false, null, null, null)
                            .Select(n => new AlphascheinVM(n))
                            .ToList();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, $"Fehler beim Laden der Alphascheine");
                        // A null list signals a failed load; on the UI side this gives Differenzen
                        // = true and OffeneElemente = 0.
                        listFiltered = null;
                    }
                }
                else
                {
                    // This Where is deferred, so it is evaluated later on the dispatcher thread by
                    // Count and Any.
                    listFiltered = alpahscheinVMSortet.Where(p => !p.Freigegeben);
                }

                ct.ThrowIfCancellationRequested();
                return (alpahscheinVMSortet, listFiltered);
            }, ct);

            ct.ThrowIfCancellationRequested();
            // VerifyAccess throws unless the code is on the dispatcher thread, because Positionen
            // and RegionContext are bound to the UI.
            CurrentDispatcher.VerifyAccess();

            Positionen = alphascheinVMs.Item1;

            if (isBelegketteActive || isDialog)
            {
                // In this branch Item2 is the sorted collection itself, so it cannot be null.
                RegionContext.SpecialHeaderModeCount = alphascheinVMs.Item2.Count();
            }
            else
            {
                // Entries of type Manual never count as differences. For example, if three entries
                // remain and only a Manual one has a warning, Differenzen is false.
                RegionContext.Differenzen = alphascheinVMs.Item2?.Where(a => a.Typ != AlphascheinTyp.Manual).Any(HasWarning) ?? true;
                RegionContext.OffeneElemente = alphascheinVMs.Item2?.Count() ?? 0;
            }
        }

        public async Task ExportDokumenteAsync(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant, DateTime von, DateTime bis,
            string exportPfad, IList<object> selectedPositionen)
        {
            // The flag is reset first, so a cancelled or failed export leaves it false.
            _dokumentenExportSuccess = false;
            await ShowWaitDialog("", null, (token, progressModel) =>
            {
                // Wait keeps the wait dialog's callback blocked until the export finishes, and the
                // dialog token is passed on for cancellation.
                Task.Run(() =>
                {
                    _dokumentenExportSuccess = _dokumentHelperService.ExportDokumente(treeModel, rekoLieferant, RechnungskontrolleTab.Alphascheine,
                        von, bis, exportPfad, token, progressModel.Update);
                }).Wait();
            });
        }
        private async Task DeleteAlphascheinAsync()
        {
            if (ActivePosition is AlphascheinVM vm)
            {
                // No is the default button, so dismissing the dialog with the default answer
                // cancels the deletion.
                if (await this.ShowMessageBox($"Wollen Sie den Lieferschein {vm.Belegnummer} löschen und den dazugehörigen Beleg im Archiv als ungültig markieren?", MessageType.Question, MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonNo)
                {
                    return;
                }

                if (vm.Freigegeben)
                {
                    await this.ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da dieser bereits freigegeben ist.\n" +
                                              "Um den Beleg löschen zu können, muss die Freigabe aufgehoben werden.",
                     MessageType.Error);
                    return;
                }

                // Any manual evidence position blocks deletion; a null position list counts as
                // having none.
                if (vm.AlphascheinPositionen?.Any(p => p.IstManuelleEvidenzPosition) == true)
                {
                    await this.ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da es Evidenzen dazu gibt.\n" +
                                              "Um den Beleg löschen zu können, müssen die Evidenzen zuvor manuell entfernt werden.",
                     MessageType.Error);
                    return;
                }

                // The Beleg linked to the delivery note is removed together with its Reko-Beleg.
                // After that the data is reloaded and other views are notified.
                var beleg = _belegService.GetBelegForLieferschein(vm.Poco);
                _belegService.DeleteBelegAndRekoBeleg(beleg);

                await ReloadData();
                EventAggregator.GetEvent<Events.AlphascheinUpdateEvent>().Publish();
            }
        }

        private async Task CreateDialogAsync(object arg)
        {
            var notification = arg as RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification;

            // The current entries are snapshotted before ReloadData replaces them in dialog mode.
            // Preloaded entries are preferred when present.
            _positionenCached = (PositionenPreloaded ?? Positionen).ToList();

            if (notification?.Parameter is RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen parameter)
            {
                // Missing filter lists become empty immutable lists, so later code never sees null
                // here.
                _filteredOutPocos = parameter.FilteredOut ?? ImmutableList<EvidenzMatchPoco>.Empty;
                _filteredInPocos = parameter.FilteredIn ?? ImmutableList<EvidenzMatchPoco>.Empty;
                _ausloesendeEvidenz = parameter.AusloesendeEvidenz;
            }

            IsDialog = true;
            await ReloadData();
            RegionContext.DialogResult = null;
            IsDataGridFocused = false;

            // A fresh completion source is created for each dialog. Awaiting it keeps
            // CreateDialogAsync pending until something completes it.
            tcsDialog = new TaskCompletionSource<object>();
            await tcsDialog.Task;
        }
    }
}
