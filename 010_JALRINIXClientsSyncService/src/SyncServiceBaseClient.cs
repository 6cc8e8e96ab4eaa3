/*
 * Triggers synchronization runs and capability queries on a remote ISyncService through a WCF
 * net.tcp channel. Faults, communication errors and timeouts are turned into local exceptions. The
 * channel sits in one field guarded by _lock. InitServiceClient creates it when RemoteService
 * finds it null, and Close aborts or closes it and clears the field, so the next call gets a new
 * channel. An optional constructor loop opens the channel at once and lets ServiceClientConfig
 * decide about retries when the endpoint cannot be found.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.Contracts.SyncService.Exceptions;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Clients.SyncService
{
    /// <summary>
    /// Implements ISyncService itself, so callers can use it in place of the remote contract while
    /// errors are logged and mapped here.
    /// </summary>
    public class SyncServiceBaseClient : JALRINIX.Contracts.SyncService.Service.ISyncService, IDisposable
    {
        #region Private Felder
        ISyncService _remoteService;
        readonly ILogger _logger;
        readonly EndpointAddress _address;
        readonly Binding _binding;
        readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication errors and timeouts from calls are reported to
        /// ServiceClientConfig.LostConnectionHandler before the rethrow.
        /// </summary>
        readonly bool _useLostConnectionHandler;
        readonly EventHandler _onOpened;
        readonly EventHandler _onClosed;
        readonly EventHandler _onFaulted;
        #endregion

        #region Schnittstellenimplementierung ISyncService
        #region Service Schnittstellen Implementierungen
        /// <summary>
        /// SyncAll.
        /// </summary>
        /// <exception cref="SyncException">Tritt dieser Fehler auf, konnten bei der letzten Synchronisation nicht alle angeforderten Daten aus dem ERP-System ELO<3 geladen werden. Details findest Sie in der Fehler Eigenschaft Message.</exception>
        public void SyncAll()
        {
            //die Exceptions Fangsequenz muss von der spezialisierten nach der allgemeinen Exception erfolgen, sonst unerreichbarer Code!
            try
            {
                // The channel is resolved per call through RemoteService, so after a previous
                // failure this runs on a freshly created one.
                RemoteService.SyncAll();
            }
            catch (FaultException<SyncException> uex)
            {
                // The typed fault is the error the service declares for synchronization, so it is
                // logged at debug level and the channel stays in place.
                _logger.LogDebug(uex, "Beim remote Aufruf von SyncServiceBaseClient.SyncAll ist ein erwarteter Fehler aufgetreten.");
                // Callers receive the SyncException from the fault detail instead of the WCF
                // FaultException wrapper.
                throw uex.Detail;
            }
            catch (FaultException ex)
            {
                // Any other fault discards the channel through Close and is rethrown wrapped in a
                // generic exception, with the fault as InnerException.
                _logger.LogError(ex, "SyncServiceBaseClient.SyncAll");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException cex)
            {
                // A broken connection discards the channel. The optional lost-connection report
                // follows, and "throw;" then rethrows the original exception with its stack trace.
                _logger.LogError(cex, "SyncServiceBaseClient.SyncAll");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(cex);
                throw;
            }
            catch (TimeoutException tex)
            {
                // Timeouts are logged and rethrown without Close, so the existing channel is used
                // again on the next call.
                _logger.LogError(tex, "SyncServiceBaseClient.SyncAll");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(tex);
                throw;
            }
        }

        /// <summary>
        /// Sync.
        /// </summary>
        /// <exception cref="SyncException">Tritt dieser Fehler auf, konnten bei der letzten Synchronisation nicht alle angeforderten Daten aus dem ERP-System ELO<3 geladen werden. Details findest Sie in der Fehler Eigenschaft Message.</exception>
        public void Sync(List<SynchronizedEntityEnum> entitiesToSync)
        {
            //die Exceptions Fangsequenz muss von der spezialisierten nach der allgemeinen Exception erfolgen, sonst unerreichbarer Code!
            try
            {
                // The list is passed to the server unchanged; the error mapping matches SyncAll,
                // including the typed SyncException fault.
                RemoteService.Sync(entitiesToSync);
            }
            catch (FaultException<SyncException> uex)
            {
                _logger.LogDebug(uex, "Beim remote Aufruf von SyncServiceBaseClient.Sync ist ein erwarteter Fehler aufgetreten.");
                throw uex.Detail;
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "SyncServiceBaseClient.Sync");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException cex)
            {
                _logger.LogError(cex, "SyncServiceBaseClient.Sync");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(cex);
                throw;
            }
            catch (TimeoutException tex)
            {
                _logger.LogError(tex, "SyncServiceBaseClient.Sync");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(tex);
                throw;
            }
        }
        #endregion

        #region GetVersionedCaps
        /// <summary>
        /// GetVersionedCaps.
        /// </summary>
        public SyncActionSupportEnum GetVersionedCaps(SynchronizedEntityEnum syncAction)
        {
            //die Exceptions Fangsequenz muss von der spezialisierten nach der allgemeinen Exception erfolgen, sonst unerreichbarer Code!
            try
            {
                // Unlike the two sync methods, no typed fault is caught here, so any
                // FaultException becomes a generic exception and closes the channel.
                return RemoteService.GetVersionedCaps(syncAction);
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "SyncServiceBaseClient.GetVersionedCaps");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException cex)
            {
                _logger.LogError(cex, "SyncServiceBaseClient.GetVersionedCaps");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(cex);
                throw;
            }
            catch (TimeoutException tex)
            {
                _logger.LogError(tex, "SyncServiceBaseClient.GetVersionedCaps");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(tex);
                throw;
            }
        }

        #endregion
        #endregion

        #region private Eigenschaften
        /// <summary>
        /// Each access calls InitServiceClient, which takes _lock and returns the existing channel
        /// or builds a new one.
        /// </summary>
        ISyncService RemoteService => InitServiceClient();
        #endregion

        #region öffentliche Konstruktoren
        /// <summary>
        /// erweiterter Konstruktor
        /// ist globaler Fehlerbehandler aktiviert, wird dieser aufgerufen, sobald der Client für den aufzurufende Dient ausfällt
        /// bzw ausgefallen ist.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="uri"></param>
        public SyncServiceBaseClient(ILogger logger, string uri) : this(logger, uri, true, true)
        {
        }

        /// <summary>
        /// erweiterter Konstruktor
        /// ist globaler Fehlerbehandler aktiviert, wird dieser aufgerufen, sobald der Client für den aufzurufende Dient ausfällt
        /// bzw. ausgefallen ist.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="uri"></param>
        /// <param name="useClientCreationErrorHandler"></param>
        /// <param name="useLostConnectionHandler"></param>
        public SyncServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(logger, uri, useClientCreationErrorHandler, useLostConnectionHandler, false)
        {
        }

        /// <summary>
        /// A field initializer, so it is assigned before the body of any constructor runs and is
        /// ready for the opening loop.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// erweiterter Konstruktor
        /// ist globaler Fehlerbehandler aktiviert, wird dieser aufgerufen, sobald der Client für den aufzurufende Dient ausfällt
        /// bzw. ausgefallen ist.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="uri"></param>
        /// <param name="useClientCreationErrorHandler"></param>
        /// <param name="useLostConnectionHandler"></param>
        /// <param name="tryCreateServiceClient"></param>
        public SyncServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, bool tryCreateServiceClient, EventHandler onOpened = null, EventHandler onClosed = null, EventHandler onFaulted = null)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _onOpened = onOpened;
            _onClosed = onClosed;
            _onFaulted = onFaulted;

            _logger = logger;
            string key = "ISyncService";
            _address = new EndpointAddress($"{uri}{key.ToString()}");
            // Unsecured net.tcp binding used for every channel of this client: one-day
            // ReceiveTimeout and at most 104857600 bytes per received message.
            _binding = new NetTcpBinding(SecurityMode.None) {ReceiveTimeout = new TimeSpan(1, 0, 0, 0), MaxReceivedMessageSize = 104857600};

            _remoteService = null;
            int retryLoop = 0;
            // Entered only when the caller asks for eager opening; the shorter constructors pass
            // false and defer the channel to the first call.
            while (tryCreateServiceClient)
            {
                try
                {
                    ((IClientChannel) InitServiceClient()).Open();
                    tryCreateServiceClient = false;
                }
                catch (EndpointNotFoundException ex)
                {
                    _logger.LogError(ex, $"SyncServiceBaseClient.SyncServiceBaseClient: {key}");
                    if (_useClientCreationErrorHandler)
                    {
                        // The retry count handed over is 0 on the first failure and rises by one
                        // each time; the loop repeats while ServiceClientConfig returns true and
                        // otherwise ends without an open channel.
                        tryCreateServiceClient = ServiceClientConfig.ClientCreationErrorHandler(ex, retryLoop++);
                    }
                    else
                    {
                        // With the handler turned off, the first missing endpoint aborts
                        // construction with the original exception wrapped.
                        throw new AIT2WCFClientCreationException(ex, ".ctor");

                    }
                }
            }
        }
        #endregion

        #region  Lokale private Hilfsmethoden

        /// <summary>
        /// Lazily creates the channel under _lock from _binding and _address through a new
        /// ChannelFactory. It attaches the optional event handlers and sets OperationTimeout to
        /// int.MaxValue milliseconds, roughly 24.8 days, so the client hardly ever ends a long
        /// synchronization call itself.
        /// </summary>
        internal ISyncService InitServiceClient()
        {
            lock (_lock)
            {
                if (null == _remoteService)
                {
                    var factory = new ChannelFactory<ISyncService>(_binding, _address);
                    _remoteService = factory.CreateChannel();
                    // eigene Event Handling
                    if (null != _onOpened)
                        ((IClientChannel) _remoteService).Opened += _onOpened;
                    if (null != _onClosed)
                        ((IClientChannel) _remoteService).Closed += _onClosed;
                    if (null != _onFaulted)
                        ((IClientChannel) _remoteService).Faulted += _onFaulted;
                    // http://stackoverflow.com/questions/9569522/specify-receivetimeout-and-sendtimeout-using-a-wsshttpbinding
                    ((IContextChannel) _remoteService).OperationTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                }
                return _remoteService;
            }
        }

        /// <summary>
        /// Aborts a faulted channel, since WCF does not allow closing one, and closes any other. If
        /// that close throws, it falls back to Abort.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (null != _remoteService)
                {
                    try
                    {
                        if (((IContextChannel) _remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel) _remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel) _remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((IContextChannel) _remoteService).Abort();
                    }
                    // The field is cleared on every path, so later calls rebuild the channel and a
                    // second Close finds nothing to do.
                    _remoteService = null;
                }
            }
        }

        #endregion //  Lokale private Hilfsmethoden

        #region IDisposible

        /// <summary>
        /// Only closes the channel; the object stays usable, since the next service call creates a
        /// new channel.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}
