using System.Runtime.CompilerServices;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// This class provides event log provider functionality
    /// </summary>
    internal class EventLogProvider
    {
        /// <summary>
        /// Has no body, so calling it logs nothing.
        /// </summary>
        private static void LogToApplicationLog(string message, LogType logType)
        {
        }
    }
}
