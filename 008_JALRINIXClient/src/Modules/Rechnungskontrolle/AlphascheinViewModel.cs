using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Commands;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Client.Services;
using JALRINIX.Client.App_.Events;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Unity;
using Unity.Resolution;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.CloseStrategies;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        private readonly ILogger _logger;
        private readonly IAlphascheinService _alphascheinService;
        private readonly IEvidenzService _evidenzService;
        private readonly IDocumentHelperService _dokumentHelperService;
        private readonly ILoginService _loginService;
        private readonly IEvidenzMailService _evidenzMailService;
        private readonly IBelegService _belegService;
        private readonly IBelegketteService _belegketteService;
        private readonly IWareneingangService _wareneingangService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IRechnungService _rechnungService;

        public DialogInteractionRequest<WareneingangVerschiebenNotification> WareneingangVerschiebenViewRequest { get; private set; }

        public DialogInteractionRequest<AvpKalkulationNotification> AvpKalkulationViewRequest { get; private set; }

        public ICommand AvpKalkulationCommand { get; }

        private TaskCompletionSource<object> tcsDialog;

        private ImmutableList<EvidenzMatchPoco> _filteredOutPocos = ImmutableList<EvidenzMatchPoco>.Empty;
        private ImmutableList<EvidenzMatchPoco> _filteredInPocos = ImmutableList<EvidenzMatchPoco>.Empty;

        private EvidenzPoco _ausloesendeEvidenz;
        private List<AlphascheinVM> _positionenCached;
        private bool _isWareneingangVerschiebenZuLieferantActive;
        private bool _isWareneingangVerschiebenActive;
        private bool _isWareneingangVerschiebenDragging;
        private bool _isRechnungskontrolleExpired;

        public bool IsWareneingangVerschiebenZuLieferantActive
        {
            get => _isWareneingangVerschiebenZuLieferantActive;
            set => SetProperty(ref _isWareneingangVerschiebenZuLieferantActive, value);
        }

        public bool IsWareneingangVerschiebenActive
        {
            get => _isWareneingangVerschiebenActive;
            set => SetProperty(ref _isWareneingangVerschiebenActive, value);
        }

        public bool IsWareneingangVerschiebenDragging
        {
            get => _isWareneingangVerschiebenDragging;
            set => SetProperty(ref _isWareneingangVerschiebenDragging, value);
        }

        public bool IsRechnungskontrolleExpired
        {
            get => _isRechnungskontrolleExpired;
            set => SetProperty(ref _isRechnungskontrolleExpired, value);
        }

        public bool WasOldBelegeMsgBoxShowed { get; set; }

        public AlphascheinViewModel(
            IAlphascheinService alphascheinService,
            ILoginService loginService,
            ILogger logger,
            IEvidenzService evidenzService,
            IEvidenzMailService evidenzMailService,
            IUnityContainer container,
            IEinstellungenService einstellungenService,
            IBelegService belegService,
            IBelegketteService belegketteService,
            IWareneingangService wareneingangService,
            ITageslieferscheinService tageslieferscheinService,
            IRechnungService rechnungService) : base(einstellungenService)
        {
            _logger = logger;
            _alphascheinService = alphascheinService;
            _evidenzService = evidenzService;
            _loginService = loginService;
            _evidenzMailService = evidenzMailService;
            _dokumentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.DokumentServer));
            _belegService = belegService;
            _belegketteService = belegketteService;
            _wareneingangService = wareneingangService;
            _tageslieferscheinService = tageslieferscheinService;
            _rechnungService = rechnungService;

            WareneingangVerschiebenViewRequest = new DialogInteractionRequest<WareneingangVerschiebenNotification>(new CloseViewStrategy());

            ToggleSammelfreigabeModusCommand.ObservesProperty(() => IsNavigationEnabled);

            AvpKalkulationCommand = new AsyncDelegateCommand(() => ExecuteAvpKalkulation(), () => CanExecuteAvpKalkulation())
                .ObservesProperty(() => ActivePosition)
                .ObservesProperty(() => IsDialog)
                .ObservesProperty(() => IsLoadingPositionen)
                .ObservesProperty(() => IsNavigationEnabled);

            AvpKalkulationViewRequest = new DialogInteractionRequest<AvpKalkulationNotification>(new CloseViewStrategy());

            PropertyChanged += RaiseDependentPropertyChanged;

            ShowDokumentExport = true;
            ShowBelegBearbeitung = true;
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            // An invisible region loads nothing. The loading flag is cleared so that no spinner
            // stays on screen.
            if (RegionContext.IsVisible == false)
            {
                IsLoadingPositionen = false;
                return;
            }

            base.OnLoadContent(initialLoad);

            Positionen = new System.Collections.ObjectModel.ObservableCollection<AlphascheinVM>();

            IsLoadingPositionen = true;

            string verfuegbarkeit = EinstellungenService.GetEinstellungen().Channel;

            // The remaining-time check for the checking module only runs outside the Dev, Test and
            // Praes channels.
            if (verfuegbarkeit != "Dev" &&
                verfuegbarkeit != "Test" &&
                verfuegbarkeit != "Praes")
            {
                CheckStateRechnungskontrolle();
            }

            EventAggregator.GetEvent<ReloadSpecificEvent>().Subscribe(ReloadSpecific);
            EventAggregator.GetEvent<EvidenzUpdateEvent>().Subscribe(ReloadDataAsyncFire);
            EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Subscribe(SelectedPositionChanged);

            // Turns this view into a picker dialog. The current list is cached in
            // _positionenCached so that CloseDialogCommand can restore it exactly. tcsDialog stays
            // non-null for as long as the dialog is open, and ExecuteConfirm, ExecuteCancel and
            // ExecuteCreateEvidenz check it for that reason.
