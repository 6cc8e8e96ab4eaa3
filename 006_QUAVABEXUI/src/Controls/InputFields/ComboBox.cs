/*
 * Sets this XamComboEditor subclass as its own default style key, so WPF looks for a theme style
 * keyed by this type.
 */
using Infragistics.Controls.Editors;
using System.Windows;
namespace QUAVABEX.UI.Controls.InputFields
{
    public class ComboBox : XamComboEditor
    {
        static ComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }
     
    }
}
