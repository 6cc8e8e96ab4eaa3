/*
 * Forwards the three read operations of the v3 IWareneingangsServiceQuery contract to a WCF
 * channel over basic HTTP that the object builds at construction and owns. Each operation runs the
 * same sequence: an optional EnsureConnected on the injected status holder, a copy of the channel
 * reference taken under the lock, and the remote call made outside the lock. If anything in that
 * sequence throws one of the listed exception types, the channel is closed and immediately
 * rebuilt, then the error is rethrown unchanged or wrapped. The next call therefore runs on a
 * fresh channel. No typed fault is unwrapped here.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public class WareneingangsServiceQueryV3BaseClient : IWareneingangsServiceQuery, IDisposable
    {
        /// <summary>
        /// Protects the channel field. It is taken briefly for the copy, the rebuild and the
        /// teardown, never for the remote call.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The proxy currently in use. Close sets it to null and InitServiceClient refills it.
        /// </summary>
        private IWareneingangsServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Null unless injected. When null, calls go straight to the channel.
        /// </summary>
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only. It is set by the container through property injection.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set{ _statusHolder = value; }
        }

        public List<WareneingangDtoV1> GetRueckstaende()
        {
            try
            {
                // Inside the try, so an exception here goes through the same mapping as a remote
                // failure.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceQuery realService;
                // Other threads may replace the field after the lock is released, but this call
                // keeps the proxy it copied.
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // The list of DTOs comes back from the service as its reply.
                return realService.GetRueckstaende();
            }
            catch (FaultException ex)
            {
                // All faults are treated alike here: the channel is rebuilt and the fault is
                // passed on unchanged.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // This clause must come before the CommunicationException clause, because
                // ServerTooBusyException derives from it. It is reported as
                // ErpDataServiceConfigurationException.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The shared handler runs only if it was enabled at construction.
                    // LostWCFRemoteException follows in both cases.
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // WebException is not a CommunicationException, hence its own clause with
                // identical handling.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // A timeout, at most ten minutes into the call, is reported as a lost connection.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // An XML read failure counts as a configuration error, with no handler
                // notification.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        public List<WareneingangDtoV1> GetWareneingaengeModifiedSince(System.DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // The check is repeated before every call.
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceQuery realService;
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // since is passed through unchanged.
                return realService.GetWareneingaengeModifiedSince(since);
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();
                // The channel is rebuilt before the rethrow, so the caller can retry on the same
                // object.
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // The original exception is kept as the inner exception.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Same lost-connection handling for WebException.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Same lost-connection handling for a timeout.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // The XmlException is wrapped as a configuration error.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Same pre-call check as in the other two operations.
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceQuery realService;
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // The DTO passed in serves as the lookup key. The service's reply is returned as
                // is.
                return realService.FindOneByKey(wareneingang);
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();
                // The channel is renewed, then the fault is rethrown.
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // A busy server becomes ErpDataServiceConfigurationException after the rebuild.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Lost connection: the channel is rebuilt, the optional handler notified, and the
                // error wrapped.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Handled the same way for WebException.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Handled the same way for a timeout.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // The XmlException is wrapped as a configuration error.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Defaults: both handlers enabled and the v3 Wareneingang query path.
        /// </summary>
        public WareneingangsServiceQueryV3BaseClient(string uri) : this(uri, true, true, "v3/IWareneingangsServiceQuery")
        {
        }

        public WareneingangsServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IWareneingangsServiceQuery")
        {
        }

        /// <summary>
        /// Protected, so a derived class can supply another path. The channel is built before the
        /// constructor returns.
        /// </summary>
        protected WareneingangsServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            // Stored unchanged. Only _useLostConnectionHandler is consulted by the catch clauses
            // above.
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
                if (_remoteService == null)
                {
                    // The path is appended to uri without a separator, so a base ending in "/" is
                    // needed to get base + "v3/IWareneingangsServiceQuery".
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 = 20 × 1024 × 1024, so a single reply may be up to 20 MiB.
                    var binding = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };
                    var quotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520,
                    };
                    // Set by reflection using the property name. If GetProperty found nothing,
                    // this line would throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IWareneingangsServiceQuery>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // The behavior is attached to each contract operation before CreateChannel
                        // opens the factory.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // The new proxy gets a ten-minute OperationTimeout, from TimeSpan(0, 10, 0).
                    _remoteService = channel.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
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
                        // A faulted channel is aborted because Close would throw on it. A healthy
                        // one is closed, with Abort as the fallback if Close fails.
                        if ((_remoteService as IContextChannel).State == CommunicationState.Faulted)
                        {
                            (_remoteService as IContextChannel).Abort();
                        }
                        else
                        {
                            (_remoteService as IContextChannel).Close();
                        }
                    }
                    catch (Exception)
                    {
                        (_remoteService as IContextChannel).Abort();
                    }

                    // Setting null is what lets InitServiceClient build again, and it makes a
                    // repeated Close a no-op.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Same as Close, so the client can be disposed more than once without error.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
