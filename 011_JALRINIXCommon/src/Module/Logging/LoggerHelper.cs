using System;
using System.Collections.Immutable;
using System.IO;
using System.Runtime.CompilerServices;
using JALRINIX.Common.Module.EventReporter;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using QUAVABEX.Logging;

namespace JALRINIX.Common.Module.Logging
{
    /// <summary>
    /// Start des Loggings der Programme (Logdateien und Sentry) und Hilfen zum Protokollieren von
    /// Werten, die ein switch nicht behandelt.
    /// </summary>
    public static class LoggerHelper
    {
        /// <summary>
        /// Einstellungen der Logdateien aller Programme: Unterordner "Logs" neben dem Programm.
        /// </summary>
        public static LogConfig HDLogConfig { get; } = new LogConfig
        {
            BaseOutputDir = AppDomain.CurrentDomain.BaseDirectory,
            OutputDir = "Logs",
        };

        /// <summary>Logger für Aufrufe ohne eigenen Logger; gesetzt von CreateLoggingCompartment.</summary>
        private static ILogger _defaultLogger;

        /// <summary>
        /// Startet die Logdateien des Programms name und legt den Sentry-Reporter für project an.
        /// Sentry sendet erst nach <see cref="InitSentryWithDb"/>.
        /// </summary>
        /// <param name="enableConsoleOutput">Einträge zusätzlich auf die Konsole schreiben.</param>
        /// <param name="logUnhandledExceptions">Unbehandelte Exceptions protokollieren und melden.</param>
        public static (LogCompartment, SentryReporter) CreateLoggingCompartment(string name, SentryReporter.Project project, bool enableConsoleOutput = false, bool logUnhandledExceptions = true)
        {
            Directory.CreateDirectory(Path.Combine(HDLogConfig.BaseOutputDir, HDLogConfig.OutputDir));
            var logCompartment = new LogCompartment(HDLogConfig, name, enableConsoleOutput: enableConsoleOutput);
            _defaultLogger = logCompartment.Logger;
            var sentryReporter = new SentryReporter(project, logCompartment.LoggerFactory.CreateLogger<SentryReporter>());

            if (logUnhandledExceptions)
            {
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    var ex = e.ExceptionObject as Exception;
                    logCompartment.Logger.LogCritical(ex, "Unbehandelte Exception (Programmende: {terminating}).", e.IsTerminating);
                    sentryReporter.Report(ex);
                    if (e.IsTerminating)
                        logCompartment.StopLogging();
                };
            }
            logCompartment.Logger.LogInformation("{name} gestartet, Logs in {dir}.", name, Path.Combine(HDLogConfig.BaseOutputDir, HDLogConfig.OutputDir));
            return (logCompartment, sentryReporter);
        }

        /// <summary>
        /// Schaltet Sentry gemäß den Einstellungen aus der Datenbank (SentryDisabled) ein oder aus.
        /// Kann die Einstellung nicht gelesen werden, bleibt Sentry aus.
        /// </summary>
        public static void InitSentryWithDb(ILogger logger, Func<IEinstellungenService> einstellungenService, Func<SentryReporter> sentryReporter)
        {
            var reporter = sentryReporter();
            if (reporter == null)
                return;
            bool disabled;
            try
            {
                disabled = einstellungenService().GetEinstellungen()?.SentryDisabled ?? false;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Die Einstellung für Sentry konnte nicht gelesen werden, Sentry bleibt aus.");
                disabled = true;
            }
            reporter.Enable(disabled);
        }

        /// <summary>Protokolliert einen Wert, den ein switch nicht behandelt (Fehler im Programm).</summary>
        public static void LogUnhandledValue<T>(this ILogger logger, T value, string addInfos = null, LogLevel logLevel = LogLevel.Error, [CallerMemberName] string caller = "")
        {
            (logger ?? _defaultLogger)?.Log(logLevel, "Unbehandelter Wert {value} ({type}) in {caller}. {addInfos}", value, typeof(T).Name, caller, addInfos ?? "");
        }

        /// <summary>Wie oben, mit dem Logger als benanntem Argument (ohne Angabe der Standard-Logger).</summary>
        public static void LogUnhandledValue<T>(T value, string addInfos = null, LogLevel logLevel = LogLevel.Error, ILogger logger = null, [CallerMemberName] string caller = "", [CallerLineNumber] int line = 0)
        {
            LogUnhandledValue(logger, value, addInfos, logLevel, caller);
        }

        /// <summary>Protokolliert einen Wert, der an dieser Stelle nicht erwartet wird.</summary>
        public static void LogUnexpectedValue<T>(this ILogger logger, T value, string addInfos = null, [CallerMemberName] string caller = "")
        {
            (logger ?? _defaultLogger)?.LogWarning("Unerwarteter Wert {value} ({type}) in {caller}. {addInfos}", value, typeof(T).Name, caller, addInfos ?? "");
        }

        /// <summary>Wie oben, mit dem Standard-Logger.</summary>
        public static void LogUnexpectedValue<T>(T value, string addInfos, ILogger logger = null, [CallerMemberName] string caller = "", [CallerLineNumber] int line = 0)
        {
            LogUnexpectedValue(logger, value, addInfos, caller);
        }

        /// <summary>
        /// Liefert einen Logger, dessen nächster Eintrag einmalig mit logLevel (wenn das ernster ist)
        /// geschrieben wird; danach wird alreadyLogged gesetzt und die Einträge behalten ihre Stufe.
        /// </summary>
        public static ILogger LogOnceSerious(this ILogger logger, ref bool alreadyLogged, string context, LogLevel logLevel)
        {
            if (alreadyLogged)
                return logger;
            alreadyLogged = true;
            return new SeriousOnceLogger(logger, logLevel, context);
        }

        /// <summary>Wie oben, einmalig je Schlüssel in alreadyLogged.</summary>
        public static ILogger LogOnceSerious(this ILogger logger, ref ImmutableHashSet<string> alreadyLogged, string key, LogLevel logLevel)
        {
            var set = alreadyLogged ?? ImmutableHashSet<string>.Empty;
            if (set.Contains(key))
                return logger;
            alreadyLogged = set.Add(key);
            return new SeriousOnceLogger(logger, logLevel, key);
        }

        private sealed class SeriousOnceLogger : ILogger
        {
            private readonly ILogger _inner;
            private readonly LogLevel _minLevel;
            private readonly string _context;

            public SeriousOnceLogger(ILogger inner, LogLevel minLevel, string context)
            {
                _inner = inner;
                _minLevel = minLevel;
                _context = context;
            }

            public IDisposable BeginScope<TState>(TState state) => _inner.BeginScope(state);

            public bool IsEnabled(LogLevel logLevel) => _inner.IsEnabled(logLevel > _minLevel ? logLevel : _minLevel);

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                _inner.Log(logLevel > _minLevel ? logLevel : _minLevel, eventId, state, exception, formatter);
            }

            public override string ToString() => _context;
        }
    }
}