#if ALPHASCHEIN_DIALOG_OLD // repeat: AlphascheinViewModel.AsyncOperations.cs holds the newer CreateDialogAsync
            RegionContext.ShowAsDialogCommand = new AsyncDelegateCommand<object>(async (arg) =>
            {
                IsDataGridFocused = false;
                IsDialog = true;

                tcsDialog = new TaskCompletionSource<object>();

                _positionenCached = Positionen.ToList();
                // If arg is not an ImmutableList of EvidenzMatchPoco, the as cast yields null, and
                // the Any call in the projection below would then throw.
                _filteredOutPocos = arg as ImmutableList<EvidenzMatchPoco>;
                _filteredInPocos = ImmutableList<EvidenzMatchPoco>.Empty;
                _ausloesendeEvidenz = null;

                var evidenzen = (await _evidenzService.GetOpenByUserAsync(_loginService.UserId)).ToList();

                // Sort order is newest date first, then the larger absolute amount (a null amount
                // counts as 0, so -80 comes before 50), then StatusInfo ascending, ignoring case.
                evidenzen.Sort((x, y) =>
                {
                    // Primary Kriterium: Datum
                    int compareDatum = DateTime.Compare(y.Datum, x.Datum);
                    if (compareDatum != 0)
                        return compareDatum;

                    // Sekundär Kriterium: Betrag
                    int compareBetrag = decimal.Compare(Math.Abs(y.Betrag??0), Math.Abs(x.Betrag??0));
                    if (compareBetrag != 0)
                        return compareBetrag;

                    // Weitere Sekundär Kriterium: Kontonummer
                    int compareKontonummer = String.Compare(x.StatusInfo, y.StatusInfo, StringComparison.OrdinalIgnoreCase);
                    if (compareKontonummer != 0)
                        return compareKontonummer;

                    return 0;
                });

                Dokumente.Clear();
                // A row is flagged ToFilterOut when its Id matches the ErpRechnung Id of one of
                // the passed-in matches.
                Positionen = new System.Collections.ObjectModel.ObservableCollection<AlphascheinVM>(evidenzen.Select(x => new AlphascheinVM { Evidenz = x, ToFilterOut = _filteredOutPocos.Any(y => y.ErpRechnung?.Id == x.Id), ToFilterIn = false, Container = Container }));
                SelectedPositionen = new object[0];
                LoadDokumente();
            }, (object obj) => true);
#else
            RegionContext.ShowAsDialogCommand = new AsyncDelegateCommand<object>(CreateDialogAsync, (object obj) => true);
