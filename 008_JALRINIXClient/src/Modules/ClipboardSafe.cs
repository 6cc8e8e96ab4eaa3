using Microsoft.Extensions.Logging;
using System;
using System.Windows;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Clipboard calls throw when another process holds the clipboard open or when called off an
    /// STA thread. These wrappers turn any such exception, including a null text, into a logged
    /// false.
    /// </summary>
    public static class ClipboardSafe
    {
        /// <summary>
        /// Versucht text per System.Windows.Clipboard zu setzen.
        /// Protokolliert ggf. einen Fehler.
        /// </summary>
        /// <param name="logger">Nullable. Für das Logging.</param>
        /// <param name="text"></param>
        /// <returns>True bei Kopie ohne Fehler.</returns>
        public static bool SetText(ILogger logger, string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Beim aufrufen von Clipboard.SetText() ist ein Fehler aufgetreten.");
                return false;
            }
        }
        /// <summary>
        /// Versucht eine Clipboard.Clear zu setzen.
        /// Protokolliert ggf. einen Fehler.
        /// </summary>
        /// <returns>True bei Kopie ohne Fehler.</returns>
        public static bool Clear(ILogger logger)
        {
            try
            {
                Clipboard.Clear();
                return true;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Beim aufrufen von Clipboard.Clear() ist ein Fehler aufgetreten ");
                return false;
            }
        }
    }
}
