using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QUAVABEX.UI.Controls.InputFields
{
    /// <summary>
    /// Interaction logic for CheckBoxField.xaml
    /// </summary>
    public partial class CheckBoxField : TooltipUserControl, IFocusExtended
    {
        // Using a DependencyProperty as the backing store for Label.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(CheckBoxField), new PropertyMetadata(""));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBoxField), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public CheckBoxField()
        {
            // Makes the field itself reachable by Tab in addition to the inner CheckBox.
            IsTabStop = true;

            // InitializeComponent is queued at Input priority rather than run here, so the
            // template and its named handlers exist only after the dispatcher runs it; code right
            // after construction cannot rely on them.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                InitializeComponent();
            }), System.Windows.Threading.DispatcherPriority.Input);

            // Label is bound two ways to Content, so setting either one updates the other and the
            // template shows it through the CheckBox content.
            var content = new Binding(nameof(ContentControl.Content))
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };
            
            BindingOperations.SetBinding(this, LabelProperty, content);
        }
        

        /// <summary>
        /// Handles the Click event of the cbContent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public event RoutedEventHandler Click;
        /// <summary>
        /// Re-raises the inner CheckBox click with this control as sender, passing the original
        /// event args through unchanged.
        /// </summary>
        private void cbContent_Click(object sender, RoutedEventArgs e)
        {
            var evnt = Click;
            evnt?.Invoke(this, e);
        }


        #region IFocusExtended Members

        /// <summary>
        /// Focuses the CheckBox found in the visual tree; before the deferred template is applied
        /// no CheckBox exists to focus.
        /// </summary>
        void IFocusExtended.SetFocus()
        {
            this.FindVisualChild<CheckBox>().Focus();
        }

        #endregion


        /// <summary>
        /// Handles the Checked/Unchecked event of the CheckBoxField control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public event RoutedEventHandler Checked;
        /// <summary>
        /// The handler list is copied first so a listener removed in between cannot cause a null
        /// call.
        /// </summary>
        private void CheckBoxField_Checked(object sender, RoutedEventArgs e)
        {
            var evnt = Checked;
            evnt?.Invoke(this, e);
        }

        public event RoutedEventHandler Unchecked;
        private void CheckBoxField_Unchecked(object sender, RoutedEventArgs e)
        {
            var evnt = Unchecked;
            evnt?.Invoke(this, e);
        }
    }
}
