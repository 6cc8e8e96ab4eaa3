/*
 * Wraps the remote article query contract in a client that holds one WCF channel over
 * BasicHttpBinding and forwards each query to it. The constructor builds the channel through
 * InitServiceClient. Each query first asks the status holder, if one is set, to ensure a
 * connection, then reads the current channel under the shared lock and calls it outside the lock.
 * On a fault, transport, timeout or XML error the query closes the channel with Close and rebuilds
 * it with InitServiceClient before throwing, so the next call starts on a fresh channel. Close
 * must run first, because InitServiceClient builds nothing while a channel is still held.
 */
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v7;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Services;
using System;
using System.Net;
using System.Xml;
using System.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel.Description;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v7
{
    /// <summary>
    /// Implements the same contract it calls, so callers can use it in place of the remote service;
    /// disposing it closes the held channel.
    /// </summary>
    public class ArtikelServiceQueryV7BaseClient : IArtikelServiceQuery, IDisposable
    {

        /// <summary>
        /// Guards every access to _remoteService. Close and InitServiceClient each take the lock
        /// separately, so another thread can read the field as null between those two calls.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The current channel, null after Close until InitServiceClient runs. A query that reads
        /// it as null fails with a NullReferenceException, which none of the query catch blocks
        /// handle.
        /// </summary>
        private IArtikelServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only hook. When it is set, each query calls EnsureConnected on it before touching
        /// the channel; when it is left null, that step is skipped.
        /// </summary>
        internal Helper.IStatusHolder StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Sends the article keys and the date range to the remote GetAbsatzstatistik and returns
        /// its list unchanged. The error handling below is repeated in the same form by every query
        /// of this client.
        /// </summary>
        public List<ArtikelAbsatzstatistikDtoV1> GetAbsatzstatistik( List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel, System.DateTime startDatum, System.DateTime endDatum)
        {
            // The order of the catch blocks is forced by the compiler. FaultException and
            // ServerTooBusyException derive from CommunicationException, so they must precede its
            // handler. WebException, TimeoutException and XmlException lie outside that hierarchy.
            try
            {
					// Runs inside the try, so an exception from EnsureConnected of one of the
					// caught types also triggers the channel reset below.
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IArtikelServiceQuery remoteService;

                // Only the reference is copied under the lock. The remote call runs outside it, so
                // concurrent queries are not serialized and may use the same channel at once.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.GetAbsatzstatistik(artikel, startDatum, endDatum);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A service fault also replaces the channel: Close drops the old one and
                // InitServiceClient builds a new one, and then the same fault object is thrown on.
                // If InitServiceClient itself throws, that exception replaces the fault.
                Close();
                InitServiceClient();

                throw ex;
            }
			catch (ServerTooBusyException ex)
			{
				// A busy server is reported as a configuration exception with an empty message,
				// with the original kept as the inner exception. The lost-connection handler is
				// not called here.
				Close();
				InitServiceClient();

				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
            {
                // Only the three transport-loss cases (communication, web and timeout) notify
                // ServiceClientConfig.LostConnectionHandler, and only when the constructor flag
                // allowed it. Either way the caller receives a LostWCFRemoteException that wraps
                // the cause.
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
                // A reply that cannot be read as XML is treated as a configuration problem rather
                // than a lost connection, so the lost-connection handler is skipped.
                Close();
                InitServiceClient();
				
				throw new ErpDataServiceConfigurationException("", ex);
			}
        }
        /// <summary>
        /// Follows the same path as GetAbsatzstatistik, forwarding the key list to FindByKey and
        /// returning the remote result.
        /// </summary>
        public List<ArtikelDtoV1> FindByKey( List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel)
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IArtikelServiceQuery remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.FindByKey(artikel);
            }
            catch (System.ServiceModel.FaultException ex)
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
        /// Forwards the key list to OffeneNachfragenFor, with the same reset-and-wrap handling on
        /// failure.
        /// </summary>
        public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor( List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel)
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IArtikelServiceQuery remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.OffeneNachfragenFor(artikel);
            }
            catch (System.ServiceModel.FaultException ex)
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
        /// Takes article-and-charge keys instead of plain article keys; otherwise its flow matches
        /// the other queries.
        /// </summary>
        public List<InventoryInfoDtoV1> InventoryInfoFor( List<JALRINIX.Contracts.ERP.Data.ArtikelChargeKeyDtoV1> infosFor)
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IArtikelServiceQuery remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.InventoryInfoFor(infosFor);
            }
            catch (System.ServiceModel.FaultException ex)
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
        /// Shortest constructor: both handler flags are set to true, and the default v7 service
        /// path is used.
        /// </summary>
        public ArtikelServiceQueryV7BaseClient(string uri) :
            this(uri, true, true, "v7/IArtikelServiceQuery")
        {
        }

        public ArtikelServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) :
            this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IArtikelServiceQuery")
        {
        }

        /// <summary>
        /// Stores the settings before calling InitServiceClient, because that method reads _uri and
        /// _serviceAddress. A derived class can pass a different service path here. A failure while
        /// building the channel propagates out of the constructor.
        /// </summary>
        protected ArtikelServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        /// <summary>
        /// Builds a channel only when none is held, so back-to-back calls cost nothing. It is
        /// called by the constructor and after each failed query.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The address is plain string concatenation. A uri of "base/" yields
                    // "base/v7/IArtikelServiceQuery", while a uri without a trailing slash runs
                    // straight into the path.
                    var serviceEndpoint = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();

                    // 20971520 is 20 × 1024 × 1024, i.e. 20 MiB, the largest reply this binding
                    // accepts. Every reader quota below is set to the same number.
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;

                    // Assigns the quotas through reflection by property name. If the binding type
                    // had no property of that name, GetProperty would return null and this line
                    // would throw a NullReferenceException.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

                    // A new factory is built from this binding and address on every rebuild, so
                    // each new channel gets the settings above.
                    var factory = new System.ServiceModel.ChannelFactory<IArtikelServiceQuery>(binding, serviceEndpoint);

                    // Adds a HyperionFormatterOperationBehavior to every operation of the
                    // contract. This happens before CreateChannel, which opens the factory and
                    // applies its behaviors.
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The channel is then given a ten-minute operation timeout (0 h, 10 min, 0 s).
                    // A call that runs longer raises the TimeoutException handled in the queries.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Releases the held channel and clears the field. It does nothing when no channel is held,
        /// so it may be called repeatedly.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {

                    try
                    {
                        // A faulted channel can only be aborted, so it is aborted. A channel in
                        // any other state gets a graceful Close, and if that Close throws, Abort
                        // runs instead.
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

                    // Clearing the field is what lets the next InitServiceClient build a new
                    // channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Disposing only closes the channel. Because Close leaves the field null and nothing
        /// rebuilds it, later queries on a disposed client fail.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
    
}
