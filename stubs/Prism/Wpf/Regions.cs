// Stand-in for Prism 7 (Prism.Wpf: Prism.Regions), written for this project from its callers.
// Regions hold views inside host controls, region managers find regions by name, and region
// navigation creates or re-uses views and asks the views in place whether they may be left.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using CommonServiceLocator;
using Prism.Common;

namespace Prism.Regions
{
    #region navigation

    public interface INavigateAsync
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public static class NavigationAsyncExtensions
    {
        public static void RequestNavigate(this INavigateAsync navigation, string target)
            => navigation.RequestNavigate(target, _ => { });

        public static void RequestNavigate(this INavigateAsync navigation, string target, Action<NavigationResult> navigationCallback)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback);

        public static void RequestNavigate(this INavigateAsync navigation, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public static void RequestNavigate(this INavigateAsync navigation, string target, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), _ => { }, navigationParameters);

        public static void RequestNavigate(this INavigateAsync navigation, Uri target)
            => navigation.RequestNavigate(target, _ => { });

        public static void RequestNavigate(this INavigateAsync navigation, Uri target, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(target, _ => { }, navigationParameters);
    }

    /// <summary>Parameters handed to the views taking part in a navigation; also read from the URI query.</summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        public NavigationParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return;
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty);
            }
        }

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                        return entry.Value;
                return null;
            }
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key) => _entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                {
                    if (entry.Value is T typed)
                    {
                        value = typed;
                        return true;
                    }
                    if (entry.Value == null && !typeof(T).IsValueType)
                    {
                        value = default(T);
                        return true;
                    }
                }
            }
            value = default(T);
            return false;
        }

        public T GetValue<T>(string key) => TryGetValue<T>(key, out var value) ? value : default(T);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            if (_entries.Count == 0)
                return string.Empty;
            return "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? string.Empty)));
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
            : this(navigationService, uri, null)
        {
        }

        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            var query = uri == null ? null : GetQuery(uri);
            Parameters = new NavigationParameters(query);
            if (navigationParameters != null)
                foreach (var parameter in navigationParameters)
                    Parameters.Add(parameter.Key, parameter.Value);
        }

        public IRegionNavigationService NavigationService { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationParameters Parameters { get; private set; }

        internal static string GetQuery(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.Query : uri.OriginalString;
            int index = text.IndexOf('?');
            return index < 0 ? string.Empty : text.Substring(index + 1);
        }

        /// <summary>The navigation target without its query, e.g. "AktionenView".</summary>
        internal static string GetTargetName(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            int index = text.IndexOf('?');
            if (index >= 0)
                text = text.Substring(0, index);
            return text.Trim('/');
        }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool? Result { get; private set; }

        public Exception Error { get; private set; }

        public NavigationContext Context { get; private set; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }
        NavigationParameters Parameters { get; set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }
        public NavigationParameters Parameters { get; set; }

        public override string ToString() => Uri?.ToString() ?? base.ToString();
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        IRegionNavigationJournalEntry CurrentEntry { get; }
        INavigateAsync NavigationTarget { get; set; }
        void Clear();
        void GoBack();
        void GoForward();
        void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory);
    }

    /// <summary>Back/forward history of one region.</summary>
    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<IRegionNavigationJournalEntry> _backStack = new Stack<IRegionNavigationJournalEntry>();
        private readonly Stack<IRegionNavigationJournalEntry> _forwardStack = new Stack<IRegionNavigationJournalEntry>();
        private bool _isNavigatingInternal;

        public INavigateAsync NavigationTarget { get; set; }

        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }

        public bool CanGoBack => _backStack.Count > 0;

        public bool CanGoForward => _forwardStack.Count > 0;

        public void GoBack()
        {
            if (!CanGoBack)
                return;
            var entry = _backStack.Peek();
            InternalNavigate(entry, result =>
            {
                if (result)
                {
                    if (CurrentEntry != null)
                        _forwardStack.Push(CurrentEntry);
                    _backStack.Pop();
                    CurrentEntry = entry;
                }
            });
        }

        public void GoForward()
        {
            if (!CanGoForward)
                return;
            var entry = _forwardStack.Peek();
            InternalNavigate(entry, result =>
            {
                if (result)
                {
                    if (CurrentEntry != null)
                        _backStack.Push(CurrentEntry);
                    _forwardStack.Pop();
                    CurrentEntry = entry;
                }
            });
        }

        public void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory)
        {
            if (_isNavigatingInternal)
                return;
            if (CurrentEntry != null)
                _backStack.Push(CurrentEntry);
            _forwardStack.Clear();
            CurrentEntry = persistInHistory ? entry : null;
        }

        public void Clear()
        {
            CurrentEntry = null;
            _backStack.Clear();
            _forwardStack.Clear();
        }

        private void InternalNavigate(IRegionNavigationJournalEntry entry, Action<bool> callback)
        {
            _isNavigatingInternal = true;
            NavigationTarget.RequestNavigate(entry.Uri, result =>
            {
                _isNavigatingInternal = false;
                callback(result.Result == true);
            }, entry.Parameters);
        }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext ?? throw new ArgumentNullException(nameof(navigationContext));
        }

        public NavigationContext NavigationContext { get; private set; }

        public Uri Uri => NavigationContext.Uri;
    }

    public class RegionNavigationFailedEventArgs : EventArgs
    {
        public RegionNavigationFailedEventArgs(NavigationContext navigationContext, Exception error = null)
        {
            NavigationContext = navigationContext;
            Error = error;
        }

        public NavigationContext NavigationContext { get; private set; }

        public Exception Error { get; private set; }
    }

    public interface IRegionNavigationService : INavigateAsync
    {
        IRegion Region { get; set; }
        IRegionNavigationJournal Journal { get; }
        event EventHandler<RegionNavigationEventArgs> Navigating;
        event EventHandler<RegionNavigationEventArgs> Navigated;
        event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;
    }

    public interface IRegionNavigationContentLoader
    {
        object LoadContent(IRegion region, NavigationContext navigationContext);
    }

    /// <summary>
    /// Finds the view a navigation goes to: a view of that name already in the region that accepts
    /// the navigation, else a new one from the service locator, added to the region.
    /// </summary>
    public class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        private readonly IServiceLocator _serviceLocator;

        public RegionNavigationContentLoader(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            if (region == null)
                throw new ArgumentNullException(nameof(region));
            if (navigationContext == null)
                throw new ArgumentNullException(nameof(navigationContext));

            var acceptingCandidate = FindAcceptingCandidate(region, navigationContext);
            if (acceptingCandidate != null)
                return acceptingCandidate;

            var contract = GetContractFromNavigationContext(navigationContext);
            var view = CreateNewRegionItem(contract);
            AddViewToRegion(region, view);
            return view;
        }

        /// <summary>The view already in the region that accepts this navigation, or null.</summary>
        protected object FindAcceptingCandidate(IRegion region, NavigationContext navigationContext)
        {
            var contract = GetContractFromNavigationContext(navigationContext);
            foreach (var candidate in GetCandidatesFromRegion(region, contract).ToList())
            {
                var navigationAware = MvvmHelpers.GetImplementerFromViewOrViewModel<INavigationAware>(candidate);
                if (navigationAware == null || navigationAware.IsNavigationTarget(navigationContext))
                    return candidate;
            }
            return null;
        }

        protected virtual void AddViewToRegion(IRegion region, object view)
        {
            region.Add(view);
        }

        protected virtual object CreateNewRegionItem(string candidateTargetContract)
        {
            try
            {
                return _serviceLocator.GetInstance<object>(candidateTargetContract);
            }
            catch (ActivationException e)
            {
                throw new InvalidOperationException($"Die View {candidateTargetContract} konnte nicht erzeugt werden.", e);
            }
        }

        protected virtual string GetContractFromNavigationContext(NavigationContext navigationContext)
        {
            return NavigationContext.GetTargetName(navigationContext.Uri);
        }

        protected virtual IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            return region.Views.Where(v =>
                string.Equals(v.GetType().Name, candidateNavigationContract, StringComparison.Ordinal) ||
                string.Equals(v.GetType().FullName, candidateNavigationContract, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Runs a navigation in its region: the active views may veto it, then the target view is
    /// loaded, activated and told it was navigated to.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly IRegionNavigationContentLoader _regionNavigationContentLoader;
        private NavigationContext _currentNavigationContext;

        public RegionNavigationService(IServiceLocator serviceLocator, IRegionNavigationContentLoader regionNavigationContentLoader, IRegionNavigationJournal journal)
        {
            _serviceLocator = serviceLocator;
            _regionNavigationContentLoader = regionNavigationContentLoader ?? throw new ArgumentNullException(nameof(regionNavigationContentLoader));
            Journal = journal ?? throw new ArgumentNullException(nameof(journal));
            Journal.NavigationTarget = this;
        }

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; private set; }

        public event EventHandler<RegionNavigationEventArgs> Navigating;
        public event EventHandler<RegionNavigationEventArgs> Navigated;
        public event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(target, navigationCallback, null);
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (navigationCallback == null)
                throw new ArgumentNullException(nameof(navigationCallback));
            try
            {
                DoNavigate(target, navigationCallback, navigationParameters);
            }
            catch (Exception e)
            {
                NotifyNavigationFailed(new NavigationContext(this, target, navigationParameters), navigationCallback, e);
            }
        }

        private void DoNavigate(Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (Region == null)
                throw new InvalidOperationException("Der NavigationService hat keine Region.");

            _currentNavigationContext = new NavigationContext(this, source, navigationParameters);
            Navigating?.Invoke(this, new RegionNavigationEventArgs(_currentNavigationContext));
            var activeViews = Region.ActiveViews.ToArray();
            RequestCanNavigateFromOnCurrentlyActiveView(_currentNavigationContext, navigationCallback, activeViews, 0);
        }

        private void RequestCanNavigateFromOnCurrentlyActiveView(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, object[] activeViews, int currentViewIndex)
        {
            if (currentViewIndex < activeViews.Length)
            {
                var view = activeViews[currentViewIndex];
                if (view is IConfirmNavigationRequest viewConfirm)
                {
                    viewConfirm.ConfirmNavigationRequest(navigationContext, canNavigate =>
                    {
                        if (IsNavigationCancelled(navigationContext, canNavigate, navigationCallback))
                            return;
                        RequestCanNavigateFromOnCurrentlyActiveViewModel(navigationContext, navigationCallback, activeViews, currentViewIndex);
                    });
                }
                else
                {
                    RequestCanNavigateFromOnCurrentlyActiveViewModel(navigationContext, navigationCallback, activeViews, currentViewIndex);
                }
            }
            else
            {
                ExecuteNavigation(navigationContext, activeViews, navigationCallback);
            }
        }

        private void RequestCanNavigateFromOnCurrentlyActiveViewModel(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, object[] activeViews, int currentViewIndex)
        {
            if (activeViews[currentViewIndex] is FrameworkElement element && element.DataContext is IConfirmNavigationRequest vmConfirm && !ReferenceEquals(vmConfirm, element))
            {
                vmConfirm.ConfirmNavigationRequest(navigationContext, canNavigate =>
                {
                    if (IsNavigationCancelled(navigationContext, canNavigate, navigationCallback))
                        return;
                    RequestCanNavigateFromOnCurrentlyActiveView(navigationContext, navigationCallback, activeViews, currentViewIndex + 1);
                });
            }
            else
            {
                RequestCanNavigateFromOnCurrentlyActiveView(navigationContext, navigationCallback, activeViews, currentViewIndex + 1);
            }
        }

        private bool IsNavigationCancelled(NavigationContext navigationContext, bool canNavigate, Action<NavigationResult> navigationCallback)
        {
            if (!canNavigate || navigationContext != _currentNavigationContext)
            {
                navigationCallback(new NavigationResult(navigationContext, false));
                return true;
            }
            return false;
        }

        private void ExecuteNavigation(NavigationContext navigationContext, object[] activeViews, Action<NavigationResult> navigationCallback)
        {
            try
            {
                if (navigationContext != _currentNavigationContext)
                {
                    navigationCallback(new NavigationResult(navigationContext, false));
                    return;
                }

                object view = _regionNavigationContentLoader.LoadContent(Region, navigationContext);

                foreach (var activeView in activeViews)
                    MvvmHelpers.ViewAndViewModelAction<INavigationAware>(activeView, n => n.OnNavigatedFrom(navigationContext));

                Region.Activate(view);

                var journalEntry = new RegionNavigationJournalEntry { Uri = navigationContext.Uri, Parameters = navigationContext.Parameters };
                Journal.RecordNavigation(journalEntry, !(MvvmHelpers.GetImplementerFromViewOrViewModel<IJournalAware>(view)?.PersistInHistory() == false));

                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedTo(navigationContext));

                navigationCallback(new NavigationResult(navigationContext, true));
                Navigated?.Invoke(this, new RegionNavigationEventArgs(navigationContext));
            }
            catch (Exception e)
            {
                NotifyNavigationFailed(navigationContext, navigationCallback, e);
            }
        }

        private void NotifyNavigationFailed(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, Exception e)
        {
            navigationCallback(e != null ? new NavigationResult(navigationContext, e) : new NavigationResult(navigationContext, false));
            NavigationFailed?.Invoke(this, new RegionNavigationFailedEventArgs(navigationContext, e));
        }
    }

    public interface IJournalAware
    {
        bool PersistInHistory();
    }

    #endregion

    #region region

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegion : INavigateAsync, INotifyPropertyChanged
    {
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        object Context { get; set; }
        string Name { get; set; }
        Comparison<object> SortComparison { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);
        void Remove(object view);
        void RemoveAll();
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
        IRegionManager RegionManager { get; set; }
        IRegionBehaviorCollection Behaviors { get; }
        IRegionNavigationService NavigationService { get; set; }
    }

    /// <summary>One view of a region with its name and whether it is active.</summary>
    public class ItemMetadata : DependencyObject
    {
        private string _name;
        private bool _isActive;

        public ItemMetadata(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }

        public event EventHandler MetadataChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    InvokeMetadataChanged();
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    InvokeMetadataChanged();
                }
            }
        }

        public void InvokeMetadataChanged()
        {
            MetadataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The region's views (all or only the active ones), kept in step with its metadata.</summary>
    public class ViewsCollection : IViewsCollection
    {
        private readonly ObservableCollection<ItemMetadata> _subjectCollection;
        private readonly Predicate<ItemMetadata> _filter;
        private readonly List<object> _filteredItems = new List<object>();
        private readonly List<ItemMetadata> _monitored = new List<ItemMetadata>();
        private Comparison<object> _sort;

        public ViewsCollection(ObservableCollection<ItemMetadata> list, Predicate<ItemMetadata> filter)
        {
            _subjectCollection = list;
            _filter = filter;
            foreach (var item in list)
                Monitor(item);
            _subjectCollection.CollectionChanged += SourceCollectionChanged;
            Update(false);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public Comparison<object> SortComparison
        {
            get { return _sort; }
            set
            {
                _sort = value;
                Update(true);
            }
        }

        public bool Contains(object value) => _filteredItems.Contains(value);

        public IEnumerator<object> GetEnumerator() => _filteredItems.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Monitor(ItemMetadata item)
        {
            if (_monitored.Any(m => ReferenceEquals(m, item)))
                return;
            _monitored.Add(item);
            item.MetadataChanged += OnItemMetadataChanged;
        }

        private void Unmonitor(ItemMetadata item)
        {
            int index = _monitored.FindIndex(m => ReferenceEquals(m, item));
            if (index < 0)
                return;
            _monitored.RemoveAt(index);
            item.MetadataChanged -= OnItemMetadataChanged;
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ItemMetadata item in e.OldItems)
                    Unmonitor(item);
            if (e.NewItems != null)
                foreach (ItemMetadata item in e.NewItems)
                    Monitor(item);
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in _monitored.ToList())
                    if (!_subjectCollection.Any(m => ReferenceEquals(m, item)))
                        Unmonitor(item);
                foreach (var item in _subjectCollection)
                    Monitor(item);
            }
            Update(false);
        }

        private void OnItemMetadataChanged(object sender, EventArgs e)
        {
            Update(false);
        }

        /// <summary>Recomputes the filtered list and reports removals and additions (or a reset when re-sorted).</summary>
        private void Update(bool resorted)
        {
            var newItems = _subjectCollection.Where(m => _filter(m)).Select(m => m.Item).ToList();
            if (_sort != null)
                newItems.Sort(_sort);

            var removed = _filteredItems.Where(i => !newItems.Contains(i)).ToList();
            var added = newItems.Where(i => !_filteredItems.Contains(i)).ToList();
            var oldOrder = _filteredItems.ToList();

            if (resorted && !removed.Any() && !added.Any())
            {
                if (!oldOrder.SequenceEqual(newItems))
                {
                    _filteredItems.Clear();
                    _filteredItems.AddRange(newItems);
                    CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                return;
            }

            foreach (var item in removed)
            {
                int index = _filteredItems.IndexOf(item);
                _filteredItems.RemoveAt(index);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
            foreach (var item in added)
            {
                int index = newItems.IndexOf(item);
                if (index > _filteredItems.Count)
                    index = _filteredItems.Count;
                _filteredItems.Insert(index, item);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
        }
    }

    /// <summary>Region whose views may all be active at the same time.</summary>
    public class Region : IRegion
    {
        private ObservableCollection<ItemMetadata> _itemMetadataCollection;
        private ViewsCollection _views;
        private ViewsCollection _activeViews;
        private string _name;
        private object _context;
        private IRegionManager _regionManager;
        private IRegionNavigationService _regionNavigationService;
        private Comparison<object> _sort;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
            _sort = DefaultSortComparison;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IRegionBehaviorCollection Behaviors { get; private set; }

        public object Context
        {
            get { return _context; }
            set
            {
                if (_context != value)
                {
                    _context = value;
                    OnPropertyChanged(nameof(Context));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != null && _name != value)
                    throw new InvalidOperationException($"Der Name der Region kann nicht von {_name} auf {value} geändert werden.");
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("Der Name der Region darf nicht leer sein.");
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public virtual IViewsCollection Views
        {
            get
            {
                if (_views == null)
                    _views = new ViewsCollection(ItemMetadataCollection, x => true) { SortComparison = _sort };
                return _views;
            }
        }

        public virtual IViewsCollection ActiveViews
        {
            get
            {
                if (_activeViews == null)
                    _activeViews = new ViewsCollection(ItemMetadataCollection, x => x.IsActive) { SortComparison = _sort };
                return _activeViews;
            }
        }

        public Comparison<object> SortComparison
        {
            get { return _sort; }
            set
            {
                _sort = value;
                if (_views != null)
                    _views.SortComparison = value;
                if (_activeViews != null)
                    _activeViews.SortComparison = value;
            }
        }

        public IRegionManager RegionManager
        {
            get { return _regionManager; }
            set
            {
                if (_regionManager != value)
                {
                    _regionManager = value;
                    OnPropertyChanged(nameof(RegionManager));
                }
            }
        }

        /// <summary>Created on first use from the region manager's service locator.</summary>
        public IRegionNavigationService NavigationService
        {
            get
            {
                if (_regionNavigationService == null)
                {
                    var locator = (RegionManager as RegionManager)?.ServiceLocator ?? Prism.Regions.RegionManager.DefaultServiceLocator;
                    _regionNavigationService = locator.GetInstance<IRegionNavigationService>();
                    _regionNavigationService.Region = this;
                }
                return _regionNavigationService;
            }
            set { _regionNavigationService = value; }
        }

        protected internal ObservableCollection<ItemMetadata> ItemMetadataCollection
        {
            get
            {
                if (_itemMetadataCollection == null)
                    _itemMetadataCollection = new ObservableCollection<ItemMetadata>();
                return _itemMetadataCollection;
            }
        }

        public IRegionManager Add(object view) => Add(view, null, false);

        public IRegionManager Add(object view, string viewName) => Add(view, viewName, false);

        public virtual IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            var manager = createRegionManagerScope ? RegionManager?.CreateRegionManager() : RegionManager;
            InnerAdd(view, viewName, manager);
            return manager;
        }

        private void InnerAdd(object view, string viewName, IRegionManager scopedRegionManager)
        {
            if (ItemMetadataCollection.Any(m => m.Item == view))
                throw new InvalidOperationException("Die View ist bereits in der Region.");
            if (!string.IsNullOrEmpty(viewName) && ItemMetadataCollection.Any(m => m.Name == viewName))
                throw new InvalidOperationException($"In der Region gibt es schon eine View namens {viewName}.");
            var itemMetadata = new ItemMetadata(view);
            if (!string.IsNullOrEmpty(viewName))
                itemMetadata.Name = viewName;
            if (view is DependencyObject dependencyObject && scopedRegionManager != null)
                Prism.Regions.RegionManager.SetRegionManager(dependencyObject, scopedRegionManager);
            ItemMetadataCollection.Add(itemMetadata);
        }

        public virtual void Remove(object view)
        {
            var itemMetadata = GetItemMetadataOrThrow(view);
            // Found by reference: metadata objects are matched as objects, never by value.
            for (int i = 0; i < ItemMetadataCollection.Count; i++)
            {
                if (ReferenceEquals(ItemMetadataCollection[i], itemMetadata))
                {
                    ItemMetadataCollection.RemoveAt(i);
                    break;
                }
            }
            if (view is DependencyObject dependencyObject && Prism.Regions.RegionManager.GetRegionManager(dependencyObject) == RegionManager)
                dependencyObject.ClearValue(Prism.Regions.RegionManager.RegionManagerProperty);
        }

        public void RemoveAll()
        {
            foreach (var view in Views.ToList())
                Remove(view);
        }

        public virtual void Activate(object view)
        {
            var itemMetadata = GetItemMetadataOrThrow(view);
            if (!itemMetadata.IsActive)
                itemMetadata.IsActive = true;
        }

        public virtual void Deactivate(object view)
        {
            var itemMetadata = GetItemMetadataOrThrow(view);
            if (itemMetadata.IsActive)
                itemMetadata.IsActive = false;
        }

        public virtual object GetView(string viewName)
        {
            if (string.IsNullOrEmpty(viewName))
                throw new ArgumentException("Der Name der View darf nicht leer sein.", nameof(viewName));
            return ItemMetadataCollection.FirstOrDefault(m => m.Name == viewName)?.Item;
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            RequestNavigate(target, navigationCallback, null);
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);
        }

        private ItemMetadata GetItemMetadataOrThrow(object view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            var itemMetadata = ItemMetadataCollection.FirstOrDefault(m => m.Item == view);
            if (itemMetadata == null)
                throw new ArgumentException("Die View ist nicht in der Region.", nameof(view));
            return itemMetadata;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Orders views by their ViewSortHint attribute; views without one keep their order after those with one.</summary>
        public static int DefaultSortComparison(object x, object y)
        {
            var xHint = GetSortHint(x);
            var yHint = GetSortHint(y);
            if (xHint == null)
                return yHint == null ? 0 : 1;
            if (yHint == null)
                return -1;
            return string.Compare(xHint, yHint, StringComparison.Ordinal);
        }

        private static string GetSortHint(object view)
        {
            if (view == null)
                return null;
            var attribute = (ViewSortHintAttribute)Attribute.GetCustomAttribute(view.GetType(), typeof(ViewSortHintAttribute), true);
            return attribute?.Hint;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint)
        {
            Hint = hint;
        }

        public string Hint { get; private set; }
    }

    /// <summary>Region with at most one active view: activating one deactivates the rest.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            var currentActiveView = ActiveViews.FirstOrDefault();
            if (currentActiveView != null && currentActiveView != view && Views.Contains(currentActiveView))
                base.Deactivate(currentActiveView);
            base.Activate(view);
        }
    }

    /// <summary>Region whose views are always all active.</summary>
    public class AllActiveRegion : Region
    {
        public override IViewsCollection ActiveViews => Views;

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("In einer AllActiveRegion kann keine View deaktiviert werden.");
        }
    }

    /// <summary>The regions of one region manager, by name.</summary>
    public class RegionCollection : IRegionCollection
    {
        private readonly IRegionManager _regionManager;
        private readonly List<IRegion> _regions = new List<IRegion>();

        public RegionCollection(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IRegion this[string regionName]
        {
            get
            {
                var region = GetRegionByName(regionName);
                if (region == null)
                    throw new KeyNotFoundException($"Der RegionManager kennt keine Region namens {regionName}.");
                return region;
            }
        }

        public void Add(IRegion region)
        {
            if (region == null)
                throw new ArgumentNullException(nameof(region));
            if (region.Name == null)
                throw new InvalidOperationException("Eine Region ohne Namen kann nicht hinzugefügt werden.");
            if (GetRegionByName(region.Name) != null)
                throw new ArgumentException($"Eine Region namens {region.Name} ist bereits registriert.");
            _regions.Add(region);
            region.RegionManager = _regionManager;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region, _regions.Count - 1));
        }

        public bool Remove(string regionName)
        {
            var region = GetRegionByName(regionName);
            if (region == null)
                return false;
            int index = _regions.IndexOf(region);
            _regions.Remove(region);
            region.RegionManager = null;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region, index));
            return true;
        }

        public bool ContainsRegionWithName(string regionName) => GetRegionByName(regionName) != null;

        public IEnumerator<IRegion> GetEnumerator() => _regions.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private IRegion GetRegionByName(string regionName) => _regions.FirstOrDefault(r => r.Name == regionName);
    }

    #endregion
}