#endif

            RegionContext.CloseDialogCommand = new DelegateCommand(() =>
            {
                _filteredOutPocos = ImmutableList<EvidenzMatchPoco>.Empty;
                _filteredInPocos = ImmutableList<EvidenzMatchPoco>.Empty;
                _ausloesendeEvidenz = null;
                IsDataGridFocused = false;
                IsDialog = false;
                tcsDialog = null;
                // Restores the list cached when the dialog was opened. If the dialog was never
                // opened, _positionenCached is null here.
                Positionen = new System.Collections.ObjectModel.ObservableCollection<AlphascheinVM>(_positionenCached);
                _positionenCached = null;
            });

            PropertyChanged += AlphascheinViewModel_PropertyChanged;
        }

        private void AlphascheinViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ActivePosition))
            using (new ExecuteAroundLifetime(() => { IsSelectedPositionenChanging++; }, () => { IsSelectedPositionenChanging--; }))
            {
                if (ActivePosition is AlphascheinPositionVM pos)
                {
                    EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Publish(pos);
                }
                else
                {
                    EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Publish(null);
                }
            }
        }

        private void SelectedPositionChanged(AlphascheinPositionVM pos)
        {
            // Skips the update while the selection is being changed elsewhere, so this handler
            // does not feed back into the event it republishes itself.
            if (IsSelectedPositionenChanging > 0)
            {
                return;
            }
            if (Positionen == null)
            {
                return;
            }
            // Looks up the matching item across all heads by key instead of by reference, because
            // the published instance may come from another view.
            var active = Positionen.SelectMany(p => p.AlphascheinPositionen).FirstOrDefault(p => p.IsEqualKey(pos));
            if (active != null)
            {
                SelectedPositionen = new object[] { active };
                // ActivePosition is set to null first so that setting the same item again still
                // raises a change notification.
                ActivePosition = null;
                ActivePosition = active;
            }
            else
            {
                SelectedPositionen = new object[0];
                ActivePosition = null;
            }
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            EventAggregator.GetEvent<ReloadSpecificEvent>().Unsubscribe(ReloadSpecific);
            EventAggregator.GetEvent<EvidenzUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
            EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Unsubscribe(SelectedPositionChanged);
            PropertyChanged -= AlphascheinViewModel_PropertyChanged;
        }

        protected override void HandleDokumenteCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ActivePosition != null)
            {
                if (ActivePosition is AlphascheinVM alph)
                {
                    // Documents added or removed always count toward the head, even when an item
                    // row is the one that is active.
                    alph.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, alph.Poco);
                }
                else if (ActivePosition is AlphascheinPositionVM pos)
                {
                    pos.KopfFull.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, pos.KopfFull.Poco);
                }
            }
        }

        protected override void LoadDokumente()
        {
            switch (ActivePosition)
            {
                case AlphascheinVM kopf:
                    LoadDokumente(kopf);
                    break;

                case IAlphascheinPositionVM pos:
                    LoadDokumente(pos.KopfFull);
                    break;

                case null:
                    LoadDokumente(null);
                    break;

                default:
                    LoadDokumente(null);
                    break;
            }
        }

        private void LoadDokumente(AlphascheinVM kopf)
        {
            // Only physical and manual notes carry their own documents. Every other type, as well
            // as no selection at all, shows the "no documents possible" state instead.
            if (kopf != null && (kopf.Typ == AlphascheinTyp.Physisch || kopf.Typ == AlphascheinTyp.Manual))
            {
                DokumenteEnabled = true;
                DokumenteDisabledText = string.Empty;
                _dokumentHelperService.LoadDokumente(Dokumente, kopf.Poco);
            }
            else
            {
                LoadDocumentsNoDocumentPossible(_dokumentHelperService, kopf == null);
            }
        }

        protected override (bool, int?) GetActiveKopfId()
        {
            int? kopfId = null;
            if (ActivePosition is IAlphascheinPositionVM alphPos)
            {
                kopfId = alphPos.Kopf?.Id;
            }
            // A head check follows the item check, so when a head is active its Id is the one that
            // is returned. The true flag is always returned.
            if (ActivePosition is AlphascheinVM alphKopf)
            {
                kopfId = alphKopf.Id;
            }
            return (true, kopfId);
        }

        protected override bool ShowBemerkungCanExec()
        {
            if (ActivePosition is AlphascheinVM alph)
            {
                return alph.Status.CanViewOrEditBemerkung;
            }
            else if(ActivePosition is AlphascheinPositionVM pos)
            {
                return pos.Status.CanViewOrEditBemerkung;
            }
            return false;
        }

        protected override async Task ShowBemerkungExecute()
        {
            if (ActivePosition is AlphascheinPositionVM position)
            {
                var result = await BemerkungViewRequest.Raise(new BemerkungNotification { Bemerkung = position.FreigabeBemerkung, Systembemerkung = position.Systembemerkung, IsReadonly = false });
                if (result.Confirmed)
                {
                    position.Poco.FreigabeBemerkung = result.Bemerkung;
                    try
                    {
                        _alphascheinService.UpdateBemerkung(position.Poco);
                    }
                    catch (UserFriendlyErrorException ex)
                    {
                        await this.HandleUserFriendlyErrorException(ex);
                    }
                    // The data is reloaded even when saving failed, so the grid goes back to the
                    // values stored on the server.
                    await LoadPositionenReloadByPK(position.Kopf.Poco);
                }
            }
            else if (ActivePosition is AlphascheinVM alphKopf)
            {
                var result = await BemerkungViewRequest.Raise(new BemerkungNotification { Bemerkung = alphKopf.FreigabeBemerkung, Systembemerkung = alphKopf.Systembemerkung, IsReadonly = false });
                if (result.Confirmed)
                {
                    alphKopf.Poco.FreigabeBemerkung = result.Bemerkung;
                    try
                    {
                        _alphascheinService.UpdateBemerkung(alphKopf.Poco);
                    }
                    catch (UserFriendlyErrorException ex)
                    {
                        await this.HandleUserFriendlyErrorException(ex);
                    }
                    await LoadPositionenReloadByPK(alphKopf.Poco);
                }
            }
            EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();

            IsDataGridFocused = true;
        }

