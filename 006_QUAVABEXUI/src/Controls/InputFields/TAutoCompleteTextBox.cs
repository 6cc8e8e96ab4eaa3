/*
 * A TextBox whose left click, while it lacks keyboard focus, only takes focus and marks the event
 * handled; every other click goes to the base TextBox handling.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls.InputFields
{
    public class TAutoCompleteTextBox : TextBox
    {

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && !IsKeyboardFocused)
            {
                Focus();
                e.Handled = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

    }
}
