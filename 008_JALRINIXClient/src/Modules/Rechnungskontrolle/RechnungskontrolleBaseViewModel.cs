/*
 * Abstract base for Rechnungskontrolle window view models. It creates commands whose enablement
 * follows IsBelegketteActive, IsNavigationEnabled and IsSammelfreigabeActive. While content is
 * loaded, it subscribes to the search-text, Belegkette start and Belegkette end events and to
 * region-context changes, and unloading removes each of these subscriptions. Belegkette mode saves
 * the delta filter, lets the subclass reload, and restores the filter when the mode ends. A
 * RekoLieferant change in the region context clears the positions and triggers a reload. Document
 * export asks for a date range and path, then runs the subclass's export work inside a wait
 * dialog.
 */
using QUAVABEX.DataModel;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.CommonViewModels;
using JALRINIX.Client.Modules.MainWindow;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{

    public abstract class RechnungskontrolleBaseViewModel<PosVM, ActivePosVM>
        : WindowViewModelWithDocuments<Prism.Interactivity.InteractionRequest.Confirmation, RechnungskontrolleTabViewModel,
        PosVM, ActivePosVM>
    {
        public ICommand StarteBelegketteCommand { get; private set; }

        public ICommand ShowBelegketteMenuCommand { get; private set; }

        public ICommand ConfirmCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand DokumentExportCommand { get; private set; }

        /// <summary>
        /// Settable by subclasses; the constructor's command is disabled while a Belegkette is
        /// active.
        /// </summary>
        public DelegateCommand ToggleSammelfreigabeModusCommand { get; protected set; }

        public DialogInteractionRequest<DokumentExportNotification> DokumentExportViewRequest { get; private set; }

        private bool _isNavigationEnabled = true;
        /// <summary>
        /// Static in a generic type, so each PosVM/ActivePosVM combination gets its own handler,
        /// built once in the static constructor.
        /// </summary>
        private static PropertyChangedEventHandler _propertyChangedHandler;

        public bool IsBelegketteActive
        {
            get => _isBelegketteActive;
            protected set => SetProperty(ref _isBelegketteActive, value);
        }

        public bool IsBelegketteMenuOpen
        {
            get => _isBelegketteMenuOpen;
            set => SetProperty(ref _isBelegketteMenuOpen, value);
        }

        protected BelegketteInfo BelegketteInfo => _belegketteInfo;

        public bool IsDialog
        {
            get => _isDialog;
            set => SetProperty(ref _isDialog, value);
        }

        public bool IsNavigationEnabled
        {
            get => _isNavigationEnabled;
            set
            {
                // Written to the region context before the local field, so the tab's own flag,
                // which drives the other tabs' IsEnabled, stays in step with this view model.
                RegionContext.IsNavigationEnabled = value;
                SetProperty(ref _isNavigationEnabled, value);
            }
        }

        public bool IsSammelfreigabeActive
        {
            get => _isSammelfreigabeActive;
            set
            {
                RegionContext.IsSammelfreigabeActive = value;
                SetProperty(ref _isSammelfreigabeActive, value);
            }
        }

        /// <summary>
        /// Only IFreigabeVM items not yet Freigegeben can be marked; null or any other item yields
        /// false.
        /// </summary>
        public Func<object, bool> CanMarkPredicate => dataItem => dataItem is IFreigabeVM vm && !vm.Freigegeben;

        /// <summary>
        /// Listed as a DataDependency so the static handler raises this tooltip whenever
        /// IsSammelfreigabeActive changes.
        /// </summary>
        [DataDependency(nameof(IsSammelfreigabeActive))]
        public string SammelfreigabeButtonTooltip
        {
            get
            {
                return IsSammelfreigabeActive
                    ? "Wählen Sie Freigabe oder Auswahl um die Sammelfreigabe wieder zu verlassen."
                    : "Hiermit wird die Sammelfreigabe von mehreren Belegen gestartet.";
            }
        }

        protected ArchiveTreeModel ArchiveTreeModel { get; private set; }

        public ArchiveNodePoco RekoLieferant
        {
            get
            {
                // Must be read on the dispatcher's thread; VerifyAccess throws on any other
                // thread.
                CurrentDispatcher.VerifyAccess();
                return RegionContext.RekoLieferant.Poco;
            }
        }

        public bool ShowDokumentExport
        {
            get => _showDokumentExport;
            set => SetProperty(ref _showDokumentExport, value);
        }

        /// <summary>
        /// Parameters let callers switch to a tab, start from a given Beleg and choose the
        /// Vorgaenger or Erledigt direction; all are optional.
        /// </summary>
        protected abstract void StarteBelegkette(
            int? changeToTab = null,
            object startBeleg = null,
            bool selectVorgaenger = false,
            bool selectErledigt = false);

        protected abstract bool CanExecuteStarteBelegkette();

        /// <summary>
        /// Awaited by the Belegkette start handler before the delta filter is switched off.
        /// </summary>
        protected abstract Task ReloadStartBelegkette(BelegketteInfo belegketteInfo);
        private bool _isBelegketteActive;
        private bool _isBelegketteMenuOpen;
        private BelegketteInfo _belegketteInfo;
        private bool _isDialog;

        protected readonly IEinstellungenService EinstellungenService;
        private bool _isSammelfreigabeActive;
        private bool _showDokumentExport;
        /// <summary>
        /// Reset to false before each export and read afterwards; export work from subclasses sets
        /// it to report success.
        /// </summary>
        protected bool _dokumentenExportSuccess;

        static RechnungskontrolleBaseViewModel()
        {
            _propertyChangedHandler = DataDependencyTools
                .PropertyChangedFromDependenciesForRaisePropertyChangedMethod<RechnungskontrolleBaseViewModel<PosVM, ActivePosVM>>(
                    DataDependencyTools
                        .CollectDependencies<RechnungskontrolleBaseViewModel<PosVM, ActivePosVM>>());
        }

        public RechnungskontrolleBaseViewModel(
            IEinstellungenService einstellungenService)
        {
            // A null service fails at construction, because the archive tree model is fetched from
            // it immediately afterwards.
            this.EinstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            ArchiveTreeModel = EinstellungenService.GetArchiveTreeModel();

            PropertyChanged += _propertyChangedHandler;
            // Observing IsBelegketteActive re-queries CanExecuteSammelfreigabe when a Belegkette
            // starts or ends.
            ToggleSammelfreigabeModusCommand = new DelegateCommand(ExecuteToggleSammelfreigabeModus, CanExecuteSammelfreigabe)
                .ObservesProperty(() => IsBelegketteActive);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Both filter commands use CanExecuteShowFilter and observe the three properties it
            // reads, so they re-enable as soon as all three allow it.
            FilterCheckedCommand = new AsyncDelegateCommand(ExecuteFilterChecked, CanExecuteShowFilter)
                .ObservesProperty(() => IsBelegketteActive)
                .ObservesProperty(() => IsNavigationEnabled)
                .ObservesProperty(() => IsSammelfreigabeActive);

            FilterUncheckedCommand = new AsyncDelegateCommand(ExecuteFilterUnchecked, CanExecuteShowFilter)
                .ObservesProperty(() => IsBelegketteActive)
                .ObservesProperty(() => IsNavigationEnabled)
                .ObservesProperty(() => IsSammelfreigabeActive);

            // The string parameter chooses the direction: "ZuVorgaenger" sets selectVorgaenger,
            // "ZuErledigt" sets selectErledigt, and null or any other string passes false for
            // both.
            StarteBelegketteCommand = new DelegateCommand<string>(
                    s => StarteBelegkette(null, null, s == "ZuVorgaenger", s == "ZuErledigt"),
                    s => IsNavigationEnabled && CanExecuteStarteBelegkette())
                .ObservesProperty(() => ActivePosition)
                .ObservesProperty(() => IsBelegketteActive)
                .ObservesProperty(() => IsNavigationEnabled)
                .ObservesProperty(() => IsSammelfreigabeActive);

            // Always executable; it only toggles the menu.
            ShowBelegketteMenuCommand = new DelegateCommand(ShowBelegketteMenu, () => true);

            // Re-queried when the selection changes; the base CanExecuteConfirm returns false, so
            // only a subclass can enable it.
            ConfirmCommand = new AsyncDelegateCommand(ExecuteConfirm, CanExecuteConfirm)
                .ObservesProperty(() => SelectedPositionen);

            CancelCommand = new AsyncDelegateCommand(ExecuteCancel, CanExecuteCancel)
                .ObservesProperty(() => IsDialog);

            DokumentExportCommand = new AsyncDelegateCommand(ExecuteDokumentExport, () => !IsLoadingPositionen && IsNavigationEnabled)
                .ObservesProperty(() => IsLoadingPositionen)
                .ObservesProperty(() => IsNavigationEnabled);

            DokumentExportViewRequest = new DialogInteractionRequest<DokumentExportNotification>(new CloseViewStrategy());
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            // Filter-Synchronisation: Zentrale an diese Liste anmelden.
            EnableFilterSync("RechnungskontrolleViewModel");

            // Each subscription made here is removed again in OnUnloadContent, so unloading leaves
            // no handler behind.
            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Subscribe(UpdateSearchText);

            EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StarteBelegkette);
            EventAggregator.GetEvent<BelegketteEndeEvent>().Subscribe(EndBelegkette);

            RegionContext.PropertyChanged += RegionContextPropertyChanged;

            ArchiveTreeModel = EinstellungenService.GetArchiveTreeModel();
            // The reload is started at Loaded priority and not awaited, so loading returns before
            // the data arrives.
            Task initTask = ReloadDataAsync(DispatcherPriority.Loaded);
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            DisableFilterSync();
            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Unsubscribe(UpdateSearchText);
            EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StarteBelegkette);
            EventAggregator.GetEvent<BelegketteEndeEvent>().Unsubscribe(EndBelegkette);
            RegionContext.PropertyChanged -= RegionContextPropertyChanged;
        }

        protected override async Task ReloadData()
        {
            await base.ReloadData();

            try
            {
                // The archive tree is fetched on the thread pool under LoadDataCt. Only
                // cancellation is caught and logged at debug level; other exceptions propagate to
                // the caller.
                ArchiveTreeModel = await Task.Run(() => EinstellungenService.GetArchiveTreeModel(), LoadDataCt);
            }
            catch (OperationCanceledException ocex)
            {
                Logger.LogDebug(ocex, "OperationCancel bei GetArchiveTreeModel");
            }
        }

        protected async Task ReloadEndBelegkette()
        {
            await ReloadData();
        }

        private void ShowBelegketteMenu()
        {
            IsBelegketteMenuOpen = !IsBelegketteMenuOpen;
            // Raised again so bindings that combine the menu state with IsBelegketteActive
            // refresh.
            RaisePropertyChanged(nameof(IsBelegketteActive));
        }

        /// <summary>
        /// Delta-filter state saved when a Belegkette starts and restored when it ends.
        /// </summary>
        private bool? _isDeltaFilterActiveBeforeBelegkette;

        private async void StarteBelegkette(BelegketteInfo belegketteInfo)
        {
            // The filter state is captured before anything changes, so EndBelegkette can restore
            // what the user had.
            _isDeltaFilterActiveBeforeBelegkette = IsDeltaFilterActive;
            IsBelegketteActive = true;
            _belegketteInfo = belegketteInfo;
            await ReloadStartBelegkette(belegketteInfo);
            // Turned off only after the subclass has reloaded the Belegkette data.
            IsDeltaFilterActive = false;
            IsDataGridFocused = true;
        }

        private async void EndBelegkette()
        {
            // Cleared before the reload, so commands observing IsBelegketteActive are enabled
            // again while the data loads.
            IsBelegketteActive = false;
            await ReloadEndBelegkette();
            IsDeltaFilterActive = _isDeltaFilterActiveBeforeBelegkette;
            IsDataGridFocused = true;
        }

        protected virtual Task ExecuteConfirm()
        {
            return Task.CompletedTask;
        }

        protected virtual bool CanExecuteConfirm()
        {
            return false;
        }

        protected virtual Task ExecuteCancel()
        {
            return Task.CompletedTask;
        }

        protected virtual bool CanExecuteCancel()
        {
            return false;
        }

        /// <summary>
        /// Sammelfreigabe can be toggled only outside a Belegkette.
        /// </summary>
        protected virtual bool CanExecuteSammelfreigabe()
        {
            return !IsBelegketteActive;
        }

        private void RegionContextPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Only a RekoLieferant change is handled; other region-context properties are ignored.
            switch (eventArgs.PropertyName)
            {
                case nameof(RegionContext.RekoLieferant):
                    IsRulerShown = false;
                    PrepareNewLoadOperation();

                    // A hidden tab only resets its counters and empties its list at background
                    // priority; it does not reload positions.
                    if (!RegionContext.IsVisible)
                    {
                        RegionContext.RaisePropertyChangedVisibility();
                        RegionContext.OffeneElemente = 0;
                        RegionContext.SpecialHeaderModeCount = 0;
                        RegionContext.Differenzen = false;
                        RegionContext.GoToRecord = null;
                        Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                        {
                            Positionen = new ObservableCollection<PosVM>();
                            ArchiveTreeModel = EinstellungenService.GetArchiveTreeModel();
                        }, DispatcherPriority.Background);
                    }
                    else
                    {
                        RegionContext.SpecialHeaderModeCount = 0;
                        RegionContext.Differenzen = false;
                        Positionen = new ObservableCollection<PosVM>();

                        // The pending record is read before it is cleared on the context, so the
                        // deferred work below can still show it.
                        var record = RegionContext.GoToRecord;
                        RegionContext.GoToRecord = null;

                        Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                        {
                            if (record != null)
                            {
                                // The record is cast to both PosVM and ActivePosVM, so it must be
                                // both types or the cast throws InvalidCastException.
                                Positionen.Insert(0, (PosVM)record);
                                SelectedPositionen = new object[] { record };
                                ActivePosition = (ActivePosVM)record;
                            }

                            // The reload is started without awaiting it; visibility is raised
                            // right after the record has been placed.
                            var reloadTask = ReloadData();

                            RegionContext.RaisePropertyChangedVisibility();
                        }, DispatcherPriority.Background).Task.FireAndLogException(Logger, $"Fehler bei der Verarbeitung des neuen RekoLieferanten {RegionContext?.RekoTab.Id}. GoToRecord: {record}");
                    }
                    break;
            }
        }

        #region DokumenteExport

        protected virtual Action<CancellationToken, IProgressViewModel> 
            DoDokumenteExport(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant, DateTime von, DateTime bis, string exportPfad)
        {
            // The default work does nothing, so the base export ends with the "no documents
            // exported" warning because _dokumentenExportSuccess stays false.
            return (token, model) =>
            {
                return;
            };
        }

        protected async Task ExecuteDokumentExport()
        {
            _dokumentenExportSuccess = false;
            // The user confirms a date range and a path in the dialog; cancelling returns before
            // any work starts.
            var dialogResult = await DokumentExportViewRequest.Raise(new DokumentExportNotification() { RekoLieferant = RekoLieferant, ActiveTab = RegionContext.Bezeichnung });
            if (!dialogResult.Confirmed)
            {
                return;
            }
            // Tree model and supplier are captured now, so the export works on the values current
            // at confirmation time.
            ArchiveTreeModel treeModel = ArchiveTreeModel;
            ArchiveNodePoco rekoLieferant = RekoLieferant;

            var request = WaitDialogRequest;
            var notification = new WaitViewNotification
            {
                Content = "Exportiere Dokumente...",
                Title = "Dokumente exportieren",
                Work = DoDokumenteExport(treeModel, rekoLieferant, dialogResult.VonDatum ?? DateTime.MinValue, dialogResult.BisDatum ?? DateTime.MaxValue, dialogResult.ExportPfad),
                CanCancel = true,
            };
            var result = await request.Raise(notification);
            // An exception takes precedence; otherwise the success flag chooses between the
            // information message and the warning.
            if (result.Exception != null)
            {
                await ShowMessageBox("Beim Export der Dokumente ist ein Fehler aufgetreten!\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin - Kundenbetreuer *in.", MessageType.Error);
            }
            else if (_dokumentenExportSuccess)
            {
                await ShowMessageBox("Dokumente erfolgreich exportiert!", MessageType.Information);
            }
            else
            {
                await ShowMessageBox("Es wurden keine Dokumente exportiert!", MessageType.Warning);
            }
        }
        #endregion DokumenteExport

        protected virtual void ExecuteToggleSammelfreigabeModus()
        {
            IsSammelfreigabeActive = !IsSammelfreigabeActive;
        }

        protected void SetNavigationEnabled(bool enabled)
        {
            // Also toggles the Home button, so TopRegionContext must be an HDMainWindowViewModel;
            // otherwise the as-cast yields null and the assignment throws.
            IsNavigationEnabled = enabled;

            (TopRegionContext as HDMainWindowViewModel).IsHomeEnabled = enabled;
        }

        protected override bool CanExecuteShowFilter()
            => !IsBelegketteActive && IsNavigationEnabled && !IsSammelfreigabeActive;
    }
}
