/*
 * Lets a user be created or edited against a deep copy of the user carried by the notification, so
 * the caller's object stays untouched until saving. Loading sets the tab title for the create or
 * edit case and starts edit mode. Validation checks the required fields and whether the login name
 * is already taken. Saving hands the edited copy back through the notification and marks it
 * confirmed. Cancelling marks it unconfirmed and leaves edit mode if it is active.
 */
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts;
using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.SyncService;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System.Linq;
using JALRINIX.Common;
using System.ServiceModel;
using System.Threading.Tasks;
using QUAVABEX.DataModel;
using JALRINIX.Client.Controls;
using System.Windows;
using System.Runtime.Remoting.Contexts;

namespace JALRINIX.Client.Modules.User
{
	public class UserEditViewModel : EditReadonlyViewModel<UserEditNotification>, INavigationAware
	{

		#region Services

		private ILoginService _loginService;

		#endregion

        private UserPoco _userBeforeChanges;

        #region Properties

        private UserVM _selectedUser;
		public UserVM SelectedUser
		{
			get { return _selectedUser; }
			set { base.SetProperty(ref _selectedUser, value); }
		}

		private string _tabTitle;
		public string TabTitle
		{
			get { return _tabTitle; }
			set { base.SetProperty(ref _tabTitle, value); }
		}

		private string _closeButtonText;
		public string CloseButtonText
		{
			get { return _closeButtonText; }
			set { base.SetProperty(ref _closeButtonText, value); }
		}

		private Visibility _sysBemerkungVisible;
		public Visibility SysBemerkungVisible
		{
			get { return _sysBemerkungVisible; }
			set { base.SetProperty(ref _sysBemerkungVisible, value); }
		}

		private bool _isOkEnabled;
		public bool IsOkEnabled
		{
			get { return _isOkEnabled; }
			set { base.SetProperty(ref _isOkEnabled, value); }
		}
		private bool? _isBemerkungFocused;
		public bool? IsBemerkungFocused
		{
			get { return _isBemerkungFocused; }
			set { base.SetProperty(ref _isBemerkungFocused, value); }
		}

		/// <summary>
		/// True only when the logged-in user is a superuser and is not the user being edited, so a
		/// superuser cannot change these flags on their own account.
		/// </summary>
		public bool CanEditIsActiveOrIsSuperuser => !_loginService.LoggedInUser.EqualsKey(SelectedUser.Poco) && _loginService.LoggedInUser.IstSuperuser;

		public bool CanEditUser => _loginService.LoggedInUser.IstSuperuser;
		#endregion

		public UserEditViewModel(ILoginService loginService)
		{
			_loginService = loginService;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
		}

		protected override void OnLoadContent(bool initialLoad)
		{
			base.OnLoadContent(initialLoad);

			if (NotificationTyped.IsCreate)
			{
				TabTitle = "Benutzer erstellen";
			}
			else
			{
				TabTitle = "Benutzer bearbeiten";
			}

			ExitBehavior = JALRINIX.Client.Common.Global.Constants.DecisionViewModels.exitBehaviorDecisionViewYesNoText;
			ParentExitBehavior = JALRINIX.Client.Common.Global.Constants.DecisionViewModels.exitBehaviorDecisionViewYesNoText;

			// Edits go to a deep copy, so cancelling leaves the notification's original user
			// unchanged.
			SelectedUser = new UserVM(NotificationTyped.SelectedUser.Poco.CopyDeep());
			_userBeforeChanges = NotificationTyped.SelectedUser.Poco;
            StartEdit();
			IsBemerkungFocused = true;
			IsOkEnabled = true;
		}

		protected override async Task<ValidationError> OnValidate()
		{
			// For example, the login "Al" (length 2) fails here, as does an empty first or last
			// name.
			if (SelectedUser.LoginName.Length < 3 || string.IsNullOrEmpty(SelectedUser.Vorname) || string.IsNullOrEmpty(SelectedUser.Nachname))
			{
				return new ValidationError("Folgende Felder müssen gesetzt werden:        \n\n-Benutzer mit mindestens 3 Zeichen\n-Vorname\n-Nachname", "Obleza Digital");
			}

			// Both sides are lowercased, so "Meier" and "meier" count as the same name.
			bool nameExists = NotificationTyped.ExistingUsers.Contains(SelectedUser.LoginName.ToLower());

			// A taken name is rejected only if it differs from the selected user's original login,
			// so keeping an unchanged name, such as "mmeier" stays "mmeier", passes.
			if (nameExists &&
				NotificationTyped.SelectedUser?.LoginName.ToLower() != SelectedUser.LoginName.ToLower())
			{
				return new ValidationError("Dieser Benutzername wird bereits verwendet.\nBitte wählen Sie einen eindeutigen Benutzernamen.", "Obleza Digital");
			}

			return null;
		}

		protected override void OnSave()
		{
			// Replaces the notification's user with the edited copy, which the caller reads
			// together with Confirmed.
			NotificationTyped.SelectedUser = SelectedUser;
			NotificationTyped.Confirmed = true;
			EndEdit();
		}
		protected override bool IsSaveRequiredImpl()
        {
			// Saving is always treated as required, whether or not any field changed.
			return true;
        }

		protected override void OnCancel()
		{
			NotificationTyped.Confirmed = false;
            // EndEdit runs only while edit mode is active.
            if (IsEditable)
            {
                EndEdit();
            }
		}

        protected override void OnStartEdit()
        {
            // intentionally left blank
        }

        protected override void OnEndEdit(bool saved)
        {
            // intentionally left blank
        }

    }
}
