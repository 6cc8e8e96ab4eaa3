using System.Windows.Input;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// ein TabItem, welches den Tastatur-Fokus nicht annimmt wenn der Tastatur-Fokus von einem anderen TabItem oder dem Fenster kommt und die Tastatur-Navigation beginnt
    /// </summary>
    public class TabItem : System.Windows.Controls.TabItem
    {
        private int _lastTimestamp;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Remembered so that focus following a click on this tab within 100 ms is still
            // accepted.
            _lastTimestamp = e.Timestamp;
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Refuses focus for an unselected tab when focus comes from nothing or from a window,
        /// unless a left mouse press on it came less than 100 ms before.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (e.Source is TabItem)
            {
                if (e.OldFocus == null || e.OldFocus is System.Windows.Window)
                {
                    if (e.Timestamp - _lastTimestamp > 100 && !(e.Source as TabItem).IsSelected)
                    {
                        return;
                    }
                }
            }

            base.OnPreviewGotKeyboardFocus(e);
        }
    }
}
