// Stand-in for the WPF Toolkit (Microsoft.Windows.Controls.DatePicker), written for this project
// from its callers: the framework's DatePicker, focusable into its text part.
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        /// <summary>Puts the keyboard focus into the date text box (or the picker itself before its template exists).</summary>
        public void SetFocus()
        {
            ApplyTemplate();
            var textBox = FindTextBox(this);
            if (textBox != null)
                Keyboard.Focus(textBox);
            else
                Focus();
        }

        private static DatePickerTextBox FindTextBox(System.Windows.DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is DatePickerTextBox textBox)
                    return textBox;
                var inner = FindTextBox(child);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
