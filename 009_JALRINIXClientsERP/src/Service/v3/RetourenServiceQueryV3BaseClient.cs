/*
 * Implements IRetourenServiceQuery by forwarding GetRetourenModifiedSince over the channel built
 * in the ChannelLifecycle part. The method runs the optional status holder check, copies the
 * channel reference under _lock and calls the channel outside the lock. Any caught failure closes
 * and rebuilds the channel before it leaves, so later calls start on a new channel. There are no
 * typed fault handlers, so every FaultException is rethrown as it arrived.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public partial class RetourenServiceQueryV3BaseClient : IRetourenServiceQuery, IDisposable
    {
        /// <summary>
        /// This is null only between a Close and an InitServiceClient, or after Dispose.
        /// </summary>
        private IRetourenServiceQuery _remoteService;
        private readonly object _lock = new object();
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Assigned through the write-only StatusHolder. While it is null the check is skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set => _statusHolder = value;
        }

        public List<RetoureDtoV2> GetRetourenModifiedSince(DateTime since)
        {
            try
            {
                _statusHolder?.EnsureConnected();

                IRetourenServiceQuery remoteService;

                lock (_lock)
                {
                    // The lock guards only the reference copy, so this code does not serialize
                    // concurrent calls.
                    remoteService = _remoteService;
                }

                // since is passed to the service unchanged.
                return remoteService.GetRetourenModifiedSince(since);
            }
            catch (FaultException e)
            {
                // This handler must stay above the CommunicationException handler, because
                // FaultException and ServerTooBusyException both derive from
                // CommunicationException.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The handler is called only when the flag is on. If it throws, its exception
                    // replaces the wrapper below.
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                // WebException and TimeoutException do not derive from CommunicationException, so
                // they need separate handlers.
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
        /// Uses the default path v3/IRetourenServiceQuery with both handler flags on.
        /// </summary>
        public RetourenServiceQueryV3BaseClient(string uri)
            : this(uri, true, true, "v3/IRetourenServiceQuery")
        {
        }

        public RetourenServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IRetourenServiceQuery")
        {
        }
    }
}
