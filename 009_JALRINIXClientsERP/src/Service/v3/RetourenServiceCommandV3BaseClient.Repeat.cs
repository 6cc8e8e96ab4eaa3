/*
 * Forwards the two IRetourenServiceCommand operations of the v3 contract to a WCF channel over
 * basic HTTP that the object builds in its constructor and owns. Each call optionally runs
 * EnsureConnected, copies the channel reference under the lock and invokes it outside the lock.
 * Typed faults carrying ElementNotFoundException or DataModificationException are unwrapped and
 * their detail thrown, with the channel left as is. Every other listed failure triggers Close
 * followed by InitServiceClient before the error is rethrown or wrapped. That order matters
 * because InitServiceClient builds only when the field is null.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public class RetourenServiceCommandV3BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// One lock for all access to the channel field. It is never held across a remote call.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Current proxy. It is set by InitServiceClient, cleared by Close and otherwise only read.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Read and written by property injection. Null disables the pre-call check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            get { return _statusHolder; }
            set{ _statusHolder = value; }
        }

        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Inside the try, so its exceptions are mapped like those of the remote call.
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceCommand realService;
                // Copying the reference under the lock lets the long remote call run without
                // holding it.
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // Returns the DTO produced by the service.
                return realService.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                // The detail is an exception type and is thrown directly. A typed fault does not
                // close or rebuild the channel.
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                // The same applies to a DataModificationException fault.
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Reached only by faults not matched above, which is why the typed clauses come
                // first. The channel is rebuilt and the fault passed on unchanged.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                // ServerTooBusyException is a CommunicationException, so this clause must precede
                // the general one. It yields ErpDataServiceConfigurationException.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The lost-connection handler runs only when it was enabled at construction.
                    // LostWCFRemoteException is thrown either way.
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
                // WebException is not a CommunicationException and needs this separate clause.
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
                // A timeout, at the latest after the ten-minute operation timeout, is treated as a
                // lost connection.
                throw new LostWCFRemoteException(string.Empty, ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // Unparsable XML counts as a configuration error, and no handler is notified.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // The check is repeated on every call.
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceCommand realService;
                lock (_lock)
                {
                    realService = _remoteService;
                }

                // No value is returned. Failures surface only as exceptions mapped by the clauses
                // below.
                realService.SetRetourenPositionAsGutgeschrieben(retoureDtoPK, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                // The server's ElementNotFoundException reaches the caller unwrapped.
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();
                // The channel is renewed before the rethrow, so the object stays usable.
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
                // The original exception is kept as the inner exception.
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
                // Wrapped as a configuration error, like a busy server.
                throw new ErpDataServiceConfigurationException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Defaults: both handlers on and the v3 command path.
        /// </summary>
        public RetourenServiceCommandV3BaseClient(string uri) : this(uri, true, true, "v3/IRetourenServiceCommand")
        {
        }

        public RetourenServiceCommandV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IRetourenServiceCommand")
        {
        }

        /// <summary>
        /// Protected, to let a derived class choose a different path. The channel is built before
        /// the constructor returns.
        /// </summary>
        protected RetourenServiceCommandV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // No separator is inserted, so uri must end with "/".
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 bytes = 20 × 1024 × 1024, i.e. a 20 MiB reply limit.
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
                    // Assigned through reflection by property name. This line throws if
                    // GetProperty finds nothing.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IRetourenServiceCommand>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // The behavior is attached to each operation before CreateChannel opens
                        // the factory.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // The new proxy then gets a ten-minute OperationTimeout: TimeSpan(0, 10, 0) is
                    // 0 h, 10 min, 0 s.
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
                        // A faulted channel is aborted, since Close on it throws. Otherwise Close
                        // is tried, with Abort as the fallback on any error.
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

                    // Clearing makes Close repeatable and enables the next InitServiceClient.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Same effect as Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
