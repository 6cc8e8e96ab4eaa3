using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Bündelt das Logging eines Prozesses: ein <see cref="FileLogProcessor"/> schreibt die Logdatei,
    /// die <see cref="LoggerFactory"/> liefert die Logger, die dort hinein schreiben.
    /// </summary>
    public class LogCompartment
    {
        private readonly FileLogProcessor _logProcessor;

        /// <summary>
        /// Erstellt das Logging und startet die Ausgabe.
        /// </summary>
        /// <param name="logConfig">Einstellungen der Logdateien</param>
        /// <param name="name">Präfix der Logdateien und Name von <see cref="Logger"/></param>
        /// <param name="logLevelActive">Mindest-LogLevel je Loggername(-präfix), "Default" als Rückfall.
        /// Ohne Angabe wird ab Information protokolliert.</param>
        /// <param name="enableConsoleOutput">Schreibt die Einträge zusätzlich auf die Konsole.</param>
        /// <param name="exceptionDetailProviders">Ohne Angabe wird <see cref="AggregateExceptionDetailProvider"/> verwendet.</param>
        /// <param name="additionalProviders">Weitere Ziele, die jeden Logger der Factory mitbedienen.</param>
        public LogCompartment(LogConfig logConfig,
            string name,
            Dictionary<string, LogLevel> logLevelActive = null,
            bool enableConsoleOutput = false,
            IEnumerable<IExceptionDetailProvider> exceptionDetailProviders = null,
            IEnumerable<ILoggerProvider> additionalProviders = null)
        {
            if (logConfig == null)
                throw new ArgumentNullException(nameof(logConfig));
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            _logProcessor = new FileLogProcessor(logConfig,
                name,
                null,
                exceptionDetailProviders ?? new IExceptionDetailProvider[] { new AggregateExceptionDetailProvider() });
            if (enableConsoleOutput)
                _logProcessor.EnableConsoleOutput();
            _logProcessor.StartLogging();

            var providers = new List<ILoggerProvider>
            {
                new LogBaseILoggerProvider(_logProcessor,
                    logLevelActive ?? new Dictionary<string, LogLevel> { { LogBaseILoggerProvider.LoggerTopLevelName, LogLevel.Information } })
            };
            if (additionalProviders != null)
                providers.AddRange(additionalProviders);

            LoggerFactory = new LoggerFactory(providers);
            Logger = LoggerFactory.CreateLogger(name);
        }

        public ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Logger mit dem Namen des Compartments.
        /// </summary>
        public ILogger Logger { get; }

        /// <summary>
        /// Schreibt alle gepufferten Einträge aus und schließt die Logdatei.
        /// </summary>
        /// <returns>True wenn innerhalb des Timeout gestoppt wurde, sonst false</returns>
        public bool StopLogging(int timeoutMS = 10000)
        {
            return _logProcessor.StopLogging(timeoutMS);
        }

        /// <summary>
        /// Stoppt das Logging und beendet den Prozess mit dem Exit-Code.
        /// </summary>
        public void StopLoggingAndExit(int exitCode)
        {
            StopLogging();
            Environment.Exit(exitCode);
        }
    }
}