#if ALPHASCHEIN_EVIDENZ_OLD // repeat: AlphascheinViewModel.Evidenz.cs holds the newer CreateEvidenz and EvidenzStreichen
        protected override async Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            try
            {
                var vm = freigabeVM ?? ActivePosition;
                if (vm is AlphascheinPositionVM pos && !pos.Freigegeben && pos.Status.CanViewOrEditEvidenzen && !pos.IstManuelleEvidenzPosition)
                {
                    var result = await _alphascheinService.CreateEvidenzAsync(pos.KopfFull.Poco.Id, pos.Poco.Id, _loginService.UserId);
                    await LoadPositionenReloadByPK(pos.Poco);

                    // nach hinzufügen der evidenz posts und zugoriderung erneut positionen prüfen
                    var reloaded = await _alphascheinService.CheckZuschlagForPositionAsync(pos.Poco.Id, _loginService.UserId);
                    await LoadPositionenReloadByPK(reloaded);
                }
                else if (vm is AlphascheinVM kopf && !kopf.Freigegeben && (kopf.Typ == AlphascheinTyp.Physisch || kopf.Status.IstManuell) && kopf.Status.CanViewOrEditEvidenzen)
                {
                    // Creating evidence from a head closes any open picker dialog first, with a
                    // null result.
                    if (tcsDialog != null)
                    {
                        RegionContext.DialogResult = null;
                        tcsDialog.SetResult(null);
                    }
                    var ausgelesen = SelectedMenge.Select(x =>
                     {
                         // Deep copies are made so that setting Kopf does not change the pocos of
                         // the selected rows.
                         var p = QUAVABEX.DataModel.CopyableTrait.CopyDeep(x.Poco);
                         p.Kopf = kopf.Poco;
                         return p;
                     }).ToList();

                    // A background reload is needed when stored items were read out, or when
                    // nothing was read out for a head that is already stored (Id > 0).
                    bool shouldReloadAlphascheinInBackground = ausgelesen.Any(a => a.Id > 0) || (ausgelesen.Count == 0 && kopf.Poco.Id > 0);
                    BelegAusgelesen<AlphascheinPoco> ausgelesenerAlphKopf = new BelegAusgelesen<AlphascheinPoco>(ausgelesen, null, 0, kopf.Typ, kopf.Poco.Id);

                    var result = _belegService.LieferscheinWareneingangToAlphaschein(ausgelesenerAlphKopf);

                    foreach(var kvp in result.UpdatedEvidenzen)
                    {
                        EventAggregator.GetEvent<EvidenzUpdateEvent>().Publish(kvp.Value);
                    }

                    await HandleLieferscheinaufraeumungsResult(result);

                    EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();

                    if (shouldReloadAlphascheinInBackground || result.MoovedAlphascheinPositionPocos.Any())
                    {
                        var posIds = result.MoovedAlphascheinPositionPocos.Select(x => x.Id).ToList();
#pragma warning disable CS4014 // Dieser Aufruf wird nicht abgewartet. Die Ausführung der aktuellen Methode wird fortgesetzt, bevor der Aufruf abgeschlossen ist.
                        // Runs without being awaited. The matches of the updated notes are
                        // published again and surcharges are checked for every item that was
                        // moved. ReloadData then runs on the UI thread, because the continuation
                        // runs on a pool thread and also runs after a fault.
                        Task.Run(() =>
                        {
                            foreach (var ai in result.UpdatedAlphascheinIds)
                            {
                                var positions = _evidenzService.SearchEvidenzMatches(null, null, new[] { new EvidenzMatchPoco() { IsZugeordneterBeleg = true, ZugeordneterBelegAlphId = ai } }, _loginService.UserId);
                                foreach (var m in positions.SelectMany(m => m.Poco.AllMatchesRecursive))
                                {
                                    EventAggregator.GetEvent<EvidenzUpdateEvent>().Publish(m);
                                }
                            }
                            foreach (var positionId in posIds)
                            {
                                _alphascheinService.CheckZuschlagForPositionAsync(positionId, _loginService.UserId).Wait();
                            }
                        }).ContinueWith(t => { App.Current.Dispatcher.Invoke(() => { ReloadData(); }); });
#pragma warning restore CS4014 // Dieser Aufruf wird nicht abgewartet. Die Ausführung der aktuellen Methode wird fortgesetzt, bevor der Aufruf abgeschlossen ist.
                    }
                }
            }
            catch (UserFriendlyErrorException ex)
            {
                await this.HandleUserFriendlyErrorException(ex);
            }
        }

        protected override async Task ExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM)
        {
            try
            {
                var vm = freigabeVM ?? ActivePosition;
                if (vm is AlphascheinPositionVM pos && !pos.Freigegeben && pos.Status.CanViewOrEditEvidenzen && !pos.IstManuelleEvidenzPosition)
                {
                    await StreicheEvidenzen(pos.KopfFull.Poco.Id, pos.Poco.Id);
                }
                // This is not an else branch, but an item and a head cannot both match here, so at
                // most one strike-out runs.
                if (vm is AlphascheinVM kopf && !kopf.Freigegeben && (kopf.Typ == AlphascheinTyp.Physisch || kopf.Status.IstManuell) && kopf.Status.CanViewOrEditEvidenzen)
                {
                    await StreicheEvidenzen(kopf.Poco.Id, null);
                }
            }
            catch (UserFriendlyErrorException ex)
            {
                await this.HandleUserFriendlyErrorException(ex);
            }
        }
