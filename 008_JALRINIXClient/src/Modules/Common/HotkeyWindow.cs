using System.Windows.Input;
using JALRINIX.Client.App_.Events;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Window with the client's global hotkeys: Ctrl+0 resets the zoom (ResetZoomEvent), and
    /// Ctrl+Alt+Shift with a digit asks for the demo data scenario of that digit (DemoDataEvent).
    /// Without an EventAggregator the keys do nothing.
    /// </summary>
    public class HotkeyWindow : BaseWindow
    {
        public HotkeyWindow() : this(null)
        {
        }

        public HotkeyWindow(IWindowViewModel viewModel) : base(viewModel)
        {
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (EventAggregator != null)
            {
                var key = e.Key == Key.System ? e.SystemKey : e.Key;

                if (Keyboard.Modifiers == ModifierKeys.Control && (key == Key.D0 || key == Key.NumPad0))
                {
                    EventAggregator.GetEvent<ResetZoomEvent>().Publish();
                    e.Handled = true;
                    return;
                }

                if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift) && key >= Key.D0 && key <= Key.D9)
                {
                    EventAggregator.GetEvent<DemoDataEvent>().Publish(new DemoDataEventArgs(key - Key.D0));
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }
    }
}
