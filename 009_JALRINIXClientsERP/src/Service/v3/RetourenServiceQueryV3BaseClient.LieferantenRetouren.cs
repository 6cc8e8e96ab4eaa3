/*
 * Forwards the two read operations of the v3 IRetourenServiceQuery contract to a WCF channel over
 * basic HTTP that this object creates in its constructor. Each call optionally asks the status
 * holder to ensure a connection, copies the channel reference under the lock and calls the service
 * outside it. Unlike the command client, no typed fault is unwrapped here. Any listed failure,
 * faults included, closes the channel and builds a new one before the error is rethrown or
 * wrapped. Close must precede InitServiceClient, because InitServiceClient creates a channel only
 * when the field is null.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public class RetourenServiceQueryV3BaseClient : IRetourenServiceQuery, IDisposable
    {
        /// <summary>
        /// Serialises reads of the channel field with Close and InitServiceClient.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The proxy in use. It is null only while a rebuild is in progress.
        /// </summary>
        private IRetourenServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Set through property injection. When null, the connection check is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            get { return _statusHolder; }
            set{ _statusHolder = value; }
        }

        public System.Collections.Generic.List<RetoureDtoV2> GetAllLieferantenRetouren()
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Inside the try, so an exception from it is mapped like a remote failure.
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceQuery realService;
                // Only the reference copy is locked. The list call itself may take up to the
                // ten-minute timeout without blocking other threads' Close or rebuild.
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // The list comes back from the service as the reply.
                return realService.GetAllLieferantenRetouren();
            }
            catch (FaultException ex)
            {
                // Every fault, typed or not, rebuilds the channel and is rethrown unchanged.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // Caught before CommunicationException, its base type, and reported as
                // ErpDataServiceConfigurationException.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Called only if useLostConnectionHandler was true. The wrapping throw follows
                    // regardless.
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
                // WebException lies outside the CommunicationException hierarchy and so has its
                // own clause.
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
                // A timeout is handled as a lost connection.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // A reply that cannot be read as XML is treated as a configuration problem.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        public System.Collections.Generic.List<RetoureDtoV2> GetLieferantenRetourenModifiedSince(System.DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Same pre-call check as in GetAllLieferantenRetouren.
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceQuery realService;
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // since is forwarded unchanged, and the service decides which entries count as
                // modified.
                return realService.GetLieferantenRetourenModifiedSince(since);
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();
                // The channel is renewed before the rethrow, so a retry on this object uses a
                // fresh channel.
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
                // The original exception stays available as the inner exception.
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
                // Same lost-connection path for a WebException.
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
                // Same lost-connection path for a timeout.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // The XmlException becomes the inner exception of the configuration error.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Defaults to both handlers on and the v3 query path.
        /// </summary>
        public RetourenServiceQueryV3BaseClient(string uri) : this(uri, true, true, "v3/IRetourenServiceQuery")
        {
        }

        public RetourenServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IRetourenServiceQuery")
        {
        }

        /// <summary>
        /// Both public constructors chain here. The channel is ready once the constructor returns.
        /// </summary>
        protected RetourenServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                if (_remoteService == null)
                {
                    // uri and the path are joined as plain strings, so uri needs a trailing "/".
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 = 20 × 1024 × 1024 bytes, which leaves room for large list replies
                    // up to 20 MiB.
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
                    // Reflection by property name. A null result from GetProperty would make this
                    // line throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IRetourenServiceQuery>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // The formatter behavior is added to each operation before CreateChannel.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // Afterwards the proxy's OperationTimeout is set to ten minutes.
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
                        // Abort for a faulted channel, Close otherwise, and Abort if Close itself
                        // throws.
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

                    // The null field signals InitServiceClient to rebuild and makes a second Close
                    // do nothing.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Releases the channel through Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
