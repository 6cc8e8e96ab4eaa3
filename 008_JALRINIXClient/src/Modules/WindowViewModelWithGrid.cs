using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Filter;
using JALRINIX.Common.Model.Poco;
using Polly;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Window view model of a screen with a data grid: the rows (Positionen), the active, selected
    /// and marked rows, the loading state with its error message and the cancellation of a
    /// superseded load, and the list filter. A change of the active row reaches
    /// HandleActivePositionChangeDelayed only once the selection has rested for a moment, so
    /// scrolling through the rows does not load every row's details.
    /// </summary>
    public abstract class WindowViewModelWithGrid<TNotification, TRegionContext, TPosVM, TActivePosVM> : WindowViewModelWithMainMenu<TNotification, TRegionContext>
        where TNotification : Confirmation
    {
        private static readonly TimeSpan ActivePositionChangeDelay = TimeSpan.FromMilliseconds(250);

        private ObservableCollection<TPosVM> _positionen = new ObservableCollection<TPosVM>();
        private TActivePosVM _activePosition;
        private object[] _selectedPositionen = new object[0];
        private object[] _markedItems = new object[0];
        private bool _isLoadingPositionen;
        private string _loadingErrorMessage;
        private bool _isDataGridFocused;
        private bool? _isDeltaFilterActive;
        private bool _isFiltered;
        private FilterPoco _filterApplied = FilterPoco.CreateDefault();
        private CancellationTokenSource _loadCts = new CancellationTokenSource();
        private AsyncPolicy _dataGridLoadingPolicy;
        private DispatcherTimer _activePositionTimer;
        private string _filterSyncSource;
        private bool _autoScrollActivePosition = true;
        private string _searchText;

        protected WindowViewModelWithGrid()
        {
            FilterViewRequest = new DialogInteractionRequest<FilterNotification>(new CloseViewStrategy());
            FilterCheckedCommand = new AsyncDelegateCommand(ExecuteFilterChecked, CanExecuteShowFilter);
            FilterUncheckedCommand = new AsyncDelegateCommand(ExecuteFilterUnchecked, CanExecuteShowFilter);
            RefreshPositionenCommand = new AsyncDelegateCommand(ReloadData, () => !IsLoadingPositionen)
                .ObservesProperty(() => IsLoadingPositionen);
        }

        /// <summary>
        /// Reloads the rows (F5 in the grid).
        /// </summary>
        public ICommand RefreshPositionenCommand { get; }

        /// <summary>
        /// Shows a message box over this window.
        /// </summary>
        protected Task<MessageBoxButton> ShowMessageBox(string content, MessageType type = MessageType.Info, string title = null, List<MessageBoxButton> buttons = null, MessageBoxButton defaultButton = null, MessageBoxButton cancelButton = null)
        {
            return WindowViewModelExtensions.ShowMessageBox(this, content, type, title, buttons, defaultButton, cancelButton);
        }

        /// <summary>
        /// Shows a message box without title, with the given buttons.
        /// </summary>
        protected Task<MessageBoxButton> ShowMessageBox(string content, MessageType type, List<MessageBoxButton> buttonList, MessageBoxButton defaultButton = null, MessageBoxButton cancelButton = null)
        {
            return WindowViewModelExtensions.ShowMessageBox(this, content, type, null, buttonList, defaultButton, cancelButton);
        }

        /// <summary>
        /// Shows a message box without title, with the given buttons and default button.
        /// </summary>
        protected Task<MessageBoxButton> ShowMessageBox(string content, MessageType type, List<MessageBoxButton> buttons, MessageBoxButton buttonDefault)
        {
            return WindowViewModelExtensions.ShowMessageBox(this, content, type, null, buttons, buttonDefault);
        }

        /// <summary>
        /// A command for a given row and one for the active row, which follows ActivePosition.
        /// </summary>
        protected (AsyncDelegateCommand, AsyncDelegateCommand<T>) CreateAsyncCmdAndAlsoForActivePos<T>(Func<T, Task> execute, Func<T, bool> canExecute)
        {
            var forPosition = new AsyncDelegateCommand<T>(execute, canExecute);
            var forActive = new AsyncDelegateCommand(
                    () => ActivePosition is T active ? execute(active) : Task.CompletedTask,
                    () => ActivePosition is T active && canExecute(active))
                .ObservesProperty(() => ActivePosition);
            return (forActive, forPosition);
        }

        /// <summary>
        /// As CreateAsyncCmdAndAlsoForActivePos, for rows of the subtype TSub only.
        /// </summary>
        protected (AsyncDelegateCommand, AsyncDelegateCommand<TBase>) CreateSubtypeAsyncCmdAndAlsoForActivePos<TBase, TSub>(Func<TSub, Task> execute, Func<TSub, bool> canExecute)
            where TSub : TBase
        {
            return CreateAsyncCmdAndAlsoForActivePos<TBase>(
                p => p is TSub sub ? execute(sub) : Task.CompletedTask,
                p => p is TSub sub && canExecute(sub));
        }

        #region Positionen

        public ObservableCollection<TPosVM> Positionen
        {
            get => _positionen;
            set => SetProperty(ref _positionen, value);
        }

        /// <summary>
        /// Set by the view: the rows in the order and filter its grid shows them.
        /// </summary>
        public Func<System.Collections.IEnumerable> GetFilteredAndSortedDataItems { get; set; }

        /// <summary>
        /// The rows as the grid shows them; without a grid, all rows.
        /// </summary>
        public IEnumerable<TPosVM> FilteredAndSortedDataItems
            => GetFilteredAndSortedDataItems?.Invoke()?.OfType<TPosVM>() ?? (IEnumerable<TPosVM>)Positionen ?? Enumerable.Empty<TPosVM>();

        /// <summary>
        /// Rows loaded ahead of the list (e.g. by a document chain); when set, they are used
        /// instead of Positionen.
        /// </summary>
        protected IEnumerable<TPosVM> PositionenPreloaded { get; set; }

        /// <summary>
        /// Whether the grid scrolls to the active row when it changes.
        /// </summary>
        public bool AutoScrollActivePosition
        {
            get => _autoScrollActivePosition;
            set => SetProperty(ref _autoScrollActivePosition, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// Search text for the grid, e.g. from the shared search of the Rechnungskontrolle tabs.
        /// </summary>
        protected void UpdateSearchText(string text)
        {
            SearchText = text;
        }

        /// <summary>
        /// Makes the given item the active and only selected one; a value that is not an item of
        /// this list leaves the selection as it is. Returns the row of the item: the item itself,
        /// or the document head of a position.
        /// </summary>
        protected virtual TPosVM ChangePosition(object position)
        {
            if (position is TActivePosVM active)
            {
                ActivePosition = active;
                SelectedPositionen = new object[] { position };
            }

            if (position is TPosVM row)
                return row;
            return position is IPositionVM pos && pos.BelegKopf is TPosVM kopf ? kopf : default(TPosVM);
        }

        public TActivePosVM ActivePosition
        {
            get => _activePosition;
            set
            {
                if (SetProperty(ref _activePosition, value))
                {
                    RaisePropertyChanged(nameof(SelectedOrActivePositionen));
                    RestartActivePositionTimer();
                }
            }
        }

        public object[] SelectedPositionen
        {
            get => _selectedPositionen;
            set
            {
                if (SetProperty(ref _selectedPositionen, value ?? new object[0]))
                    RaisePropertyChanged(nameof(SelectedOrActivePositionen));
            }
        }

        /// <summary>
        /// The selected rows, or the active row alone when none is selected.
        /// </summary>
        public object[] SelectedOrActivePositionen
            => SelectedPositionen.Length > 0
               ? SelectedPositionen
               : ActivePosition != null ? new object[] { ActivePosition } : new object[0];

        /// <summary>
        /// Rows ticked in the grid's mark column (bulk approval).
        /// </summary>
        public object[] MarkedItems
        {
            get => _markedItems;
            set => SetProperty(ref _markedItems, value ?? new object[0]);
        }

        public bool IsDataGridFocused
        {
            get => _isDataGridFocused;
            set
            {
                // Raised even when unchanged, so setting true focuses the grid again.
                _isDataGridFocused = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Whether the grid keeps rows that no longer match its filter after an edit (the delta
        /// filter); null counts as on.
        /// </summary>
        public bool? IsDeltaFilterActive
        {
            get => _isDeltaFilterActive;
            set => SetProperty(ref _isDeltaFilterActive, value);
        }

        #endregion

        #region Loading

        public bool IsLoadingPositionen
        {
            get => _isLoadingPositionen;
            set => SetProperty(ref _isLoadingPositionen, value);
        }

        /// <summary>
        /// Shown over the grid when loading failed; empty text shows an empty grid without a message.
        /// </summary>
        public string LoadingErrorMessage
        {
            get => _loadingErrorMessage;
            set => SetProperty(ref _loadingErrorMessage, value);
        }

        /// <summary>
        /// Token of the current load; PrepareNewLoadOperation cancels it and starts a new one.
        /// </summary>
        protected CancellationToken LoadDataCt => _loadCts.Token;

        protected void PrepareNewLoadOperation()
        {
            var old = Interlocked.Exchange(ref _loadCts, new CancellationTokenSource());
            old.Cancel();
            old.Dispose();
        }

        /// <summary>
        /// Retry, circuit breaker and fallbacks of DataGridLoadingPolicyFactory: a failed load
        /// shows its message in LoadingErrorMessage and empties the grid.
        /// </summary>
        protected AsyncPolicy DataGridLoadingPolicy
            => _dataGridLoadingPolicy ?? (_dataGridLoadingPolicy = DataGridLoadingPolicyFactory.CreateDataGridLoadingPolicy(
                   Logger,
                   message => CurrentDispatcher.Invoke(() => LoadingErrorMessage = message),
                   () => CurrentDispatcher.Invoke(() => Positionen?.Clear())));

        /// <summary>
        /// Starts a new load operation, which cancels the one still running; subclasses load
        /// their rows after calling it.
        /// </summary>
        protected virtual Task ReloadData()
        {
            PrepareNewLoadOperation();
            return Task.CompletedTask;
        }

        protected Task ReloadDataAsync(DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return CurrentDispatcher.InvokeAsync(ReloadData, priority).Task.Unwrap();
        }

        public void ReloadDataAsyncFire()
        {
            TaskTools.FireAndLogException(ReloadDataAsync(), Logger);
        }

        #endregion

        #region Active position

        /// <summary>
        /// Runs once the active row has not changed for a moment.
        /// </summary>
        protected virtual void HandleActivePositionChangeDelayed()
        {
        }

        private void RestartActivePositionTimer()
        {
            if (_activePositionTimer == null)
            {
                _activePositionTimer = new DispatcherTimer(ActivePositionChangeDelay, DispatcherPriority.Background, (s, e) =>
                {
                    _activePositionTimer.Stop();
                    HandleActivePositionChangeDelayed();
                }, CurrentDispatcher);
            }

            _activePositionTimer.Stop();
            _activePositionTimer.Start();
        }

        #endregion

        #region Filter

        public DialogInteractionRequest<FilterNotification> FilterViewRequest { get; }

        public ICommand FilterCheckedCommand { get; protected set; }

        public ICommand FilterUncheckedCommand { get; protected set; }

        public bool IsFiltered
        {
            get => _isFiltered;
            set => SetProperty(ref _isFiltered, value);
        }

        public FilterPoco FilterApplied
        {
            get => _filterApplied;
            set => SetProperty(ref _filterApplied, value);
        }

        public FilterPoco FilterDefault => FilterPoco.CreateDefault();

        /// <summary>
        /// Labels and options of the filter dialog for this list.
        /// </summary>
        protected virtual FilterNotification CreateFilterNotification() => new FilterNotification();

        protected virtual bool CanExecuteShowFilter() => true;

        /// <summary>
        /// Asks for the filter; a confirmed dialog applies it and reloads, a cancelled one leaves
        /// the filter off. With filter sync on, the other lists get the filter too.
        /// </summary>
        protected async Task ExecuteFilterChecked()
        {
            var notification = CreateFilterNotification();
            notification.FilterDefault = FilterDefault;
            notification.FilterApplied = FilterApplied;

            var result = await FilterViewRequest.Raise(notification);
            if (result != null && result.Confirmed && result.Result != null)
            {
                FilterApplied = result.Result;
                IsFiltered = true;
                if (_filterSyncSource != null)
                    EventAggregator.GetEvent<FilterUpdateEvent>().Publish((_filterSyncSource, FilterApplied));
                await ReloadForFilter(false);
            }
            else
            {
                IsFiltered = false;
                RaisePropertyChanged(nameof(IsFiltered));
            }
        }

        protected async Task ExecuteFilterUnchecked()
        {
            IsFiltered = false;
            if (_filterSyncSource != null)
                EventAggregator.GetEvent<FilterUncheckedEvent>().Publish(_filterSyncSource);
            await ReloadForFilter(false);
        }

        /// <summary>
        /// Reloads after a filter change; fromFilterSync when the change came from another list.
        /// </summary>
        protected virtual Task ReloadForFilter(bool fromFilterSync)
        {
            return ReloadData();
        }

        /// <summary>
        /// Joins the lists that share one filter: a filter set or removed in one of them is taken
        /// over by the others under the given source name.
        /// </summary>
        protected void EnableFilterSync(string source)
        {
            DisableFilterSync();
            _filterSyncSource = source;
            EventAggregator.GetEvent<FilterUpdateEvent>().Subscribe(OnFilterUpdate, ThreadOption.UIThread);
            EventAggregator.GetEvent<FilterUncheckedEvent>().Subscribe(OnFilterUnchecked, ThreadOption.UIThread);
        }

        protected void DisableFilterSync()
        {
            if (_filterSyncSource == null)
                return;

            EventAggregator.GetEvent<FilterUpdateEvent>().Unsubscribe(OnFilterUpdate);
            EventAggregator.GetEvent<FilterUncheckedEvent>().Unsubscribe(OnFilterUnchecked);
            _filterSyncSource = null;
        }

        private void OnFilterUpdate((string source, FilterPoco filter) update)
        {
            if (update.source != _filterSyncSource)
                return;
            // The publishing list already holds this filter object; the other lists of the same
            // source take it over.
            if (ReferenceEquals(update.filter, FilterApplied))
                return;

            FilterApplied = update.filter;
            IsFiltered = true;
            TaskTools.FireAndLogException(ReloadForFilter(true), Logger);
        }

        private void OnFilterUnchecked(string source)
        {
            // The publishing list has already switched its filter off.
            if (source != _filterSyncSource || !IsFiltered)
                return;

            IsFiltered = false;
            TaskTools.FireAndLogException(ReloadForFilter(true), Logger);
        }

        #endregion

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            _activePositionTimer?.Stop();
            PrepareNewLoadOperation();
        }
    }
}
