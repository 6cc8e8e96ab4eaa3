using System;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Einstellungen für die Protokolldateien eines <see cref="FileLogProcessor"/>.
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// Basisverzeichnis; existiert es, wird <see cref="OutputDir"/> darin angelegt. Bei null wird
        /// <see cref="OutputDir"/> direkt verwendet.
        /// </summary>
        public string BaseOutputDir { get; set; }

        /// <summary>
        /// Verzeichnis der Logs (relativ zu <see cref="BaseOutputDir"/>).
        /// </summary>
        public string OutputDir { get; set; } = "Logs";

        /// <summary>
        /// Dateiendung ohne Punkt.
        /// </summary>
        public string LogFileExtension { get; set; } = "log";

        /// <summary>
        /// Nach so vielen Tagen ohne Schreibzugriff werden Logs gelöscht.
        /// </summary>
        public int LogFileRetentionDays { get; set; } = 30;

        /// <summary>
        /// Tageszeit, zu der täglich eine neue Logdatei begonnen wird; null schaltet das Rollover ab.
        /// </summary>
        public TimeSpan? RolloverTimeOfDay { get; set; }

        /// <summary>
        /// Schaltet den Notstop bei zu vielen geschriebenen Zeichen ein.
        /// </summary>
        public bool IsTotalLogCharLimitEnabled { get; set; }

        public ulong MaxTotalLogCharCount { get; set; } = 10UL * 1024 * 1024 * 1024;

        /// <summary>
        /// Schaltet den Notstop bei zu vielen Einträgen je Zeiteinheit ein.
        /// </summary>
        public bool IsAvgLogEntriesPerTimeLimitEnabled { get; set; }

        public TimeSpan LogFileStatWindowSize { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan LogFileStatResolution { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Höchster erlaubter Durchschnitt der Einträge je <see cref="LogFileStatResolution"/>.
        /// </summary>
        public double MaxLogEntriesPerResolution { get; set; } = 1000;

        /// <summary>
        /// Exit-Code des Prozesses beim Notstop.
        /// </summary>
        public int LogLimitExceededExitCode { get; set; } = -999;
    }
}
