/*
 * Passes the returns query contract to a remote WCF service over one reusable channel. It uses the
 * same build, call and reset cycle as RetourenServiceCommandV4BaseClient: the constructor creates
 * the channel, the query takes it under a lock, and each handled failure closes the channel and
 * builds a new one before rethrowing. This class has no catches for typed faults, so every
 * FaultException resets the channel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v4;

namespace JALRINIX.Clients.ERP.Service.v4
{
    /// <inheritdoc cref="IRetourenServiceQuery"/>>
    public class RetourenServiceQueryV4BaseClient : IRetourenServiceQuery, IDisposable
    {
        /// <summary>
        /// Live channel, guarded by _lock. Close sets it to null and InitServiceClient fills it
        /// again.
        /// </summary>
        private IRetourenServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Stays null when the client is constructed directly and not resolved through the
        /// container.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        /// <inheritdoc/>
        public List<RetoureDtoV2> GetRetourenModifiedSince(DateTime since)
        {
            try
            {
                _statusHolder?.EnsureConnected();
                IRetourenServiceQuery remoteService;
                lock (_lock)
                {
                    // Copies the channel under the lock so the remote call runs unlocked and
                    // cannot block a reset from another thread.
                    remoteService = _remoteService;
                }

                // The since value is passed on unchanged, and the service's list is returned as it
                // was received.
                return remoteService.GetRetourenModifiedSince(since);
            }
            catch (FaultException fe)
            {
                // This catch covers every fault, typed or not. It must stay before the
                // CommunicationException catch, because FaultException derives from
                // CommunicationException.
                Close();
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException is a CommunicationException subtype, so without this
                // earlier catch it would be reported as a lost connection.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                // The ten-minute OperationTimeout set in InitServiceClient ends up here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler.Invoke(ex);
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
        /// Turns on both handlers and uses this contract's fixed relative path.
        /// </summary>
        public RetourenServiceQueryV4BaseClient(string uri) : this(
            uri,
            true,
            true,
            "v4/IRetourenServiceQuery")
        {
        }

        public RetourenServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler) : this(
            uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IRetourenServiceQuery")
        {
        }

        readonly object _lock = new object();

        /// <summary>
        /// Stores the settings first, because InitServiceClient reads _uri and _serviceAddress to
        /// build the channel.
        /// </summary>
        protected RetourenServiceQueryV4BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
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
                // Builds a channel only when none exists, so the handlers can call this after
                // every Close.
                if (_remoteService == null)
                {
                    // Plain concatenation of base uri and relative path; no separator is added.
                    var factory = new EndpointAddress(_uri + _serviceAddress);
                    var binding = new BasicHttpBinding {MaxReceivedMessageSize = 20971520};
                    var dictionaryReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Sets the enlarged quotas through reflection on ReaderQuotas.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, dictionaryReaderQuotas, null);
                    var channelFactory = new ChannelFactory<IRetourenServiceQuery>(binding, factory);

                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The channel is made after the behaviors are added, so they apply to every
                    // query.
                    _remoteService = channelFactory.CreateChannel();
                    ((IContextChannel) _remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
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
                        // A faulted channel can only be aborted. A Close that throws falls back to
                        // Abort.
                        if (((ICommunicationObject) _remoteService).State == CommunicationState.Faulted)
                            ((ICommunicationObject) _remoteService).Abort();
                        else
                            ((ICommunicationObject) _remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((ICommunicationObject) _remoteService).Abort();
                    }

                    // Cleared in every case, so the next InitServiceClient rebuilds the channel.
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
