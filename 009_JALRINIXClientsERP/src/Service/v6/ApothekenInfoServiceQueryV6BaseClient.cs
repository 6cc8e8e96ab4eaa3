/*
 * Exposes the remote IApothekenInfoServiceQuery service through a WCF channel built from a base
 * URI plus a service address, and forwards GetGeneralInfo to it. The constructor builds the
 * channel with InitServiceClient. Every failure path in GetGeneralInfo tears the channel down with
 * Close and builds a new one before rethrowing, so the next call starts on a fresh channel. The
 * one shared field, _remoteService, is guarded by _lock; Close sets it to null and
 * InitServiceClient fills it only while it is null. Communication, web and timeout failures
 * surface as LostWCFRemoteException, busy-server and XML failures as
 * ErpDataServiceConfigurationException, and faults pass through.
 */
using QUAVABEX.WCF.Serialization;

using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Service.v5;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v6;

using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Helper;

namespace JALRINIX.Clients.ERP.Service.v6
{
    public class ApothekenInfoServiceQueryV6BaseClient : IApothekenInfoServiceQuery, IDisposable
    {
        /// <summary>
        /// The current channel proxy. It is null only between Close and the next InitServiceClient,
        /// and it is read or replaced only while _lock is held.
        /// </summary>
        private IApothekenInfoServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Optional. When it is set, GetGeneralInfo first runs EnsureConnected on it; when it is
        /// null, that step is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public ApothekenInfoDtoV3 GetGeneralInfo()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IApothekenInfoServiceQuery remoteService;
                // The channel is copied out under the lock so the remote call itself runs without
                // holding it. A concurrent Close or InitServiceClient swaps only the field, not
                // this local copy.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return remoteService.GetGeneralInfo();

            }
            catch (FaultException ex)
            {
                // A service fault: the channel is replaced and the same FaultException goes back
                // to the caller.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // This clause and the FaultException clause must come before the
                // CommunicationException clause. Both types derive from it, and C# rejects a catch
                // that an earlier, more general catch already covers.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // The configured lost-connection handler runs only if the constructor enabled it;
                // the wrapping exception is thrown either way.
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
                // Malformed XML in the reply is reported as a configuration problem rather than a
                // lost connection.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        private readonly object _lock = new object();
        /// <summary>
        /// Defaults: both handler flags are true and the v6 service address is used.
        /// </summary>
        public ApothekenInfoServiceQueryV6BaseClient(string uri) : this(uri, true, true, "v6/IApothekenInfoServiceQuery")
        {
        }

        public ApothekenInfoServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IApothekenInfoServiceQuery")
        {
        }

        /// <summary>
        /// Protected so that a derived client can target another service address under the same
        /// base uri; the channel is created before the constructor returns.
        /// </summary>
        protected ApothekenInfoServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // This is plain string concatenation, so the base uri needs a trailing "/" for
                    // "v6/IApothekenInfoServiceQuery" to become its own path segment.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);

                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024, so replies up to 20 MiB are accepted; the
                    // reader quotas below reuse the same figure.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Assigns the quotas object to the binding's ReaderQuotas property by
                    // reflection, replacing the binding's default quotas.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);
                    ChannelFactory<IApothekenInfoServiceQuery> factory = new ChannelFactory<IApothekenInfoServiceQuery>(binding, address);


                    // Each contract operation gets a HyperionFormatterOperationBehavior. This has
                    // to happen before CreateChannel, which opens the factory; after that, changes
                    // to its description no longer apply.
                    foreach (var op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Each call on this channel may run for up to 10 minutes before a
                    // TimeoutException, which GetGeneralInfo maps to LostWCFRemoteException.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }

        }

        /// <summary>
        /// Shuts the channel down and clears the field. A second call finds null and does nothing.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted. If a
                        // graceful Close throws, the catch aborts it instead.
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
                    // Cleared whatever the outcome, so that the next InitServiceClient builds a
                    // new channel.
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Disposing only closes the channel; it does not rebuild it.
        /// </summary>
        public void Dispose()
        {
            Close();
        }


    }
}
