/*
 * Forwards GetGeneralInfo to a remote WCF service over BasicHttpBinding, using one channel that
 * the class builds, caches and rebuilds. The constructor builds the first channel with
 * InitServiceClient. Each call copies the cached channel under _lock and invokes that copy. On a
 * recognised failure, Close discards the channel and InitServiceClient builds a new one before the
 * exception is rethrown or wrapped, so the next call starts on a fresh channel. Dispose closes the
 * channel without rebuilding it.
 */
namespace JALRINIX.Clients.ERP.Service.v4
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Xml;
    
    
    /// <summary>
    /// Callers may hold the client as any of the four contract versions; every call still goes
    /// through the one v4-typed channel.
    /// </summary>
    public class ApothekenInfoServiceQueryV4BaseClient : JALRINIX.Contracts.ERP.Service.v4.IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v3.IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v2.IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v1.IApothekenInfoServiceQuery, System.IDisposable
    {
        
        /// <summary>
        /// Cached channel. It is null from Close until the next InitServiceClient, and it is read
        /// or replaced only while holding _lock.
        /// </summary>
        private JALRINIX.Contracts.ERP.Service.v4.IApothekenInfoServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        /// <summary>
        /// When true, communication, web and timeout failures are also reported to
        /// ServiceClientConfig.LostConnectionHandler before being wrapped.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Set-only hook. While it is null, calls skip EnsureConnected and go straight to the
        /// channel.
        /// </summary>
        internal JALRINIX.Clients.ERP.Helper.IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        
        public JALRINIX.Contracts.ERP.Data.ApothekenInfoDtoV1 GetGeneralInfo()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected ();
                }
                JALRINIX.Contracts.ERP.Service.v4.IApothekenInfoServiceQuery tmpRemoteService;
                // The channel is copied under the lock and used outside it. A call that runs up to
                // the ten-minute operation timeout therefore does not block Close or
                // InitServiceClient on other threads.
                lock (_lock)
                {
                    tmpRemoteService = _remoteService;
                }
                // The v4-typed channel is cast to the v1 contract for this call. The cast succeeds
                // only if the channel proxy also implements that interface.
                return ((JALRINIX.Contracts.ERP.Service.v1.IApothekenInfoServiceQuery)(tmpRemoteService)).GetGeneralInfo();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Even a service fault leaves a rebuilt channel behind, and the fault itself
                // reaches the caller unwrapped.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException. Their catch blocks must stay above that one, or they
                // would be handled as lost connections.
                Close();
                InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                // Communication, web and timeout failures all end as LostWCFRemoteException, with
                // the original exception as its inner exception.
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                Close();
                InitServiceClient();
                // An XmlException is wrapped as a configuration error, like
                // ServerTooBusyException, and is never passed to LostConnectionHandler.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        public ApothekenInfoServiceQueryV4BaseClient(string uri) : 
                this(uri, true, true, "v4/IApothekenInfoServiceQuery")
        {
        }
        
        public ApothekenInfoServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : 
                this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IApothekenInfoServiceQuery")
        {
        }

        readonly object _lock = new object();

        protected ApothekenInfoServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                if ((_remoteService == null))
                {
                    // This is plain concatenation with no separator inserted, so uri must already
                    // end with one for the service path to join correctly.
                    System.ServiceModel.EndpointAddress ep = new System.ServiceModel.EndpointAddress((_uri + _serviceAddress));
                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    // 20 * 1024 * 1024 = 20,971,520. This value caps the received message size and
                    // each reader quota below.
                    binding.MaxReceivedMessageSize = (20 * 1024 * 1024);
                    System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = (20 * 1024 * 1024);
                    readerQuotas.MaxArrayLength = (20 * 1024 * 1024);
                    readerQuotas.MaxBytesPerRead = (20 * 1024 * 1024);
                    readerQuotas.MaxDepth = (20 * 1024 * 1024);
                    readerQuotas.MaxNameTableCharCount = (20 * 1024 * 1024);
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    var factory = new System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v4.IApothekenInfoServiceQuery>(binding, ep);
                    foreach (OperationDescription operationDescription in factory.Endpoint.Contract.Operations)
                    {
                           operationDescription.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // The new channel gets an operation timeout of ten minutes (0 hours, 10
                    // minutes, 0 seconds).
                    _remoteService = factory.CreateChannel();
                    ((System.ServiceModel.IContextChannel)(_remoteService)).OperationTimeout = new System.TimeSpan(0, 10, 0);
                }
            }
        }
        
        internal void Close()
        {
            lock (_lock)
            {
                if ((_remoteService != null))
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted.
                        // Otherwise Close is tried, and any exception from it falls back to Abort.
                        if (((System.ServiceModel.IContextChannel)(_remoteService)).State == CommunicationState.Faulted)
                        {
                            ((System.ServiceModel.IContextChannel)(_remoteService)).Abort();
                        }
                        else
                        {
                            ((System.ServiceModel.IContextChannel)(_remoteService)).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((System.ServiceModel.IContextChannel)(_remoteService)).Abort();
                    }
                    // Clearing the field is what lets the following InitServiceClient build a new
                    // channel, because it only builds when the field is null.
                    _remoteService = null;
                }
            }
        }
        
        public void Dispose()
        {
            // Unlike the error paths, nothing rebuilds the channel after this.
            Close();
        }
    }
}
