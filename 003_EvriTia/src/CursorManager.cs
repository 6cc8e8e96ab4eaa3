/*
 * Shows a forced wait cursor on a window for the lifetime of a using block. The constructor can
 * set it straight away, and Dispose restores the arrow and drops the window reference. Each change
 * pumps pending messages so the new cursor appears before long work continues.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace EvriTia
{
    public class CursorManager :IDisposable
    {
        Window _window;
        public CursorManager(Window current,bool bShowWait)
        {
            _window = current;
            if(bShowWait)
                ShowWait();
        }

        public void ShowWait()
        {
            _window.Cursor = Cursors.Wait;
            _window.ForceCursor = true;
            DoEvents();

        }
        public void ShowDefault()
        {
            _window.Cursor = Cursors.Arrow;
            _window.ForceCursor = false;
            DoEvents();

        }
        /// <summary>
        /// Thread.Sleep(0) gives up the time slice, and WinForms DoEvents then processes queued
        /// window messages so the cursor change is painted immediately.
        /// </summary>
        private static void DoEvents()
        {
            Thread.Sleep(0);
            System.Windows.Forms.Application.DoEvents();
        }
        public void Dispose()
        {
            ShowDefault();
            // After Dispose, ShowWait or ShowDefault would dereference a null window.
            _window = null;
        }
    }
}
