/*
 * Wraps an Exception in EventArgs so event handlers can receive the failure.
 */
using System;

namespace ElroZo.UI
{
    public class ExceptionEventArgs : EventArgs
    {
        private Exception _e;

        public ExceptionEventArgs(Exception e)
        { _e = e; }

        public Exception Exception
        { get { return _e; } }
    }
}
