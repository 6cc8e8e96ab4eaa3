using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using JALRINIX.Client.App_.Events;
using JALRINIX.Common;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using Unity;

namespace JALRINIX.Client.Modules.MainWindow
{
    /// <summary>
    /// View model of the main window. On the first show the login dialog asks for user and
    /// password, then the main region navigates to the start page (the program ends when the
    /// login is cancelled); HomeCommand goes back there while IsHomeEnabled (the Rechnungskontrolle switches it
    /// off while it must not be left). ProgramInfoShowCommand shows name, version and folder of
    /// the program. The breadcrumb, the status text and the sync state come from the
    /// screens' events.
    /// </summary>
    public class HDMainWindowViewModel : WindowViewModel<Confirmation>
    {
        public const string MainRegionName = "MainRegion";
        public const string StartPageViewName = "StartPageView";

        private bool _isHomeEnabled = true;
        private BreadcrumbStatus _breadcrumb;
        private string _statusbar;
        private bool _isSyncInProgress;

        /// <summary>
        /// The start page keeps one notification, so going home again reuses its content.
        /// </summary>
        private readonly Confirmation _startPageNotification = new Confirmation();

        public HDMainWindowViewModel()
        {
            HomeCommand = new DelegateCommand(NavigateHome, () => IsHomeEnabled);
            ProgramInfoShowCommand = new DelegateCommand(async () => await ShowProgramInfo());
        }

        public DelegateCommand HomeCommand { get; }

        public DialogInteractionRequest<Confirmation> LoginViewRequest { get; } = new DialogInteractionRequest<Confirmation>();

        public BreadcrumbStatus Breadcrumb
        {
            get => _breadcrumb;
            private set => SetProperty(ref _breadcrumb, value);
        }

        public string Statusbar
        {
            get => _statusbar;
            private set => SetProperty(ref _statusbar, value);
        }

        public bool IsSyncInProgress
        {
            get => _isSyncInProgress;
            private set => SetProperty(ref _isSyncInProgress, value);
        }

        public ICommand ProgramInfoShowCommand { get; }

        public bool IsHomeEnabled
        {
            get { return _isHomeEnabled; }
            set
            {
                if (SetProperty(ref _isHomeEnabled, value))
                    HomeCommand.RaiseCanExecuteChanged();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            EventAggregator.GetEvent<BreadcrumbChangedEvent>().Subscribe(b => Breadcrumb = b, true);
            EventAggregator.GetEvent<StatusbarChangedEvent>().Subscribe(s => Statusbar = s, true);
            EventAggregator.GetEvent<SyncInProgressEvent>().Subscribe(s => IsSyncInProgress = s, true);
        }

        protected override async Task OnShowContent(bool initialShow)
        {
            await base.OnShowContent(initialShow);

            if (initialShow)
            {
                if ((await LoginViewRequest.Raise(new Confirmation())).Confirmed)
                    NavigateHome();
                else
                    System.Windows.Application.Current.Shutdown();
            }
        }

        private void NavigateHome()
        {
            var regionManager = UnityContainer?.Resolve<IRegionManager>();
            if (regionManager != null && regionManager.Regions.ContainsRegionWithName(MainRegionName))
                regionManager.RequestNavigate(MainRegionName, new Uri(StartPageViewName, UriKind.Relative), new RegionNavigationParameters(_startPageNotification));
        }

        private Task<MessageBoxButton> ShowProgramInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            return this.ShowMessageBox($"{name.Name}\nVersion {name.Version}\n{Fixwerte.GetInstallationFolder()}", MessageType.Info, "Programminfo");
        }
    }
}
