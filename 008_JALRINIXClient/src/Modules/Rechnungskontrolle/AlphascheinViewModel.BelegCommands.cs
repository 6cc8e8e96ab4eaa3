/*
 * Adds command logic to the partial view model for this Rechnungskontrolle screen. Each CanExecute
 * method decides from IsSammelfreigabeActive, ActivePosition and SelectedOrActivePositionen
 * whether its command is offered. The matching Execute method opens a dialog through its view
 * request and, only after confirmation, writes through _alphascheinService or reloads the affected
 * data. WareneingangVerschieben works out a source and target position, moves the selection to the
 * target while the dialog is open and restores the old selection on cancel. Several handlers
 * publish events on EventAggregator after a change so that other views refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Behaviors;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen {

        /// <summary>
        /// Uses the same candidate list as WareneingangVerschieben. With one position, the command
        /// is offered only if that position is not yet released and either can serve as a source or
        /// has a manual match the service accepts. With two positions, exactly one orientation must
        /// work. Example: if posVM1 can be a source and posVM2 a target, but not the other way
        /// round, the XOR gives true; if both orientations work, it gives false.
        /// </summary>
        protected override bool CanExecuteWeVerschieben(object parameter) {
            if (IsSammelfreigabeActive) return false;

            Tuple<IDragDropStaticVM,IDragDropStaticVM> value = null;
            AlphascheinPositionVM position = null;
           if(parameter is AlphascheinPositionVM pos) {
                position = pos;
            } else if (parameter is Tuple<IDragDropStaticVM, IDragDropStaticVM> drag) {value = drag;
        }

            // Candidates are chosen in this order: a drag tuple gives two items, an explicit
            // position gives one, and otherwise the current selection is used.
            var array = value != null
                ? new object[] {value.Item1, value.Item2}
                : position != null
                    ? new object[] {position}
                    : SelectedOrActivePositionen;

            // A null list counts as zero. Any count other than 1 or 2 falls through to the final
            // false.
            switch (array?.Count() ?? 0) {
                case 1:
                    if (array.Single() is AlphascheinPositionVM posVM) {
                        if (posVM.FreigegebenAm != null) return false;
                        if (posVM.CanExecWeVerschieben(true)) return true;
                        var match = _alphascheinService.FindManualMatch(posVM.Poco, posVM.KopfFull.Poco.AlphascheinPositionen);
                        return match != null && _alphascheinService.CanMatchManually(posVM.Poco, match);
                    }
                    break;
                case 2:
                    if (array[0] is AlphascheinPositionVM posVM1 && array[1] is AlphascheinPositionVM posVM2) {
                        return (posVM1.CanExecWeVerschieben(true) && posVM2.CanExecWeVerschieben(false)) ^ (posVM1.CanExecWeVerschieben(false) && posVM2.CanExecWeVerschieben(true));
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Works out the source (von) and target (zu) positions and shows the move dialog. After
        /// confirmation it reloads the data; on cancel it restores the previous active and selected
        /// positions.
        /// </summary>
        protected override async Task WareneingangVerschieben(object parameter) {
            Tuple<IDragDropStaticVM,IDragDropStaticVM> value = null;
            AlphascheinPositionVM position = null;
        if(parameter is AlphascheinPositionVM pos) {
                position = pos;
            } else if (parameter is Tuple<IDragDropStaticVM, IDragDropStaticVM> drag) {value = drag;
            }
            
            var array = value != null
                ? new object[] {value.Item1, value.Item2}
                : position != null
                    ? new object[] {position}
                    : SelectedOrActivePositionen;

            AlphascheinPositionVM from = null, to = null;
            var autoMatch = false;

            // With one item, the target comes from the service's manual match. With two, the first
            // item is taken as the source and the second as the target, and the order may be
            // swapped below.
            switch (array.Count()) {
                case 1:
                    from = array.Single() as AlphascheinPositionVM;
                    // Single() requires exactly one view model in KopfFull that is the same
                    // position as the match. autoMatch is passed on as IstVorschlag, so the dialog
                    // sees the target as a proposal.
                    var match = _alphascheinService.FindManualMatch(from.Poco, from.KopfFull.Poco.AlphascheinPositionen);
                    if (match != null && _alphascheinService.CanMatchManually(from.Poco, match)) {
                        to = from.KopfFull.AlphascheinPositionen.Where(p => p.IsSamePosition(new AlphascheinPositionVM(match))).Single();
                        autoMatch = true;
                    }
                    break;
                case 2:
                    from = array[0] as AlphascheinPositionVM;
                    to = array[1] as AlphascheinPositionVM;
                    break;
            }

            // Resolution order: keep from→to if it fits; swap if only the reverse fits; keep from
            // as the source even when to cannot be a target; otherwise do nothing. A single
            // position with no match opens the dialog with a null target.
            AlphascheinPositionVM vonPosition, zuPosition;
            if (from != null) {
                if (to != null) {
                    if (from.CanExecWeVerschieben(true) && to.CanExecWeVerschieben(false)) {
                        vonPosition = from;
                        zuPosition = to;
                    } else if (from.CanExecWeVerschieben(false) && to.CanExecWeVerschieben(true)) {
                        vonPosition = to;
                        zuPosition = from;
                    } else if (from.CanExecWeVerschieben(true)) {
                        vonPosition = from;
                        zuPosition = to;
                    } else {
                        return;
                    }
                } else if (from.CanExecWeVerschieben(true)) {
                    vonPosition = from;
                    zuPosition = null;
                } else {
                    return;
                }
            } else {
                return;
            }

            // Marks the source while the dialog is open; the mark is cleared again once the dialog
            // returns.
            vonPosition.IsMarked = true;

            // Captured so that a cancelled dialog can put the selection back exactly as it was.
            var activePosBefore = ActivePosition;
            var selectedPosBefore = SelectedPositionen;

            // The two lambdas turn AutoScrollActivePosition off while the selection jumps to the
            // target and turn it back on afterwards.
            using (new ExecuteAroundLifetime(() => { AutoScrollActivePosition = false; }, () => { AutoScrollActivePosition = true; })) {
                ActivePosition = zuPosition;
                SelectedPositionen = zuPosition != null ? new object[] {zuPosition} : new object[0];
            }

            WareneingangVerschiebenNotification result;
            // ActivateFreigabe is switched on only for the duration of the dialog call.
            using (new ExecuteAroundLifetime(() => { ActivateFreigabe(true); }, () => { ActivateFreigabe(false); }) ) {
                result = await WareneingangVerschiebenViewRequest.Raise(new WareneingangVerschiebenNotification() {
                    VonPosition = vonPosition, 
                    ZuPosition = zuPosition,
                    IstVorschlag = autoMatch
                });
            }

            vonPosition.IsMarked = false;

            if(! result.Confirmed){
                ActivePosition = activePosBefore;
                SelectedPositionen = selectedPosBefore;
            }
            else {
                // If the move leaves nothing active, the source position becomes both the active
                // and the selected position.
                if (ActivePosition == null) {
                    ActivePosition = vonPosition;
                    SelectedPositionen = new object[] {vonPosition};
                }
                // A null IsDeltaFilterActive is treated as active. The source, its header and
                // every selected or active position and header are flagged as edited, and then the
                // data is reloaded.
                if(IsDeltaFilterActive ?? true){
                    vonPosition.EditedWhileFilterActive = true;
                    vonPosition.KopfFull.EditedWhileFilterActive = true;
                    var positions = SelectedOrActivePositionen.Cast<AlphascheinPositionVM>();
                    if(positions != null && positions.Any()){
                        foreach (var selected in positions)
                        {
                            selected.KopfFull.EditedWhileFilterActive = true;
                            selected.EditedWhileFilterActive = true;
                        }
                    }
                }
                await ReloadData();
            }
            // Reached on every path except the early returns above, whether the dialog was
            // confirmed or cancelled.
            IsDataGridFocused = true;
        }

        /// <summary>
        /// An empty selection gives false because of Any(). Every item must be a header or a
        /// position, all of them must share the header of the first item (checked with IsEqualKey),
        /// and each header must pass the type and release check.
        /// </summary>
        protected override bool CanExecuteBelegAufteilen(LieferscheinHerausloesenArt art) {
            if (IsSammelfreigabeActive) return false;

            AlphascheinVM singleKopf = null;
            return SelectedOrActivePositionen.Any() && SelectedOrActivePositionen.All(pos=> {
                AlphascheinVM kopf = null;
                if (pos is AlphascheinVM kopfVM) {
                    kopf = kopfVM;
                } else if (pos is IAlphascheinPositionVM apos) {
                    kopf = apos.KopfFull;
                } else {
                    return false;
                }
                if (singleKopf == null) {
                    singleKopf = kopf;
                }else if (!singleKopf.IsEqualKey(kopf)) { 
                    return false;
                }

                return CanExecuteBelegAufteilen(kopf);
            });
        }

        /// <summary>
        /// Only Rechnungskontrolle or Service headers that are not released can be split.
        /// </summary>
        private bool CanExecuteBelegAufteilen(AlphascheinVM a) {
            return (a.Typ == AlphascheinTyp.Rechnungskontrolle || a.Typ == AlphascheinTyp.Service) && !a.Status.Freigegeben;
        }

        /// <summary>
        /// The source is either the active header or the single distinct header of the selected
        /// positions. For positions, some and matchSome are the sums of Expected_Wert and
        /// Matches_Wert and prefill the first empty split slot. Example: Expected_Wert values of 10
        /// and 5 give ZielWert 15; if they sum to 0 and the Matches_Wert values sum to 12, ZielWert
        /// is 12.
        /// </summary>
        protected override async Task ExecuteBelegAufteilen(LieferscheinHerausloesenArt art) {
            try {
                AlphascheinVM quelle;
                decimal? some;
                some = null;
                decimal? matchSome;
                matchSome = null;
                if (ActivePosition is AlphascheinVM alphaschein) {
                    quelle = alphaschein;
                }else if (ActivePosition is IAlphascheinPositionVM) {
                    quelle = SelectedOrActivePositionen.Select((x) => ((IAlphascheinPositionVM) x).KopfFull).Distinct().Single();
                    some = SelectedOrActivePositionen.Select((x) => ((IAlphascheinPositionVM) x).Expected_Wert).Sum();
                    matchSome = SelectedOrActivePositionen.Select((x) => ((IAlphascheinPositionVM) x).Matches_Wert).Sum();
                } else {
                    return;
                }
                // The dialog gets a view model over the result of Poco.Copy() with HerausloesenArt
                // reset to None. Its Poco is also the key for the reload after confirmation.
                var quelleVM = new AlphascheinVM(quelle.Poco.Copy());
                quelleVM.HerausloesenArt = LieferscheinHerausloesenArt.None;
                // Keeps only the existing splits whose HerausloesenArt flags overlap art under a
                // bitwise AND.
                var splits = _alphascheinService.GetSplitLieferscheineFor(quelleVM.Poco).Where(s => (s.HerausloesenArt & art) != 0).ToList();

                var liste = new ObservableCollection<HerausloesenLieferscheinVM>();
                // There are always four slots. Existing splits fill the slots from the front, and
                // only the first four are used. Any remaining slots get an empty poco of kind art.
                // Only slot 0 can receive a ZielWert, and only when no split exists. Example: with
                // one existing split, slots 1 to 3 are empty and none of them is prefilled.
                for (var i = 0; i < 4; ++i) {
                    if (splits.Count >= (i + 1)) {
                        var split = splits[i];
                        liste.Add(new HerausloesenLieferscheinVM(quelleVM, new AlphascheinVM(split)));
                    } else {
                        var vm = new HerausloesenLieferscheinVM(quelleVM, new AlphascheinVM(new AlphascheinPoco() {HerausloesenArt = art}));
                        if (i == 0 ) {
                            if (some.HasValue && some.Value != 0) {
                                vm.ZielWert = some.Value;
                            } else if (matchSome.HasValue) {
                                vm.ZielWert = matchSome.Value;
                            }
                        }
                        liste.Add(vm);
                    }
                }

                // The header becomes the active position before the dialog opens, even when
                // positions were selected.
                ActivePosition = quelle;
                var result = await BelegAufteilenViewRequest.Raise(new BelegAufteilenNotification(quelleVM, liste, _loginService.LoggedInUser, art));
                if (result.Confirmed) {
                    await LoadPositionenReloadByPK(new[] {quelleVM.Poco});
                    EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
                    EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Publish(null);
                }
            } catch (Exception e) {
                await this.HandleUserFriendlyErrorException(new UserFriendlyErrorException("Es ist ein unerwarteter Fehler aufgetreten.", true, e, LogLevel.Error, LogLevel.Error));
            }
        }

        /// <summary>
        /// Offered only for an active position whose Code contains the letter "I".
        /// </summary>
        private bool CanExecuteAvpKalkulation() {
            if (ActivePosition is AlphascheinPositionVM pos) {
                if (pos.Code != null && pos.Code.Contains("I")) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// All the current values are passed to the dialog. On confirmation, only AVP, UStAusland,
        /// UStInland and ImportService are written back. The position is then saved through the
        /// service and the data reloaded.
        /// </summary>
        private async Task ExecuteAvpKalkulation() {
            if (ActivePosition is AlphascheinPositionVM pos) {
                
                var result = await AvpKalkulationViewRequest.Raise( new AvpKalkulationNotification() {
                    Menge = pos.Menge,
                    Avp = pos.AVP,
                    AvpAusland = pos.AVPAusland,
                    Zuschlaege = pos.Zuschlaege,
                    ImportService = pos.ImportService,
                    UstAusland = pos.UStAusland,
                    UStInland =  pos.UStInland
                });

                if (result.Confirmed) {
                    pos.AVP = result.AvpInland;
                    pos.UStAusland = result.UstAusland;
                    pos.UStInland = result.UStInland;
                    pos.ImportService = result.ImportService;

                    _alphascheinService.UpdateAlphascheinPosition(pos.Poco);
                    
                    await ReloadData();
                }
            }
        }
        /// <summary>
        /// startBeleg takes precedence over ActivePosition. A position resolves to its header's
        /// Poco, while a header uses its own Poco.
        /// </summary>
        protected override void StarteBelegkette(int? changeToTab = null, object startBeleg = null, bool selectVorgaenger = false,
            bool selectErledigt = false) {
            if ((startBeleg ?? ActivePosition) is AlphascheinPositionVM pos) {
                StarteBelegkette(pos.KopfFull.Poco, changeToTab);
            } else if((startBeleg ?? ActivePosition) is AlphascheinVM alpha) {
                StarteBelegkette(alpha.Poco, changeToTab);
            }
        }

        /// <summary>
        /// PrepareNewLoadOperation runs before the start call, which receives LoadDataCt. Errors
        /// from AllFinished are logged through FireAndLogException rather than awaited, and info is
        /// then published for listeners.
        /// </summary>
        private async void StarteBelegkette(AlphascheinPoco alphaschein, int? changeToTab) {
            PrepareNewLoadOperation();
            var info = _belegketteService.StartBelegkette(false, alphaschein, searchText: null, changeToTab: changeToTab, ct: LoadDataCt);
            info.AllFinished.FireAndLogException(_logger);
            EventAggregator.GetEvent<BelegketteStartEvent>().Publish(info);
        }

        /// <summary>
        /// Reloads all positions under the cancellation token carried in info.
        /// </summary>
        protected override async Task ReloadStartBelegkette(BelegketteInfo info) {
            await LoadPositionenComplete(info.CancellationToken);
        }

        /// <summary>
        /// Requires a header with a nonzero Id; for a position, the Id of its Kopf is checked.
        /// </summary>
        protected override bool CanExecuteStarteBelegkette() {
            if(IsSammelfreigabeActive) return false;
            if (ActivePosition is AlphascheinPositionVM pos) {
                return pos.Kopf.Id != 0;
            } else if (ActivePosition is AlphascheinVM alpha) {
                return alpha.Id != 0;
            } else return false;
        }

        /// <summary>
        /// Adds IsNavigationEnabled to the base class check.
        /// </summary>
        protected override bool CanExecuteSammelfreigabe() {
            return IsNavigationEnabled && base.CanExecuteSammelfreigabe();
        }

        /// <summary>
        /// The flag is reset first and then set if any open document of RekoLieferant has a
        /// Belegdatum at or before the current time minus 90 days, so a date exactly 90 days old
        /// counts. The message appears only once, guarded by WasOldBelegeMsgBoxShowed.
        /// </summary>
        private void CheckStateRechnungskontrolle() {
            IsRechnungskontrolleExpired = false;

            var offen = _alphascheinService.FindOffene(RekoLieferant, null, false);
            if (offen.Any()) {
                foreach (var alphaschein in offen) {
                    if (alphaschein.Belegdatum <= DateTime.Now.Subtract(new TimeSpan(90, 0, 0, 0))) {
                        IsRechnungskontrolleExpired = true;
                    }
                }
            }

            if (IsRechnungskontrolleExpired && !WasOldBelegeMsgBoxShowed) {
                WasOldBelegeMsgBoxShowed = true;
                this.ShowMessageBox("Es gibt offene Belege die älter als drei Monate sind.\n\nWenn Sie die Rechnungskontrolle neu starten wollen, wenden Sie\nsich bitte an Ihre Bridalin-Kundenbetreuer*in.");
            }
        }

        /// <summary>
        /// A new header is always of type Service, dated today and tied to the current
        /// RekoLieferant. The callback publishes AlphascheinUpdateEvent once the base creation flow
        /// finishes.
        /// </summary>
        protected override async Task ExecuteCreateBeleg(object document) {
            var newKopf = new AlphascheinVM(new AlphascheinPoco() {Typ = AlphascheinTyp.Service, Belegdatum = DateTime.Today, RekoLieferant = RekoLieferant});
            await ExecuteCreateBeleg(newKopf, ArchiveNodeTyp.Service, ArchiveTreeModel, document, () => { EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();});
        }

        /// <summary>
        /// Works only on an active header. Editing is refused with a message if the header is
        /// released or if the service reports released follow-up documents. The first tuple element
        /// is ignored.
        /// </summary>
        protected override async Task ExecuteModifyBeleg() {
            if (!(ActivePosition is AlphascheinVM alphaschein)) {
                return;
            }

            if (alphaschein.Freigegeben) {
                await this.ShowMessageBox(
                    "Das Bearbeiten des Beleges ist nicht möglich, da dieser bereits freigegeben ist." +
                    "\nUm den Beleg bearbeiten zu können, muss die Freigabe aufgehoben werden.",
                    MessageType.Error,
                    "Obleza Digital",
                    MessageBoxButton.ButtonsOK
                );
                return;
            }

            var (_, sdls, rnns, tsls) = _alphascheinService.FindZusammenhaengendeBelegeFreigabeAufheben(new[] {alphaschein.Poco}.ToList(), false);

            if (tsls.Any() || sdls.Any() || rnns.Any()) {
                await this.ShowMessageBox(
                    "Das Bearbeiten des Beleges ist nicht möglich, da es freigegebene Folgebelege gibt." +
                    "\nUm den Beleg bearbeiten zu können, muss die Freigabe des aktuellen Belegs und der Folgebelege aufgehoben werden.",
                    MessageType.Error,
                    "Obleza Digital",
                    MessageBoxButton.ButtonsOK
                );
                return;
            }

            // The Beleg receives the result of Poco.Copy() for its Alphaschein. Its ArchiveNode is
            // replaced by the matching instance from ArchiveTreeModel.AllNodes, and a missing node
            // is logged before the user is told.
            var beleg = _belegService.GetBelegForLieferschein(alphaschein.Poco);
            beleg.Alphaschein = alphaschein.Poco.Copy();
            if (!ArchiveTreeModel.AllNodes.TryGetValue(beleg.ArchiveNode, out var archiveNode)) {
                _logger.LogError("Archivbaumknoten {KnotenId} für Beleg {BelegId} konnte im Modell nicht gefunden werden!", beleg.ArchiveNode.Id, beleg.Id);
                await this.ShowMessageBox("Das Bearbeiten des Beleges ist derzeit nicht möglich. Versuchen Sie es nach einem Programmneustart nochmal.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                    MessageType.Error,
                    "Obleza Digital",
                    MessageBoxButton.ButtonsOK
                );
                return;
            }
            beleg.ArchiveNode = archiveNode;
            // Base data is editable only for Service headers, and the type may change only when
            // the header would also be deletable.
            var notification = new BelegNotification() {
                Beleg = beleg, 
                CanEditBaseData = alphaschein.Typ == AlphascheinTyp.Service,
                CanChangeType = CanExecuteDeleteBeleg(alphaschein)
            };
            var result = await BelegErstellenViewRequest.Raise(notification);
            // If the result's node or that node's parent differs from the current RekoTab or
            // RekoLieferant, the view jumps to the result. Otherwise it reloads in place and
            // forces the documents to reload when they changed.
            if (result.Confirmed || result.DocumentsChanged) {
                if (!RegionContext.RekoTab.Poco.EqualsKey(result.Beleg.ArchiveNode) || !RegionContext.RekoLieferant.Poco.EqualsKey(result.Beleg.ArchiveNode.Parent)) {
                    JumpToResultBeleg(result);
                } else {
                    if (result.DocumentsChanged) ForceLoadDocuments = true;
                    await LoadPositionenReloadByPK(new[] {alphaschein.Poco});
                    EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
                }
            }
        }

        protected override bool CanExecuteModifyBeleg() {
            return ActivePosition is AlphascheinVM a && CanExecuteModifyBeleg(a);
        }

        /// <summary>
        /// The header must be of type Service or Rechnungskontrolle and not released. It must also
        /// either not be split from another header, or have been split with HerausloesenArt
        /// Manuell.
        /// </summary>
        private bool CanExecuteModifyBeleg(AlphascheinVM a) {
            if (
                (a.Typ == AlphascheinTyp.Service || a.Typ == AlphascheinTyp.Rechnungskontrolle) &&
                !a.Status.Freigegeben &&
                (a.HerausgeloestVon == null || a.HerausloesenArt == LieferscheinHerausloesenArt.Manuell)) {
                return true;
            }

            return false;
        }

        protected override bool CanExecuteDeleteBeleg() {
            return ActivePosition is AlphascheinVM a && CanExecuteDeleteBeleg(a);
        }

        /// <summary>
        /// Deletion additionally requires type Service, HerausloesenArt None and no manual evidence
        /// position. The check ?.Any(...) != true treats a null position list as having none.
        /// </summary>
        private bool CanExecuteDeleteBeleg(AlphascheinVM a) {
            return a != null &&
                   a.Typ == AlphascheinTyp.Service &&
                   CanExecuteModifyBeleg(a) &&
                   a.HerausloesenArt == LieferscheinHerausloesenArt.None &&
                   a.AlphascheinPositionen?.Any(p => p.IstManuelleEvidenzPosition) != true;
        }
    }
}
