using System.Threading.Tasks;
using JALRINIX.Common.Services;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules.MainWindow
{
    /// <summary>
    /// Login dialog of the main window: OK logs the user in through ILoginService and closes the
    /// dialog confirmed; a refused login shows its message and keeps the dialog open.
    /// </summary>
    public class LoginViewModel : EditWindowViewModel<Confirmation>
    {
        private readonly ILoginService _loginService;
        private string _benutzername;

        public LoginViewModel(ILoginService loginService)
        {
            _loginService = loginService;
            ExitBehavior = ExitBehavior.Cancel;
        }

        public string Benutzername
        {
            get => _benutzername;
            set => SetProperty(ref _benutzername, value);
        }

        public string Passwort { get; set; }

        protected override bool IsSaveRequiredImpl() => true;

        protected override Task<ValidationError> OnValidate()
            => Task.FromResult(_loginService.Login(Benutzername, Passwort) ? null : new ValidationError("Benutzername oder Kennwort ist falsch.", "Anmeldung"));

        protected override void OnSave()
        {
        }

        protected override void OnCancel()
        {
            NotificationTyped.Confirmed = false;
        }

        /// <summary>
        /// The OK command sets Confirmed before the login is checked; a close other than the
        /// confirmed one (Escape or the window button after a refused login) is no login.
        /// </summary>
        protected override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (reason != CloseContentReason.Confirmed)
            {
                NotificationTyped.Confirmed = false;
            }
            return base.OnCloseContent(reason);
        }
    }
}
