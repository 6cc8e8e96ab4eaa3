// Stand-in for Prism 7 (Prism.Unity: PrismApplication), written for this project from its callers.
// Builds the Unity container, registers Prism's services, sets up region adapters and
// behaviours, and creates and shows the shell.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using Prism.Regions.Behaviors;
using Unity;
using Unity.Lifetime;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Interactivity.InteractionRequest")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Commands")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism.Unity
{
    /// <summary>IServiceLocator over a Unity container.</summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
            => _container.Resolve(serviceType, string.IsNullOrEmpty(key) ? null : key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            => _container.ResolveAll(serviceType);
    }

    /// <summary>Application base: startup runs the Prism set-up in a fixed order.</summary>
    public abstract class PrismApplication : Application
    {
        private IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitializeInternal();
        }

        private void InitializeInternal()
        {
            _containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            _containerExtension.FinalizeExtension();
            ConfigureServiceLocator();
            ConfigureRegionAdapterMappings(Container.Resolve<RegionAdapterMappings>());
            ConfigureDefaultRegionBehaviors(Container.Resolve<IRegionBehaviorFactory>());

            var shell = CreateShell();
            if (shell != null)
            {
                if (RegionManager.GetRegionManager(shell) == null)
                    RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                InitializeShell(shell);
            }
            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new UnityContainerExtension();

        /// <summary>Prism's own services; an application may replace them after calling this.</summary>
        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            var container = ((IContainerExtension<IUnityContainer>)containerRegistry).Instance;
            containerRegistry.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            container.RegisterType<IServiceLocator, UnityServiceLocatorAdapter>(new ContainerControlledLifetimeManager());
            containerRegistry.RegisterSingleton<ILoggerFacade, TextLogger>();
            containerRegistry.RegisterSingleton<RegionAdapterMappings>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            containerRegistry.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            containerRegistry.Register<IRegionNavigationJournalEntry, RegionNavigationJournalEntry>();
            containerRegistry.Register<IRegionNavigationJournal, RegionNavigationJournal>();
            containerRegistry.Register<IRegionNavigationService, RegionNavigationService>();
            containerRegistry.RegisterSingleton<IRegionNavigationContentLoader, RegionNavigationContentLoader>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureServiceLocator()
        {
            var container = Container;
            ServiceLocator.SetLocatorProvider(() => container.Resolve<IServiceLocator>());
        }

        protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            if (regionAdapterMappings == null)
                return;
            regionAdapterMappings.RegisterMapping(typeof(Selector), Container.Resolve<SelectorRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
        }

        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            if (regionBehaviors == null)
                return;
            regionBehaviors.AddIfMissing(AutoPopulateRegionBehavior.BehaviorKey, typeof(AutoPopulateRegionBehavior));
            regionBehaviors.AddIfMissing(BindRegionContextToDependencyObjectBehavior.BehaviorKey, typeof(BindRegionContextToDependencyObjectBehavior));
            regionBehaviors.AddIfMissing(RegionActiveAwareBehavior.BehaviorKey, typeof(RegionActiveAwareBehavior));
            regionBehaviors.AddIfMissing(SyncRegionContextWithHostBehavior.BehaviorKey, typeof(SyncRegionContextWithHostBehavior));
        }

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
