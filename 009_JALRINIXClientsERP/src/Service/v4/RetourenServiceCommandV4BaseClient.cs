/*
 * Wraps a WCF channel to the remote returns command service and passes each contract call through
 * it. The constructor builds the channel at once. Each call first runs the injected status check,
 * takes the current channel under a lock and calls it. When a call fails, the handlers turn
 * transport and XML errors into client exceptions. All of them except the two typed faults first
 * throw the channel away with Close and build a new one with InitServiceClient, so the next call
 * starts on a fresh channel.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v4;

namespace JALRINIX.Clients.ERP.Service.v4
{
    /// <inheritdoc cref="IRetourenServiceCommand"/>>
    public class RetourenServiceCommandV4BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// Current channel, read and replaced only while _lock is held. It is null between Close
        /// and the next InitServiceClient, and after Dispose.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        /// <summary>
        /// Relative path that is appended to _uri to form the endpoint address.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, ServiceClientConfig.LostConnectionHandler receives every connection error
        /// before the wrapping exception is thrown. The one-argument constructor passes true.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only so the container can inject it. When it is never set, the null-conditional
        /// call skips the status check before each call.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        /// <inheritdoc/>
        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                _statusHolder?.EnsureConnected();
                IRetourenServiceCommand remoteService;
                // The call runs on a local copy outside the lock, so a slow call does not hold
                // _lock while another thread resets the channel. After Dispose the copy is null,
                // and the call throws NullReferenceException, which none of the catches below
                // handle.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return remoteService.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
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
                // A reply that cannot be read as XML resets the channel and is reported as a
                // configuration error.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <inheritdoc/>
        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId)
        {
            // Same sequence and error mapping as CreateLieferantenRetoureOhneEntgelt. The only
            // difference is that this call returns nothing.
            try
            {
                _statusHolder?.EnsureConnected();
                IRetourenServiceCommand remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                remoteService.SetRetourenPositionAsGutgeschrieben(retoureDtoPK, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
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
        public RetourenServiceCommandV4BaseClient(string uri) : this(
            uri,
            true,
            true,
            "v4/IRetourenServiceCommand")
        {
        }

        public RetourenServiceCommandV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler) : this(
            uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IRetourenServiceCommand")
        {
        }

        readonly object _lock = new object();

        /// <summary>
        /// Protected, so a derived class can point at another relative path. The channel is built
        /// here, so an ill-formed address makes the constructor throw.
        /// </summary>
        protected RetourenServiceCommandV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists, so calling it after every handled failure is
        /// harmless. Otherwise it builds a new binding, factory and channel.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // Plain string concatenation, so _uri must end where the relative path can
                    // follow directly, for example with a trailing slash.
                    var factory = new EndpointAddress(_uri + _serviceAddress);
                    // One shared limit is used for the largest received message and for every
                    // reader quota, which raises them above the binding's defaults, for example
                    // 65536 bytes for the message size.
                    var binding = new BasicHttpBinding {MaxReceivedMessageSize = 20971520};
                    var dictionaryReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Assigns the quotas through reflection on the binding's ReaderQuotas
                    // property.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, dictionaryReaderQuotas, null);
                    var channelFactory = new ChannelFactory<IRetourenServiceCommand>(binding, factory);

                    // Every operation of the contract gets a HyperionFormatterOperationBehavior.
                    // Behaviors have to be added before CreateChannel opens the factory.
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Every call on this channel may run for up to ten minutes. A call that runs
                    // longer raises TimeoutException, which is handled as a lost connection.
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
                        // Close throws on a faulted channel, so a faulted channel is aborted. If a
                        // normal Close throws, the catch below aborts instead.
                        if (((ICommunicationObject) _remoteService).State == CommunicationState.Faulted)
                            ((ICommunicationObject) _remoteService).Abort();
                        else
                            ((ICommunicationObject) _remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((ICommunicationObject) _remoteService).Abort();
                    }

                    // Always cleared, so the next InitServiceClient builds a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Leaves no channel behind, and this instance never builds a new one.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
