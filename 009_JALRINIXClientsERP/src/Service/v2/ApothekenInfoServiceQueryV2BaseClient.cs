/*
 * Exposes the remote IApothekenInfoServiceQuery contract as a local object with the same
 * interface, backed by a WCF channel over basic HTTP that the constructor builds and the object
 * owns. GetGeneralInfo optionally asks the status holder to ensure a connection, copies the
 * current channel reference under the lock and calls it outside the lock. On each listed failure
 * the channel is closed and a fresh one built at once, then the error is rethrown or wrapped, so
 * the next call on the same object gets a new channel. Dispose releases the channel through Close.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v2;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v2
{
    public class ApothekenInfoServiceQueryV2BaseClient : IApothekenInfoServiceQuery, IDisposable
    {
        /// <summary>
        /// Guards every read and write of _remoteService, so a rebuild on one thread and a call
        /// taking its copy on another never interleave.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The live proxy. It is null only between Close and the next InitServiceClient, and
        /// InitServiceClient builds a new proxy only when it finds null here.
        /// </summary>
        private IApothekenInfoServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only and optional: while it stays null, the connection check before each call is
        /// skipped.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set{ _statusHolder = value; }
        }

        public ApothekenInfoDtoV1 GetGeneralInfo()
        {
            try
            {
                // Sits inside the try, so an exception from EnsureConnected goes through the same
                // catch clauses as a failed remote call.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IApothekenInfoServiceQuery realService;
                // Only the reference copy is locked. The remote call runs outside, so a call that
                // takes up to the ten-minute operation timeout does not block Close or
                // InitServiceClient on other threads.
                lock (_lock)
                {
                    realService = _remoteService;
                }

                return realService.GetGeneralInfo();
            }
            catch (FaultException ex)
            {
                // A plain fault: the channel is dropped and rebuilt, and the same fault object
                // goes on to the caller.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException derives from CommunicationException, so it must be caught
                // before the broader clause below to be wrapped as
                // ErpDataServiceConfigurationException.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // The shared LostConnectionHandler is told only when the constructor enabled it.
                // The caller always gets LostWCFRemoteException with the original as inner
                // exception.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
                // WebException and TimeoutException do not derive from CommunicationException, so
                // they need their own clauses. They get the same lost-connection treatment.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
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
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // A reply that cannot be read as XML is reported as a configuration error, like a
                // busy server, without calling the lost-connection handler.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Enables both handlers and uses the v2 service path.
        /// </summary>
        public ApothekenInfoServiceQueryV2BaseClient(string uri) : this(uri, true, true, "v2/IApothekenInfoServiceQuery")
        {
        }

        public ApothekenInfoServiceQueryV2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v2/IApothekenInfoServiceQuery")
        {
        }

        /// <summary>
        /// Both public constructors chain here. The channel is built before the constructor
        /// returns.
        /// </summary>
        protected ApothekenInfoServiceQueryV2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // Plain string concatenation with no separator added, so uri must end with
                    // "/". A base ending in "/" becomes that base followed by
                    // "v2/IApothekenInfoServiceQuery".
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 is 20 × 1024 × 1024, so replies up to 20 MiB are accepted. The same
                    // figure is reused for every reader quota below.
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
                    // The property is found by name at run time. If the binding type had no
                    // ReaderQuotas property, GetProperty would return null and this line would
                    // throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IApothekenInfoServiceQuery>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // The behavior is added to every operation before CreateChannel, so it is
                        // in place when the factory opens.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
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
                        // A faulted channel is aborted, because a graceful Close on it fails. A
                        // healthy one is closed, and if Close throws it is aborted instead.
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

                    // Clearing the field is what lets InitServiceClient build anew. A second Close
                    // finds null and does nothing.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Same as Close, so disposing twice is harmless.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
