using JALRINIX.Client.Modules.Einstellungen;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Window view model of a screen with the main menu button: MainMenuCommand opens and closes
    /// the main menu popup (IsMainMenuOpen); the menu closes whenever the content is unloaded. Its
    /// entries open the settings and the user administration as dialogs.
    /// </summary>
    public abstract class WindowViewModelWithMainMenu<TNotification, TRegionContext> : WindowViewModel<TNotification, TRegionContext>
        where TNotification : Confirmation
    {
        private bool _isMainMenuOpen;

        protected WindowViewModelWithMainMenu()
        {
            MainMenuCommand = new DelegateCommand(() => IsMainMenuOpen = !IsMainMenuOpen);
            EinstellungenViewRequest = new DialogInteractionRequest<EinstellungenNotification>(new KeepOpenStrategy());
            EinstellungenCommand = new DelegateCommand(async () => await EinstellungenViewRequest.Raise(new EinstellungenNotification()));
            BenutzerverwaltungCommand = new DelegateCommand(async () => await BenutzerverwaltungViewRequest.Raise(new Confirmation()));
        }

        public DelegateCommand MainMenuCommand { get; }

        public DelegateCommand EinstellungenCommand { get; }

        public DelegateCommand BenutzerverwaltungCommand { get; }

        public DialogInteractionRequest<EinstellungenNotification> EinstellungenViewRequest { get; protected set; }

        public DialogInteractionRequest<Confirmation> BenutzerverwaltungViewRequest { get; } = new DialogInteractionRequest<Confirmation>();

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
