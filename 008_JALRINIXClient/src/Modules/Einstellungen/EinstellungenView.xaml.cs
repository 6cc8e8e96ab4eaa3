/*
 * Settings window that, once initialized, reapplies the theme whenever its view model reports a
 * change to the local data or a theme mode flag, and gives the view model a callback that opens a
 * modal SQL file browser and returns the chosen path.
 */
using EvriTia;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle;

namespace JALRINIX.Client.Modules.Einstellungen
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for EinstellungenView.xaml
    /// </summary>
    public partial class EinstellungenView : HotkeyWindow
    {
        public EinstellungenView() : base()
        {
            InitializeComponent();
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            // Requires ViewModel to be an EinstellungenViewModel; otherwise vm is null and the
            // subscription below throws.
            var vm = this.ViewModel as EinstellungenViewModel;

            vm.PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                // Any of these four names reapplies the theme from LocalData.Poco; other property
                // names do nothing.
                case nameof(vm.LocalData):
                case nameof(vm.LightModeIsChecked):
                case nameof(vm.MediumModeIsChecked):
                case nameof(vm.DarkModeIsChecked):
                    // Theme fuer diese View setzen!
                    if (vm.LocalData != null)
                        RechnungskontrolleView.ApplyTheme(vm.LocalData.Poco);
                    break;
                }

                return;
            };

            vm.SelectSqlBackupPathRequest = (sqlPathAccess, lastPath) =>
            {
                var dlg = new SQLFileBrowserDialog(sqlPathAccess, lastPath) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                var result = dlg.ShowDialog();
                // A null result from ShowDialog is treated as cancel, yielding (false, empty
                // string).
                if (result ?? false)
                    return (true, dlg.FilePath);
                else
                    return (false, string.Empty);
            };
        }
    }
}
