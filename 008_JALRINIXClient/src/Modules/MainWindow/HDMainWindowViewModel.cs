using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using JALRINIX.Common;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using Unity;

namespace JALRINIX.Client.Modules.MainWindow
{
    /// <summary>
    /// View model of the main window. On the first show the main region navigates to the start
    /// page; HomeCommand goes back there while IsHomeEnabled (the Rechnungskontrolle switches it
    /// off while it must not be left). ProgramInfoShowCommand shows name, version and folder of
    /// the program.
    /// </summary>
    public class HDMainWindowViewModel : WindowViewModel<Confirmation>
    {
        public const string MainRegionName = "MainRegion";
        public const string StartPageViewName = "StartPageView";

        private bool _isHomeEnabled = true;

        public HDMainWindowViewModel()
        {
            HomeCommand = new DelegateCommand(NavigateHome, () => IsHomeEnabled);
            ProgramInfoShowCommand = new DelegateCommand(async () => await ShowProgramInfo());
        }

        public DelegateCommand HomeCommand { get; }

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

        protected override async Task OnShowContent(bool initialShow)
        {
            await base.OnShowContent(initialShow);

            if (initialShow)
                NavigateHome();
        }

        private void NavigateHome()
        {
            var regionManager = UnityContainer?.Resolve<IRegionManager>();
            if (regionManager != null && regionManager.Regions.ContainsRegionWithName(MainRegionName))
                regionManager.RequestNavigate(MainRegionName, new Uri(StartPageViewName, UriKind.Relative));
        }

        private Task<MessageBoxButton> ShowProgramInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            return this.ShowMessageBox($"{name.Name}\nVersion {name.Version}\n{Fixwerte.GetInstallationFolder()}", MessageType.Info, "Programminfo");
        }
    }
}
