using System.Collections.Generic;
using System.Windows.Forms;

namespace JALRINIX.Client.Services.Impl
{
    public class ExtendedWebBrowser : WebBrowser
    {
        private const int WM_PARENTNOTIFY = 0x210;
        private const int WM_DESTROY = 0x002;
        private const int WM_LBUTTONDOWN = 0x201;

        public delegate void WindowCloseJSEvent();
        public event WindowCloseJSEvent WindowCloseJS;

        public delegate void LeftButtonDownEvent();
        public event LeftButtonDownEvent LeftButtonDown;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PARENTNOTIFY)
            {
                if (!this.DesignMode)
                {
                    // With WM_PARENTNOTIFY the low word of wParam names the child event;
                    // WM_DESTROY means the page closed its own window, for example through
                    // window.close().
                    if (m.WParam.ToInt64() == WM_DESTROY)
                    {
                        Message msg = new Message();
                        msg.Msg = WM_DESTROY;

                        // When hosted in a tab, the tab is removed from its TabControl; the event
                        // fires only when the browser is not inside a TabPage.
                        if ((this.Parent as TabPage) != null)
                        {
                            var control = (this.Parent as TabPage).Parent as TabControl;
                            if (control != null)
                            {
                                control.TabPages.Remove(this.Parent as TabPage);
                            }
                        }
                        else if (WindowCloseJS != null)
                        {
                            WindowCloseJS();
                        }
                    }
                    else if (m.WParam.ToInt64() == WM_LBUTTONDOWN && LeftButtonDown != null)
                    {
                        LeftButtonDown();
                    }
                }
                // The message goes to the default window procedure instead of base.WndProc, so the
                // WebBrowser's own handling of WM_PARENTNOTIFY is skipped.
                DefWndProc(ref m);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
