/*
 * Wraps a WCF net.tcp channel to the admin service behind the same interface, so callers invoke
 * the remote operations as if they were local. Every public operation reads RemoteService, which
 * creates the channel lazily under a lock and returns the cached one after that. On failure an
 * operation logs the error and, for fault and communication errors, tears the channel down through
 * Close. It may then hand the error to ServiceClientConfig.LostConnectionHandler, and it throws
 * again. Because Close resets the cached channel to null, the next call builds a fresh one. The
 * constructors fix the endpoint and binding once and can open the channel eagerly with a retry
 * loop.
 */
using JALRINIX.Contracts.SyncService.Service;
using Microsoft.Extensions.Logging;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace JALRINIX.Clients.SyncService
{
    /// <summary>WCF-SERVICE-CLIENT für den <see cref="IAdminService">Admin-Service</see> des SyncServices</summary>
    public class AdminServiceBaseClient : IAdminService, IDisposable
    {
        /// <summary>WCF-Kanal zum Admin-Service</summary>
        private IAdminService _remoteService;
        /// <summary>
        /// Receives every error caught by the operations and by the constructor; it is readonly, so
        /// it is never replaced after construction.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The service URI with the contract name appended; it is reused for every channel
        /// InitServiceClient creates, so a reconnect targets the same endpoint.
        /// </summary>
        private readonly EndpointAddress _address;
        /// <summary>
        /// Built once in the constructor and shared by all channels created later.
        /// </summary>
        private readonly Binding _binding;
        /// <summary>
        /// When true, an endpoint-not-found failure in the constructor's eager open goes to
        /// ServiceClientConfig.ClientCreationErrorHandler, whose result decides whether to retry;
        /// when false it is thrown as AIT2WCFClientCreationException.
        /// </summary>
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Read by every operation: when true, communication and timeout errors are also handed to
        /// ServiceClientConfig.LostConnectionHandler before being rethrown; FaultException never
        /// reaches it.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional channel-event callbacks, where null means no subscription. They are attached to
        /// each new channel, so a caller also sees the events of reconnected channels.
        /// </summary>
        private readonly EventHandler? _onOpened;
        private readonly EventHandler? _onClosed;
        private readonly EventHandler? _onFaulted;

        /// <inheritdoc cref="_remoteService"/>
        private IAdminService RemoteService
        {
            // Every read goes through InitServiceClient, so after Close has cleared the cached
            // channel, the next operation gets a new channel instead of a null reference.
            get
            {
                return InitServiceClient();
            }
        }

        /// <inheritdoc cref="IAdminService.FindSQL"/>
        public string FindSQL()
        {
            // Every operation below uses the same error pattern. FaultException derives from
            // CommunicationException, so it must be caught first to get its own handling, because
            // the compiler rejects a derived catch after its base. TimeoutException is not a
            // CommunicationException and needs its own clause.
            try
            {
                return RemoteService.FindSQL();
            }
            catch (FaultException ex)
            {
                // A fault means the server answered with an error. The original exception is
                // wrapped rather than rethrown, so callers must read InnerException to get the
                // fault details.
                _logger.LogError(ex, "AdminServiceBaseClient.FindSQL");
                // Closed before the wrapping exception leaves, so the next call starts on a new
                // channel rather than on one in an unknown state.
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                // Covers transport failures such as a dropped connection or an
                // EndpointNotFoundException; the bare throw below keeps the original exception and
                // its stack trace.
                _logger.LogError(ex, "AdminServiceBaseClient.FindSQL");
                // A failed channel usually ends up Faulted and cannot be reused; Close aborts it
                // and clears the cache so the next call reconnects.
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                // The lost-connection handler has already run, so its side effects happen even
                // though the caller still receives the exception.
                throw;
            }
            catch (TimeoutException ex)
            {
                // Unlike the other two clauses, this one does not close the channel, so the next
                // call reuses the same channel instance.
                _logger.LogError(ex, "AdminServiceBaseClient.FindSQL");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ListSQL"/>
        public string ListSQL()
        {
            try
            {
                // The string is returned as received; nothing is cached on the client, so each
                // call makes a round trip.
                return RemoteService.ListSQL();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ListSQL");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ListSQL");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ListSQL");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.DoWork"/>
        public string DoWork()
        {
            try
            {
                // A call made after Dispose still works, because RemoteService recreates the
                // channel that Dispose closed.
                return RemoteService.DoWork();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.DoWork");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.DoWork");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.DoWork");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ForceDoWork"/>
        public string ForceDoWork()
        {
            try
            {
                return RemoteService.ForceDoWork();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceDoWork");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceDoWork");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceDoWork");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.UpgradeDB"/>
        public string UpgradeDB()
        {
            try
            {
                // With OperationTimeout set to int.MaxValue milliseconds in InitServiceClient, a
                // slow server operation blocks the calling thread rather than raising
                // TimeoutException quickly.
                return RemoteService.UpgradeDB();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.UpgradeDB");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.UpgradeDB");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.UpgradeDB");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ForceGetUpdate"/>
        public bool ForceGetUpdate()
        {
            try
            {
                // The bool is passed through unchanged; a false from the server is not turned into
                // an exception.
                return RemoteService.ForceGetUpdate();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceGetUpdate");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceGetUpdate");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceGetUpdate");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ForceAutoFreigabeSonstige"/>
        public bool ForceAutoFreigabeSonstige()
        {
            try
            {
                return RemoteService.ForceAutoFreigabeSonstige();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceAutoFreigabeSonstige");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceAutoFreigabeSonstige");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceAutoFreigabeSonstige");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ChangeReleaseChannelCommand(string)"/>
        public void ChangeReleaseChannelCommand(string channel)
        {
            try
            {
                // This is a void operation, so success is signaled only by the absence of an
                // exception; channel is forwarded with no client-side check for null or empty.
                RemoteService.ChangeReleaseChannelCommand(channel);
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ChangeReleaseChannelCommand");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ChangeReleaseChannelCommand");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ChangeReleaseChannelCommand");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ForceUpdate" />
        public bool ForceUpdate(int userSessionId)
        {
            try
            {
                // userSessionId is forwarded without any validation on the client.
                return RemoteService.ForceUpdate(userSessionId);
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceUpdate");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceUpdate");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceUpdate");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.TryUpdateIgnoring" />
        public bool TryUpdateIgnoring(string hostname)
        {
            try
            {
                return RemoteService.TryUpdateIgnoring(hostname);
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TryUpdateIgnoring");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TryUpdateIgnoring");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TryUpdateIgnoring");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ForceBackup" />
        public bool ForceBackup()
        {
            try
            {
                return RemoteService.ForceBackup();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceBackup");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceBackup");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ForceBackup");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.TestSicherungsstrecke" />
        public Tuple<bool, int> TestSicherungsstrecke()
        {
            try
            {
                // The tuple is deserialized by WCF and returned as is.
                return RemoteService.TestSicherungsstrecke();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TestSicherungsstrecke");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TestSicherungsstrecke");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.TestSicherungsstrecke");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ImportUpdateZIP" />
        public string ImportUpdateZIP(string filename)
        {
            try
            {
                // Only the file name string crosses the wire; this client neither reads nor sends
                // any file content.
                return RemoteService.ImportUpdateZIP(filename);
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ImportUpdateZIP");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ImportUpdateZIP");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ImportUpdateZIP");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <inheritdoc cref="IAdminService.ResetUpdFlag" />
        public int ResetUpdFlag()
        {
            try
            {
                // The int from the server is returned unchanged.
                return RemoteService.ResetUpdFlag();
            }
            catch (FaultException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ResetUpdFlag");
                Close();
                throw new Exception("Unbekannter Fehler am Server.", ex);
            }
            catch (CommunicationException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ResetUpdFlag");
                Close();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.LogError(ex, "AdminServiceBaseClient.ResetUpdFlag");
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);
                throw;
            }
        }

        /// <remarks>passt <c>tryCreateServiceClient</c> an: <c>false</c></remarks>
        /// <inheritdoc cref="AdminServiceBaseClient(ILogger, string, bool, bool, bool, EventHandler, EventHandler, EventHandler)" />
        public AdminServiceBaseClient(ILogger logger, string uri) : this(logger, uri, true, true, false)
        { }

        /// <remarks>passt <c>tryCreateServiceClient</c> an: <c>false</c></remarks>
        /// <inheritdoc cref="AdminServiceBaseClient(ILogger, string, bool, bool, bool, EventHandler, EventHandler, EventHandler)" />
        public AdminServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(logger, uri, useClientCreationErrorHandler, useLostConnectionHandler, false)
        { }

        /// <summary>
        /// Guards creation and teardown of _remoteService, so concurrent operations share one
        /// channel and Close cannot clear it halfway through creation. As a field initializer it is
        /// set before any constructor body runs, so the constructor's eager open can already lock
        /// on it.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// Only this overload can open eagerly, because the two shorter ones pass
        /// tryCreateServiceClient as false. With it false, no network traffic happens until the
        /// first operation.
        /// </summary>
        public AdminServiceBaseClient(ILogger logger, string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, bool tryCreateServiceClient, EventHandler? onOpened = null, EventHandler? onClosed = null, EventHandler? onFaulted = null)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _onOpened = onOpened;
            _onClosed = onClosed;
            _onFaulted = onFaulted;

            _logger = logger;
            // Attempt counter passed to the creation-error handler: 0 on the first failure, then
            // 1, 2 and so on, because of the post-increment.
            var tries = 0;
            var serviceName = nameof(IAdminService);
            // The contract name is appended to uri with no separator, so uri must already end with
            // one; a uri ending in "/" gives a path ending in "/IAdminService". ToString on a
            // string returns the same text.
            _address = new EndpointAddress(uri + serviceName.ToString());
            // No transport security. TimeSpan(1,0,0,0) is one day (days, hours, minutes, seconds)
            // of receive timeout. 104857600 bytes is 100 × 1024 × 1024, that is 100 MiB, and WCF
            // rejects larger replies.
            _binding = new NetTcpBinding(SecurityMode.None)
            {
                ReceiveTimeout = new TimeSpan(1, 0, 0, 0),
                MaxReceivedMessageSize = 104857600L
            };
            // Starts with no channel; the first InitServiceClient call, eager or lazy, creates it.
            _remoteService = null;

            // Runs only when eager creation was requested. It ends after a successful Open or when
            // the handler returns false.
            while (tryCreateServiceClient)
            {
                // Open forces the connection now, so an unreachable endpoint is detected in the
                // constructor instead of on the first operation; the cast works because WCF
                // channel proxies implement IClientChannel.
                try
                {
                    ((IClientChannel)InitServiceClient()).Open();

                    tryCreateServiceClient = false;
                }
                catch (EndpointNotFoundException ex)
                {
                     // Only EndpointNotFoundException is handled here; any other error from Open,
                     // such as a timeout, leaves the constructor as is.
                     _logger.LogError(ex, "AdminServiceBaseClient.AdminServiceBaseClient: " + serviceName);

                    if (_useClientCreationErrorHandler)
                    {
                        // The handler's boolean decides the loop: true retries, and false stops
                        // and returns without an open channel.
                        tryCreateServiceClient = ServiceClientConfig.ClientCreationErrorHandler(ex, tries++);
                    }
                    else
                    {
                        // Without the handler, the first missing-endpoint failure aborts
                        // construction.
                        throw new AIT2WCFClientCreationException(ex, ".ctor");
                    }
                }
            }
        }

        /// <returns><see cref="_remoteService">azyklischen Endpunkt</see> oder neuen <see cref="IAdminService"/> (WCF-ServiceClient)</returns>
        /// <remarks>thread-safe</remarks>
        internal IAdminService InitServiceClient()
        {
            // Without the lock, two threads that both see null would each create a channel, and
            // one would overwrite the other.
            lock (_lock)
            {
                if (_remoteService is null)
                {
                    // A new factory is built for each channel from the stored binding and address,
                    // so every reconnect uses identical settings.
                    var channelFactory = new ChannelFactory<IAdminService>(_binding, _address);
                    _remoteService = channelFactory.CreateChannel();
                    // Handlers are subscribed before the channel is used, so they receive the
                    // Opened event of the implicit open on the first call.
                    if (_onOpened is not null) ((IClientChannel)_remoteService).Opened += _onOpened;
                    if (_onClosed is not null) ((IClientChannel)_remoteService).Closed += _onClosed;
                    if (_onFaulted is not null) ((IClientChannel)_remoteService).Faulted += _onFaulted;
                    ((IContextChannel)_remoteService).OperationTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                }

                // OperationTimeout, set just above to int.MaxValue milliseconds (2147483647 ms,
                // about 24.8 days), means calls practically never end in a client-side
                // TimeoutException. The same channel is returned until Close clears it.
                return _remoteService;
            }
        }

        /// <summary> Schließt die Verbindung zum <see cref="RemoteService">azyklischen WCF-Endpunkt</see></summary>
        /// <remarks>thread-safe</remarks>
        internal void Close()
        {
            // Uses the same lock as InitServiceClient, so a channel cannot be created and torn
            // down at the same time.
            lock (_lock)
            {
                // The null check makes Close idempotent: repeated Close or Dispose calls do
                // nothing once the channel is gone.
                if (_remoteService is not null)
                {
                    // If Close throws, for instance on a timeout or when the channel faults
                    // midway, the code falls back to Abort so teardown still finishes.
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted;
                        // otherwise Close lets the channel shut down cleanly.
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

                    // Cleared even when Abort ran, so the next RemoteService read builds a new
                    // channel.
                    _remoteService = null;
                }
            }
        }

        /// <inheritdoc cref="Close" />
        public void Dispose()
        {
            // Only tears down the current channel; the instance stays usable, because any later
            // operation recreates a channel.
            Close();
        }
    }
}
