using System;
using Microsoft.Extensions.Logging;
using Sentry;

namespace JALRINIX.Common.Module.EventReporter
{
    /// <summary>
    /// Meldet Abstürze und Fehler eines Programms an Sentry. Gesendet wird nur, wenn eine DSN
    /// gesetzt ist (Umgebungsvariable SENTRY_DSN) und Sentry in den Einstellungen nicht
    /// abgeschaltet ist; sonst bleibt der Reporter stumm.
    /// </summary>
    public class SentryReporter : IDisposable
    {
        /// <summary>Das Programm, dessen Ereignisse gemeldet werden.</summary>
        public enum Project
        {
            HD,
            HD_Scan,
            ImportExport,
        }

        /// <summary>Absichtlicher Absturz, mit dem die Meldung an Sentry geprüft wird.</summary>
        public class TestException : Exception
        {
            public TestException(string message) : base(message)
            {
            }
        }

        public const string DsnEnvironmentVariable = "SENTRY_DSN";
        public const string TestEventsEnvironmentVariable = "SENTRY_TEST_EVENTS";

        private readonly ILogger _logger;
        private IDisposable _sentry;

        public SentryReporter(Project project, ILogger logger)
        {
            ReporterProject = project;
            _logger = logger;
        }

        public Project ReporterProject { get; }

        /// <summary>True wenn Sentry gestartet ist und Ereignisse sendet.</summary>
        public bool IsEnabled => _sentry != null;

        /// <summary>
        /// Startet Sentry mit der DSN aus der Umgebung, wenn eine gesetzt ist und disabled false ist;
        /// andernfalls wird ein laufendes Sentry beendet.
        /// </summary>
        public bool Enable(bool disabled)
        {
            var dsn = Environment.GetEnvironmentVariable(DsnEnvironmentVariable);
            if (disabled || string.IsNullOrWhiteSpace(dsn))
            {
                Disable();
                _logger?.LogInformation("Sentry ist nicht aktiv ({reason}).", disabled ? "in den Einstellungen abgeschaltet" : "keine DSN gesetzt");
                return false;
            }
            if (_sentry == null)
            {
                _sentry = SentrySdk.Init(o =>
                {
                    o.Dsn = dsn;
                    o.Environment = ReporterProject.ToString();
                });
                _logger?.LogInformation("Sentry für {project} ist aktiv.", ReporterProject);
            }
            return true;
        }

        public void Disable()
        {
            _sentry?.Dispose();
            _sentry = null;
        }

        /// <summary>Meldet eine Exception, wenn Sentry aktiv ist.</summary>
        public void Report(Exception ex)
        {
            if (_sentry != null && ex != null)
                SentrySdk.CaptureException(ex);
        }

        /// <summary>
        /// Ob Test-Ereignisse (<see cref="TestException"/>) ausgelöst werden dürfen; gesetzt über die
        /// Umgebungsvariable SENTRY_TEST_EVENTS=1.
        /// </summary>
        public static bool AreTestEventsEnabled(ILogger logger)
        {
            var enabled = Environment.GetEnvironmentVariable(TestEventsEnvironmentVariable) == "1";
            logger?.LogDebug("Sentry-Testereignisse sind {state}.", enabled ? "erlaubt" : "nicht erlaubt");
            return enabled;
        }

        public void Dispose()
        {
            Disable();
        }
    }
}
