/*
 * Wraps a WCF channel to the v6 returns query service. It exposes GetRetourenModifiedSince and
 * declares the v2 to v5 query interfaces as well. The constructors build the channel, the
 * operation copies the shared reference under _lock, and failures close and rebuild the channel
 * before an exception is thrown. No fault type is unwrapped here, so every fault resets the
 * channel and is rethrown.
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
    public class RetourenServiceQueryV6BaseClient : IRetourenServiceQuery, JALRINIX.Contracts.ERP.Service.v5.IRetourenServiceQuery, JALRINIX.Contracts.ERP.Service.v4.IRetourenServiceQuery, JALRINIX.Contracts.ERP.Service.v3.IRetourenServiceQuery, JALRINIX.Contracts.ERP.Service.v2.IRetourenServiceQuery, IDisposable
    {
        /// <summary>
        /// Shared channel, assigned only by InitServiceClient and Close under _lock; null between a
        /// Close and the next InitServiceClient.
        /// </summary>
        private IRetourenServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Decides whether the connection-loss clauses call
        /// ServiceClientConfig.LostConnectionHandler before throwing.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder = null;
        /// <summary>
        /// Write-only; while null, the connection check before the call is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }
        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.RetoureDtoV2> GetRetourenModifiedSince (System.DateTime since)
        {
            try
            {
                // if ConnectionStatus is used, check that it is connected
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IRetourenServiceQuery service;
                lock (_lock)
                {
                    // Only the copy is locked, so the remote call, which may take up to ten
                    // minutes, runs without holding _lock.
                    service = _remoteService;
                }
                // The call goes through the v2 interface member, so the channel must implement
                // that interface. A failed cast throws InvalidCastException, which none of the
                // clauses below catch.
                return ((JALRINIX.Contracts.ERP.Service.v2.IRetourenServiceQuery)service).GetRetourenModifiedSince(since);
            }
            catch (FaultException ex)
            {
                // With no typed clauses, FaultException<T> of any detail type also lands here
                // because it derives from FaultException, and it resets the channel.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException must precede the CommunicationException clause it derives
                // from; C# rejects the reverse order.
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
                // WebException is not a CommunicationException, so it gets its own clause with the
                // same reset and handler call.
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
        private readonly object _lock = new object();
        /// <summary>
        /// Both handler flags on and the fixed v6 query path; the channel is created here, so its
        /// failures surface from the constructor.
        /// </summary>
        public RetourenServiceQueryV6BaseClient(string uri)
        {
            this._useClientCreationErrorHandler = true;
            this._useLostConnectionHandler = true;
            this._uri = uri;
            this._serviceAddress = "v6/IRetourenServiceQuery";
            this.InitServiceClient();
        }
        public RetourenServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = "v6/IRetourenServiceQuery";
            this.InitServiceClient();
        }
        /// <summary>
        /// Lets a derived class use another service path on the same base URI.
        /// </summary>
        protected RetourenServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }
        /// <summary>
        /// Returns without change when a channel already exists; only after Close clears the field
        /// does it build a new one.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // Plain concatenation with no separator, so the URI must end where the path
                    // begins.
                    var address = new EndpointAddress(_uri + _serviceAddress);
                    BasicHttpBinding binding = new BasicHttpBinding();
                    // 20 × 1024 × 1024 bytes, the same limit used for every reader quota on the
                    // next lines.
                    binding.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
                    // Reflection by property name, which calls the ReaderQuotas setter.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);
                    
                    var cf = new ChannelFactory<IRetourenServiceQuery>(binding, address);
                    foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
                    {
                        // Added to each operation before CreateChannel opens the factory.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    _remoteService = cf.CreateChannel();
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
                    // A faulted channel is aborted because Close would throw; a failing Close also
                    // falls back to Abort.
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
                    // Cleared in every case so the next InitServiceClient rebuilds.
                    _remoteService = null;
                }
            }
        }
        /// <summary>
        /// Closes the channel only; InitServiceClient can create a new one afterwards.
        /// </summary>
        public void Dispose()
        {
             this.Close();
        }
    }
}
