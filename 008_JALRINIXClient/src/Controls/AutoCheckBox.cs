using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Represents a CheckBox with AutoCheck behaviour
    /// </summary>
    /// <remarks>
    /// A WinForms CheckBox has an AutoCheck attribute, which when set to False, will prevent the IsChecked
    /// value from being changed when the checkbox is clicked.  In WPF there is no equivelent, but it can be
    /// simulated by raising the Click event without toggling the IsChecked property.
    /// </remarks>
    public class AutoCheckBox : CheckBox
    {
        /// <summary>
        /// Defaults to false, so clicks do not toggle IsChecked unless AutoCheck is enabled.
        /// </summary>
        private bool _autoCheck;

        public bool AutoCheck
        {
            get { return _autoCheck; }
            set { _autoCheck = value; }
        }

        protected override void OnClick()
        {
            if (_autoCheck)
            {
                base.OnClick();
            }
            else
            {
                // Raises Click without the toggle that base.OnClick performs, so IsChecked stays
                // unchanged.
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
        }
    }
}
