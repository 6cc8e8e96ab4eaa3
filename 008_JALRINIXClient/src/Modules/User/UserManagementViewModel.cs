using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;

namespace JALRINIX.Client.Modules.User
{
    /// <summary>
    /// User administration: the users of the pharmacy (not the system users), created and edited
    /// in the user dialog, deleted after a question, and their password reset. Only superusers
    /// may change users; the logged-in user cannot delete himself.
    /// </summary>
    public class UserManagementViewModel : WindowViewModel<Confirmation>
    {
        private readonly IUserManagementService _userManagementService;
        private readonly ILoginService _loginService;
        private ObservableCollection<UserVM> _users = new ObservableCollection<UserVM>();
        private UserVM _selectedUser;

        public UserManagementViewModel(IUserManagementService userManagementService, ILoginService loginService)
        {
            _userManagementService = userManagementService;
            _loginService = loginService;

            UserEditViewRequest = new DialogInteractionRequest<UserEditNotification>(new CloseViewStrategy());
            NeuCommand = new AsyncDelegateCommand(ExecuteNeu, () => CanEditUser);
            BearbeitenCommand = new AsyncDelegateCommand(ExecuteBearbeiten, () => CanEditUser && SelectedUser != null)
                .ObservesProperty(() => SelectedUser);
            LoeschenCommand = new AsyncDelegateCommand(ExecuteLoeschen, () => CanEditUser && SelectedUser != null && !IsLoggedInUser(SelectedUser))
                .ObservesProperty(() => SelectedUser);
            PasswortZuruecksetzenCommand = new AsyncDelegateCommand(ExecutePasswortZuruecksetzen, () => CanEditUser && SelectedUser != null)
                .ObservesProperty(() => SelectedUser);
        }

        public DialogInteractionRequest<UserEditNotification> UserEditViewRequest { get; }

        public AsyncDelegateCommand NeuCommand { get; }

        public AsyncDelegateCommand BearbeitenCommand { get; }

        public AsyncDelegateCommand LoeschenCommand { get; }

        public AsyncDelegateCommand PasswortZuruecksetzenCommand { get; }

        public ObservableCollection<UserVM> Users
        {
            get => _users;
            private set => SetProperty(ref _users, value);
        }

        public UserVM SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }

        public bool CanEditUser => _loginService.LoggedInUser?.IstSuperuser ?? false;

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            LoadUsers();
        }

        private void LoadUsers()
        {
            var selectedId = SelectedUser?.Id;
            Users = new ObservableCollection<UserVM>(_userManagementService.ReadAllCustomUsers().Select(u => new UserVM(u)));
            SelectedUser = Users.FirstOrDefault(u => u.Id == selectedId) ?? Users.FirstOrDefault();
        }

        private bool IsLoggedInUser(UserVM user) => _loginService.LoggedInUser?.EqualsKey(user.Poco) ?? false;

        private UserEditNotification CreateNotification(UserVM user, bool isCreate) => new UserEditNotification
        {
            IsCreate = isCreate,
            SelectedUser = user,
            ExistingUsers = Users.Select(u => u.LoginName?.ToLower()).Where(n => n != null).ToList()
        };

        private async Task ExecuteNeu()
        {
            var result = await UserEditViewRequest.Raise(CreateNotification(new UserVM(new UserPoco { Aktiv = true }), true));
            if (result.Confirmed)
            {
                _userManagementService.CreateUser(result.SelectedUser.Poco);
                LoadUsers();
            }
        }

        private async Task ExecuteBearbeiten()
        {
            var result = await UserEditViewRequest.Raise(CreateNotification(SelectedUser, false));
            if (result.Confirmed)
            {
                _userManagementService.UpdateUser(result.SelectedUser.Poco);
                LoadUsers();
            }
        }

        private async Task ExecuteLoeschen()
        {
            var user = SelectedUser;
            var answer = await this.ShowMessageBox($"Soll der Benutzer \"{user.LoginName}\" gelöscht werden?", MessageType.Question, "Benutzer löschen", MessageBoxButton.ButtonsYesNo);
            if (answer == MessageBoxButton.ButtonYes)
            {
                _userManagementService.DeleteUser(user.Poco);
                LoadUsers();
            }
        }

        private async Task ExecutePasswortZuruecksetzen()
        {
            var user = SelectedUser;
            var answer = await this.ShowMessageBox($"Soll das Kennwort des Benutzers \"{user.LoginName}\" zurückgesetzt werden?", MessageType.Question, "Kennwort zurücksetzen", MessageBoxButton.ButtonsYesNo);
            if (answer == MessageBoxButton.ButtonYes && !_userManagementService.ResetPasswort(user.Poco))
                await this.ShowMessageBox("Das Kennwort konnte nicht zurückgesetzt werden.", MessageType.Error, "Kennwort zurücksetzen");
        }
    }
}
