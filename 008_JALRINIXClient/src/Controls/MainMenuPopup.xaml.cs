/*
 * Code-behind for the main-menu popup, which can restrict itself to info and help. A bool
 * dependency property disables five named buttons when true and enables them again when false. A
 * separate handler undoes any uncheck of the close toggle button.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using QUAVABEX.UI.Controls;
using QUAVABEX.UI.Controls.InputFields;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    ///     Interaction logic for MainMenuPopup.xaml
    /// </summary>
    public partial class MainMenuPopup
    {
        public static readonly DependencyProperty IsOnlyInfoAndHelpEnabledProperty = DependencyProperty.Register(
            "IsOnlyInfoAndHelpEnabled", typeof(bool), typeof(MainMenuPopup), 
            new PropertyMetadata(false, IsOnlyInfoAndHelpEnabled_Changed));

        /// <summary>
        ///     erstellt eine neue Instanz
        /// </summary>
        public MainMenuPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The callback inverts the new value, so true gives enabled = false for each of the five
        /// buttons. It fires only when the value changes, so the buttons keep their XAML state
        /// while the property stays at its default of false.
        /// </summary>
        private static void IsOnlyInfoAndHelpEnabled_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MainMenuPopup popup)
            {
                var enabled = !popup.IsOnlyInfoAndHelpEnabled;
                popup.btnAbmelden.IsEnabled = enabled;
                popup.btnBeenden.IsEnabled = enabled;
                popup.btnBenutzer.IsEnabled = enabled;
                popup.btnEinstellungen.IsEnabled = enabled;
                popup.btnKennwort.IsEnabled = enabled;
            }
        }

        public bool IsOnlyInfoAndHelpEnabled
        {
            get => (bool)GetValue(IsOnlyInfoAndHelpEnabledProperty);
            set => SetValue(IsOnlyInfoAndHelpEnabledProperty, value);
        }

        /// <summary>
        ///     selbst bei Ausführung einer Aktion, soll das Menü immer staysopen sein, einzig der Close-Button schließt es
        /// </summary>
        private void MainMenuCloseButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked back to true inside the Unchecked handler re-checks the toggle
            // straight away.
            MainMenuCloseButton.IsChecked = true;
        }
    }
}
