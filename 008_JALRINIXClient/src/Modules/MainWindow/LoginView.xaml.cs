using System.Windows;
using System.Windows.Controls;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.MainWindow
{
    /// <summary>
    /// Login dialog: user name and password (a PasswordBox does not bind its password, so it is
    /// handed to the view model on each change).
    /// </summary>
    public partial class LoginView : BaseUserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel vm)
                vm.Passwort = ((PasswordBox)sender).Password;
        }
    }
}
