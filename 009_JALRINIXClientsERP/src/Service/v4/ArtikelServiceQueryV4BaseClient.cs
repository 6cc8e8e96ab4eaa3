/*
 * Forwards three list-based queries to a remote WCF service over BasicHttpBinding, and keeps one
 * cached channel that all three share. Every query follows the same steps: an optional
 * EnsureConnected on the status holder, then a copy of _remoteService taken under _lock, then the
 * remote call on that copy. When one of the listed exceptions escapes, Close tears the channel
 * down and InitServiceClient builds a replacement at once. The failed call is not retried, but the
 * next one starts on a fresh channel. Because the channel and lock are shared, a failure in one
 * query also closes the channel that a concurrent call may still be using.
 */
namespace JALRINIX.Clients.ERP.Service.v4
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Xml;
    
    
    /// <summary>
    /// Implements the v4 IArtikelServiceQuery contract with one method per remote operation, plus
    /// IDisposable to release the channel.
    /// </summary>
    public class ArtikelServiceQueryV4BaseClient : JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery, System.IDisposable
    {
        
        /// <summary>
        /// All three queries share this field. Each call reads it once under _lock, so concurrent
        /// calls may run on the same channel instance.
        /// </summary>
        private JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        private readonly bool _useLostConnectionHandler;
        
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// The holder is internal and set-only, and is assigned after construction. Calls made
        /// before it is set skip EnsureConnected.
        /// </summary>
        internal JALRINIX.Clients.ERP.Helper.IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        
        /// <summary>
        /// The key list is sent as given. Null or empty lists are not checked here and reach the
        /// service unchanged.
        /// </summary>
        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelDtoV1> FindByKey(System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Called on every query when a holder is set. An exception thrown from it is
                    // handled below only if it matches one of the caught types.
                    _statusHolder.EnsureConnected ();
                }
                JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery tmpRemoteService;
                // The copy is taken under the lock, and the remote call runs without holding it. A
                // slow query therefore never keeps Close or InitServiceClient waiting.
                lock (_lock)
                {
                    tmpRemoteService = _remoteService;
                }
                // The result list is returned exactly as the channel delivers it, with no copying
                // or filtering.
                return tmpRemoteService.FindByKey(artikel);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException and ServerTooBusyException are CommunicationException subclasses,
                // so these two blocks must come first. The fault is rethrown without wrapping once
                // the channel has been replaced.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // A busy server is treated as a configuration error rather than a lost connection,
                // so LostConnectionHandler is not told.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // Close and InitServiceClient run before the handler, so a new channel already
                // exists when LostConnectionHandler is invoked.
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // WebException is not a CommunicationException, so it needs its own block even
                // though it is handled the same way.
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
                // Example: a query gets no reply within ten minutes and raises TimeoutException.
                // Close then closes or aborts the old channel and a new one is built. The handler
                // runs if the flag is true, and the caller receives LostWCFRemoteException with
                // the timeout as its inner exception.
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
                // XML errors map to the same configuration exception as a busy server and skip the
                // lost-connection handler.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }
        
        /// <summary>
        /// Takes the same call path as FindByKey; only the remote operation and the result element
        /// type differ.
        /// </summary>
        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelNachfrageDtoV1> OffeneNachfragenFor(System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected ();
                }
                JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery tmpRemoteService;
                lock (_lock)
                {
                    tmpRemoteService = _remoteService;
                }
                // If the copy is null, for example after Dispose, this line throws
                // NullReferenceException, which none of the catch blocks below handle.
                return tmpRemoteService.OffeneNachfragenFor(artikel);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                Close();
                InitServiceClient();
                // Callers still receive the service's own FaultException; only the channel
                // underneath has been replaced.
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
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
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }
        
        /// <summary>
        /// Same flow as the other two queries, but the request carries ArtikelChargeKeyDtoV1 items
        /// instead of ArtikelKeyDtoV1.
        /// </summary>
        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.InventoryInfoDtoV1> InventoryInfoFor(System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelChargeKeyDtoV1> infosFor)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected ();
                }
                JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery tmpRemoteService;
                lock (_lock)
                {
                    tmpRemoteService = _remoteService;
                }
                return tmpRemoteService.InventoryInfoFor(infosFor);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Any failure here replaces the channel shared with FindByKey and
                // OffeneNachfragenFor, not only the channel used by this method.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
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
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Uses the default v4 service path, with both handler flags set to true.
        /// </summary>
        public ArtikelServiceQueryV4BaseClient(string uri) : 
                this(uri, true, true, "v4/IArtikelServiceQuery")
        {
        }
        
        public ArtikelServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : 
                this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IArtikelServiceQuery")
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the lock exists when the
        /// constructor calls InitServiceClient.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// Protected so that a subclass can supply its own service path. Every public constructor
        /// ends here and builds the first channel immediately, so an address that cannot be parsed
        /// fails during construction.
        /// </summary>
        protected ArtikelServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                // Builds only when no channel is cached, so a call while a channel exists does
                // nothing. The error handlers depend on Close having cleared the field first.
                if ((_remoteService == null))
                {
                    System.ServiceModel.EndpointAddress ep = new System.ServiceModel.EndpointAddress((_uri + _serviceAddress));
                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    // 20 * 1024 * 1024 = 20,971,520 bytes is the largest reply the binding
                    // accepts.
                    binding.MaxReceivedMessageSize = (20 * 1024 * 1024);
                    System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = (20 * 1024 * 1024);
                    readerQuotas.MaxArrayLength = (20 * 1024 * 1024);
                    readerQuotas.MaxBytesPerRead = (20 * 1024 * 1024);
                    // All five reader quotas, MaxDepth included, get the same 20,971,520 value as
                    // the message size.
                    readerQuotas.MaxDepth = (20 * 1024 * 1024);
                    readerQuotas.MaxNameTableCharCount = (20 * 1024 * 1024);
                    // ReaderQuotas is assigned by name through reflection. If the binding type has
                    // no public property of that name, GetProperty returns null and this line
                    // throws NullReferenceException.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    var factory = new System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery>(binding, ep);
                    foreach (OperationDescription operationDescription in factory.Endpoint.Contract.Operations)
                    {
                           // Every operation of the contract gets this behavior before
                           // CreateChannel. Creating the first channel opens the factory, and
                           // changes made to its description after that point have no effect.
                           operationDescription.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // A ten-minute OperationTimeout is then set on the new channel. It bounds each
                    // remote call, and exceeding it produces the TimeoutException handled in the
                    // queries.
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
                        // A faulted channel only accepts Abort. A graceful Close is attempted
                        // otherwise, and the catch falls back to Abort if Close throws.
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
                    // The field is cleared whether Close or Abort ran, so InitServiceClient will
                    // build a replacement.
                    _remoteService = null;
                }
            }
        }
        
        public void Dispose()
        {
            // Closes the shared channel without rebuilding it, so no query on this instance has a
            // channel afterwards.
            Close();
        }
    }
}
