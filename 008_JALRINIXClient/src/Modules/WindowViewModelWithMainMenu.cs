using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Window view model of a screen with the main menu button: MainMenuCommand opens and closes
    /// the main menu popup (IsMainMenuOpen); the menu closes whenever the content is unloaded.
    /// </summary>
    public abstract class WindowViewModelWithMainMenu<TNotification, TRegionContext> : WindowViewModel<TNotification, TRegionContext>
        where TNotification : Confirmation
    {
        private bool _isMainMenuOpen;

        protected WindowViewModelWithMainMenu()
        {
            MainMenuCommand = new DelegateCommand(() => IsMainMenuOpen = !IsMainMenuOpen);
        }

        public DelegateCommand MainMenuCommand { get; }

        public bool IsMainMenuOpen
        {
            get => _isMainMenuOpen;
            set => SetProperty(ref _isMainMenuOpen, value);
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
            IsMainMenuOpen = false;
        }
    }
}
