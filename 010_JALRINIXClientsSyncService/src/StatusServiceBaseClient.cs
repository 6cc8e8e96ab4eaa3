/*
 * Wraps a WCF net.tcp channel to the status service, so callers can read the service's mode and
 * status through local calls. Each query reads RemoteService, which lazily creates one shared
 * channel under a lock. On a fault or communication error a query logs, closes the channel through
 * Close so the next call reconnects, may notify ServiceClientConfig.LostConnectionHandler, and
 * throws again. Construction, channel creation and teardown follow the same steps as
 * AdminServiceBaseClient, with IStatusService as the contract name in the address.
 */
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.StatusService;
using Microsoft.Extensions.Logging;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace JALRINIX.Clients.SyncService
{
    /// <summary>WCF-SERVICE-CLIENT für den <see cref="IStatusService">Status-Service</see> des SyncServices</summary>
    public class StatusServiceBaseClient : IStatusService, IDisposable
    {
        /// <summary>WCF-Kanal zum Status-Service</summary>
        private IStatusService _remoteService;
        /// <summary>
        /// Logs each caught error under the method name, which tells failures of the two queries
        /// apart.
        /// </summary>
        private readonly ILogger _logger;
        private readonly EndpointAddress _address;
        private readonly Binding _binding;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication and timeout errors go to
        /// ServiceClientConfig.LostConnectionHandler before being rethrown; server faults do not.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Subscribed on each channel InitServiceClient creates; null skips the subscription.
        /// </summary>
        private readonly EventHandler? _onOpened;
        private readonly EventHandler? _onClosed;
        private readonly EventHandler? _onFaulted;

        /// <inheritdoc cref="_remoteService"/>
        private IStatusService RemoteService
        {
            get
            {
                // A channel cleared by Close is recreated here on the next read.
                return InitServiceClient();
            }
        }

        /// <inheritdoc cref="IStatusService.GetMode"/>
        public ServiceModeEnum GetMode()
        {
            // FaultException comes before CommunicationException because it derives from it;
            // TimeoutException has its own clause because it is not a communication exception.
            try
            {
                return RemoteService.GetMode();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "StatusServiceBaseClient.GetMode");
                Close();
                // Server faults reach callers wrapped, with the original exception as
                // InnerException.
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "StatusServiceBaseClient.GetMode");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                // After a timeout the channel is kept, unlike on the other two error paths.
                _logger.LogError(ex, "StatusServiceBaseClient.GetMode");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IStatusService.GetStatus"/>
        public ServiceStatusEnum GetStatus()
        {
            try
            {
                // The enum value is returned as the server sends it.
                return RemoteService.GetStatus();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "StatusServiceBaseClient.GetStatus");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "StatusServiceBaseClient.GetStatus");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "StatusServiceBaseClient.GetStatus");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <remarks>passt <c>tryCreateServiceClient</c> an: <c>false</c></remarks>
        /// <inheritdoc cref="StatusServiceBaseClient(ILogger, string, bool, bool, bool, EventHandler, EventHandler, EventHandler)"/>
        public StatusServiceBaseClient(ILogger logger, string uri) : this(logger, uri, true, true, false)
        { }

        /// <remarks>passt <c>tryCreateServiceClient</c> an: <c>false</c></remarks>
        /// <inheritdoc cref="StatusServiceBaseClient(ILogger, string, bool, bool, bool, EventHandler, EventHandler, EventHandler)"/>
        public StatusServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(logger, uri, useClientCreationErrorHandler, useLostConnectionHandler, false)
        { }

        // https://learn.microsoft.com/de-de/dotnet/standard/threading/locks
        readonly object _lock = new object();

        /// <summary>
        /// Only this overload can open eagerly, because the shorter ones pass
        /// tryCreateServiceClient as false.
        /// </summary>
        public StatusServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, bool tryCreateServiceClient, EventHandler? onOpened = null, EventHandler? onClosed = null, EventHandler? onFaulted = null)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _onOpened = onOpened;
            _onClosed = onClosed;
            _onFaulted = onFaulted;

            _logger = logger;
            // Counts failed attempts as 0, 1, 2 and so on for the creation-error handler.
            var tries = 0;
            var serviceName = nameof(IStatusService);
            // uri must already end with a separator, because "IStatusService" is appended
            // directly.
            _address = new EndpointAddress(uri + serviceName.ToString());
            // No security, a one-day receive timeout, and a reply limit of 104857600 bytes, which
            // is 100 MiB.
            _binding = new NetTcpBinding(SecurityMode.None)
            {
                ReceiveTimeout = new TimeSpan(1, 0, 0, 0),
                MaxReceivedMessageSize = 104857600L
            };
            _remoteService = null;

            // Retries the eager Open while the handler returns true; any exception other than
            // EndpointNotFoundException escapes the constructor.
            while (tryCreateServiceClient)
            {
                try
                {
                    ((IClientChannel)InitServiceClient()).Open();

                    tryCreateServiceClient = false;
                }
                catch (EndpointNotFoundException ex)
                {
                     _logger.LogError(ex, "StatusServiceBaseClient.StatusServiceBaseClient: " + serviceName);

                    if (_useClientCreationErrorHandler)
                    {
                        tryCreateServiceClient = ServiceClientConfig.ClientCreationErrorHandler(ex, tries++);
                    }
                    else
                    {
                        // Without the handler, the first failure aborts construction.
                        throw new AIT2WCFClientCreationException(ex, ".ctor");
                    }
                }
            }
        }

        /// <returns><see cref="_remoteService">azyklischen Endpunkt</see> oder neuen <see cref="IStatusService"/> (WCF-ServiceClient)</returns>
        /// <remarks>thread-safe</remarks>
        internal IStatusService InitServiceClient()
        {
            // The lock stops two threads that both see null from each creating a channel.
            lock (_lock)
            {
                if (_remoteService is null)
                {
                    var channelFactory = new ChannelFactory<IStatusService>(_binding, _address);
                    _remoteService = channelFactory.CreateChannel();
                    if (_onOpened is not null) ((IClientChannel)_remoteService).Opened += _onOpened;
                    if (_onClosed is not null) ((IClientChannel)_remoteService).Closed += _onClosed;
                    if (_onFaulted is not null) ((IClientChannel)_remoteService).Faulted += _onFaulted;
                    ((IContextChannel)_remoteService).OperationTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                }

                // OperationTimeout was just set to int.MaxValue ms (about 24.8 days), so a call
                // practically never times out on the client side.
                return _remoteService;
            }
        }

        /// <summary> Schließt die Verbindung zum <see cref="RemoteService">azyklischen WCF-Endpunkt</see></summary>
        /// <remarks>thread-safe</remarks>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService is not null)
                {
                    try
                    {
                        // A faulted channel is aborted because a graceful Close is not possible; a
                        // Close that throws also falls back to Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel)_remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel)_remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // Reset so the next RemoteService read reconnects.
                    _remoteService = null;
                }
            }
        }

        /// <inheritdoc cref="Close" />
        public void Dispose()
        {
            // Leaves the instance reusable, because later queries open a new channel.
            Close();
        }
    }
}