#else
        protected override Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM) => CreateEvidenz(freigabeVM);

        protected override Task ExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM) => EvidenzStreichen(freigabeVM);
#endif

        protected override async Task ExecuteCancel()
        {
            await base.ExecuteCancel();
            if (tcsDialog != null)
            {
                RegionContext.DialogResult = null;
                tcsDialog.SetResult(null);
            }
        }

        protected override async Task ExecuteConfirm()
        {
            await base.ExecuteConfirm();
            if (tcsDialog != null)
            {
                List<AlphascheinPositionPoco> ausgelesen = new List<AlphascheinPositionPoco>();

                foreach (AlphascheinVM x in SelectedOrActivePositionen.OfType<AlphascheinVM>().ToList())
                {
                    // A selected head is returned as a new manual evidence item that is excluded
                    // from matching, not as its stored items.
                    var mengen = new AlphascheinPositionPoco() { Kopf = x.Poco, IstManuelleEvidenzPosition = true, ExcludeFromMatching = true };
                    ausgelesen.Add(mengen);
                }

                foreach (var x in SelectedOrActivePositionen.OfType<AlphascheinPositionVM>().ToList())
                {
                    // Both the item and its head are deep copied, so later edits in the caller do
                    // not change this view's rows.
                    var mengen = QUAVABEX.DataModel.CopyableTrait.CopyDeep(x.Poco);
                    mengen.Kopf = QUAVABEX.DataModel.CopyableTrait.CopyDeep(x.KopfFull.Poco);
                    ausgelesen.Add(mengen);
                }

                RegionContext.DialogResult = ausgelesen;
                tcsDialog.SetResult(null);
            }
        }

        protected override bool CanExecuteConfirm()
        {
            // The base result is ignored. Confirming is only possible in dialog mode, and only
            // when every selected row could be struck out.
            base.CanExecuteConfirm();

            bool kannAbschluss = false;

            if (!IsDialog)
            {
                return false;
            }

            if (SelectedOrActivePositionen != null && SelectedOrActivePositionen.Any())
            {
                var liste = SelectedOrActivePositionen.Cast<IFreigabeVM>().Cast<IFreigabeVM>().ToList();
                if (liste.Any())
                {
                    kannAbschluss = liste.All((freigabeVM) => CanStreichen(freigabeVM));
                }
            }
            return kannAbschluss;
        }

        protected override bool CanExecuteCancel()
        {
            base.CanExecuteCancel();
            return IsDialog;
        }

        protected override bool CanExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            switch (freigabeVM ?? ActivePosition)
            {
                case AlphascheinPositionVM pos:
                    // An item that is already released stays editable while it still has evidence,
                    // whether done or open. A manual evidence item whose suggestions have already
                    // been worked on is excluded.
                    return pos.Status.CanViewOrEditEvidenzen && !pos.IstZuschlag && (!pos.Freigegeben || pos.HatErledigteEvidenzen || pos.HatUnerledigteEvidenzen) && !(pos.IstManuelleEvidenzPosition && pos.EvidenzVorschlaegeBearbeitet);

                case AlphascheinVM kopf:
                    return kopf.Status.IstManuell && !kopf.Status.Freigegeben && kopf.Status.CanViewOrEditEvidenzen;

                default:
                    return false;
            }
        }

        
        protected override bool CanExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM)
        {
            return CanStreichen(freigabeVM);
        }

        private bool CanStreichen(IFreigabeVM freigabeVM)
        {
            switch (freigabeVM ?? ActivePosition)
            {
                case AlphascheinPositionVM pos:
                    // Surcharge items, difference items and items of NL notes cannot be struck
                    // out. A zero quantity is only allowed for manual evidence items or NL items,
                    // and a manual evidence item only qualifies once its evidence suggestions have
                    // been worked on.
                    return !pos.IstZuschlag && !pos.IstDifferenz && pos.KopfFull.Typ != AlphascheinTyp.Nl && (pos.Menge != 0 || pos.IstManuelleEvidenzPosition || pos.Poco.IsNLPosition) && (!pos.IstManuelleEvidenzPosition || pos.EvidenzVorschlaegeBearbeitet);

                case AlphascheinVM kopf:
                    return kopf.Typ == AlphascheinTyp.Physisch && kopf.Status.Freigegeben == false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides whether the selection may be switched to targetStateFreigegeben. While bulk
        /// release mode is active this always returns true, before the selection is even looked at.
        /// </summary>
        private bool UpdateFreigabeCanExec(bool targetStateFreigegeben, object[] freigabeVMToCheckArray)
        {
            if (IsSammelfreigabeActive)
            {
                return true;
            }

            if (freigabeVMToCheckArray == null || freigabeVMToCheckArray.Length == 0)
            {
                return false;
            }

            // A mixed selection of heads and items is refused below, and a selection containing
            // neither type also yields false, so other selected objects never enable release on
            // their own.
            var toCheckAlphKopf = freigabeVMToCheckArray.Where(x => x is AlphascheinVM).Cast<AlphascheinVM>();
            var toCheckAlphPos = freigabeVMToCheckArray.Where(x => x is AlphascheinPositionVM).Cast<AlphascheinPositionVM>();

            if (toCheckAlphKopf.Any() && toCheckAlphPos.Any())
            {
                return false;
            }

            if (!toCheckAlphKopf.Any() && !toCheckAlphPos.Any())
            {
                return false;
            }

            // With only heads selected, one head that is not yet in the target state is enough.
            // Changing a head changes all its items with it.
            if (toCheckAlphKopf.Any())
            {
                // wir prüfen das wir den Status des Belegkopfs nur ändern dürfen alle positionen werden damit geändert
                return toCheckAlphKopf.Any(p => p.Freigegeben != targetStateFreigegeben);
            }

            // wir prüfen das wir den Status einer Position nicht ändern wenn auch andere Positionen aus anderen Belegköpfen oder Belegköpfe ausgewählt sind
            if (toCheckAlphPos.Select(p => p.Kopf.Poco).Distinct(AlphascheinPoco.KeyEqComparer).Skip(1).Any())
            {
                return false;
            }

            // Surcharge items and manual evidence items never count toward the release, so a
            // selection made only of these yields false.
            return toCheckAlphPos
                .Any(p => p.Freigegeben != targetStateFreigegeben && !p.IstZuschlag && !p.IstManuelleEvidenzPosition);
        }

        protected override bool FreigabeCanExec(IFreigabeVM freigabeVM)
        {
            // A null argument means the command acts on the whole selection, otherwise only on the
            // one given row. The target state here is always released.
            return UpdateFreigabeCanExec(true, freigabeVM == null ? SelectedOrActivePositionen : new[] { freigabeVM });
        }
    }
}
