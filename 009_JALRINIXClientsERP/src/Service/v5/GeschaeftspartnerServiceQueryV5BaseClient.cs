/*
 * Exposes the remote business-partner query service through IGeschaeftspartnerServiceQuery by
 * forwarding ReadAllGH over a WCF channel that the constructor builds. The call optionally checks
 * the connection through the status holder, takes a snapshot of the channel under the lock and
 * calls it outside the lock. If a handled error occurs, the channel is closed and rebuilt before
 * the error is rethrown or wrapped in the client's configuration or lost-connection exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v5;

namespace JALRINIX.Clients.ERP.Service.v5
{
    public class GeschaeftspartnerServiceQueryV5BaseClient : IGeschaeftspartnerServiceQuery, IDisposable
    {
        private IGeschaeftspartnerServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// When null, ReadAllGH skips the EnsureConnected check.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        public List<LieferantDtoV1> ReadAllGH()
        {
            try
            {
                // Inside the try, so an error from EnsureConnected also triggers the channel
                // rebuild in the catch blocks.
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IGeschaeftspartnerServiceQuery remote;
                // Only the field read is locked; the remote call runs outside it so Close and
                // InitServiceClient on other threads are not held up by a slow call.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.ReadAllGH();
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();

                throw;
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
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();

                throw new ErpDataServiceConfigurationException("", ex);
            }
        }

        public GeschaeftspartnerServiceQueryV5BaseClient(string uri)
            : this(uri, true, true)
        {
        }

        public GeschaeftspartnerServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IGeschaeftspartnerServiceQuery")
        {
        }
        /// <summary>
        /// Serialises every read and replacement of _remoteService across ReadAllGH, Close and
        /// InitServiceClient.
        /// </summary>
        readonly object _lock = new object();

        protected GeschaeftspartnerServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                // Builds a channel only when none exists, so calling this after a Close always
                // yields a fresh channel.
                if (_remoteService == null)
                {
                        var endPointAddress = new EndpointAddress(_uri + _serviceAddress);
                        var basicHttpBinding = new BasicHttpBinding();

                        // Raises the message size limit and, through the reflected ReaderQuotas
                        // assignment, every reader quota to 0x1400000.
                        basicHttpBinding.MaxReceivedMessageSize = 0x1400000L;

                        XmlDictionaryReaderQuotas readerWriterQuotas = new XmlDictionaryReaderQuotas();
                        readerWriterQuotas.MaxStringContentLength = 0x1400000;
                        readerWriterQuotas.MaxArrayLength = 0x1400000;
                        readerWriterQuotas.MaxBytesPerRead = 0x1400000;
                        readerWriterQuotas.MaxDepth = 0x1400000;
                        readerWriterQuotas.MaxNameTableCharCount = 0x1400000;

                        basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, readerWriterQuotas, null);

                        var channelFactory = new ChannelFactory<IGeschaeftspartnerServiceQuery>(basicHttpBinding, endPointAddress);
                        foreach (var operation in channelFactory.Endpoint.Contract.Operations)
                        {
                            operation.Behaviors.Add(
                                new HyperionFormatterOperationBehavior());
                        }
                        // Limits each call to ten minutes; a slower call raises TimeoutException,
                        // which ReadAllGH treats as a lost connection.
                        _remoteService = channelFactory.CreateChannel();
                        (_remoteService as IContextChannel).OperationTimeout = TimeSpan.FromMinutes(10);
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
                        // A faulted channel is aborted, because it cannot be closed gracefully; if
                        // Close throws on a healthy channel, the channel is aborted instead, and
                        // the field is cleared in both cases.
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
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
