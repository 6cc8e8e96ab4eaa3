/*
 * Forwards the two IRetourenServiceCommand operations to a WCF channel over basic HTTP that this
 * object creates at construction and owns. Both operations follow one flow: an optional
 * EnsureConnected on the status holder, a locked copy of the channel reference, then the remote
 * call outside the lock. A fault carrying ElementNotFoundException or DataModificationException is
 * unwrapped and its detail thrown while the channel stays in place. Every other listed failure
 * closes the channel, builds a new one and then rethrows or wraps the error. Close must come
 * before InitServiceClient, since InitServiceClient acts only when the field is null.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v2;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v2
{
    public class RetourenServiceCommandV2BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// Single lock for the channel field. It is held for the copy, the rebuild and the
        /// teardown, but never during the remote call.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Current proxy. It is replaced as a whole by Close plus InitServiceClient and never
        /// modified in place.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional. When null, calls go straight to the channel without a connection check.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set{ _statusHolder = value; }
        }

        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                // Inside the try, so a failure in EnsureConnected is mapped by the same clauses
                // below.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceCommand realService;
                // The local copy keeps using the proxy it read, even if another thread swaps the
                // field after the lock is released.
                lock (_lock)
                {
                    realService = _remoteService;
                }

                return realService.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                // The fault detail is itself an exception and is thrown as is. The channel is
                // kept, since a typed service fault is an answer, not a broken connection.
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                // Same unwrapping for DataModificationException.
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Must follow the two typed clauses, which are more specific. Any other fault
                // rebuilds the channel and is rethrown unchanged.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // Caught ahead of CommunicationException, its base type, so a busy server is
                // reported as ErpDataServiceConfigurationException instead of as a lost
                // connection.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Notified only when useLostConnectionHandler was true at construction. The
                    // throw below happens in both cases.
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // WebException sits outside the CommunicationException hierarchy, hence its own
                // clause with the same handling.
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
                // TimeoutException is also handled like a lost connection. With the operation
                // timeout set below, a call waits up to ten minutes before this clause runs.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // Unreadable XML in the reply counts as a configuration error, and the
                // lost-connection handler is not told.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // The status check runs before each call, not once per object.
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceCommand realService;
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // No value is returned. Only an exception signals failure, and the same mapping as
                // for the other operation applies.
                realService.SetRetourenPositionAsGutgeschrieben(retoureDtoPK, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                // A missing element on the server comes back to the caller as
                // ElementNotFoundException itself.
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // The rebuild happens before the rethrow, so the caller can retry on this object
                // right away.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                // The wrapped exception carries the original CommunicationException as its inner
                // exception.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (WebException ex)
            {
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
                // Same configuration wrapping as for a busy server.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Defaults: both handlers enabled and the v2 command path.
        /// </summary>
        public RetourenServiceCommandV2BaseClient(string uri) : this(uri, true, true, "v2/IRetourenServiceCommand")
        {
        }

        public RetourenServiceCommandV2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v2/IRetourenServiceCommand")
        {
        }

        /// <summary>
        /// Protected so that a derived class can pick another service path. The channel is built
        /// before the constructor returns.
        /// </summary>
        protected RetourenServiceCommandV2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // The service path is appended to uri with nothing in between, so the base
                    // needs its trailing "/".
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 bytes is 20 × 1024 × 1024, i.e. 20 MiB per reply.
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
                    // Sets the quotas through reflection on the public property name. A missing
                    // property would make GetProperty return null and this call throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IRetourenServiceCommand>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // Added to every operation before CreateChannel opens the factory.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // OperationTimeout is set on the new proxy right after: TimeSpan(0, 10, 0) is
                    // ten minutes per call.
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
                        // Abort when faulted, since Close on a faulted channel throws. Otherwise
                        // Close, falling back to Abort if Close throws.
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

                    // Null marks "no channel", so Close can be repeated safely and
                    // InitServiceClient rebuilds next.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Releases the channel. Dispose and Close are interchangeable.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
