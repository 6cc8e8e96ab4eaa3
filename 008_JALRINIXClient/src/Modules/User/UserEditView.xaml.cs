using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.User
{
    /// <summary>
    /// Dialog for creating or editing a user: login name, name, activity, superuser and the
    /// module rights.
    /// </summary>
    public partial class UserEditView : BaseUserControl
    {
        public UserEditView()
        {
            InitializeComponent();
        }
    }
}
