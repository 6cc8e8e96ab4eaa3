/*
 * A Label that sets up its tooltip at construction. When Clickable is true, a left click checks
 * its Target, but only if the target's runtime type name is exactly RadioButton.
 */
using System.Windows;
using System.Windows.Input;
using QUAVABEX.UI.Controls.InputFields;

namespace QUAVABEX.UI.Controls
{
    public class Label : System.Windows.Controls.Label
    {
        public static readonly DependencyProperty ClickableProperty =
            DependencyProperty.Register("Clickable", typeof(bool),
                typeof(Label),
                new PropertyMetadata(false));

        public bool Clickable
        {
            get => (bool) GetValue(ClickableProperty);
            set => SetValue(ClickableProperty, value);
        }

        public Label()
        {
            TooltipUserControl.ConfigureTooltip(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // base runs first, then the type is matched by its simple name, so a class derived
            // from RadioButton under another name is not checked.
            if (Clickable && (Target != null) && (Target.GetType().Name == "RadioButton"))
                ((System.Windows.Controls.RadioButton) Target).IsChecked = true;
        }
    }
}
