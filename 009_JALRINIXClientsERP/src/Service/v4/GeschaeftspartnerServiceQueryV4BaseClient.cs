/*
 * Forwards ReadAllGH to a remote WCF service over BasicHttpBinding, using a build, call, tear-down
 * and rebuild cycle. The constructor builds the channel with InitServiceClient, and the call uses
 * a copy taken under _lock. Any caught failure closes and rebuilds the channel before the
 * exception leaves the method, and Dispose only closes it.
 */
namespace JALRINIX.Clients.ERP.Service.v4
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Xml;
    
    
    /// <summary>
    /// Implements the v4 IGeschaeftspartnerServiceQuery contract with a single remote operation,
    /// plus IDisposable.
    /// </summary>
    public class GeschaeftspartnerServiceQueryV4BaseClient : JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery, System.IDisposable
    {
        
        /// <summary>
        /// Cached channel, guarded by _lock. It stays null after Close until InitServiceClient runs
        /// again.
        /// </summary>
        private JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        private readonly bool _useLostConnectionHandler;
        
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        internal JALRINIX.Clients.ERP.Helper.IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        
        /// <summary>
        /// Takes no arguments and returns the service's list as received.
        /// </summary>
        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.LieferantDtoV1> ReadAllGH()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected ();
                }
                JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery tmpRemoteService;
                // The lock is held only long enough to copy the reference, not for the remote call
                // itself.
                lock (_lock)
                {
                    tmpRemoteService = _remoteService;
                }
                return tmpRemoteService.ReadAllGH();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                Close();
                InitServiceClient();
                // The channel is rebuilt, then the service fault is passed to the caller
                // unwrapped.
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // This block must precede the CommunicationException block because
                // ServerTooBusyException derives from it.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Only runs when the lost-connection flag was true at construction, and after
                    // the new channel is built.
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // A WebException gets the same treatment as a CommunicationException, but
                    // needs its own catch because it is not one.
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
                    // Reached when the ten-minute operation timeout set in InitServiceClient
                    // expires.
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                Close();
                InitServiceClient();
                // Wrapped as a configuration error; the lost-connection handler is not called.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Defaults: both handler flags true and the v4 service path.
        /// </summary>
        public GeschaeftspartnerServiceQueryV4BaseClient(string uri) : 
                this(uri, true, true, "v4/IGeschaeftspartnerServiceQuery")
        {
        }
        
        public GeschaeftspartnerServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : 
                this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IGeschaeftspartnerServiceQuery")
        {
        }

        /// <summary>
        /// Initialized before the constructor body runs, so InitServiceClient can lock on it during
        /// construction.
        /// </summary>
        readonly object _lock = new object();

        protected GeschaeftspartnerServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // The first channel is built here, so the client is usable as soon as construction
            // returns.
            InitServiceClient();
        }
        
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if ((_remoteService == null))
                {
                    // The endpoint is uri followed directly by the service path, with no separator
                    // added between them.
                    System.ServiceModel.EndpointAddress ep = new System.ServiceModel.EndpointAddress((_uri + _serviceAddress));
                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    // 20 * 1024 * 1024 = 20,971,520 bytes, the same limit applied to the reader
                    // quotas below.
                    binding.MaxReceivedMessageSize = (20 * 1024 * 1024);
                    System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = (20 * 1024 * 1024);
                    readerQuotas.MaxArrayLength = (20 * 1024 * 1024);
                    readerQuotas.MaxBytesPerRead = (20 * 1024 * 1024);
                    readerQuotas.MaxDepth = (20 * 1024 * 1024);
                    readerQuotas.MaxNameTableCharCount = (20 * 1024 * 1024);
                    // The reader quotas are set by property name through reflection rather than by
                    // direct assignment.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    var factory = new System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery>(binding, ep);
                    foreach (OperationDescription operationDescription in factory.Endpoint.Contract.Operations)
                    {
                           // The behaviors must be in place before CreateChannel opens the
                           // factory.
                           operationDescription.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // After this line the channel also gets a ten-minute operation timeout.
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
                        // Faulted channels are aborted. Other channels are closed, falling back to
                        // Abort if Close throws.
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
                    // A null field is the signal for InitServiceClient to build a new channel.
                    _remoteService = null;
                }
            }
        }
        
        public void Dispose()
        {
            // Same teardown as the error paths, but with no rebuild afterwards.
            Close();
        }
    }
}
