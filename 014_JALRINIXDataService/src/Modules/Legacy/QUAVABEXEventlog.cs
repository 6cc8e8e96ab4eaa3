using System;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Modules.Legacy
{
    /// <summary>
    /// Event log of the data service. The entries go to the logger that Main sets, with the
    /// event id as the log event id.
    /// </summary>
    public static class QUAVABEXEventlog
    {
        public static ILogger Logger { get; set; }

        public static void WriteInfo(int eventId, string text)
        {
            Logger?.LogInformation(new EventId(eventId), text);
        }

        public static void WriteError(int eventId, string text)
        {
            Logger?.LogError(new EventId(eventId), text);
        }

        public static void LogWarning(int eventId, Exception ex, string text)
        {
            Logger?.LogWarning(new EventId(eventId), ex, text);
        }

        public static void LogError(int eventId, Exception ex, string text)
        {
            Logger?.LogError(new EventId(eventId), ex, text);
        }
    }
}
