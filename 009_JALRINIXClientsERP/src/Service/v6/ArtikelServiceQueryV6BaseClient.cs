/*
 * Forwards article queries from its three public methods over one WCF channel to the remote v6
 * IArtikelServiceQuery, while also implementing the v5 and v4 forms of that contract. The
 * constructor creates the channel through InitServiceClient. Each method optionally checks the
 * status holder, copies the channel out under _lock, and calls the service. On any caught failure
 * it runs Close and then InitServiceClient, so the next call gets a new channel, and then
 * rethrows. Faults are rethrown as they are, busy-server and XML errors become
 * ErpDataServiceConfigurationException, and communication, web and timeout errors become
 * LostWCFRemoteException after the optional lost-connection handler.
 */
using QUAVABEX.WCF.Serialization;

using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Service.v5;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v6;

using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Helper;

namespace JALRINIX.Clients.ERP.Service.v6
{
    /// <summary>
    /// Callers that hold the v4 or v5 interface get the same instance and the same channel as v6
    /// callers.
    /// </summary>
    public class ArtikelServiceQueryV6BaseClient : IArtikelServiceQuery, JALRINIX.Contracts.ERP.Service.v5.IArtikelServiceQuery, JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery, IDisposable
    {
        /// <summary>
        /// Null only between Close and the next InitServiceClient; read and written only under
        /// _lock.
        /// </summary>
        private IArtikelServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Settable only inside the assembly. Until it is set, the three calls skip
        /// EnsureConnected.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        /// <summary>
        /// Passes the key list through unchanged and returns the service's list as it comes. What
        /// an empty or null list yields is decided by the remote side.
        /// </summary>
        public List<ArtikelDtoV1> FindByKey(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IArtikelServiceQuery remoteService;
                // Copying the channel under the lock keeps the lock out of the network call, which
                // can last up to the 10-minute operation timeout.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                // The call is made through the v4 interface of the same channel object.
                return ((JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery)remoteService).FindByKey(artikel);

            }
            catch (FaultException ex)
            {
                // The fault is rethrown to the caller, but only after the channel has been
                // replaced.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException derives from CommunicationException, so this clause has
                // to stay above the general one to be reached.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // LostConnectionHandler runs only when the constructor flag is true;
                // LostWCFRemoteException follows in both cases.
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                // Timeouts, including those raised by the 10-minute OperationTimeout, take the
                // same path as lost connections.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // An unreadable reply is treated as a configuration error and is not passed to the
                // lost-connection handler.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Same call and recovery sequence as FindByKey, for a list of article keys.
        /// </summary>
        public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IArtikelServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                // Goes through the v4 interface of the shared channel, like the other two calls.
                return ((JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery)remoteService).OffeneNachfragenFor(artikel);

            }
            catch (FaultException ex)
            {
                // As in every catch here, Close and InitServiceClient run before the exception
                // leaves the method, so a faulted proxy is not reused.
                Close();
                InitServiceClient();
                throw ex;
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
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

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
        /// Takes article-and-charge keys instead of plain article keys; the recovery sequence is
        /// the same as in the other two calls.
        /// </summary>
        public List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IArtikelServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                // The service's list is returned without any change on this side.
                return ((JALRINIX.Contracts.ERP.Service.v4.IArtikelServiceQuery)remoteService).InventoryInfoFor(infosFor);

            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();
                throw ex;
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
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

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
        /// Serializes access to _remoteService among the three calls, InitServiceClient and Close.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Uses both handler flags set to true and the v6 article service address.
        /// </summary>
        public ArtikelServiceQueryV6BaseClient(string uri) : this(uri, true, true, "v6/IArtikelServiceQuery")
        {
        }

        public ArtikelServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IArtikelServiceQuery")
        {
        }

        /// <summary>
        /// Protected so that a subclass can supply a different service address, which is appended
        /// to uri.
        /// </summary>
        protected ArtikelServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists; otherwise it builds the binding, the factory and
        /// the channel in that order.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The address is uri and serviceAddress joined as they are, with no separator
                    // added.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);

                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20 × 1024 × 1024 = 20971520, so reply messages up to 20 MiB are accepted.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Sets the ReaderQuotas property by reflection to the quotas object built
                    // above.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);
                    ChannelFactory<IArtikelServiceQuery> factory = new ChannelFactory<IArtikelServiceQuery>(binding, address);


                    // The behavior is added to every operation before CreateChannel opens the
                    // factory.
                    foreach (var op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // OperationTimeout is 10 minutes, the limit after which a call ends in
                    // TimeoutException.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }

        }

        /// <summary>
        /// Leaves _remoteService null, so that InitServiceClient will create a replacement.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Abort for a faulted channel, graceful Close otherwise; if Close throws,
                        // the catch falls back to Abort.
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
                    // Reset even after an Abort, so the broken proxy is never handed out again.
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Closes the channel without rebuilding it.
        /// </summary>
        public void Dispose()
        {
            Close();
        }


    }
}
