using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Util.Logging
{
    /// <summary>
    /// Runs a step and logs how long it took (AlphascheinViewModel.LoadPositionen).
    /// </summary>
    public static class LoggingHelper
    {
        public static void LogDuration(string schritt, Action action, ILogger logger)
        {
            LogDuration<object>(schritt, () => { action(); return null; }, logger);
        }

        public static T LogDuration<T>(string schritt, Func<T> func, ILogger logger)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                return func();
            }
            finally
            {
                logger?.LogInformation($"{schritt}: {sw.ElapsedMilliseconds} ms");
            }
        }
    }
}
