/*
 * Code-behind for a view that sends Return presses and first left clicks to the Menge control's
 * keyboard focus, plus an attached property carrying tooltip content down the element tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Controls;


namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>Interaction logic for PlanungView.xaml</summary>
    public partial class PlanungView : BaseUserControl
    {
        public PlanungView()
        {
            InitializeComponent();
        }

        private void Menge_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                Menge.Focus();
                // Marking the tunnelling event handled stops Return from reaching elements further
                // along the route.
                e.Handled = true;
            }
        }

        private void Menge_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Once focus is inside Menge, clicks pass through normally; otherwise the first click
            // only gives focus and is swallowed.
            if(Menge.IsKeyboardFocusWithin) return;

            Menge.Focus();
            e.Handled = true;
        }
    }

    public static class StyleParameterExtension
    {
        /// <summary>
        /// The Inherits option makes a value set on a container apply to every descendant that does
        /// not set its own; the default is null.
        /// </summary>
        public static readonly DependencyProperty NotOkTooltipBestellInfoProperty = DependencyProperty.RegisterAttached("NotOkTooltipBestellInfo", typeof(BestellInfoTooltipContent), typeof(StyleParameterExtension), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static BestellInfoTooltipContent GetNotOkTooltipBestellInfo(DependencyObject obj)
        {
            return (BestellInfoTooltipContent) obj.GetValue(NotOkTooltipBestellInfoProperty);
        }
        public static void SetNotOkTooltipBestellInfo(DependencyObject obj, BestellInfoTooltipContent value)
        {
            obj.SetValue(NotOkTooltipBestellInfoProperty, value);
        }
    }
}
