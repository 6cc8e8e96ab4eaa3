/*
 * Implements IRetourenServiceCommand by forwarding the two return commands over the channel
 * managed in the ChannelLifecycle part. Each method runs the optional status holder check, copies
 * the current channel reference under _lock and calls the channel outside the lock. Typed faults
 * carrying ElementNotFoundException or DataModificationException are unwrapped, and their detail
 * is thrown as is, leaving the channel in place. Every other caught failure first closes and
 * rebuilds the channel. It then rethrows the fault, wraps connection loss as
 * LostWCFRemoteException, or wraps busy-server and XML errors as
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
using ElementNotFoundException = JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException;
using DataModificationException = JALRINIX.Contracts.ERP.Exceptions.DataModificationException;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public partial class RetourenServiceCommandV3BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// This is null between a Close and the next InitServiceClient. Both command methods read
        /// it only under _lock.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        private readonly object _lock = new object();
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Set through StatusHolder. While it is null the connection check is skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set => _statusHolder = value;
        }

        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                // This runs inside the try, so any exception it throws that matches a handler
                // below is treated like a failed remote call.
                _statusHolder?.EnsureConnected();

                IRetourenServiceCommand remoteService;

                lock (_lock)
                {
                    // Copying the reference keeps the lock short, so a call that can last up to
                    // ten minutes does not hold up Close or other calls.
                    remoteService = _remoteService;
                }

                return remoteService.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> e)
            {
                // Detail is the exception object carried in the fault, so callers catch the
                // contract's ElementNotFoundException directly. The channel is not rebuilt here.
                throw e.Detail;
            }
            catch (FaultException<DataModificationException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
                // Typed faults derive from FaultException, and FaultException and
                // ServerTooBusyException derive from CommunicationException. The handlers must
                // therefore stay ordered from most to least specific.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // The exception is given an empty message and keeps the cause as its inner
                // exception.
                throw new ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The shared handler is called before the wrapper is thrown. If the handler
                    // throws, that exception replaces LostWCFRemoteException.
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                // WebException and TimeoutException are outside the CommunicationException
                // hierarchy, so they need their own handlers.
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
                // Like busy-server errors, XML errors do not call the lost-connection handler.
                throw new ErpDataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Sends a command with no return value. Failures are handled exactly as in
        /// CreateLieferantenRetoureOhneEntgelt.
        /// </summary>
        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId)
        {
            try
            {
                _statusHolder?.EnsureConnected();

                IRetourenServiceCommand remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                remoteService.SetRetourenPositionAsGutgeschrieben(retoureDtoPK, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> e)
            {
                // This is unwrapped the same way, so no Close and InitServiceClient run for a
                // typed fault.
                throw e.Detail;
            }
            catch (FaultException<DataModificationException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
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
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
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
        /// Uses the default path v3/IRetourenServiceCommand with both handler flags on.
        /// </summary>
        public RetourenServiceCommandV3BaseClient(string uri)
            : this(uri, true, true, "v3/IRetourenServiceCommand")
        {
        }

        /// <summary>
        /// Uses the same path, with handler flags chosen by the caller.
        /// </summary>
        public RetourenServiceCommandV3BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IRetourenServiceCommand")
        {
        }
    }
}
