/*
 * A popup derived from NonTopmostPopup whose content is built by InitializeComponent. It registers
 * two attached properties, holding a close-button text string and an icon Geometry. Two event
 * handlers close it by setting IsOpen to false.
 */
using System.Windows;
using System.Windows.Media;
using QUAVABEX.UI.Controls;
using QUAVABEX.UI.Controls.InputFields;
using System;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaction logic for BelegPopup.xaml
    /// </summary>
    public partial class BelegPopup : NonTopmostPopup
    {
        /// <summary>
        /// Registered without metadata, so the value is null until SetCloseButtonText assigns one.
        /// </summary>
        public static readonly DependencyProperty CloseButtonText =
            DependencyProperty.RegisterAttached("CloseButtonText", typeof(string), typeof(BelegPopup));
        public static readonly DependencyProperty CloseButtonIcon =
            DependencyProperty.RegisterAttached("CloseButtonIcon", typeof(Geometry), typeof(BelegPopup));

        public BelegPopup()
        {
            InitializeComponent();
        }

        public static string GetCloseButtonText(DependencyObject dp)
        {
            return (string)dp.GetValue(CloseButtonText);
        }

        public static void SetCloseButtonText(DependencyObject dp, string value)
        {
            dp.SetValue(CloseButtonText, value);
        }

        public static string GetCloseButtonIcon(DependencyObject dp)
        {
            return (string)dp.GetValue(CloseButtonText);
        }

        public static void SetCloseButtonIcon(DependencyObject dp, Geometry value)
        {
            dp.SetValue(CloseButtonIcon, value);
        }

        /// <summary>
        /// Closes the popup, then sets the button back to checked, so the button stays checked and
        /// a later uncheck raises this handler again.
        /// </summary>
        private void BelegScanCloseButton_Unchecked(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            BelegScanCloseButton.IsChecked = true;
        }

        private void MenuButton2Base_OnClick(object sender, EventArgs e)
        {
            IsOpen = false;
        }
    }
}
