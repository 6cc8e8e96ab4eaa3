using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using QUAVABEX.UI.Controls;
using QUAVABEX.UI.Controls.InputFields;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Wird genutzt, um einen Belegscan zu erstellen der verschoben wird
    /// </summary>
    public partial class VerschiebenPopup
    {
        /// <summary>
        /// das Steuerelement, welches den Text für den CloseButton bereitstellt
        /// </summary>
        public static readonly DependencyProperty CloseButtonText = DependencyProperty.RegisterAttached("CloseButtonText", typeof(string), typeof(VerschiebenPopup));

        /// <summary>
        /// das Steuerelement, welches das Icon für den CloseButton bereitstellt
        /// </summary>
        public static readonly DependencyProperty CloseButtonIcon = DependencyProperty.RegisterAttached("CloseButtonIcon", typeof(Geometry), typeof(VerschiebenPopup));

        /// <summary>
        /// CloseButton ist abhängig von der Bindung im Popup
        /// </summary>
        public static string GetCloseButtonText(DependencyObject dp)
        {
            // Returns null for an element on which the text was never set.
            return (string)dp.GetValue(CloseButtonText);
        }

        /// <summary>
        /// setzt den Text, welches angezeigt werden, wenn der X daneben nicht angezeigt wird bzw. von dem X gehovert wird
        /// </summary>
        public static void SetCloseButtonText(DependencyObject dp, string value)
        {
            // Can be set on any DependencyObject, because the property is attached.
            dp.SetValue(CloseButtonText, value);
        }

        /// <summary>
        /// CloseButton ist abhängig von der Bindung im Popup
        /// </summary>
        public static string GetCloseButtonIcon(DependencyObject dp)
        {
            return (string)dp.GetValue(CloseButtonText);
        }

        /// <summary>
        /// setzt das Icon für den CloseButton
        /// </summary>
        public static void SetCloseButtonIcon(DependencyObject dp, Geometry value)
        {
            // The icon is stored as a Geometry.
            dp.SetValue(CloseButtonIcon, value);
        }

        /// <summary>
        /// das Steuerelement initialisieren
        /// </summary>
        public VerschiebenPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the popup and checks the toggle again, so it shows as checked the next time the
        /// popup opens.
        /// </summary>
        private void BelegScanCloseButton_Unchecked(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            PopupCloseButton.IsChecked = true;
        }

        /// <summary>
        /// Only the first button also closes the popup on Click, in addition to its mouse-up
        /// handler.
        /// </summary>
        private void MenuButton2Base_OnClick(object sender, EventArgs e)
        {
            IsOpen = false;
        }

        /// <summary>
        /// Every item closes the popup in the preview phase of mouse up, before the item's own
        /// handling of that mouse up.
        /// </summary>
        private void VerschiebenButtonPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
        }
    }
}
