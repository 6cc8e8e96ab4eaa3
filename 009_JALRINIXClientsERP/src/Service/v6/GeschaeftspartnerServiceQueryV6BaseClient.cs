/*
 * Forwards ReadAllGH to the remote v6 IGeschaeftspartnerServiceQuery over a WCF channel and also
 * implements the v5 and v4 forms of that contract. InitServiceClient creates the channel once,
 * from the base uri plus a service address, and Close aborts or closes it and clears the field;
 * _lock guards that field. ReadAllGH optionally runs EnsureConnected and then calls the channel.
 * On each caught failure it closes and rebuilds the channel before rethrowing, either the original
 * fault or a LostWCFRemoteException or ErpDataServiceConfigurationException wrapping the cause.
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
    public class GeschaeftspartnerServiceQueryV6BaseClient : IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v5.IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery, IDisposable
    {
        /// <summary>
        /// Read and replaced only under _lock; null after Close until the next InitServiceClient.
        /// </summary>
        private IGeschaeftspartnerServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// An internal setter only. While it is null, ReadAllGH skips EnsureConnected.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        /// <summary>
        /// Takes no arguments and returns the service's list unchanged. The call goes through the
        /// v4 interface of the shared channel.
        /// </summary>
        public List<LieferantDtoV1> ReadAllGH()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IGeschaeftspartnerServiceQuery remoteService;
                // The channel is copied under the lock and used outside it, so a long call does
                // not block Close or InitServiceClient on other threads.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return ((JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery)remoteService).ReadAllGH();

            }
            catch (FaultException ex)
            {
                // The fault itself is rethrown, after the channel has been swapped for a new one.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // Must stay above the CommunicationException clause, which would otherwise catch
                // this subtype first.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // The handler runs only when the constructor flag allows it, before the wrapped
                // exception is thrown.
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
                // Reached when the call exceeds the 10-minute OperationTimeout, among other
                // timeouts.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // XML errors are mapped to a configuration exception and skip the lost-connection
                // handler.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Guards _remoteService for ReadAllGH, InitServiceClient and Close.
        /// </summary>
        private readonly object _lock = new object();
        public GeschaeftspartnerServiceQueryV6BaseClient(string uri) : this(uri, true, true, "v6/IGeschaeftspartnerServiceQuery")
        {
        }

        public GeschaeftspartnerServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IGeschaeftspartnerServiceQuery")
        {
        }

        /// <summary>
        /// Protected so that a subclass can choose the service address; the channel is built before
        /// the constructor returns.
        /// </summary>
        protected GeschaeftspartnerServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // The two strings are joined with no separator, so uri must end with "/".
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);

                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20971520 = 20 × 1024 × 1024 bytes, the upper limit for a reply; the reader
                    // quotas use the same value.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Replaces the binding's default ReaderQuotas by reflection.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);
                    ChannelFactory<IGeschaeftspartnerServiceQuery> factory = new ChannelFactory<IGeschaeftspartnerServiceQuery>(binding, address);


                    // The behavior must be added before CreateChannel, because opening the factory
                    // fixes its description.
                    foreach (var op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }

        }

        /// <summary>
        /// Idempotent: after the first call the field is null and later calls do nothing.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Faulted channels are aborted, since Close would throw on them; a failing
                        // Close also ends in Abort.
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
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Dispose only closes the channel.
        /// </summary>
        public void Dispose()
        {
            Close();
        }


    }
}
