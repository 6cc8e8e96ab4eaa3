/*
 * Passes three read-only queries on goods-receipt records to a remote WCF service over one shared
 * channel. The constructor builds the channel. Each query runs the optional status check, copies
 * the channel reference under _lock and calls the service outside the lock. Each handled failure
 * first closes the channel and builds a new one. Connection errors are then wrapped as
 * LostWCFRemoteException, busy-server and XML errors as ErpDataServiceConfigurationException, and
 * faults are rethrown. Close and InitServiceClient share the lock, so a reset on one thread cannot
 * interleave with the channel copy on another.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v4;

namespace JALRINIX.Clients.ERP.Service.v4
{
    /// <inheritdoc cref="IWareneingangsServiceQuery"/>>
    public class WareneingangsServiceQueryV4BaseClient : IWareneingangsServiceQuery, IDisposable
    {
        /// <summary>
        /// Channel shared by all three queries. A reset caused by one query also replaces the
        /// channel for the others.
        /// </summary>
        private IWareneingangsServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, every connection error is also passed to
        /// ServiceClientConfig.LostConnectionHandler before it is wrapped.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only target for the container's InjectionProperty. Without it the status check is
        /// skipped.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        /// <inheritdoc/>
        public List<WareneingangDtoV1> GetRueckstaende()
        {
            try
            {
                // Runs before the channel is read, so what it throws reaches the catches below
                // only if it is one of their types.
                _statusHolder?.EnsureConnected();
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    // Copies the reference under the lock; the remote call itself holds no lock.
                    remoteService = _remoteService;
                }

                return remoteService.GetRueckstaende();
            }
            catch (FaultException fe)
            {
                Close();
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // An unreadable XML reply is treated like a configuration problem and not like a
                // lost connection.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <inheritdoc/>
        public List<WareneingangDtoV1> GetWareneingaengeModifiedSince(DateTime since)
        {
            try
            {
                // Same sequence as GetRueckstaende; the since value is passed to the service
                // unchanged.
                _statusHolder?.EnsureConnected();
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return remoteService.GetWareneingaengeModifiedSince(since);
            }
            catch (FaultException fe)
            {
                Close();
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <inheritdoc/>
        public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang)
        {
            try
            {
                // The key object is sent as it is, and the service's match is returned without
                // further checks.
                _statusHolder?.EnsureConnected();
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return remoteService.FindOneByKey(wareneingang);
            }
            catch (FaultException fe)
            {
                Close();
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Turns on both handlers and uses this contract's fixed relative path.
        /// </summary>
        public WareneingangsServiceQueryV4BaseClient(string uri) : this(
            uri,
            true,
            true,
            "v4/IWareneingangsServiceQuery")
        {
        }

        /// <summary>
        /// Lets the caller turn the lost-connection handler on or off while keeping the fixed path.
        /// </summary>
        public WareneingangsServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler) : this(
            uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IWareneingangsServiceQuery")
        {
        }

        readonly object _lock = new object();

        /// <summary>
        /// Protected, so a derived class can give another relative path. The channel is created
        /// before the constructor returns.
        /// </summary>
        protected WareneingangsServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Skips the build while a channel exists, so repeated calls after Close create at
                // most one channel.
                if (_remoteService == null)
                {
                    // The address is _uri followed directly by the relative path, so _uri must
                    // already end with the separator.
                    var factory = new EndpointAddress(_uri + _serviceAddress);
                    // The same limit is used for the message size and for each reader quota.
                    var binding = new BasicHttpBinding {MaxReceivedMessageSize = 20971520};
                    var dictionaryReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Puts the quotas into effect through reflection on the binding's ReaderQuotas
                    // property.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, dictionaryReaderQuotas, null);
                    var channelFactory = new ChannelFactory<IWareneingangsServiceQuery>(binding, factory);

                    // Behaviors are added to every contract operation before CreateChannel opens
                    // the factory.
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The ten-minute OperationTimeout applies to each of the three queries.
                    _remoteService = channelFactory.CreateChannel();
                    ((IContextChannel) _remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Aborts a faulted channel, because Close would throw on it. The catch
                        // below aborts whenever a normal Close fails.
                        if (((ICommunicationObject) _remoteService).State == CommunicationState.Faulted)
                            ((ICommunicationObject) _remoteService).Abort();
                        else
                            ((ICommunicationObject) _remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((ICommunicationObject) _remoteService).Abort();
                    }

                    // Setting the field to null marks the channel as gone, so InitServiceClient
                    // builds a new one.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Closes the channel for good, because nothing later calls InitServiceClient on this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
