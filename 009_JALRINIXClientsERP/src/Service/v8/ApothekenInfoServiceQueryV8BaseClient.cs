/*
 * Builds a WCF channel over BasicHttpBinding to the endpoint formed by appending a contract path
 * to a base URI, and forwards GetGeneralInfo through it. The constructor creates the channel
 * through InitServiceClient. Each call copies the channel reference under _lock and runs the
 * remote operation outside the lock. On any of the caught failure types the call runs Close and
 * then InitServiceClient, so the next call gets a new channel, and only then rethrows or wraps the
 * error. Close and InitServiceClient share _lock and _remoteService, which stays null from a Close
 * until the next successful InitServiceClient.
 */
using System;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v8;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v8
{
    public class ApothekenInfoServiceQueryV8BaseClient
        : IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v7.IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery, IDisposable
    {

        /// <summary>
        /// Replaced as a whole rather than repaired, and every read or write of it in this class
        /// happens under _lock.
        /// </summary>
        private IApothekenInfoServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        /// <summary>
        /// When true, lost-connection failures also go to ServiceClientConfig.LostConnectionHandler
        /// before LostWCFRemoteException is thrown; fault, too-busy and XML failures never reach
        /// that handler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only; while it is null, calls skip the EnsureConnected pre-check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                this._statusHolder = value;
            }
        }

        
        /// <summary>
        /// This one method satisfies GetGeneralInfo for the v8, v7 and v6 interfaces that the class
        /// lists.
        /// </summary>
        public ApothekenInfoDtoV3 GetGeneralInfo()
        {
            try
            {
                // EnsureConnected runs inside the try, so if it throws one of the caught types it
                // gets the same channel reset and mapping as a failed remote call.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IApothekenInfoServiceQuery tmpService;
                // Only the reference read is locked, so a call lasting up to the 10-minute timeout
                // does not block Close or InitServiceClient on other threads; the call keeps using
                // this copy even if the field is replaced meanwhile.
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                return ((JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery)tmpService).GetGeneralInfo();
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException and ServerTooBusyException derive from CommunicationException, so
                // their catch blocks must stay above the general one (the compiler rejects the
                // reverse order); a fault is rethrown unchanged once the channel has been rebuilt.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                // Reported as a configuration problem, without the lost-connection handler.
                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                // WebException and TimeoutException are not CommunicationExceptions, so they need
                // their own blocks with the same lost-connection handling.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                // A reply that cannot be read as XML is reported as a configuration problem rather
                // than as a lost connection.
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }


        /// <summary>
        /// Uses the default v8 path and switches both handler flags on.
        /// </summary>
        public ApothekenInfoServiceQueryV8BaseClient(string uri)
            : this(uri, true, true, "v8/IApothekenInfoServiceQuery")
        {

        }

        public ApothekenInfoServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IApothekenInfoServiceQuery")
        {

        }

        private readonly object _lock = new object();
        /// <summary>
        /// The fields are set before InitServiceClient because it reads _uri and _serviceAddress;
        /// _lock already exists by then because field initializers run first. A failure while
        /// building the channel leaves the constructor.
        /// </summary>
        protected ApothekenInfoServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists, so a rebuild happens only after Close has cleared
        /// the field.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (this._lock)
            {
                if (this._remoteService == null)
                {
                    // No separator is inserted, so _uri must end in '/': a base "X/" gives
                    // "X/v8/IApothekenInfoServiceQuery".
                    var remoteAddress = new System.ServiceModel.EndpointAddress(this._uri + this._serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();
                    // 20971520 is 20 × 1,048,576 bytes; each reader quota below reuses the same
                    // number.
                    binding.MaxReceivedMessageSize = 20971520;

                    var readerQuota = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuota.MaxStringContentLength = 20971520;
                    readerQuota.MaxArrayLength = 20971520;
                    readerQuota.MaxBytesPerRead = 20971520;
                    readerQuota.MaxDepth = 20971520;
                    readerQuota.MaxNameTableCharCount = 20971520;
                    // Sets the quotas through reflection by property name; if GetProperty finds no
                    // such name it returns null, and the failure appears only at run time.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuota, null);
                    
                    var serviceFactory = new System.ServiceModel.ChannelFactory<IApothekenInfoServiceQuery>(binding, remoteAddress);

                    foreach (var op in serviceFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Each operation gets the behavior before CreateChannel opens the factory.
                    // Remote calls then time out after 10 minutes, which surfaces as
                    // TimeoutException and is handled as a lost connection.
                    this._remoteService = serviceFactory.CreateChannel();
                    ((System.ServiceModel.IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        internal void Close()
        {
            lock (this._lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted; if a
                        // graceful Close throws, the catch falls back to Abort.
                        if (((System.ServiceModel.IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted)
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                        }
                        else
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                    }

                    // Cleared in every path so that the next InitServiceClient builds a new
                    // channel.
                    this._remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only the channel is released; afterwards _remoteService is null until InitServiceClient
        /// runs again.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
