using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QUAVABEX.UI.Controls.InputFields
{
    /// <summary>
    /// Interaction logic for CheckBoxFieldKfmInfo.xaml
    /// </summary>
    public partial class CheckBoxFieldKfmInfo : TooltipUserControl, IFocusExtended
    {
        // Using a DependencyProperty as the backing store for Label.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(CheckBoxFieldKfmInfo), new PropertyMetadata(""));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBoxFieldKfmInfo), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Unlike CheckBoxField, IsTabStop is not set here, so tab behaviour comes from the base
        /// control.
        /// </summary>
        public CheckBoxFieldKfmInfo()
        {
            // InitializeComponent is deferred to Input priority, so the template and handlers wire
            // up only after the dispatcher runs it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                InitializeComponent();
            }), System.Windows.Threading.DispatcherPriority.Input);
            // Two-way binding keeps Label and Content equal; writing either updates both.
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
        /// Forwards the inner CheckBox click with this control as sender and the original args.
        /// </summary>
        private void cbContent_Click(object sender, RoutedEventArgs e)
        {
            var evnt = Click;
            evnt?.Invoke(this, e);
        }


        #region IFocusExtended Members

        /// <summary>
        /// Relies on the CheckBox from the deferred template being in the visual tree; calling this
        /// before then finds no CheckBox.
        /// </summary>
        void IFocusExtended.SetFocus()
        {
            this.FindVisualChild<CheckBox>().Focus();
        }

        #endregion


        /// <summary>
        /// Handles the Checked/Unchecked event of the CheckBoxFieldKfmInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public event RoutedEventHandler Checked;
        /// <summary>
        /// Copying the delegate before invoking guards against a listener being removed between the
        /// check and the call.
        /// </summary>
        private void CheckBoxFieldKfmInfo_Checked(object sender, RoutedEventArgs e)
        {
            var evnt = Checked;
            evnt?.Invoke(this, e);    
        }

        public event RoutedEventHandler Unchecked;
        private void CheckBoxFieldKfmInfo_Unchecked(object sender, RoutedEventArgs e)
        {
            var evnt = Unchecked;
            evnt?.Invoke(this, e);
        }
    }
}
