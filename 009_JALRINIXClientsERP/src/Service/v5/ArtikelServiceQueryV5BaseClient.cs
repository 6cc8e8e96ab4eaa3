/*
 * Exposes the remote article query service through IArtikelServiceQuery by forwarding each call
 * over a WCF channel that the constructor builds through InitServiceClient. Each query method
 * optionally checks the connection through the status holder, reads the current channel under the
 * shared lock and calls it. If a handled error occurs, the method closes the channel, builds a new
 * one, optionally notifies the lost-connection handler, and then rethrows or wraps the error. The
 * channel field and its lock are shared by the query methods, Close and InitServiceClient.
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
    public class ArtikelServiceQueryV5BaseClient : IArtikelServiceQuery, IDisposable
    {
        /// <summary>
        /// Current channel proxy; null only between Close and the next InitServiceClient, or after
        /// Dispose; read and replaced only under _lock.
        /// </summary>
        private IArtikelServiceQuery _remoteService;
        /// <summary>
        /// Appended directly to _uri to form the endpoint address, so _uri must supply any
        /// separating slash; with a base ending in "/" the endpoint is that base followed by
        /// "v5/IArtikelServiceQuery".
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, CommunicationException, WebException and TimeoutException are also passed to
        /// ServiceClientConfig.LostConnectionHandler before being wrapped.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional; when null, calls skip the EnsureConnected check and go straight to the
        /// channel.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        public List<ArtikelDtoV1> FindByKey(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                // Runs inside the try, so an exception from EnsureConnected goes through the same
                // catch blocks as a failed remote call.
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IArtikelServiceQuery remote;
                // Only the field read is locked; the remote call runs outside the lock so a long
                // call does not block Close or InitServiceClient on other threads.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.FindByKey(artikel);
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

        /// <summary>
        /// Same check, snapshot and recovery sequence as FindByKey, forwarding to the remote
        /// OffeneNachfragenFor.
        /// </summary>
        public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IArtikelServiceQuery remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.OffeneNachfragenFor(artikel);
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

        /// <summary>
        /// Same sequence as FindByKey, forwarding the charge keys to the remote InventoryInfoFor.
        /// </summary>
        public List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IArtikelServiceQuery remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.InventoryInfoFor(infosFor);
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

        /// <summary>
        /// Enables both the client-creation and lost-connection handler flags.
        /// </summary>
        public ArtikelServiceQueryV5BaseClient(string uri)
            : this(uri, true, true)
        {
        }

        /// <summary>
        /// Fixes the service path to "v5/IArtikelServiceQuery"; derived classes can pass another
        /// path through the protected overload.
        /// </summary>
        public ArtikelServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IArtikelServiceQuery")
        {
        }
        readonly object _lock = new object();

        protected ArtikelServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // Builds the channel at once, so an error creating it surfaces from the constructor.
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Does nothing if a channel already exists, so repeated calls are harmless; after
                // Close it always builds a fresh channel.
                if (_remoteService == null)
                {
                        var endPointAddress = new EndpointAddress(_uri + _serviceAddress);
                        var basicHttpBinding = new BasicHttpBinding();

                        // The same value 0x1400000 is used for the message size limit and for each
                        // reader quota below.
                        basicHttpBinding.MaxReceivedMessageSize = 0x1400000L;

                        XmlDictionaryReaderQuotas readerWriterQuotas = new XmlDictionaryReaderQuotas();
                        readerWriterQuotas.MaxStringContentLength = 0x1400000;
                        readerWriterQuotas.MaxArrayLength = 0x1400000;
                        readerWriterQuotas.MaxBytesPerRead = 0x1400000;
                        readerWriterQuotas.MaxDepth = 0x1400000;
                        readerWriterQuotas.MaxNameTableCharCount = 0x1400000;

                        // Replaces the binding's whole ReaderQuotas object through reflection
                        // instead of changing the default quotas one by one.
                        basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, readerWriterQuotas, null);

                        var channelFactory = new ChannelFactory<IArtikelServiceQuery>(basicHttpBinding, endPointAddress);
                        // The formatter behavior is added to every contract operation before
                        // CreateChannel, so it applies from the first call.
                        foreach (var operation in channelFactory.Endpoint.Contract.Operations)
                        {
                            operation.Behaviors.Add(
                                new HyperionFormatterOperationBehavior());
                        }
                        _remoteService = channelFactory.CreateChannel();
                        (_remoteService as IContextChannel).OperationTimeout = TimeSpan.FromMinutes(10);
                }
            }
        }

        /// <summary>
        /// Clears _remoteService on every path, so the next InitServiceClient builds a new channel;
        /// does nothing when no channel exists.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // A faulted channel is aborted, because WCF refuses a graceful close in
                        // that state; a healthy channel is closed, and if Close throws, the
                        // channel is aborted instead.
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

        /// <summary>
        /// Closes the channel; because Close clears the field, a second Dispose has no further
        /// effect.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
