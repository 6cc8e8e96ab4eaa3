using System;
using System.ComponentModel;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace QUAVABEX.Tools
{
    /// <summary>
    /// Using(){}-basierte Zeitmessung.
    /// </summary>
    public class TimeMeasure2 : IDisposable
    {
        [CanBeNull]
        public static ILogger DefaultLogger { get; set; }


        /// <summary>
        /// Never null after the constructor, so no null checks are needed afterwards.
        /// </summary>
        readonly ILogger _logger;
        readonly string _message;
        readonly LogLevel _loglevel;
        private DateTime _startTime;


        static TimeMeasure2()
        {
            //Im Designer-Modus einen NullLogger verwenden.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                DefaultLogger = NullLogger.Instance;
        }



        /// <summary>
        /// Ein 'using' um die Zeit zu messen.
        /// </summary>
        /// <param name="message">optional</param>
        /// <param name="logLevel">LogLevel für alle Ausgaben ohne eigenes LogLevel.</param>
        public TimeMeasure2(string message, LogLevel logLevel = LogLevel.Trace)
            : this(DefaultLogger, message, logLevel)
        {
        }
        /// <summary>
        /// Ein 'using' um die Zeit zu messen.
        /// </summary>
        /// <param name="logger">Darf nicht null sein.</param>
        /// <param name="message">optional</param>
        /// <param name="logLevel">LogLevel für alle Ausgaben ohne eigenes LogLevel.</param>
        public TimeMeasure2(ILogger logger, string message, LogLevel logLevel = LogLevel.Trace)
        {
            // Unlike TimeMeasure, a logger is required. The one-argument constructor throws if
            // DefaultLogger is null.
            _logger = logger ?? throw new ArgumentNullException( nameof(logger));
            _startTime = DateTime.Now;

            // A null message becomes "", and the Begin and End lines are always written.
            _message = message ?? "";
            _loglevel = logLevel;

            //Start-Zeile
            _logger.Log(_loglevel, "Begin - {0}", _message);
        }



        private TimeSpan Time => DateTime.Now - _startTime;
        /// <summary>
        /// Convert.ToInt32 rounds and throws for times beyond int.MaxValue ms.
        /// </summary>
        private int TimeMsRounded => Convert.ToInt32(Time.TotalMilliseconds);


        /// <param name="logLevel">null => logLevel of constructor</param>
        /// <param name="minTimeForLog">null => always log</param>
        public void Log([NotNull] string message, TimeSpan? minTimeForLog = null, LogLevel? logLevel = null)
        {
            // Inclusive comparison: a time exactly equal to minTimeForLog is logged.
            if (!minTimeForLog.HasValue || Time >= minTimeForLog.Value)
            {
                LogTimeInternal("Zwischen", message, logLevel ?? _loglevel);
            }
        }

        public void LogAndReset([NotNull] string message, LogLevel? logLevel = null)
        {
            // Logs without a minimum time, then starts a new interval.
            LogTimeInternal("Reset", message, logLevel ?? _loglevel);
            Reset();
        }

        public void Reset()
        {
            _startTime = DateTime.Now;
        }



        /// <summary>
        /// Gibt die Ende-Zeile mit der gemessenen Zeit aus.
        /// </summary>
        public void Dispose()
        {
            LogTimeInternal("End", _message, _loglevel);
        }

        /// <param name="prefix">Zwischen|Reset|End</param>
        private void LogTimeInternal(string prefix, [NotNull] string message, LogLevel logLevel)
        {
            // The message falls back to "" as well, so a null message passed at runtime does not
            // reach the formatter.
            _logger.Log(logLevel, "{0} - {1} ms - {2}", prefix, TimeMsRounded, message ?? "");
        }
    }
}
