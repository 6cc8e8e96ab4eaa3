/*
 * A user control that exposes Label, IsChecked and GroupName as dependency properties. The
 * constructor binds Label two-way to the control's own Content, so setting either one keeps the
 * other in step. The defaults are an empty label, unchecked, and the group name "standard".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QUAVABEX.UI.Controls.InputFields
{
    /// <summary>
    /// Interaction logic for RadioButtonField.xaml
    /// </summary>
    public partial class RadioButtonField : TooltipUserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(RadioButtonField), new PropertyMetadata(""));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(RadioButtonField), new PropertyMetadata(false));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButtonField), new PropertyMetadata("standard"));

        public RadioButtonField()
        {
            InitializeComponent();
            // The binding's source is this control itself, and its path is Content; TwoWay lets
            // writes to Label flow back into Content.
            var b = new Binding
            {
                Path = new PropertyPath(ContentProperty),
                Source = this,
                Mode = BindingMode.TwoWay
            };
            // The binding is attached after InitializeComponent, once the XAML has been loaded.
            BindingOperations.SetBinding(this, LabelProperty, b);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }
    }
}
