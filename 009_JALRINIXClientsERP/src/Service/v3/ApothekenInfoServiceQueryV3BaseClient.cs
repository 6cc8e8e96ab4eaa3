/*
 * Implements IApothekenInfoServiceQuery by forwarding GetGeneralInfo over the channel that the
 * ChannelLifecycle part manages. The call first runs the optional status holder check, then reads
 * the current channel under _lock and invokes it outside the lock. Every caught failure closes and
 * rebuilds the channel before rethrowing, so the next call starts on a fresh channel. Connection
 * failures are wrapped as LostWCFRemoteException, and busy-server and XML errors as
 * ErpDataServiceConfigurationException.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public partial class ApothekenInfoServiceQueryV3BaseClient : IApothekenInfoServiceQuery, IDisposable
    {
        /// <summary>
        /// Holds the current channel. It is null between a Close and the next InitServiceClient.
        /// </summary>
        private IApothekenInfoServiceQuery _remoteService;
        private readonly object _lock = new object();
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional, and set only through StatusHolder. While it is null the connection check is
        /// skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set => _statusHolder = value;
        }

        public ApothekenInfoDtoV1 GetGeneralInfo()
        {
            try
            {
                _statusHolder?.EnsureConnected();

                IApothekenInfoServiceQuery remoteService;

                // Only the reference copy is locked, so a slow call does not block Close or other
                // callers.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return remoteService.GetGeneralInfo();
            }
            catch (FaultException e)
            {
                // FaultException and ServerTooBusyException both derive from
                // CommunicationException, so their handlers must stay above the
                // CommunicationException handler.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // The exception carries an empty message and keeps the cause as its inner
                // exception. The lost-connection handler is not called in this case.
                throw new ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                // The shared handler runs before the wrapper is thrown. If the handler throws, its
                // exception replaces LostWCFRemoteException.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                // WebException and TimeoutException are not CommunicationException types, so each
                // needs its own handler.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (XmlException e)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Uses the default v3 path and turns both handler flags on.
        /// </summary>
        public ApothekenInfoServiceQueryV3BaseClient(string uri)
            : this(uri, true, true, "v3/IApothekenInfoServiceQuery")
        {
        }

        public ApothekenInfoServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IApothekenInfoServiceQuery")
        {
        }
    }
}
