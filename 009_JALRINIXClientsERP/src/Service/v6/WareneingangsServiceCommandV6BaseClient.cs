/*
 * Wraps a WCF channel to the v6 goods-receipt command service and exposes its two backlog
 * operations as local calls with client-side exceptions. The constructors build the channel
 * through InitServiceClient, and each operation reads the shared reference under _lock before
 * calling it. Typed ElementNotFound, DataModification and ElementLocked faults are unwrapped and
 * keep the channel. Any other fault, communication, timeout or XML error closes and rebuilds the
 * channel before an exception is thrown, so later calls get a fresh channel.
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
    public class WareneingangsServiceCommandV6BaseClient : IWareneingangsServiceCommand, IDisposable
    {
        /// <summary>
        /// Shared by both operations; only InitServiceClient and Close assign it, under _lock, and
        /// it is null from a Close until the next InitServiceClient.
        /// </summary>
        private IWareneingangsServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, the communication, web and timeout clauses also invoke
        /// ServiceClientConfig.LostConnectionHandler; the one-argument constructor sets it to true.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder = null;
        /// <summary>
        /// Write-only; left null, both operations skip the connection check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        /// <summary>
        /// Sends the entry list and user id in one remote call and returns nothing, so a normal
        /// return only means the channel raised no exception.
        /// </summary>
        public void CreateOrderForRueckstand (System.Collections.Generic.IList<JALRINIX.Contracts.ERP.Data.RueckstandEntryDtoV1> createOrder, string erpUserId)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    // Runs before the channel is read, so an exception from it never reaches the
                    // service and goes through the catch clauses below.
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceCommand service;
                lock (_lock)
                {
                    // The lock covers only this copy; the remote call runs outside it, so a
                    // request lasting up to the ten-minute timeout does not hold other threads out
                    // of Close or InitServiceClient.
                    service = _remoteService;
                }
                service.CreateOrderForRueckstand(createOrder, erpUserId);
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException> ex)
            {
                // The three typed faults each carry an exception that is thrown directly, and the
                // channel is left as it is.
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementLockedException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Close has to precede InitServiceClient: Close nulls the field, and only a null
                // field makes InitServiceClient create a new channel. Swapped, the old channel
                // would survive the init and then be closed, leaving no channel.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException is a CommunicationException subtype, so its clause must
                // come first; the typed FaultException clauses precede the untyped one for the
                // same reason.
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                this.Close();
                this.InitServiceClient();
                // Only the connection-loss clauses call the handler, and only when the
                // constructor's flag allowed it.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(ex);
                }
                throw new LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // WebException and TimeoutException do not derive from CommunicationException and
                // need their own clauses.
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
                // XML read errors are reported as ErpDataServiceConfigurationException after the
                // reset.
                this.Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Same call pattern and failure mapping as CreateOrderForRueckstand, for the backlog
        /// update operation.
        /// </summary>
        public void UpdateRueckstand (System.Collections.Generic.IList<JALRINIX.Contracts.ERP.Data.RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceCommand service;
                lock (_lock)
                {
                    service = _remoteService;
                }
                service.UpdateRueckstand(updateRueckstand, erpUserId);
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementLockedException> ex)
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
        /// Guards every access to _remoteService.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Both handler flags on and the fixed v6 goods-receipt path; the channel is built here, so
        /// its exceptions leave the constructor.
        /// </summary>
        public WareneingangsServiceCommandV6BaseClient(string uri)
        {
            this._useClientCreationErrorHandler = true;
            this._useLostConnectionHandler = true;
            this._uri = uri;
            this._serviceAddress = "v6/IWareneingangsServiceCommand";
            this.InitServiceClient();
        }
        public WareneingangsServiceCommandV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = "v6/IWareneingangsServiceCommand";
            this.InitServiceClient();
        }
        /// <summary>
        /// Lets a derived class reach another service path on the same base URI.
        /// </summary>
        protected WareneingangsServiceCommandV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }
        /// <summary>
        /// Builds a channel only while the field is null, so a call with a channel already present
        /// changes nothing.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // URI and path are concatenated with no separator, so the URI must end where
                    // the path starts.
                    var address = new EndpointAddress(_uri + _serviceAddress);
                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024, so messages up to 20 MiB are accepted; all
                    // reader quotas use the same value.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
                    // Sets the quotas by looking up the ReaderQuotas property through reflection
                    // and calling its setter.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    
                    var cf = new ChannelFactory<IWareneingangsServiceCommand>(binding, address);
                    // Every contract operation gets the formatter behavior before CreateChannel
                    // opens the factory.
                    foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The proxy's operation timeout is then set through IContextChannel to ten
                    // minutes.
                    _remoteService = cf.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// Releases the channel; when the field is already null nothing happens.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    // A faulted channel is aborted, since Close would throw on it. A graceful
                    // Close that fails is followed by Abort, so the shutdown throws nothing out of
                    // this method.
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
                    // Cleared after a graceful close and after an abort alike, so the next
                    // InitServiceClient starts fresh.
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Only closes the channel; the field stays null until InitServiceClient runs again.
        /// </summary>
        public void Dispose()
        {
             this.Close();
        }
    }
}
