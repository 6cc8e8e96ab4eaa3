/*
 * Bootstraps the WPF client on Prism with a Unity container. The constructor sets up logging,
 * German culture and document-manager connection settings before any container exists.
 * Command-line parsing then picks the data source and the UI-test mode, and the registration
 * methods read those choices when they fill the container: infrastructure, logging, UI resources,
 * DAOs, services, WCF clients or mocks, and then views. CreateShell runs last, builds the main
 * window from the filled container and stores it in _window. On exit, App_Exit stops the
 * background parts, writes the in-memory store back if one exists, and closes the Sentry session.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using ElroZo;
using ElroZo.UI;
using EvriTia;
using QUAVABEX.Logging;
using QUAVABEX.Threading;
using QUAVABEX.Tools;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Negotiation;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Resources;
using QUAVABEX.Unity;
using CommonServiceLocator;
using JALRINIX.Client.Modules.MainWindow;
using JALRINIX.Client.Resources;
using JALRINIX.Client.Services;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Module.EventReporter;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.Contracts.SyncService.StatusService;
using JALRINIX.Services;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Logging;
using Moq;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using Prism.Logging;
using Prism.Regions;
using Prism.Unity;
using Sentry;
using Unity;
using Unity.Injection;
using Unity.Interception;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
using Unity.Lifetime;
using Unity.Microsoft.Logging;
using Unity.Registration;
using Unity.RegistrationByConvention;
using Unity.Resolution;
using Clients = JALRINIX.Clients.SyncService.AIT2DataServiceClients;
using Dialogs = QUAVABEX.UI.Controls.Dialogs;

namespace JALRINIX.Client
{
	using TDocument.UI;

	/// <summary>
	/// Interaktionslogik für "App.xaml"
	/// </summary>
	public partial class App : PrismApplication
	{
		/// <summary>
		/// Created together with _sentryReporter in the constructor; its logger factory feeds every
		/// static logger set there and the container's logging extensions.
		/// </summary>
		private readonly LogCompartment     _logCompartment;
		private readonly SentryReporter     _sentryReporter;
		private readonly ILoggerFactory     _loggerFactory;
		/// <summary>
		/// Stays null unless assigned; PersistMemorySource skips persisting while it is null.
		/// </summary>
		private          IMemorySource      _memorySource;
		/// <summary>
		/// Set by ParseArguments from "/uitest". RegisterServices and RegisterWCF read it to swap
		/// in a dummy settings service and mocked service clients.
		/// </summary>
		public static    bool               _uitest;
		private          BaseWindow         _window;
		private readonly ILogger            _logger;
		/// <summary>
		/// Chosen in ParseArguments and read by RegisterDAOs and CreateShell. It defaults to MsSQL.
		/// </summary>
		private          DataSource         _dataSource;

		public App()
		{
			#region Logging

			// Passing true to Show makes WPF close the splash screen by itself once the
			// application has loaded, so no code closes it.
			var splashScreen = new SplashScreen("Resources\\HDSplash.png");
			splashScreen.Show(true);

			(_logCompartment, _sentryReporter) 
				= LoggerHelper.CreateLoggingCompartment(
					"HDClient"
					, SentryReporter.Project.HD
					, false
					, true);

			// Static loggers of the libraries are set here, before any container registration, so
			// that log output from setup code already reaches the compartment.
			_loggerFactory = _logCompartment.LoggerFactory;
			_logger        = _logCompartment.LoggerFactory.CreateLogger<App>();
			ThreadExtensions.Logger			= _logCompartment.LoggerFactory.CreateLogger("ThreadExtensions");
			TimeMeasure.DefaultLogger		= _logCompartment.Logger;
			BDSUILog.Logger					= _logCompartment.Logger;
			BDSUILog.LoggerFactory			= _logCompartment.LoggerFactory;
			ElroZoConfig.LoggerFactory = _logCompartment.LoggerFactory;
			ElroZoUIConfig.InstallationFolder = Fixwerte.GetInstallationFolder();
			ElroZoUIConfig.LoggerFactory = _logCompartment.LoggerFactory;
			EWSManager.LoggerFactory		= _logCompartment.LoggerFactory;

			#endregion

			#region germanDatesAndNumbers

			// Sets German culture for the thread's number and date formatting and for resource
			// lookup.
			Thread.CurrentThread.CurrentCulture		= CultureInfo.CreateSpecificCulture("de-DE");
			Thread.CurrentThread.CurrentUICulture	= CultureInfo.CreateSpecificCulture("de-DE");

			// WPF bindings format with the element's Language, not the thread culture, so the
			// default is overridden. This is done once per type, because OverrideMetadata throws
			// if it is repeated for the same type.
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(FrameworkElement),
				new FrameworkPropertyMetadata(
					XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			// Text elements such as Run do not derive from FrameworkElement, so they need their
			// own override to get German formatting.
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(TextElement),
				new FrameworkPropertyMetadata(
					XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			#endregion

			QUAVABEX.UI.Configuration.ChangeValueOnUpDownDefault = false;

			DocumentManagerConnector.ScanExe = Fixwerte.SCAN_EXE;
			// Called before GetConnString, so that ConnStr on the next line is read after the
			// database lookup from file has run.
			ConfigMgmt.FindDBAndSetConnStrFromFile(_logCompartment.Logger);
			DocumentManagerConnector.ConnStr = Fixwerte.GetConnString(1);
			DocumentManager.ClientAliveSystem_StartThread();
		}

		/// <summary>
		/// The _dataSource and _uitest values set here are read by the container registration
		/// methods, so this must run before registration.
		/// </summary>
		private void App_Startup(object sender, StartupEventArgs e)
		{
			ParseArguments(e.Args);
		}

		/// <summary>
		/// Only the first argument is a switch. For example, the arguments "/datasource mssql" give
		/// key "/datasource" and value "mssql". "/uitest" is recognised only in first position. An
		/// empty argument array gives a null key, which falls to default and keeps MsSQL.
		/// </summary>
		void ParseArguments(string[] cmdArgs)
		{
			_dataSource = DataSource.MsSQL;

			var key  = cmdArgs.FirstOrDefault();
			var args = cmdArgs.Skip(1).ToArray();
			switch (key)
			{
			// An unknown or missing value leaves MsSQL in place, and "excel" aborts startup with
			// an exception.
			case "/datasource":
				var value = args.FirstOrDefault();
				switch (value)
				{
					case "excel":
						throw new NotSupportedException("Nicht mehr unterstützt da Memmory-DAOs nicht alle SQL Abfragen implementiert haben.");
					case "mssql":
						_dataSource = DataSource.MsSQL;
						break;
				}
				break;
			case "/uitest":
				_uitest = true;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Prism calls this before RegisterTypes. The registrations below come after base, so they
		/// replace Prism's defaults with this code's region and event types.
		/// </summary>
		protected override void RegisterRequiredTypes(Prism.Ioc.IContainerRegistry containerRegistry)
		{
			base.RegisterRequiredTypes(containerRegistry);

			var container = Container.GetContainer();

			containerRegistry.RegisterSingleton<ILoggerFacade, PrismLogger>();

			// Transient, so each resolve creates a new navigation service.
			container.RegisterType<IRegionNavigationService,       QUAVABEX.UI.Base.Regions.RegionNavigationService>       (new TransientLifetimeManager());
			// A hierarchical lifetime keeps one instance per container, and a child container gets
			// its own.
			container.RegisterType<IServiceLocator,                QUAVABEX.UI.Base.Regions.ServiceLocator>                (new HierarchicalLifetimeManager());
			container.RegisterType<IRegionManager,                 QUAVABEX.UI.Base.Regions.RegionManager>                 (new HierarchicalLifetimeManager());
			container.RegisterType<IEventAggregator,               EventAggregator>               (new HierarchicalLifetimeManager());
			container.RegisterType<IRegionViewRegistry,            RegionViewRegistry>            (new HierarchicalLifetimeManager());
			container.RegisterType<IRegionNavigationContentLoader, QUAVABEX.UI.Base.Regions.RegionNavigationContentLoader> (new HierarchicalLifetimeManager());
		}

		/// <summary>
		/// These entries are added before base, which also only adds missing keys. The
		/// "AutoPopulate" key registered here therefore takes that slot in place of Prism's own
		/// behavior.
		/// </summary>
		protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
		{
			regionBehaviors.AddIfMissing("AutoPopulate",                                typeof (AutoPopulateRegionBehavior));
			regionBehaviors.AddIfMissing(ParentViewModelBehavior.BehaviorKey,          typeof (ParentViewModelBehavior));

			base.ConfigureDefaultRegionBehaviors(regionBehaviors);
		}

		/// <summary>
		/// base is not called, so only these three adapters exist. A control is matched by its own
		/// type and then its base types, so a Selector-derived control gets the Selector adapter
		/// rather than the ItemsControl one.
		/// </summary>
		protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
		{
			if (regionAdapterMappings != null)
			{
				regionAdapterMappings.RegisterMapping(typeof (System.Windows.Controls.Primitives.Selector),        Container.Resolve<SelectorRegionAdapter>());
				regionAdapterMappings.RegisterMapping(typeof (System.Windows.Controls.ItemsControl),    Container.Resolve<ItemsControlRegionAdapter>());
				regionAdapterMappings.RegisterMapping(typeof (System.Windows.Controls.ContentControl),  Container.Resolve<QUAVABEX.UI.Base.Regions.ContentControlRegionAdapter>());
			}
		}

		/// <summary>
		/// The order matters. Logging extensions and interception must be in the container before
		/// the services that use interceptors. Services and WCF clients are registered before the
		/// views. The view step resolves the region manager registered in RegisterRequiredTypes.
		/// </summary>
		protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
		{
			RegisterLogging();
			RegisterUIBase();
			RegisterDAOs();
			RegisterServices();
			RegisterWCF();
			RegisterViews();


			// Passed as factories, so the settings service and reporter are resolved only when
			// Sentry setup asks for them, after the container is filled.
			LoggerHelper.InitSentryWithDb(
				_logger
				, () => Container.GetContainer().Resolve<IEinstellungenService>()
				, () => _sentryReporter);
		}

		private void RegisterLogging()
		{
			#region logging

			IUnityContainer container = Container.GetContainer();

			container.AddExtension(new RegistrationTrackingExtension(_loggerFactory));
			container.AddExtension(new LoggingExtension(_loggerFactory));
			// The interception extension is required by the Interceptor and InterceptionBehavior
			// members used in RegisterServices.
			container.AddNewExtension<Interception>();
			container.RegisterInstance(_loggerFactory);
			#endregion
		}

		private void RegisterUIBase()
		{
			IUnityContainer container = Container.GetContainer();

			// Per-thread lifetime gives one icon service per thread. It is built with a resource
			// path, an icon file name and an ILogger resolved from the container.
			container.RegisterType<IWindowIconService, WindowIconFromResourceService>(new PerThreadLifetimeManager(), new InjectionConstructor("pack://application:,,/Resources/", "ProgIcon.ico", new ResolvedParameter<ILogger>()));

			// One factory instance is registered and then filled with view resources by each UI
			// config call below.
			ViewResourceFactoryWPF viewResourceFactoryWPF = new ViewResourceFactoryWPF();
			container.RegisterType<IViewResourceFactory, IViewResourceFactoryWPF>("WPF");
			container.RegisterType<IViewResourceFactoryWPF, ViewResourceFactoryWPF>();
			container.RegisterInstance<ViewResourceFactoryWPF>(viewResourceFactoryWPF);

			EDocument.UI.EDocumentUiConfig.AddViewResourcesVCL(viewResourceFactoryWPF);
			EDocument.UI.EDocumentUiConfig.AddViewResourcesForWPF(viewResourceFactoryWPF);
			IDocument.UI.IDocumentUiConfig.AddViewResourcesVCL(viewResourceFactoryWPF, true);
			IDocument.UI.IDocumentUiConfig.AddViewResourcesForWPF(viewResourceFactoryWPF);
			TDocument.UI.TDocumentUiConfig.AddViewResourcesVCL(viewResourceFactoryWPF, true);
			TDocument.UI.TDocumentUiConfig.AddViewResourcesForWPF(viewResourceFactoryWPF);
			HDResourceDictionary.AddViewResourceFactoriesWpf(viewResourceFactoryWPF);

			container.RegisterType(typeof(IZoomService),           typeof(ZoomService),           new ContainerControlledLifetimeManager());
			container.RegisterInstance(typeof(IModuleService),     new ModuleService(""));
			container.RegisterType(typeof(QUAVABEX.UI.Base.IContainerRegistry),     typeof(GlobalContainerRegistry), new ContainerControlledLifetimeManager());
			container.RegisterType(typeof(INegotiator),            typeof(Negotiator),            new HierarchicalLifetimeManager());
			container.RegisterType(typeof(DialogManager));
		}

		private void RegisterDAOs()
		{
			IUnityContainer container = Container.GetContainer();

			// Memory uses _memorySource, which must be set beforehand. Any other value registers
			// no DAOs.
			switch (_dataSource)
			{
				case DataSource.MsSQL:
					ContainerSetup.ConfigureMsSQL(container, _loggerFactory);
					break;
				case DataSource.Memory:
					ContainerSetup.ConfigureMemorySource(container, _loggerFactory, _memorySource);
					break;
			}
		}

		private void RegisterServices()
		{
			IUnityContainer container = Container.GetContainer();


			ContainerSetup.ConfigureServices(container);
			Assembly             clientServiceAssembly = Assembly.GetAssembly(typeof(JALRINIX.Client.Services.ILocalSettingsService));
			IEnumerable<Type>    clientServiceTypes    = clientServiceAssembly.ExportedTypes;
			List<Type>           containerControlledLifetime = new List<Type>();
			// Registers by convention: an exported type named X in the Impl namespace is mapped to
			// interface IX in JALRINIX.Client.Services. For example, a type named
			// LocalSettingsService is mapped to ILocalSettingsService. containerControlledLifetime
			// stays empty, so every match is transient. Each resolved service is wrapped in an
			// interface proxy that logs calls.
			container.RegisterTypes(
				clientServiceTypes.Where(t => t.Namespace == "JALRINIX.Client.Services.Impl" && clientServiceTypes.Any(implT => implT.Namespace == "JALRINIX.Client.Services" && implT.Name == "I" + t.Name)),
				_ => clientServiceTypes.Where(implT => implT.Namespace == "JALRINIX.Client.Services" && implT.Name == "I" + _.Name),
				null,
				t => containerControlledLifetime.Contains(t)
				     ? (LifetimeManager)new ContainerControlledLifetimeManager()
				     : (LifetimeManager)new TransientLifetimeManager(),
				t => new InjectionMember[] {new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<QUAVABEX.LoggingMS.LoggingInterfaceCallInterceptionBehavior>()} // ersetzt Interception.CreateProxiedType
				,
				false);
			Assembly             commonServiceAssembly = Assembly.GetAssembly(typeof(ILoginService));
			IEnumerable<Type>    commonServiceTypes    = commonServiceAssembly.ExportedTypes;
			// Same convention, but it maps client Impl types to interfaces of the same I-prefixed
			// name in the JALRINIX.Common.Services namespace of the common services assembly.
			container.RegisterTypes(
				clientServiceTypes.Where(t => t.Namespace == "JALRINIX.Client.Services.Impl" && commonServiceTypes.Any(implT => implT.Namespace == "JALRINIX.Common.Services" && implT.Name == "I" + t.Name)),
				_ => commonServiceTypes.Where(implT => implT.Namespace == "JALRINIX.Common.Services" && implT.Name == "I" + _.Name),
				null,
				t => containerControlledLifetime.Contains(t) 
				     ? (LifetimeManager)new ContainerControlledLifetimeManager() 
				     : (LifetimeManager)new TransientLifetimeManager(),
				t => new InjectionMember[] {new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<QUAVABEX.LoggingMS.LoggingInterfaceCallInterceptionBehavior>()} // ersetzt Interception.CreateProxiedType
				,
				false);

			container.RegisterType<ISqlPathAccess, SqlPathAccess>(new TransientLifetimeManager());
			// Registered after the convention scan, so in UI tests this mapping replaces the one
			// the scan made for ILocalSettingsService.
			if (_uitest)
			{
				container.RegisterType<ILocalSettingsService, DummyLocalSettingService   >();// uitest
			}
			container.RegisterSingleton<JALRINIX.Common.Services.ISyncService,      SyncService      >();
			container.RegisterSingleton<IPrintToHDService, PrintToHDService>();
			container.RegisterSingleton<EinstellungenCacheService>();
			// The unnamed IEinstellungenService resolves to the cache service. The "NoCache" and
			// "CacheAware" names select the other implementations when resolved by name.
			container.RegisterType<IEinstellungenService,  EinstellungenCacheService       >();
			container.RegisterType<EinstellungenService>("NoCache");
			container.RegisterType<IEinstellungenService,  EinstellungenService            >("NoCache");
			container.RegisterType<EinstellungenCacheAwareService>("CacheAware");
			container.RegisterType<IEinstellungenService,  EinstellungenCacheAwareService  >("CacheAware");
		}

		private void RegisterViews()
		{
			IUnityContainer container = Container.GetContainer();

			Assembly       vmAssembly = Assembly.GetAssembly(typeof(HDMainWindowViewModel));
			// Selects exported types under JALRINIX.Client.Modules. whose names end in ViewModel
			// and registers each as transient.
			IEnumerable<Type> vmTypes = vmAssembly.ExportedTypes.Where(t => t.Namespace.StartsWith("JALRINIX.Client.Modules.") && t.Name.EndsWith("ViewModel"));
			container.RegisterTypes(vmTypes, null, null, t => new TransientLifetimeManager());

			Assembly viewAssembly = Assembly.GetAssembly(typeof(HDMainWindowView));
			IEnumerable<Type> viewTypes = viewAssembly.ExportedTypes.Where(t => t.Namespace.StartsWith("JALRINIX.Client.Modules.") && t.Name.EndsWith("View"));

			IRegionManager regionManager = container.Resolve<IRegionManager>();
			// Each view is registered unnamed and under its type name. It is registered for
			// navigation and bound to a region named after it. For example, HDMainWindowView fills
			// the region "HDMainWindowViewRegion".
			foreach (Type view in viewTypes)
			{
				container.RegisterType(view);
				container.RegisterType(view, view.Name);
				// ruft UnityExtensions.RegisterTypeForNavigation auf, genauer: unnötiges Zeug entfernt
				typeof(UnityExtensions).GetMethods().Where(m => m.Name == "RegisterTypeForNavigation" && m.IsGenericMethod && m.GetGenericArguments().Count() == 1).Single().MakeGenericMethod(view).Invoke(null, new object[] {container, null});
				regionManager.RegisterViewWithRegion(view.Name + "Region", view);
			}
		}

		private void RegisterWCF()
		{
			IUnityContainer container = Container.GetContainer();

			string serverDNSName		= Fixwerte.GetServerDNSName();
			ushort serverDataServicePort = Fixwerte.GetServerDataServicePort();
			string dataserviceAddress	= string.Format($"net.tcp://{serverDNSName}:{serverDataServicePort}/HD.DataService.WCF/Sync/");
			string dataserviceLocalAddress	= string.Format($"net.tcp://127.0.0.1:{serverDataServicePort}/HD.DataService.WCF/Sync/");
			if (!_uitest)
			{
				// The unnamed registration targets the configured server. The "local" registration
				// targets the same port on the loopback address.
				AIT2DataServiceClients.SetupContainer(container, dataserviceAddress);
				AIT2DataServiceClients.SetupContainer(container, dataserviceLocalAddress, "local");
			}
			else
			{
				// In UI tests, Moq mocks stand in for the service contracts, and their members
				// return default values.
				var mockStatusService = new Mock<IStatusService>();
				container.RegisterInstance(mockStatusService.Object);
				var mockAdminService = new Mock<IAdminService>();
				container.RegisterInstance(mockAdminService.Object);
				var mockArtikelService = new Mock<JALRINIX.Contracts.SyncService.Service.IArtikelService>();
				container.RegisterInstance(mockArtikelService.Object);
				var mockSyncService = new Mock<JALRINIX.Contracts.SyncService.Service.ISyncService>();
				container.RegisterInstance(mockSyncService.Object);
				container.RegisterInstance(new Mock<JALRINIX.Contracts.SyncService.Service.ISideInfoService>().Object);
				AIT2DataServiceClients.AsyncSetupContainer(container);
			}
		}

		protected override Window CreateShell()
		{
			// With the in-memory source, matching runs once before the window is built.
			if (_dataSource == DataSource.Memory)
			{
				IUnityContainer container = Container.GetContainer();
				var             awSrv     = container.Resolve<IAlphascheinService>();
				awSrv.PerformWareneingangMatching();
				var evSrv = container.Resolve<IEvidenzService>();
				evSrv.PerformBelegMatching();
			}

			Container.Resolve<IPrintToHDService>().Init();

			// Static icon brushes are loaded from the application resources. FindResource throws
			// if a key is missing, which stops startup.
			DocumentAttached.IconAlpha	= (System.Windows.Media.DrawingBrush)FindResource("brushAlphaDoc");
			DocumentAttached.IconTL		= (System.Windows.Media.DrawingBrush)FindResource("brushTLDoc");
			DocumentAttached.IconGS		= (System.Windows.Media.DrawingBrush)FindResource("brushGSDoc");
			DocumentAttached.IconLS		= (System.Windows.Media.DrawingBrush)FindResource("brushLSDoc");
			DocumentAttached.IconRG		= (System.Windows.Media.DrawingBrush)FindResource("brushRGDoc");
			DocumentAttached.IconSR		= (System.Windows.Media.DrawingBrush)FindResource("brushSRDoc");
			DocumentAttached.IconSG		= (System.Windows.Media.DrawingBrush)FindResource("brushSGDoc");
			DocumentAttached.IconGift	= (System.Windows.Media.DrawingBrush)FindResource("brushGiftDoc");
			DocumentAttached.IconOther	= (System.Windows.Media.DrawingBrush)FindResource("brushOtherDoc");
			DocumentAttached.IconAlkohol	= (System.Windows.Media.DrawingBrush)FindResource("brushAlkDoc");
			DocumentAttached.IconGefahr	= (System.Windows.Media.DrawingBrush)FindResource("brushGefahrDoc");
			DocumentAttached.IconCSV	= (System.Windows.Media.DrawingBrush)FindResource("brushCSVDoc");
			DocumentAttached.IconZIP	= (System.Windows.Media.DrawingBrush)FindResource("brushZIPDoc");
			DocumentAttached.IconBST	= (System.Windows.Media.DrawingBrush)FindResource("brushBSTDoc");

			// The main window shares the application container and event aggregator, appears in
			// the taskbar, and is built with NoEscape set.
			var windowAction = new WindowAction
			                   {
			                   		ShowInTaskbar            = true,
			                   		ViewType                 = typeof(HDMainWindowView),
			                   		NoEscape                 = true,
			                   		ShareContainer           = true,
			                   		ShareEventAggregator     = true,
			                   };
			// The empty callback means closing the window triggers no extra action.
			_window = windowAction.PrepareWindow(new Notification(), () => { }) as BaseWindow;
			Current.MainWindow = _window;
			return _window;
		}

		private void App_Exit(object sender, ExitEventArgs e)
		{
			// Background threads are stopped first, before the memory store is persisted and
			// Sentry is closed.
			TThreadManager.Current?.Shutdown();

			DocumentManager.ClientAliveSystem_Shutdown();

			// Aenderungen in den Repositories auf den Datenträger schreiben (bearbeitungsstatus!)
			PersistMemorySource();

			// Sentry
			SentrySdk.EndSession(SessionEndStatus.Exited);
			// Close flushes pending Sentry events before the process ends.
			SentrySdk.Close();
		}

		private void PersistMemorySource()
		{
			if (_memorySource != null)
			{
				// Repeats Persist until it succeeds or the user answers No. Each failure shows its
				// message and asks again.
				bool blTryAgain;
				do
				{
					try
					{
						_memorySource.Persist();
						blTryAgain = false;
					}
					catch (Exception ex)
					{
						blTryAgain = Dialogs.MessageBox.Show(null, $"Fehler beim Persistieren der MemorySource. Noch einmal versuchen?\n\nDetails: {ex.Message}", Dialogs.MessageType.Information, "Fehler", Dialogs.MessageBoxButton.ButtonsYesNo)
						             == Dialogs.MessageBoxButton.ButtonYes;
					}
				} while (blTryAgain);
			}
		}

		private enum DataSource
		{
			MsSQL,
			Memory,
		}
	}
}
