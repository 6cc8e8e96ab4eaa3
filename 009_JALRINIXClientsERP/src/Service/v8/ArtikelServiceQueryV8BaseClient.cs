/*
 * Forwards four query operations, each taking a list of keys and returning a list of DTOs, to a
 * WCF channel over BasicHttpBinding at a base URI plus the v8 contract path. The constructor
 * builds the channel. Each operation runs the optional EnsureConnected check, copies the channel
 * reference under _lock, and calls the proxy outside the lock. If a call fails with one of the
 * handled exception types, Close and InitServiceClient replace the channel before the exception is
 * rethrown as is or wrapped, so a single failure never leaves a dead channel for later calls. The
 * class implements only the v8 interface, so the proxy is called directly without interface casts.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v8;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v8
{
    
    public class ArtikelServiceQueryV8BaseClient
        : IArtikelServiceQuery, IDisposable
    {

        /// <summary>
        /// Every read or write of the channel happens under _lock; between Close and the following
        /// InitServiceClient it is null.
        /// </summary>
        private IArtikelServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional; when unset, no connectivity pre-check runs before a call.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set
            {
                this._statusHolder = value;
            }
        }

        
        /// <summary>
        /// Passes the key list through unchanged; nothing here checks for a null or empty list, so
        /// the service and its serializer decide how those are answered. Failure mapping:
        /// FaultException is rethrown, ServerTooBusyException and XmlException become
        /// ErpDataServiceConfigurationException, and other communication, web and timeout errors
        /// become LostWCFRemoteException.
        /// </summary>
        public List<ArtikelDtoV2> FindByKey(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                // Inside the try, so a handled exception type from EnsureConnected also triggers
                // the channel reset.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IArtikelServiceQuery tmpService;
                // The lock covers only the read, so a remote call that may run for up to 10
                // minutes does not hold up Close or InitServiceClient on other threads.
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                return tmpService.FindByKey(artikel);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // The FaultException block has to stay before the CommunicationException block,
                // because FaultException derives from it; the same applies to
                // ServerTooBusyException. If InitServiceClient throws here, its exception leaves
                // in place of this one.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                // A busy server is treated as a configuration error and does not reach the
                // lost-connection handler.
                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Covers every other CommunicationException, such as an unreachable endpoint,
                // after the two more specific blocks above.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                // WebException and TimeoutException sit outside the CommunicationException
                // hierarchy and get identical lost-connection treatment in separate blocks.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                // Unreadable reply XML maps to a configuration error and rebuilds the channel like
                // the other cases.
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }
        
        
        /// <summary>
        /// Same call pattern and error mapping as FindByKey, with the same key type, returning
        /// ArtikelNachfrageDtoV1 entries.
        /// </summary>
        public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IArtikelServiceQuery tmpService;
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                // The list goes to the service unchanged.
                return tmpService.OffeneNachfragenFor(artikel);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // The channel is replaced even for a service-side fault, so each failed call
                // leaves a fresh proxy behind.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }
        
        
        /// <summary>
        /// Keyed by ArtikelChargeKeyDtoV1 rather than ArtikelKeyDtoV1; otherwise the forwarding and
        /// exception handling match the other operations.
        /// </summary>
        public List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IArtikelServiceQuery tmpService;
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                // Result list comes straight from the proxy.
                return tmpService.InventoryInfoFor(infosFor);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Same reset-then-rethrow handling as in FindByKey.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }
        
        
        /// <summary>
        /// The only operation here with extra parameters: startDatum and endDatum are forwarded as
        /// received, and this code neither checks their order nor converts their DateTimeKind.
        /// </summary>
        public List<ArtikelAbsatzstatistikDtoV1> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, System.DateTime startDatum, System.DateTime endDatum)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IArtikelServiceQuery tmpService;
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                // Arguments reach the proxy unchanged.
                return tmpService.GetAbsatzstatistik(artikel, startDatum, endDatum);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Same reset-then-rethrow handling as the other operations.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }


        /// <summary>
        /// Default path "v8/IArtikelServiceQuery", with both handler flags on.
        /// </summary>
        public ArtikelServiceQueryV8BaseClient(string uri)
            : this(uri, true, true, "v8/IArtikelServiceQuery")
        {

        }

        /// <summary>
        /// Lets callers turn the lost-connection handler flag off while keeping the default path.
        /// </summary>
        public ArtikelServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IArtikelServiceQuery")
        {

        }

        private readonly object _lock = new object();
        /// <summary>
        /// Protected so that subclasses can target a different service path. The fields are
        /// assigned first because InitServiceClient reads them during construction.
        /// </summary>
        protected ArtikelServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }

        /// <summary>
        /// Idempotent under _lock: it builds a channel only when none exists, so concurrent calls
        /// after a Close produce one channel, not several.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (this._lock)
            {
                if (this._remoteService == null)
                {
                    // Plain concatenation: a base "X/" yields "X/v8/IArtikelServiceQuery", and a
                    // base without a trailing '/' runs the two parts together.
                    var remoteAddress = new System.ServiceModel.EndpointAddress(this._uri + this._serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();
                    // 20,971,520 bytes is 20 × 1,048,576; the same value is used for every reader
                    // quota.
                    binding.MaxReceivedMessageSize = 20971520;

                    var readerQuota = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuota.MaxStringContentLength = 20971520;
                    readerQuota.MaxArrayLength = 20971520;
                    readerQuota.MaxBytesPerRead = 20971520;
                    readerQuota.MaxDepth = 20971520;
                    readerQuota.MaxNameTableCharCount = 20971520;
                    // The assignment goes through reflection by name and would fail only at run
                    // time if the property could not be found.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuota, null);
                    
                    var serviceFactory = new System.ServiceModel.ChannelFactory<IArtikelServiceQuery>(binding, remoteAddress);

                    // The behaviors must be in place before CreateChannel opens the factory so
                    // that every operation's messages use them.
                    foreach (var op in serviceFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The proxy doubles as an IContextChannel, which is how the 10-minute per-call
                    // timeout is set here and how Close later inspects its state.
                    this._remoteService = serviceFactory.CreateChannel();
                    ((System.ServiceModel.IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Releases the channel without letting cleanup errors escape: the graceful path may throw,
        /// and the catch then aborts instead.
        /// </summary>
        internal void Close()
        {
            lock (this._lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        // Calling Close on a faulted channel throws, so faulted channels go
                        // straight to Abort.
                        if (((System.ServiceModel.IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted)
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                        }
                        else
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                    }

                    // Cleared in all paths so that InitServiceClient's null check lets a rebuild
                    // happen.
                    this._remoteService = null;
                }
            }
        }

        /// <summary>
        /// Releases only the channel; a later call finds _remoteService null.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
