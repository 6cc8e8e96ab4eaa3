/*
 * Wraps a WCF channel to the v6 returns command service, so callers run its three operations like
 * local calls and get client-side exceptions when something fails. The constructors build the
 * channel through InitServiceClient. Each operation copies the shared channel reference under
 * _lock and calls it. A communication, timeout, XML or untyped fault error closes the channel and
 * rebuilds it before an exception is thrown, so the next call runs on a fresh channel. Typed
 * ElementNotFound and DataModification faults are unwrapped and leave the channel in place. An
 * optional status holder is checked before each call.
 */
using JALRINIX.Contracts.ERP.Service.v6;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Clients.ERP.Service;

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using System.ServiceModel.Description;


namespace JALRINIX.Clients.ERP.Service.v6
{
    public class RetourenServiceCommandV6BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// Shared by all operations. Only InitServiceClient and Close assign it, both under _lock,
        /// and it is null from a Close until the next InitServiceClient.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, the three connection-loss clauses also invoke
        /// ServiceClientConfig.LostConnectionHandler before throwing; the one-argument constructor
        /// sets it to true.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder = null;
        /// <summary>
        /// Write-only hook; while it stays null, every operation skips the connection check and
        /// goes straight to the channel.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        /// <summary>
        /// Forwards to the remote operation and returns its result unchanged; the method's own work
        /// is the failure mapping and channel reset in the catch clauses.
        /// </summary>
        public JALRINIX.Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt (JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    // Runs before the channel is read, so an exception from it never reaches the
                    // remote service and passes through the same catch clauses as a failed call.
                    _statusHolder.EnsureConnected();
                }
                IRetourenServiceCommand service;
                lock (_lock)
                {
                    // Only the reference copy is locked. The call below runs outside the lock, so
                    // a slow request, which may take up to the 10-minute operation timeout, does
                    // not keep other threads out of Close or InitServiceClient.
                    service = _remoteService;
                }
                return service.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException> ex)
            {
                // Typed faults carry an exception that is thrown as is, and the channel is neither
                // closed nor rebuilt.
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Close must come first, because it sets the field to null and that is what lets
                // InitServiceClient build a new channel. In the reverse order InitServiceClient
                // would find the old channel and do nothing, and Close would then leave the field
                // null.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                this.Close();
                this.InitServiceClient();
                // ServerTooBusyException derives from CommunicationException, so this clause must
                // stay above the general one; C# rejects a catch clause already covered by an
                // earlier one. The typed and untyped FaultException clauses are ordered for the
                // same reason.
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                this.Close();
                this.InitServiceClient();
                // Only the connection-loss cases (communication failure, web failure, timeout)
                // call the configured handler, and only when the constructor's flag is true.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // WebException and TimeoutException are not CommunicationException subtypes, so
                // each needs its own clause repeating the reset, the handler call and the
                // LostWCFRemoteException.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                // An XmlException raised while reading a message is reported like the busy-server
                // case, as ErpDataServiceConfigurationException, after the channel reset.
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Same call pattern and failure mapping as CreateLieferantenRetoureOhneEntgelt, applied to
        /// the other returns operation on the same channel.
        /// </summary>
        public JALRINIX.Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateRueckrufRetoure (JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IRetourenServiceCommand service;
                lock (_lock)
                {
                    service = _remoteService;
                }
                return service.CreateRueckrufRetoure(retoureDto, erpUserId);
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Forwards all four arguments and returns nothing, so success only means the channel threw
        /// no exception; failures are mapped as in the other two operations.
        /// </summary>
        public void SetRetourenPositionAsGutgeschrieben (JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IRetourenServiceCommand service;
                lock (_lock)
                {
                    service = _remoteService;
                }
                service.SetRetourenPositionAsGutgeschrieben(retourenPositionDtoPk, erpUserId, belegnummer, wert);
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Guards every read and write of _remoteService, including the copies the operations take.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Turns both handler flags on and uses the fixed v6 command path. The channel is built
        /// immediately, so an exception from InitServiceClient propagates out of the constructor.
        /// </summary>
        public RetourenServiceCommandV6BaseClient(string uri)
        {
            this._useClientCreationErrorHandler = true;
            this._useLostConnectionHandler = true;
            this._uri = uri;
            this._serviceAddress = "v6/IRetourenServiceCommand";
            this.InitServiceClient();
        }
        public RetourenServiceCommandV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = "v6/IRetourenServiceCommand";
            this.InitServiceClient();
        }
        /// <summary>
        /// Lets a derived class target a different service path on the same base URI while reusing
        /// the channel setup.
        /// </summary>
        protected RetourenServiceCommandV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }
        /// <summary>
        /// Builds a channel only when none exists, so calling it while a channel is present does
        /// nothing; the catch clauses depend on Close having cleared the field first.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The base URI and service path are joined by plain concatenation with no
                    // separator added, so the URI must already end where the path begins.
                    var address = new EndpointAddress(_uri + _serviceAddress);
                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024, so messages up to 20 MiB are accepted; every
                    // reader quota below uses the same figure.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
                    // Assigns the quota object through reflection by property name, which calls
                    // the same setter as assigning binding.ReaderQuotas directly.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    
                    var cf = new ChannelFactory<IRetourenServiceCommand>(binding, address);
                    // The formatter behavior is attached to every contract operation before
                    // CreateChannel opens the factory, so all calls on the resulting channel use
                    // it.
                    foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The new proxy is also used as an IContextChannel, here for the ten-minute
                    // operation timeout (new TimeSpan(0, 10, 0)) and later in Close.
                    _remoteService = cf.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// Releases the current channel; when the field is already null it does nothing, so a
        /// second call has no further effect.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    // A faulted channel is aborted, since Close on it would throw. Otherwise a
                    // graceful Close is tried, and if that throws the channel is aborted instead,
                    // so the shutdown itself lets no exception out of this method.
                    try
                    {
                        // Shut down properly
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
                        // Unexpected state, abort channel
                        ((IContextChannel)_remoteService).Abort();
                    }
                    // Cleared after both a graceful close and an abort, which is what lets the
                    // next InitServiceClient build a new channel.
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Only closes the channel; the field then stays null until InitServiceClient runs again.
        /// </summary>
        public void Dispose()
        {
             this.Close();
        }
    }
}
