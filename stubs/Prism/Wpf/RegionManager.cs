// Stand-in for Prism 7 (Prism.Wpf: Prism.Regions), written for this project from its callers.
// Region managers, the attached properties that turn a control into a region, region adapters,
// region behaviours and the registry of views that regions fill themselves from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CommonServiceLocator;
using Prism.Common;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager CreateRegionManager();
        IRegionManager AddToRegion(string regionName, object view);
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, Uri source);
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Keeps the regions of one scope by name. A control becomes a region through the attached
    /// RegionName; the region is created with the adapter for its control type once a region
    /// manager is found on the control or above it in the tree.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        #region attached properties

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnSetRegionNameCallback));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), null);

        public static readonly DependencyProperty RegionContextProperty =
            DependencyProperty.RegisterAttached("RegionContext", typeof(object), typeof(RegionManager), new PropertyMetadata(OnRegionContextChanged));

        private static readonly DependencyProperty CreatedRegionProperty =
            DependencyProperty.RegisterAttached("CreatedRegion", typeof(IRegion), typeof(RegionManager), null);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            target.SetValue(RegionManagerProperty, value);
        }

        public static object GetRegionContext(DependencyObject target) => target.GetValue(RegionContextProperty);

        public static void SetRegionContext(DependencyObject target, object value) => target.SetValue(RegionContextProperty, value);

        private static void OnRegionContextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var context = RegionContext.GetObservableContext(depObj);
            if (!Equals(context.Value, e.NewValue))
                context.Value = e.NewValue;
        }

        /// <summary>
        /// Hosts whose region is not (or no longer) registered, e.g. controls in a tab that was never
        /// shown. Reading Regions retries them, as long as a region manager is found above them.
        /// </summary>
        private static readonly List<WeakReference<DependencyObject>> PendingHosts = new List<WeakReference<DependencyObject>>();

        private static void OnSetRegionNameCallback(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            if (DesignerProperties.GetIsInDesignMode(element) || args.NewValue == null)
                return;
            AddPending(element);
            if (element is FrameworkElement fe)
            {
                fe.Loaded += (_, __) => TryCreateAndRegisterRegion(fe);
                fe.Unloaded += (_, __) =>
                {
                    UnregisterRegion(fe);
                    AddPending(fe);
                };
                if (fe.IsLoaded)
                    TryCreateAndRegisterRegion(fe);
            }
            else
            {
                TryCreateAndRegisterRegion(element);
            }
        }

        private static void AddPending(DependencyObject host)
        {
            lock (PendingHosts)
            {
                PendingHosts.RemoveAll(r => !r.TryGetTarget(out var h) || ReferenceEquals(h, host));
                PendingHosts.Add(new WeakReference<DependencyObject>(host));
            }
        }

        /// <summary>Creates and registers the regions of pending hosts that belong to this thread.</summary>
        public static void UpdateRegions()
        {
            if (_updatingRegions)
                return;
            List<DependencyObject> hosts;
            lock (PendingHosts)
            {
                PendingHosts.RemoveAll(r => !r.TryGetTarget(out _));
                hosts = PendingHosts.Select(r => r.TryGetTarget(out var h) ? h : null).Where(h => h != null && h.CheckAccess()).ToList();
            }
            _updatingRegions = true;
            try
            {
                foreach (var host in hosts)
                    TryCreateAndRegisterRegion(host);
            }
            finally
            {
                _updatingRegions = false;
            }
        }

        [ThreadStatic]
        private static bool _updatingRegions;

        /// <summary>
        /// Creates the region of the host the first time a region manager is reachable, and adds it
        /// to that manager (again, after the host was unloaded and loaded).
        /// </summary>
        private static void TryCreateAndRegisterRegion(DependencyObject host)
        {
            var regionName = GetRegionName(host);
            if (string.IsNullOrEmpty(regionName))
                return;
            var regionManager = FindRegionManager(host);
            if (regionManager == null)
                return;

            var region = (IRegion)host.GetValue(CreatedRegionProperty);
            if (region == null)
            {
                var locator = (regionManager as RegionManager)?.ServiceLocator ?? DefaultServiceLocator;
                var mappings = locator.GetInstance<RegionAdapterMappings>();
                var adapter = mappings.GetMapping(host.GetType());
                region = adapter.Initialize(host, regionName);
                host.SetValue(CreatedRegionProperty, region);
            }
            lock (PendingHosts)
                PendingHosts.RemoveAll(r => !r.TryGetTarget(out var h) || ReferenceEquals(h, host));
            var registered = (regionManager as RegionManager)?._regionCollection ?? regionManager.Regions;
            if (region.RegionManager != null && ((region.RegionManager as RegionManager)?._regionCollection ?? region.RegionManager.Regions).Contains(region))
                return;
            if (registered.ContainsRegionWithName(regionName))
                registered.Remove(regionName);
            registered.Add(region);
        }

        private static void UnregisterRegion(DependencyObject host)
        {
            var region = (IRegion)host.GetValue(CreatedRegionProperty);
            var manager = region?.RegionManager;
            var registered = (manager as RegionManager)?._regionCollection ?? manager?.Regions;
            if (registered != null && registered.Contains(region))
                registered.Remove(region.Name);
        }

        /// <summary>The region manager on the element or its nearest ancestor (logical, else visual tree).</summary>
        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            var current = element;
            while (current != null)
            {
                var manager = GetRegionManager(current);
                if (manager != null)
                    return manager;
                var parent = LogicalTreeHelper.GetParent(current);
                if (parent == null && (current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                    parent = VisualTreeHelper.GetParent(current);
                if (parent == null && current is FrameworkElement fe)
                    parent = fe.TemplatedParent;
                current = parent;
            }
            return null;
        }

        #endregion

        /// <summary>The application's locator (set by PrismApplication); used when a region manager has none of its own.</summary>
        public static IServiceLocator DefaultServiceLocator
        {
            get
            {
                if (!CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
                    throw new InvalidOperationException("Es ist kein ServiceLocator gesetzt.");
                return CommonServiceLocator.ServiceLocator.Current;
            }
        }

        private readonly RegionCollection _regionCollection;
        private IServiceLocator _serviceLocator;
        private IRegionViewRegistry _regionViewRegistry;

        public RegionManager()
        {
            _regionCollection = new RegionCollection(this);
        }

        public RegionManager(IServiceLocator serviceLocator, IRegionViewRegistry regionViewRegistry)
            : this()
        {
            _serviceLocator = serviceLocator;
            _regionViewRegistry = regionViewRegistry;
        }

        /// <summary>The locator region adapters, behaviours, navigation services and views of this scope come from.</summary>
        public IServiceLocator ServiceLocator
        {
            get { return _serviceLocator ?? DefaultServiceLocator; }
            set { _serviceLocator = value; }
        }

        protected IRegionViewRegistry RegionViewRegistry
        {
            get { return _regionViewRegistry ?? (_regionViewRegistry = ServiceLocator.GetInstance<IRegionViewRegistry>()); }
        }

        /// <summary>The regions of this manager; reading them first creates regions of hosts still waiting for it.</summary>
        public IRegionCollection Regions
        {
            get
            {
                UpdateRegions();
                return _regionCollection;
            }
        }

        public virtual IRegionManager CreateRegionManager()
        {
            var manager = (RegionManager)Activator.CreateInstance(GetType(), true);
            manager._serviceLocator = _serviceLocator;
            manager._regionViewRegistry = _regionViewRegistry;
            return manager;
        }

        public IRegionManager AddToRegion(string regionName, object view)
        {
            if (!Regions.ContainsRegionWithName(regionName))
                throw new ArgumentException($"Die Region {regionName} ist nicht bekannt.", nameof(regionName));
            return Regions[regionName].Add(view);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            RegionViewRegistry.RegisterViewWithRegion(regionName, viewType);
            return this;
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            RegionViewRegistry.RegisterViewWithRegion(regionName, getContentDelegate);
            return this;
        }

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, Uri source)
            => RequestNavigate(regionName, source, _ => { }, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationCallback, null);

        public void RequestNavigate(string regionName, string source)
            => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), _ => { }, null);

        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, target, _ => { }, navigationParameters);

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), _ => { }, navigationParameters);

        /// <summary>A missing region is reported to the callback as a failed navigation.</summary>
        public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (navigationCallback == null)
                throw new ArgumentNullException(nameof(navigationCallback));
            if (Regions.ContainsRegionWithName(regionName))
                Regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
            else
                navigationCallback(new NavigationResult(new NavigationContext(null, target, navigationParameters), false));
        }
    }

    public static class RegionManagerExtensions
    {
        public static IRegionManager RegisterViewWithRegion<T>(this IRegionManager regionManager, string regionName)
            => regionManager.RegisterViewWithRegion(regionName, typeof(T));
    }

    /// <summary>The region context of a view, as a value that announces its changes.</summary>
    public static class RegionContext
    {
        private static readonly DependencyProperty ObservableRegionContextProperty =
            DependencyProperty.RegisterAttached("ObservableRegionContext", typeof(ObservableObject<object>), typeof(RegionContext), null);

        public static ObservableObject<object> GetObservableContext(DependencyObject view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            var context = view.GetValue(ObservableRegionContextProperty) as ObservableObject<object>;
            if (context == null)
            {
                context = new ObservableObject<object>();
                view.SetValue(ObservableRegionContextProperty, context);
            }
            return context;
        }
    }

    #region view registry

    public class ViewRegisteredEventArgs : EventArgs
    {
        public ViewRegisteredEventArgs(string regionName, Func<object> getViewDelegate)
        {
            RegionName = regionName;
            GetView = getViewDelegate;
        }

        public string RegionName { get; private set; }

        public Func<object> GetView { get; private set; }
    }

    public interface IRegionViewRegistry
    {
        event EventHandler<ViewRegisteredEventArgs> ContentRegistered;
        IEnumerable<object> GetContents(string regionName);
        void RegisterViewWithRegion(string regionName, Type viewType);
        void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    /// <summary>Views registered per region name; a region fills itself from here when it is created.</summary>
    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly IServiceLocator _locator;
        private readonly Dictionary<string, List<Func<object>>> _registeredContent = new Dictionary<string, List<Func<object>>>();

        public RegionViewRegistry(IServiceLocator locator)
        {
            _locator = locator;
        }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        public IEnumerable<object> GetContents(string regionName)
        {
            if (!_registeredContent.TryGetValue(regionName, out var delegates))
                return Enumerable.Empty<object>();
            return delegates.Select(d => d()).ToList();
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            RegisterViewWithRegion(regionName, () => _locator.GetInstance(viewType));
        }

        public void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            if (!_registeredContent.TryGetValue(regionName, out var delegates))
                _registeredContent[regionName] = delegates = new List<Func<object>>();
            delegates.Add(getContentDelegate);
            ContentRegistered?.Invoke(this, new ViewRegisteredEventArgs(regionName, getContentDelegate));
        }
    }

    #endregion

    #region behaviours

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get { return _region; }
            set
            {
                if (IsAttached)
                    throw new InvalidOperationException("Die Region kann nach dem Anhängen nicht mehr geändert werden.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null)
                throw new InvalidOperationException("Das Behavior braucht eine Region, bevor es angehängt wird.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);
        bool ContainsKey(string key);
        IRegionBehavior this[string key] { get; }
    }

    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly Dictionary<string, IRegionBehavior> _behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region)
        {
            _region = region;
        }

        public IRegionBehavior this[string key] => _behaviors[key];

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (regionBehavior == null)
                throw new ArgumentNullException(nameof(regionBehavior));
            if (_behaviors.ContainsKey(key))
                throw new ArgumentException($"Ein Behavior mit dem Schlüssel {key} ist bereits vorhanden.", nameof(key));
            _behaviors.Add(key, regionBehavior);
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>The behaviour types every new region gets, by key; instances come from the locator.</summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly List<KeyValuePair<string, Type>> _registeredBehaviors = new List<KeyValuePair<string, Type>>();

        public RegionBehaviorFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (behaviorKey == null)
                throw new ArgumentNullException(nameof(behaviorKey));
            if (behaviorType == null)
                throw new ArgumentNullException(nameof(behaviorType));
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType.Name} ist kein IRegionBehavior.", nameof(behaviorType));
            if (ContainsKey(behaviorKey))
                return;
            _registeredBehaviors.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
        }

        public bool ContainsKey(string behaviorKey) => _registeredBehaviors.Any(b => b.Key == behaviorKey);

        public IRegionBehavior CreateFromKey(string key)
        {
            var entry = _registeredBehaviors.FirstOrDefault(b => b.Key == key);
            if (entry.Key == null)
                throw new ArgumentException($"Kein Behavior mit dem Schlüssel {key}.", nameof(key));
            return (IRegionBehavior)_serviceLocator.GetInstance(entry.Value);
        }

        public IEnumerator<string> GetEnumerator() => _registeredBehaviors.Select(b => b.Key).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    #endregion

    #region adapters

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>Adapters for control types; a control uses the one of its nearest registered base type.</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null)
                throw new ArgumentNullException(nameof(controlType));
            if (adapter == null)
                throw new ArgumentNullException(nameof(adapter));
            if (_mappings.ContainsKey(controlType))
                throw new InvalidOperationException($"Für {controlType.Name} ist bereits ein RegionAdapter registriert.");
            _mappings.Add(controlType, adapter);
        }

        public void RegisterMapping<TControl>(IRegionAdapter adapter) => RegisterMapping(typeof(TControl), adapter);

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
                if (_mappings.TryGetValue(type, out var adapter))
                    return adapter;
            throw new KeyNotFoundException($"Für {controlType.Name} ist kein RegionAdapter registriert.");
        }
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        protected IRegionBehaviorFactory RegionBehaviorFactory { get; set; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionName == null)
                throw new ArgumentNullException(nameof(regionName));
            var region = CreateRegion();
            region.Name = regionName;
            SetObservableRegionOnHostingControl(region, regionTarget);
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            return Initialize(GetCastedObject(regionTarget), regionName);
        }

        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null)
                return;
            var dependencyObjectRegionTarget = regionTarget as DependencyObject;
            foreach (var behaviorKey in RegionBehaviorFactory)
            {
                if (region.Behaviors.ContainsKey(behaviorKey))
                    continue;
                var behavior = RegionBehaviorFactory.CreateFromKey(behaviorKey);
                if (behavior is IHostAwareRegionBehavior hostAware)
                    hostAware.HostControl = dependencyObjectRegionTarget;
                region.Behaviors.Add(behaviorKey, behavior);
            }
        }

        protected virtual void AttachBehaviors(IRegion region, T regionTarget) { }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();

        private static T GetCastedObject(object regionTarget)
        {
            if (regionTarget == null)
                throw new ArgumentNullException(nameof(regionTarget));
            if (!(regionTarget is T casted))
                throw new InvalidOperationException($"Der RegionAdapter erwartet ein {typeof(T).Name}, bekam aber {regionTarget.GetType().Name}.");
            return casted;
        }

        private static void SetObservableRegionOnHostingControl(IRegion region, T regionTarget)
        {
            if (regionTarget is DependencyObject target)
                RegionHost.SetRegion(target, region);
        }
    }

    /// <summary>Remembers on the hosting control which region it shows.</summary>
    internal static class RegionHost
    {
        private static readonly DependencyProperty RegionProperty =
            DependencyProperty.RegisterAttached("HostedRegion", typeof(IRegion), typeof(RegionHost), null);

        public static void SetRegion(DependencyObject target, IRegion region) => target.SetValue(RegionProperty, region);

        public static IRegion GetRegion(DependencyObject target) => (IRegion)target.GetValue(RegionProperty);
    }

    /// <summary>A ContentControl shows the region's active view; the first view added becomes active.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget == null)
                throw new ArgumentNullException(nameof(regionTarget));
            bool contentIsSet = regionTarget.Content != null || regionTarget.ReadLocalValue(ContentControl.ContentProperty) is System.Windows.Data.BindingExpressionBase;
            if (contentIsSet)
                throw new InvalidOperationException("Ein ContentControl, dessen Content gesetzt ist, kann keine Region sein.");

            region.ActiveViews.CollectionChanged += (_, __) =>
            {
                regionTarget.Content = region.ActiveViews.FirstOrDefault();
            };
            region.Views.CollectionChanged += (_, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>An ItemsControl shows all views of the region.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget == null)
                throw new ArgumentNullException(nameof(regionTarget));
            bool itemsSourceIsSet = regionTarget.ItemsSource != null || regionTarget.ReadLocalValue(ItemsControl.ItemsSourceProperty) is System.Windows.Data.BindingExpressionBase;
            if (itemsSourceIsSet)
                throw new InvalidOperationException("Ein ItemsControl mit ItemsSource kann keine Region sein.");
            // Items written in XAML become views of the region.
            if (regionTarget.Items.Count > 0)
            {
                foreach (var childItem in regionTarget.Items.Cast<object>().ToList())
                    region.Add(childItem);
                regionTarget.Items.Clear();
            }
            regionTarget.ItemsSource = new ObservableViews(region.Views);
        }

        protected override IRegion CreateRegion() => new AllActiveRegion();
    }

    /// <summary>A Selector shows all views; the selected item is the active view.</summary>
    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, Selector regionTarget)
        {
            if (regionTarget == null)
                throw new ArgumentNullException(nameof(regionTarget));
            if (regionTarget.Items.Count > 0)
            {
                foreach (var childItem in regionTarget.Items.Cast<object>().ToList())
                    region.Add(childItem);
                regionTarget.Items.Clear();
            }
            regionTarget.ItemsSource = new ObservableViews(region.Views);
            bool updating = false;
            region.ActiveViews.CollectionChanged += (_, __) =>
            {
                if (updating)
                    return;
                updating = true;
                regionTarget.SelectedItem = region.ActiveViews.FirstOrDefault();
                updating = false;
            };
            regionTarget.SelectionChanged += (_, e) =>
            {
                if (updating || e.OriginalSource != regionTarget)
                    return;
                updating = true;
                foreach (var item in e.RemovedItems)
                    if (region.Views.Contains(item) && region.ActiveViews.Contains(item))
                        region.Deactivate(item);
                foreach (var item in e.AddedItems)
                    if (region.Views.Contains(item) && !region.ActiveViews.Contains(item))
                        region.Activate(item);
                updating = false;
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>A bindable list mirroring a views collection.</summary>
    internal sealed class ObservableViews : IEnumerable, INotifyCollectionChanged
    {
        private readonly IViewsCollection _views;

        public ObservableViews(IViewsCollection views)
        {
            _views = views;
            _views.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator GetEnumerator() => _views.GetEnumerator();
    }

    #endregion
}

namespace Prism.Regions.Behaviors
{
    /// <summary>Fills the region with the views registered for its name, and with views registered later.</summary>
    public class AutoPopulateRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        private readonly IRegionViewRegistry _regionViewRegistry;

        public AutoPopulateRegionBehavior(IRegionViewRegistry regionViewRegistry)
        {
            _regionViewRegistry = regionViewRegistry;
        }

        protected override void OnAttach()
        {
            if (string.IsNullOrEmpty(Region.Name))
                Region.PropertyChanged += Region_PropertyChanged;
            else
                StartPopulatingContent();
        }

        private void StartPopulatingContent()
        {
            foreach (var view in CreateViewsToAutoPopulate())
                AddViewIntoRegion(view);
            _regionViewRegistry.ContentRegistered += OnViewRegistered;
        }

        protected virtual IEnumerable<object> CreateViewsToAutoPopulate() => _regionViewRegistry.GetContents(Region.Name);

        protected virtual void AddViewIntoRegion(object viewToAdd) => Region.Add(viewToAdd);

        private void Region_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name" && !string.IsNullOrEmpty(Region.Name))
            {
                Region.PropertyChanged -= Region_PropertyChanged;
                StartPopulatingContent();
            }
        }

        public virtual void OnViewRegistered(object sender, ViewRegisteredEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            if (e.RegionName == Region.Name)
                AddViewIntoRegion(e.GetView());
        }
    }

    /// <summary>Gives every view of the region the region's context as its own region context.</summary>
    public class BindRegionContextToDependencyObjectBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ContextToDependencyObject";

        protected override void OnAttach()
        {
            Region.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Context")
                    SetContextToViews(Region.Views);
            };
            Region.Views.CollectionChanged += (_, e) =>
            {
                if (e.NewItems != null)
                    SetContextToViews(e.NewItems.Cast<object>());
                if (e.OldItems != null)
                    foreach (var view in e.OldItems.OfType<DependencyObject>())
                        view.ClearValue(RegionManager.RegionContextProperty);
            };
            SetContextToViews(Region.Views);
        }

        private void SetContextToViews(IEnumerable<object> views)
        {
            foreach (var view in views.OfType<DependencyObject>().ToList())
            {
                var context = RegionContext.GetObservableContext(view);
                context.Value = Region.Context;
            }
        }
    }

    /// <summary>Keeps IActiveAware views and view models told whether they are the region's active views.</summary>
    public class RegionActiveAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ActiveAware";

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += (_, e) =>
            {
                if (e.NewItems != null)
                    foreach (var item in e.NewItems)
                        MvvmHelpers.ViewAndViewModelAction<IActiveAware>(item, a => a.IsActive = true);
                if (e.OldItems != null)
                    foreach (var item in e.OldItems)
                        MvvmHelpers.ViewAndViewModelAction<IActiveAware>(item, a => a.IsActive = false);
            };
        }
    }

    /// <summary>Keeps the region's context in step with the region context set on the hosting control.</summary>
    public class SyncRegionContextWithHostBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public const string BehaviorKey = "SyncRegionContextWithHost";

        private DependencyObject _hostControl;

        public DependencyObject HostControl
        {
            get { return _hostControl; }
            set
            {
                if (IsAttached)
                    throw new InvalidOperationException("HostControl kann nach dem Anhängen nicht mehr gesetzt werden.");
                _hostControl = value;
            }
        }

        protected override void OnAttach()
        {
            if (_hostControl == null)
                return;
            var hostContext = RegionContext.GetObservableContext(_hostControl);
            hostContext.PropertyChanged += (_, __) => Region.Context = hostContext.Value;
            Region.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Context" && !Equals(hostContext.Value, Region.Context))
                    hostContext.Value = Region.Context;
            };
            if (hostContext.Value != null)
                Region.Context = hostContext.Value;
        }
    }
}
