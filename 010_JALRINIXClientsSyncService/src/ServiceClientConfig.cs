using System;
using System.ServiceModel;

namespace JALRINIX.Clients.SyncService
{
    /// <summary>
    /// Stellt eine Standard-Konfiguration für die Client-Objekte der SyncService-Client-Library bereit.<br />
    /// Kann ein Client beim Aufbau seinen Endpunkt nicht erreichen, wird der konfigurierte <see cref="HandleCreationEndpointNotFoundEx">Standard-Fehlerhandler für Client-Aufbaufehler <em>(Client Creation Error Handler)</em></see> aufgerufen.<br />
    /// Liefert dieser <see langword="true"/>, wird eine Wiederholung veranlasst (erneuter Aufruf der Initialisierungs-Funktion).
    /// </summary>
    public static class ServiceClientConfig
    {
        /// <summary>Standard-Fehlerhandler für Client-Aufbaufehler <em>(Client Creation Error Handler)</em></summary>
        public delegate bool HandleCreationEndpointNotFoundEx(EndpointNotFoundException ex, int tryNumber);

        /// <inheritdoc cref="_defaultClientCreationErrorHandler"/>
        /// <remarks>
        /// Kapselt den Lese- und Schreibzugriff auf <see cref="_clientCreationErrorHandler"/>:<br />
        /// Ist der <c>set</c>-Wert <see langword="null"/> wird der Standard-Fehlerhandler eingesetzt.
        /// </remarks>
        public static HandleCreationEndpointNotFoundEx ClientCreationErrorHandler
        {
            get
            {
                // The handler is static and shared by every client in the process. A change
                // affects all clients constructed afterwards.
                return _clientCreationErrorHandler;
            }
            set
            {
                // null never clears the handler; it restores the default. The getter therefore
                // never returns null.
                if (value is not null) _clientCreationErrorHandler = value;
                else _clientCreationErrorHandler = _defaultClientCreationErrorHandler;
            }
        }

        /// <summary>
        /// Standard-Fehlerhandler für Client-Aufbaufehler <em>(Client Creation Error Handler)</em>
        /// </summary>
        private static HandleCreationEndpointNotFoundEx _defaultClientCreationErrorHandler = (EndpointNotFoundException ex, int tryNumber) =>
        {
            // The default never retries. It rethrows the EndpointNotFoundException, so the
            // constructor fails with it unwrapped rather than as AIT2WCFClientCreationException.
            throw ex;
        };

        /// <summary>verwendeter Client-Aufbaufehler-Handler</summary>
        /// <seealso cref="_defaultClientCreationErrorHandler"/>
        private static volatile HandleCreationEndpointNotFoundEx _clientCreationErrorHandler = _defaultClientCreationErrorHandler;

        /// <summary>Standard-Verlorene-Verbindung-Handler <em>(Lost Connection Handler)</em></summary>
        public delegate void HandleLostConnection(Exception ex);

        /// <inheritdoc cref="_defaultLostConnectionHandler"/>
        /// <remarks>
        /// Kapselt den Lese- und Schreibzugriff auf <see cref="_lostConnectionHandler"/>:<br/>
        /// Ist der <c>set</c>-Wert <see langword="null"/> wird der Standard-Fehlerhandler eingesetzt.
        /// </remarks>
        public static HandleLostConnection LostConnectionHandler
        {
            get
            {
                // Read from a volatile field, so a handler set on one thread is seen by others
                // without a lock.
                return _lostConnectionHandler;
            }
            set
            {
                // As with ClientCreationErrorHandler, null restores the default, which ignores the
                // exception.
                if (value is not null) _lostConnectionHandler = value;
                else _lostConnectionHandler = _defaultLostConnectionHandler;
            }
        }

        /// <summary>Standard-Verlorene-Verbindung-Handler <em>(Lost Connection Handler)</em></summary>
        private static HandleLostConnection _defaultLostConnectionHandler = (Exception ex) => { };

        /// <summary>verwendeter Verlorene-Verbindung-Handler</summary>
        /// <seealso cref="_defaultLostConnectionHandler"/>
        private static volatile HandleLostConnection _lostConnectionHandler = _defaultLostConnectionHandler;
    }
}
