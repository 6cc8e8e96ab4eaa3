/*
 * Drives a review list of Evidenz entries: rows are loaded from the evidence service on a
 * background task and shown with counts in the region context, and commands strike an entry, show
 * or undo a strike, edit or annotate an entry, create a free entry and start a Belegkette. Every
 * load runs through LoadPositionen, which reads the view state once, builds the rows off the UI
 * thread and then replaces Positionen; the ReloadData overloads and LoadPositionenComplete only
 * decide which rows it fetches. The same instance also works as a picker dialog.
 * ShowAsDialogCommand caches the grid state, narrows the list by the passed match lists and waits
 * on a TaskCompletionSource until confirm or cancel completes it, and CloseDialogCommand restores
 * the cached state. Server update events trigger reloads, except while a strike dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using QUAVABEX.Logging;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using Obleza.DB;
using JALRINIX.Client.Modules.Filter;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Unity;
using Unity.Resolution;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Client.Services;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Both generic arguments are EvidenzVM, so the active row also serves as the header for
    /// documents and for GetActiveKopfId.
    /// </summary>
    public class EvidenzReviewViewModel : RechnungskontrolleBaseViewModel<EvidenzVM, EvidenzVM>
    {
        // Services
        private readonly IEvidenzService _evidenzService;
        private readonly ILogger _logger;
        /// <summary>
        /// Used after a create or edit dialog is confirmed, to open a mail for the result.
        /// </summary>
        private readonly IEvidenzMailService _evidenzMailService;
        /// <summary>
        /// Resolved per instance with the Evidenz assignment type; it loads the documents of the
        /// active row and reports added documents.
        /// </summary>
        private readonly IDocumentHelperService _dokumentHelperService;
        private readonly ILoginService _loginService;
        /// <summary>
        /// Used only to start a Belegkette from an Evidenz row.
        /// </summary>
        private readonly IBelegketteService _belegketteService;

        // Dialog Handling
        private TaskCompletionSource<object> tcsDialog = null;

        /// <summary>
        /// Die im ShowDialog nicht angezeigten Evidenzen
        /// </summary>
        private ImmutableList<EvidenzMatchPoco> _filteredOutPocos = ImmutableList<EvidenzMatchPoco>.Empty;

        /// <summary>
        /// Die im ShowDialog angezeigten Evidenzen
        /// </summary>
        private ImmutableList<EvidenzMatchPoco> _filteredInPocos = ImmutableList<EvidenzMatchPoco>.Empty;   

        /// <summary>
        /// Die evidenz auf Basis welcher die ShowDialog Inhalte bestimmt wird (falls diese nicht in der FilteredInList oder FilteredOutList ist)
        /// </summary>
        private EvidenzPoco _ausloesendeEvidenz;

        /// <summary>
        /// Eine Kopie der Posiitonen
        /// </summary>
        private List<EvidenzVM> _positionenCached;

        /// <summary>
        /// Kopie der aktiven Position 
        /// </summary>
        private EvidenzVM _activePositionCached;

        /// <summary>
        /// Snapshot of SelectedOrActivePositionen taken when the dialog opens and written back to
        /// SelectedPositionen on close; null means the close sets no selection.
        /// </summary>
        private List<object> _selectedPositionsCached;

        #region Commands

        #region EvidenzStreichen

        public ICommand EvidenzStreichenCommand { get; private set; }

        public ICommand EvidenzStreichenForPosCommand { get; private set; }

        public ICommand EvidenzStreichenInfoCommand { get; private set; }

        public ICommand EvidenzStreichenInfoForPosCommand { get; private set; }

        public ICommand EvidenzStreichenAufhebenCommand { get; private set; }

        private EvidenzStreichenNotification _currentStreichenNotification;

        /// <summary>
        /// Replaced by a new notification for each strike or info dialog, so the bound panel always
        /// starts from a fresh deep copy of the row.
        /// </summary>
        public EvidenzStreichenNotification CurrentStreichenNotification
        {
            get { return _currentStreichenNotification; }
            set { SetProperty(ref _currentStreichenNotification, value); }
        }

        #endregion

        #region Edit

        public ICommand BearbeitenCommand { get; private set; }

        /// <summary>
        /// When the active row is not editable, the command opens only the remark dialog, so the
        /// caption changes to match; RaiseDependentPropertyChanged refreshes it whenever
        /// ActivePosition changes.
        /// </summary>
        public string BearbeitenCommandText => !CanEdit ? "Bemerkung" : "Bearbeiten";

        #endregion   

        #region Disable Filter

        public ICommand DisableFilterCommand { get; private set; }

        public ICommand NeuCommand { get; private set; }

        public ICommand LoeschenCommand { get; private set; }

        #region CanExecute Bools

        /// <summary>
        /// False without an active row, otherwise the row status decides. ExecuteBearbeiten reads
        /// it before and after refreshing the row to detect a strike made in the meantime.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                if (ActivePosition == null)
                    return false;
                return ActivePosition.Status.CanViewOrEditEvidenz;
            }
        }
        #endregion
        #endregion

        #endregion

        #region DialogInteractionRequest

        public DialogInteractionRequest<BemerkungNotification> BemerkungViewRequest { get; private set; }
        public DialogInteractionRequest<EvidenzStreichenNotification> EvidenzStreichenViewRequest { get; private set; }

        public DialogInteractionRequest<EvidenzNotification> CreateEvidenzViewRequest { get; private set; }

        #endregion

        public EvidenzReviewViewModel(IEvidenzService evidenzService, ITransactionManagerSingleDS txManager, ILogger logger, IEvidenzMailService evidenzMailService, IUnityContainer container, IEinstellungenService einstellungenService, ILoginService loginService, IBelegketteService belegketteService)
            : base(einstellungenService)
        {
            _evidenzService = evidenzService;
            _logger = logger;
            _evidenzMailService = evidenzMailService;
            // The parameter override makes the container build a helper for the Evidenz assignment
            // type rather than the default one.
            _dokumentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Evidenz));
            _loginService = loginService;
            _belegketteService = belegketteService;

            // Needed because BearbeitenCommandText is computed and raises no change notification
            // of its own.
            PropertyChanged += RaiseDependentPropertyChanged;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Each command observes ActivePosition, so CanExecute is queried again when the
            // selection moves. The parameterless variants pass null, which the handlers and checks
            // resolve to the active row.
            BearbeitenCommand = new AsyncDelegateCommand(ExecuteBearbeiten, CanExecuteBearbeiten).ObservesProperty(() => ActivePosition);

            EvidenzStreichenCommand = new AsyncDelegateCommand(() => ExecuteShowEvidenzStreichen(null), () => CanExecuteShowEvidenzStreichen(null)).ObservesProperty(() => ActivePosition);
            EvidenzStreichenForPosCommand = new AsyncDelegateCommand<EvidenzVM>(ExecuteShowEvidenzStreichen, CanExecuteShowEvidenzStreichen).ObservesProperty(() => ActivePosition);

            EvidenzStreichenInfoCommand = new AsyncDelegateCommand(() => ExecuteShowEvidenzStreichenInfo(null), () => CanExecuteShowEvidenzStreichenInfo(null)).ObservesProperty(() => ActivePosition);
            EvidenzStreichenInfoForPosCommand = new AsyncDelegateCommand<EvidenzVM>(ExecuteShowEvidenzStreichenInfo, CanExecuteShowEvidenzStreichenInfo).ObservesProperty(() => ActivePosition);

            EvidenzStreichenAufhebenCommand = new AsyncDelegateCommand<EvidenzVM>(ExecuteEvidenzStreichenAufheben, CanExecuteEvidenzStreichenAufheben).ObservesProperty(() => ActivePosition);

            NeuCommand = new AsyncDelegateCommand(ExecuteNeu, () => true);
            LoeschenCommand = new DelegateCommand(() => { }, () => false);

            BemerkungViewRequest = new DialogInteractionRequest<BemerkungNotification>(new CloseViewStrategy());
            EvidenzStreichenViewRequest = new DialogInteractionRequest<EvidenzStreichenNotification>(new CloseViewStrategy());
            CreateEvidenzViewRequest = new DialogInteractionRequest<EvidenzNotification>(new CloseViewStrategy());
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            // An invisible region loads nothing. The loading flag is cleared so no busy state
            // remains, and the dialog commands and the update subscription are not set up on this
            // pass.
            if (!RegionContext.IsVisible)
            {
                IsLoadingPositionen = false;
                return;
            }

            base.OnLoadContent(initialLoad);

            //Um zu verhindern dass der letzte Datagrid Stand gezeigt wird
            Positionen = new ObservableCollection<EvidenzVM>();
            IsLoadingPositionen = true;

            // Runs dialog mode. Awaiting tcsDialog keeps this command running until ExecuteConfirm
            // or ExecuteCancel completes the task, so RegionContext.DialogResult is already set
            // when the command finishes.
            RegionContext.ShowAsDialogCommand = new AsyncDelegateCommand<object>(async arg =>
            {
                RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification parameter = arg as RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification;

                // Preloaded rows take precedence over the shown ones. The list is copied, so later
                // reloads that replace Positionen do not change the cache.
                this._positionenCached = (this.PositionenPreloaded ?? this.Positionen).ToList();

                if (this.ActivePosition != null)
                {
                    // A deep copy; on close only its Id is used to find the matching row in the
                    // restored list.
                    this._activePositionCached = new EvidenzVM(ActivePosition.Poco.CopyDeep());
                }
                if (this.SelectedOrActivePositionen != null)
                {
                    _selectedPositionsCached = SelectedOrActivePositionen.ToList();
                }

                // Only the strike parameter carries match lists. Any other parameter keeps the
                // current lists, which are empty after a close.
                if (parameter?.Parameter is RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen paraStreichen)
                {
                    _filteredOutPocos = paraStreichen.FilteredOut ?? ImmutableList<EvidenzMatchPoco>.Empty;
                    _filteredInPocos = paraStreichen.FilteredIn ?? ImmutableList<EvidenzMatchPoco>.Empty;
                    _ausloesendeEvidenz = paraStreichen.AusloesendeEvidenz;
                }
                
                // IsDialog must be set before the reload, because LoadPositionenComplete applies
                // the match lists and the Art restriction only in dialog mode, and LoadPositionen
                // then counts every row.
                IsDialog = true;
                await ReloadData();
                RegionContext.DialogResult = null;
                IsDataGridFocused = false;

                // Created only after the reload, so a confirm during loading finds tcsDialog null
                // and does not end the dialog.
                tcsDialog = new TaskCompletionSource<object>();
                await tcsDialog.Task;
            }, (obj) => true);

            // Leaves dialog mode, restores the grid from the caches taken on open and then clears
            // the caches.
            RegionContext.CloseDialogCommand = new DelegateCommand(() =>
            {
                _filteredOutPocos = ImmutableList<EvidenzMatchPoco>.Empty;
                _filteredInPocos = ImmutableList<EvidenzMatchPoco>.Empty;
                _ausloesendeEvidenz = null;

                IsDataGridFocused = false;
                IsDialog = false;

                tcsDialog = null;

                // If no cache exists, for example when close runs without a prior open, the grid
                // is emptied.
                Positionen = new ObservableCollection<EvidenzVM>(_positionenCached ?? new List<EvidenzVM>());
                if (_selectedPositionsCached != null)
                {
                    SelectedPositionen = _selectedPositionsCached.ToArray();
                }
                else
                {
                    SelectedPositionen = null;
                }
                if (_activePositionCached != null)
                {
                    // Matched by Id because the cached active row is a deep copy and not an
                    // element of the list. SingleOrDefault yields null if the row is gone and
                    // throws if two rows share the Id.
                    ActivePosition = Positionen.Where(p => p.Id == _activePositionCached.Id).SingleOrDefault();
                }
                else
                {
                    ActivePosition = null;
                }

                _selectedPositionsCached = null;
                _activePositionCached = null;
                _positionenCached = null;
            });

            // Evidenzen auf dem Server geändert (evtl. andere Bedienstete)
            EventAggregator.GetEvent<EvidenzUpdateEvent>().Subscribe(ReloadDataAsyncFire);
        }

        protected override async Task OnShowContent(bool initialShow)
        {
            await base.OnShowContent(initialShow);
        }
     


        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            // Evidenzen auf dem Server geändert (evtl. anderer Bediensteter)
            EventAggregator.GetEvent<EvidenzUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
        }


        #region DokumentHandling

        /// <summary>
        /// Adds the value that CheckAddDocument returns for this collection change to the active
        /// row's EigeneDokumente; without an active row the change is ignored.
        /// </summary>
        protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (ActivePosition != null)
            {
                var pos = ActivePosition;
                if (pos != null)
                    pos.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, pos.Poco);
            }
        }

        /// <summary>
        /// Without an active row, both remaining branches lead to the no-document state.
        /// </summary>
        protected override void LoadDokumente()
        {
            var kopf = ActivePosition;
            if (kopf != null)
            {
                LoadDokumente(kopf);
            }
            else
            {
                if (ActivePosition == null)
                {
                    LoadDokumente(null);
                }
                else
                {
                    LoadDokumente(null);
                }
            }
        }

        private void LoadDokumente(EvidenzVM kopf)
        {
            // With no row the panel shows the no-document state and a hint text; otherwise it is
            // enabled and filled from the row's Poco.
            if (kopf == null)
            {
                // Bsp. Keine Evidenz ausgewählt
                LoadDocumentsNoDocumentPossible(_dokumentHelperService, true);
                DokumenteDisabledText = "Keine Evidenz ausgewählt";
                return;
            }

            DokumenteEnabled = true;
            DokumenteDisabledText = string.Empty;
            _dokumentHelperService.LoadDokumente(Dokumente, kopf.Poco);
        }
        #endregion

        #region overrides
        /// <summary>
        /// Always reports success; the id is null when no row is active.
        /// </summary>
        protected override (bool, int?) GetActiveKopfId()
        {
            int? kopfId = null;
            var pos = ActivePosition;
            if (pos != null)
                kopfId = pos.Id;

            return (true, kopfId);
        }
        #endregion

        private void RaiseDependentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ActivePosition))
            {
                RaisePropertyChanged(nameof(BearbeitenCommandText));
            }
        }

        /// <summary>
        /// Zeigt die Evidenz Streichungs-interaction-panel.
        /// </summary>
        /// <param name="pos">Position, für die die Infos der die Streichungs-Evidenz angezeigt werden soll.</param>
        private async Task ExecuteShowEvidenzStreichenInfo(EvidenzVM pos)
        {
            // After ChangePosition the rest works on ActivePosition, so nothing is shown if no row
            // ends up active, but focus still returns to the grid.
            ChangePosition(pos);
            if (ActivePosition != null)
            {
                // The panel gets a deep copy, so changes made in it do not reach the grid row
                // directly.
                this.CurrentStreichenNotification = new EvidenzStreichenNotification()
                {
                    Evidenz = new EvidenzVM(ActivePosition.Poco.CopyDeep())
                };    

                 await EvidenzStreichenViewRequest.Raise(CurrentStreichenNotification);
            }
            IsDataGridFocused = true;
        }

        /// <summary>
        /// Zeigt das Evidenz Streichungs-interaction-panel.
        /// </summary>
        /// <param name="pos">Position, für die die Evidenz gestrichen werden soll.</param>
        private async Task ExecuteShowEvidenzStreichen(EvidenzVM pos)
        {
            ChangePosition(pos);
            if (ActivePosition != null)
            {
                // The row is refreshed from the server first, so the strike check and the dialog
                // see its current status, for example a strike made by another user.
                await ReloadData(new List<EvidenzVM>() { ActivePosition }, null);
                // A true result means turbo mode is still on, so striking continues with the
                // following rows.
                if (await ShowEvidenzStreichenBase())
                {
                    IsDataGridFocused = true;
                    await TurboGo();                   
                }               
            }
        }

        /// <summary>
        /// Shows the strike dialog for the active row and returns whether turbo mode should
        /// continue. If the row is already struck, the info panel is shown instead and the incoming
        /// turbo flag is passed through, so a turbo run steps over such rows rather than stopping.
        /// </summary>
        private async Task<bool> ShowEvidenzStreichenBase(bool turbo = false)
        {
            if (CanExecuteShowEvidenzStreichen(ActivePosition))
            {
                // The first delegate unsubscribes from update events and the second subscribes
                // again when the block ends, so a server change does not reload Positionen while
                // the dialog works on a copy of the row.
                using (new ExecuteAroundLifetime(() => EventAggregator.GetEvent<EvidenzUpdateEvent>().Unsubscribe(ReloadDataAsyncFire),
                     () => EventAggregator.GetEvent<EvidenzUpdateEvent>().Subscribe(ReloadDataAsyncFire)))
                {
                    this.CurrentStreichenNotification = new EvidenzStreichenNotification()
                    {
                        Evidenz = new EvidenzVM(ActivePosition.Poco.CopyDeep()),
                        IsTurboModusEnabled = true,
                        IsTurboActive = turbo
                    }; 

                    // The returned notification carries the user's decision. Its IsTurboActive,
                    // not the flag passed in, decides whether a turbo run goes on.
                    EvidenzStreichenNotification notification = await EvidenzStreichenNotification.HandleNotification(
                        this.CurrentStreichenNotification, EvidenzStreichenViewRequest, RegionContext.ShowTabsAsDialogCommand);
                    if (notification.Confirmed)
                    {
                        if (notification.Evidenz != null)
                        {
                            _ = notification.Result;
                            EvidenzVM folgeEvidenz = notification.Folgeevidenz;

                            // Every shown row is reloaded by key, not just the struck one.
                            // ReloadData replaces only rows already in the list, so adding a
                            // follow-up that is not shown costs a lookup and nothing else.
                            List<EvidenzVM> updates = new List<EvidenzVM>();
                            updates.AddRange(Positionen);

                            if (folgeEvidenz != null && !notification.FolgeevidenzAngelegt)
                            {
                                updates.Add(folgeEvidenz);
                            }

                            // A follow-up flagged as newly created is inserted as a new row
                            // instead. If it is flagged as created but null, ReloadData skips the
                            // null entry.
                            List<EvidenzVM> newItems = notification.FolgeevidenzAngelegt ? new List<EvidenzVM> { folgeEvidenz } : null;
                            await ReloadData(updates, newItems);
                        }
                        else
                        {
                            await ReloadData();
                        }
                        IsDataGridFocused = true;
                        return notification.IsTurboActive;
                    }
                    // Cancelling the dialog returns false and so ends a turbo run.
                    return false;
                }
            }
            else
            {
                if (CanExecuteShowEvidenzStreichenInfo(ActivePosition))
                {
                    await ExecuteShowEvidenzStreichenInfo(ActivePosition);
                }
                IsDataGridFocused = true;
                return turbo;
            }
        }

        private async Task TurboGo()
        {
            // Collects the rows the turbo run will offer for striking.
            List<EvidenzVM> umWarnungenBereinigteVMs = new List<EvidenzVM>();

            // Starte die Turbo-Streichugn am aktuellen Datensatz und fahre nacheinander mit den noch nicht gestrichenen Datensätzen fort.
            var allePositionenAb = FilteredAndSortedDataItems.SkipWhile(p => p != ActivePosition).ToList();
            // The sorted view is rotated so the run starts at the current row and wraps around:
            // rows [A,B,C,D] with C active give [C,D,A,B]. If the active row is not in the view,
            // SkipWhile yields nothing and TakeWhile yields every row.
            allePositionenAb.AddRange(FilteredAndSortedDataItems.TakeWhile(p => p != ActivePosition).ToList());

            // Alle UI-Einträge durchlaufen
            foreach (var evidenzVm in allePositionenAb)
            {
                // The active row is left out because the caller has just handled it. The candidate
                // set is fixed here from the state at the start of the run.
                if (_evidenzService.CanEvidenzTurboStreichen(evidenzVm.Poco) && ActivePosition != evidenzVm)
                {
                    umWarnungenBereinigteVMs.Add(evidenzVm);
                }
            }

            foreach (var evidenzVm in umWarnungenBereinigteVMs)
            {
                // Each row is found again by key in Positionen because every reload replaces the
                // view-model instances; Single requires exactly one match.
                ChangePosition(Positionen.Single(p => p.Poco.EqualsKey(evidenzVm.Poco)));
                await ReloadData(new List<EvidenzVM> { ActivePosition }, null);
                // A row struck since the candidates were chosen is skipped without a dialog.
                if (!ActivePosition.ErledigtAm.HasValue)
                {
                    bool continueTurbo = await ShowEvidenzStreichenBase(true);
                    if (!continueTurbo)
                    {
                        // Stopping early returns without the completion message.
                        return;
                    }
                }
            }

            await ShowMessageBox("Alle eindeutig zuordenbaren Evidenzen wurden abgearbeitet.");
        }

        protected override async Task ExecuteConfirm()
        {
            await base.ExecuteConfirm();

            // Set only while dialog mode is waiting; outside it, confirm does only the base work.
            if (tcsDialog != null)
            {
                var selectedItems = SelectedOrActivePositionen.Select(p => p as EvidenzVM).ToList();

                // The result is set before the task is completed, so the waiting
                // ShowAsDialogCommand resumes with the result in place.
                RegionContext.DialogResult = selectedItems.Select(p => p.Poco).ToList();

                tcsDialog.SetResult(null);
            }
        }

        protected override async Task ExecuteCancel()
        {
            await base.ExecuteCancel();

            if (tcsDialog != null)
            {
                // A cancelled dialog reports a null result.
                RegionContext.DialogResult = null;

                tcsDialog.SetResult(null);
            }
        }

        protected override bool CanExecuteConfirm()
        {
            // The base result is ignored. Confirm is allowed only in dialog mode and with at least
            // one EvidenzVM among the selected or active rows.
            base.CanExecuteConfirm();

            if (!IsDialog)
                return false;

            IEnumerable<EvidenzVM> selectedItems = null;
            if (SelectedOrActivePositionen != null)
            {
                selectedItems = SelectedOrActivePositionen.Where(x => x is EvidenzVM).Cast<EvidenzVM>().ToList();
            }
            if (selectedItems != null && selectedItems.Count() > 0)
                return true;

            return false;
        }

        protected override bool CanExecuteCancel()
        {
            base.CanExecuteCancel();

            // Cancel exists only in dialog mode.
            return IsDialog;
        }

        /// <summary>
        /// Kann die Evidenz Streichung ausgelöst werden
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteShowEvidenzStreichen(EvidenzVM pos)
        {
            // A passed row takes precedence over the active one. Striking is offered only for rows
            // not yet struck, while info and undo are offered only for struck rows, so for any row
            // exactly one of the two applies.
            var vm = pos ?? ActivePosition;
            if (vm != null)
            {
                return !vm.Status.IstGestrichen;
            }

            return false;
        }

        /// <summary>
        /// Kann die Evidenz Streichungs-Info ausgelöst werden
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteShowEvidenzStreichenInfo(EvidenzVM pos)
        {
            var vm = pos ?? ActivePosition;
            if (vm != null)
            {
                return vm.Status.IstGestrichen;
            }

            return false;
        }

        private async Task ExecuteEvidenzStreichenAufheben(EvidenzVM evidenzPosition)
        {
            ChangePosition(evidenzPosition);
            EvidenzPoco folgeevidenz = null;
            if (ActivePosition != null)
            {
                EvidenzPoco evidenz = ActivePosition.Poco;
                // The follow-up is looked up directly and, if none is found, through the Beleg.
                folgeevidenz = _evidenzService.FindFolgeevidenz(evidenz) ??
                                    _evidenzService.FindFolgeevidenzBeleg(evidenz);
                // Undoing is refused with a message when the struck Beleg is already released,
                // when the follow-up is already struck, or when the follow-up has a finished
                // agenda. The checks run in that order, and the first hit ends the command.
                AlphascheinPositionPoco beleg = _evidenzService.FindBelegPosition(evidenz);
                if (beleg != null)
                {
                    if (beleg.FreigegebenAm.HasValue)
                    {
                        // Die Streichung kann nicht aufgehoben werden, weil der gestrichene Beleg bereits freigegeben wurde.
                        await ShowMessageBox("Die Streichung der Evidenz kann nicht aufgehoben werden, weil der gestrichene Beleg bereits freigegeben wurde.");
                        return;
                    }
                }

                if (folgeevidenz != null)
                {
                    if (folgeevidenz.ErledigtAm.HasValue)
                    {
                        await ShowMessageBox("Die Streichung der Evidenz kann nicht aufgehoben werden, weil die Folgeevidenz bereits gestrichen wurde.");
                        return;
                    }
                }

                if (folgeevidenz != null && _evidenzService.EvidenzHatErledigteAgenda(folgeevidenz))
                {
                    // Die Streichung kann nicht aufgehoben werden, weil die Folgeevidenz 
                    // bereits bearbeitet wurde.
                    await ShowMessageBox("Die Streichung der Evidenz kann nicht aufgehoben werden, weil die Folgeevidenz bereits bearbeitet wurde.");
                }
                else
                {
                    (EvidenzPoco entscheidung, EvidenzPoco folge) = _evidenzService.StreichungAufheben(evidenz);

                    // All shown rows plus the returned follow-up are reloaded by key. The returned
                    // decision row is passed as the third argument, the deletion list, so any row
                    // with its key is removed from the grid.
                    List<EvidenzVM> updates = new List<EvidenzVM>();
                    updates.AddRange(Positionen);
                    if (folge != null)
                    {
                        updates.Add(new EvidenzVM(folge));
                    }

                    List<EvidenzVM> newEvidenz = entscheidung == null ? null : new List<EvidenzVM> {new EvidenzVM(entscheidung)};

                    await ReloadData(updates, null, newEvidenz);
                }
            }
        }

        private bool CanExecuteEvidenzStreichenAufheben(EvidenzVM evidenzPosition)
        {
            var kontainer = evidenzPosition ?? ActivePosition;

            if (kontainer != null)
            {
                return kontainer.Status.IstGestrichen;
            }
            return false;
        }

        private async Task ExecuteNeu()
        {
            UpdateSearchText("");

            // A placeholder dated today is put at the top and made active while the create dialog
            // is open. The lookup by Id 0 expects the placeholder to have that Id; SingleOrDefault
            // throws if two rows have it.
            EvidenzVM dummy = new EvidenzVM { Datum = DateTime.Today };
            Positionen.Insert(0, dummy);
            ActivePosition = Positionen?.Where(ag => ag.Id == 0).SingleOrDefault();
            this.SelectedPositionen = new[] { ActivePosition };
            EvidenzNotification result = await this.CreateEvidenzViewRequest.Raise(new EvidenzNotification()
            {
                RekoLieferant = this.RekoLieferant,
                FreieEvidenzErstellen = true
            });
            
            // On confirm a full reload replaces the list, which drops the placeholder, and the
            // created entry is selected if the reload returned it. On cancel the placeholder is
            // removed by hand.
            if (result.Confirmed)
            {
                await ReloadData();
                EvidenzVM item = Positionen.FirstOrDefault(p => p.Id == result.EvidenzErstellt?.Id);
                if (item != null)
                {
                    ActivePosition = item;
                    this.SelectedPositionen = new[] { item };
                }

                await EvidenzNotification.OpenMail(result, this, _evidenzMailService, _logger, this.RekoLieferant);
            }
            else
            {
                Positionen.Remove(dummy);
            } 
        }

        private async Task ExecuteBearbeiten()
        {
            if (ActivePosition != null)
            {
                // CanEdit is read before the row is refreshed, so a row that was editable and is
                // struck after the refresh can be told apart from one that was never editable.
                bool canEditBeforeReload = this.CanEdit;
                await this.ReloadData(new List<EvidenzVM>() { ActivePosition }, null);
                if (this.CanEdit)
                {
                    // The edit dialog gets the refreshed active row itself, not a copy.
                    EvidenzNotification result = await this.CreateEvidenzViewRequest.Raise(new EvidenzNotification { FreieEvidenz = this.ActivePosition });
                    if (result.Confirmed)
                    {
                        await this.ReloadData();
                        await EvidenzNotification.OpenMail(result, this, _evidenzMailService, _logger, this.RekoLieferant);
                    }
                }
                else
                {
                    // „Der Evidenz wurde bereits gestrichen und kann somit bis auf die Bemerkung nicht mehr bearbeitet werden.
                    if (canEditBeforeReload)
                    {
                        // Editable before but not after the refresh means the row was struck in
                        // the meantime; the user is told, and no remark dialog opens.
                        await ShowMessageBox(
                            "Die Evidenz wurde bereits gestrichen und kann somit bis auf die Bemerkung nicht mehr bearbeitet werden.",
                            default(MessageType), "Obleza Digital");
                        return;
                    }

                    // Rows that were never editable get only the remark dialog. The remark is set
                    // on the view model, saved from its Poco and then the list is reloaded.
                    var result = await BemerkungViewRequest.Raise(
                        new BemerkungNotification
                            {
                                Bemerkung = ActivePosition.Bemerkung,
                                Systembemerkung = ActivePosition.Systembemerkung, 
                                IsReadonly = false
                            });
                    if (result.Confirmed)
                    {
                        this.ActivePosition.Bemerkung = result.Bemerkung;
                        _evidenzService.UpdateBemerkung(this.ActivePosition.Poco);
                        await this.ReloadData();
                    }
                }
            }
        }

        /// <summary>
        /// The command also stays enabled when only the remark may be changed; CanEdit then decides
        /// between the edit dialog and the remark dialog.
        /// </summary>
        private bool CanExecuteBearbeiten()
        {
            var evidenzVm = this.ActivePosition;
            if (evidenzVm != null)
            {
                return evidenzVm.Status.CanViewOrEditBemerkung;
            }
            return false;
        }

        protected override FilterNotification CreateFilterNotification()
        {
            return new FilterNotification
            {
                DateFilterDisabledText = "nur offene Evidenzen anzeigen",
                CustomFilter1Enabled = false,
            };
        }

        private async Task LoadPositionenComplete(CancellationToken loadCt)
        {
            // Full load. The source is the Belegkette result when a chain is active, a date-range
            // query when filtered, and the open entries otherwise. In dialog mode the first two
            // are bypassed, so the dialog always starts from the open entries.
            await LoadPositionen(delegate(ArchiveNodePoco rekoLieferant, CancellationToken ct)
            {
                List<EvidenzPoco> evidenzens = new List<EvidenzPoco>();

                if (IsBelegketteActive && !IsDialog)
                {
                    evidenzens = BelegketteInfo.EvidenzResult.Result.ToList();
                }
                else if (IsFiltered && !IsDialog)
                {
                    // The checked toggle sends false and an unchecked one sends null, together
                    // with the filter's from and to dates.
                    bool? storniert = FilterApplied.DateFilterDisabledIsChecked ? false : (bool?)null;
                    evidenzens = _evidenzService.FindEvidenzen(rekoLieferant, freigegeben: storniert, von: FilterApplied.VonDatum,
                            bis: FilterApplied.BisDatum).ToList();
                }
                else
                {
                    evidenzens = _evidenzService.FindOffene(rekoLieferant).ToList();
                }

                ct.ThrowIfCancellationRequested();
                if (IsDialog)
                {
                    // Filtered-out matches and the triggering entry are removed by key; for each
                    // of them only the first row with that key is removed.
                    List<EvidenzPoco> FilteredOutPocos = _filteredOutPocos.Select(m => m.Evidenz).ToList();
                    if (_ausloesendeEvidenz != null)
                    {
                        FilteredOutPocos.Add(_ausloesendeEvidenz);
                    }

                    foreach (var pos in FilteredOutPocos)
                    {
                        var m = evidenzens.FirstOrDefault(p => p.EqualsKey(pos));
                        if (m != null)
                        {
                            evidenzens.Remove(m);
                        }
                    }

                    // Filtered-in matches missing from the list are fetched by primary key.
                    // Distinct with the key comparer keeps it to one fetch per key.
                    foreach (var pos in _filteredInPocos.Select(m => m.Evidenz).Distinct(EvidenzPoco.KeyEqComparer))
                    {
                        if (evidenzens.FirstOrDefault(p => p.EqualsKey(pos)) == null)
                        {
                            evidenzens.Add(_evidenzService.FindByPkEager(pos));
                        }
                    }

                    // The Art restriction runs last, so it also drops filtered-in entries of
                    // another Art. A BelegkorrekturStreichung trigger keeps only Retoureforderung
                    // rows with ZuRetoure set, a Retoureforderung trigger keeps only
                    // BelegkorrekturStreichung rows, and any other trigger keeps every row.
                    if (_ausloesendeEvidenz?.Art == EvidenzArt.BelegkorrekturStreichung)
                    {
                        evidenzens = evidenzens.Where(p => p.Art == EvidenzArt.Retoureforderung && p.ZuRetoure != null).ToList();
                    }
                    else if (_ausloesendeEvidenz?.Art == EvidenzArt.Retoureforderung)
                    {
                        evidenzens = evidenzens.Where(p => p.Art == EvidenzArt.BelegkorrekturStreichung).ToList();
                    }
                }

                ct.ThrowIfCancellationRequested();
                return evidenzens.Select(p => new EvidenzVM(p)).ToList();
            }, loadCt);
        }

        protected override async Task ReloadData()
        {
            await base.ReloadData();

            // With an active Belegkette outside dialog mode, the rows come from the chain's
            // documents and the load uses the chain's own cancellation token; otherwise a full
            // load runs with LoadDataCt.
            if (IsBelegketteActive && !IsDialog)
            {
                // Captured once, so the background delegate works on the info that was present at
                // call time.
                var localBelegketteInfo = this.BelegketteInfo;
                await LoadPositionen(delegate (ArchiveNodePoco rekoLieferant, CancellationToken ct)
                {
                    // Gutschriften and Lastschriften form one list and Tageslieferscheine and
                    // Einzelrechnungen another before the combined lookup.
                    var gutschriftPocos = new List<GutschriftPoco>(localBelegketteInfo.GutschriftResult.Result);
                    gutschriftPocos.AddRange(localBelegketteInfo.LastschriftResult.Result);

                    var tlsPocos = new List<TageslieferscheinPoco>(localBelegketteInfo.TageslieferscheinResult.Result);
                    tlsPocos.AddRange(localBelegketteInfo.EinzelRechnungResult.Result);

                var evidenzs = _evidenzService.FindByBelegkette(localBelegketteInfo.AlphascheinResult.Result, tlsPocos, gutschriftPocos, localBelegketteInfo.SammelRechnungResult.Result).ToList();

                    ct.ThrowIfCancellationRequested();
                    return evidenzs.Select(p => new EvidenzVM(p)).ToList();
                }, localBelegketteInfo.CancellationToken);
            }
            else
            {
                await LoadPositionenComplete(LoadDataCt);
            }

        }

        /// <summary>
        /// Partial reload: rebuilds the current list on the background task, replacing each updated
        /// row with a fresh copy from the server or dropping it if the server returns nothing;
        /// other rows stay as they are. Rows with Id 0 and rows whose key is in deletedItems are
        /// removed.
        /// </summary>
        private Task ReloadData(List<EvidenzVM> updatedItems, List<EvidenzVM> newItems, List<EvidenzVM> deletedItems = null)
        {
            if (deletedItems == null)
                deletedItems = new List<EvidenzVM>();

            // Captured before the load starts, so the delegate works on the list as it was when
            // the reload was requested.
            var oldPositions = Positionen;

            return LoadPositionen(delegate (ArchiveNodePoco rekoLieferant, CancellationToken ct)
            {
                List<EvidenzVM> evidenzVms;
                {
                    var set = new List<(EvidenzVM, EvidenzVM)>();
                    foreach (var evidenzVm in updatedItems)
                    {
                        var loaded = _evidenzService.FindByPkEager(evidenzVm?.Poco);

                        if (loaded != null)
                        {
                            set.Add((evidenzVm, new EvidenzVM(loaded)));
                        }
                        else
                        {
                            set.Add((evidenzVm, null));
                        }
                    }

                    // Only existing rows are mapped. Example: rows [A,B,C] with updates [B] where
                    // the server returns B' give [A,B',C]; if the server returns nothing for B,
                    // the result is [A,C].
                    evidenzVms = oldPositions.Select(a => !set.Any(s =>  a.Poco.EqualsKey(s.Item1.Poco)) ? a : set.FirstOrDefault(s => a.Poco.EqualsKey(s.Item1.Poco)).Item2)
                        .Where(a => a != null && a.Id != 0 && !deletedItems.Any(d => d.Poco.EqualsKey(a.Poco))).ToList();
                }

                if (newItems != null)
                {
                    // New items are inserted at the front in their given order: [X,Y] is reversed
                    // to [Y,X] and each is inserted at index 0, giving [X,Y,...]. LoadPositionen
                    // then sorts by Id descending with a stable sort, so this order holds only
                    // among equal Ids.
                    var reverseList = newItems.ToList();
                    reverseList.Reverse();
                    foreach (var newItem in reverseList)
                    {
                        if (newItem != null)
                        {
                            evidenzVms.Insert(0, newItem);
                        }
                    }
                }
                return evidenzVms;
            }, LoadDataCt);
        }

        /// <summary>
        /// Common load path for every reload. The view state is read once on the calling thread, so
        /// the background work and the count logic agree even if that state changes during the
        /// load.
        /// </summary>
        private async Task LoadPositionen(Func<ArchiveNodePoco, CancellationToken, List<EvidenzVM>> getVMs, CancellationToken ct)
        {
            var rekoLieferant = RekoLieferant;
            var isBelegketteActive = IsBelegketteActive;
            var isFiltered = IsFiltered;
            var isDialog = IsDialog;
            // On entry the loading flag is set and the error is cleared. On exit the flag is
            // cleared only when the load was not cancelled, so a cancelled load leaves it set.
            using (new ExecuteAroundLifetime(
                () =>
            {
                IsLoadingPositionen = true;
                LoadingErrorMessage = null;
            },
                () =>
            {
                if (!ct.IsCancellationRequested)
                {
                    IsLoadingPositionen = false;
                }
            }))
            {
                // Row building runs on a pool thread through Task.Run; assigning Positionen and
                // the counts happens only after it returns.
                await DataGridLoadingPolicy.ExecuteAsync(async ct2 =>
                {
                    var setPositionenDelegate = new Func<(ObservableCollection<EvidenzVM>, IEnumerable<EvidenzVM>)>(() =>
                {
                        // Laden der Positionen im Hintergrund
                        var positionenTemp = getVMs(rekoLieferant, ct);
                        ct.ThrowIfCancellationRequested();

                        var positionen = new ObservableCollection<EvidenzVM>();
                        // Rows are ordered by Id descending, whatever order the delegate returns.
                        positionen.AddRange(positionenTemp.OrderByDescending(e => e.Id));

                        ct.ThrowIfCancellationRequested();

                        IEnumerable<EvidenzVM> countPositionen = null;
                        // The counted set depends on the mode: all rows for a Belegkette or a
                        // dialog; when filtered, a separate query of all entries with freigegeben
                        // false that is not limited to the shown date range; otherwise the shown
                        // rows without ErledigtAm.
                        if (isBelegketteActive || isDialog)
                        {
                            countPositionen = positionen;
                        }
                        else if (isFiltered)
                        {
                            countPositionen = _evidenzService.FindEvidenzen(rekoLieferant, freigegeben: false).Select(n => new EvidenzVM(n)).ToList();
                        }
                        else
                        {
                            countPositionen = positionen.Where(p => !p.ErledigtAm.HasValue);
                        }

                        ct.ThrowIfCancellationRequested();

                        return (positionen, countPositionen);
                    });

                    var resultOfSetting = await Task.Run(setPositionenDelegate, ct);

                ct.ThrowIfCancellationRequested();
                    // VerifyAccess throws unless this continuation runs on the dispatcher thread,
                    // which Positionen and the region context require because the view is bound to
                    // them.
                    this.CurrentDispatcher.VerifyAccess();
                    Positionen = resultOfSetting.Item1;
                    // Chain and dialog modes show one count; normal mode shows the open count and
                    // whether any counted row has a warning.
                    if (isBelegketteActive || isDialog)
                    {
                    RegionContext.SpecialHeaderModeCount = resultOfSetting.Item2.Count();
                }
                    else
                    {
                    RegionContext.Differenzen = resultOfSetting.Item2.Any(HasWarning);
                    RegionContext.OffeneElemente = resultOfSetting.Item2.Count();
                    }
                }, ct, ignoreExceptions: true);
            }
        }

        /// <summary>
        /// A row warns when its deadline has passed or when it can be struck; this feeds the
        /// Differenzen flag.
        /// </summary>
        public static bool HasWarning(EvidenzVM vm)
        {
            return vm.TerminAbgelaufen || vm.KannStreichen;
        }


        /// <summary>
        /// Uses the passed document if it is an EvidenzVM, otherwise the active row. The
        /// preselected number is BelegnummerMitTyp when selectVorgaenger is set, otherwise
        /// ErledigtBelegnummerMitTyp when selectErledigt is set; selectVorgaenger wins if both are
        /// set.
        /// </summary>
        protected override void StarteBelegkette(int? changeToTab = null, object startBeleg = null, bool selectVorgaenger = false, bool selectErledigt = false)
        {
            if ((startBeleg ?? ActivePosition) is EvidenzVM evidenz)
            {
                StarteBelegkette(evidenz.Poco, changeToTab, selectVorgaenger ? evidenz.BelegnummerMitTyp : (selectErledigt ? evidenz.ErledigtBelegnummerMitTyp : null));
            }
        }

        /// <summary>
        /// The number string must be a type token, a space and the number; with fewer than two
        /// parts, indexing throws. The token picks the tab, so "RG 1234" opens tab 4 and selects
        /// 1234, and an unknown token keeps the caller's changeToTab.
        /// </summary>
        private async void StarteBelegkette(EvidenzPoco evidenz, int? changeToTab, string selectBelegnummerMitTyp)
        {
            string selectBelegnummer = null;
            if (selectBelegnummerMitTyp != null)
            {
                string[] typUndNummer = selectBelegnummerMitTyp.Split(' ');

                string typ = typUndNummer[0];
                string nummer = typUndNummer[1];

                switch (typ)
                {
                    case "LS":
                        changeToTab = 0;
                        break;
                    case "SL":
                        changeToTab = 1;
                        break;
                    case "GU":
                        changeToTab = 2;
                        break;
                    case "LA":
                        changeToTab = 3;
                        break;
                    case "RG":
                        changeToTab = 4;
                        break;
                    case "Evidenz":
                        changeToTab = 5;
                        break;
                }

                selectBelegnummer = nummer;
            }

            // A new load operation is prepared before the chain starts with LoadDataCt. Failures
            // of its completion task are only logged, and the start event hands the info on to
            // subscribers.
            PrepareNewLoadOperation();
            var info = _belegketteService.StartBelegkette(false, evidenz, selectBelegnummer, changeToTab, LoadDataCt);
            info.AllFinished.FireAndLogException(_logger);
            EventAggregator.GetEvent<BelegketteStartEvent>().Publish(info);
        }

        protected override bool CanExecuteStarteBelegkette()
        {
            // A chain needs a starting row, so the command requires an active row.
            if (ActivePosition != null)
            {
                return true;
            }
            return false;
        }

        protected override async Task ReloadStartBelegkette(BelegketteInfo info)
        {
            // Reloads with the chain's cancellation token rather than LoadDataCt.
            await LoadPositionenComplete(info.CancellationToken);
        }
    }
}
