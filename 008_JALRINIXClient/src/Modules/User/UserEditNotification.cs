using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.User
{
    /// <summary>
    /// User dialog: the user to create (IsCreate) or edit, and the login names in use, in lower
    /// case, against which a new login name is checked. The confirmed dialog hands the edited
    /// user back in SelectedUser.
    /// </summary>
    public class UserEditNotification : Confirmation
    {
        public bool IsCreate { get; set; }
        public UserVM SelectedUser { get; set; }
        public ICollection<string> ExistingUsers { get; set; } = new List<string>();
    }
}
