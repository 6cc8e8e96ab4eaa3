namespace QUAVABEX.Logging
{
    /// <summary>
    /// Verarbeitet die gepufferten Log-Einträge im Hintergrund und schreibt sie aus.
    /// </summary>
    public interface ILoggingProcessor
    {
        /// <summary>
        /// Zeigt an, ob der Log-Prozesor initialisiert wurde und funktionsfähig ist.
        /// </summary>
        bool IsLoggingInitialized { get; }

        void EnableConsoleOutput();

        void StartLogging();

        /// <summary>
        /// Stoppt die Ausgabe, nachdem alle bereits gepufferten Einträge geschrieben wurden.
        /// </summary>
        /// <returns>True wenn innerhalb des Timeout gestoppt wurde, sonst false</returns>
        bool StopLogging(int timeoutMS = 10000);
    }
}
