/*
 * Sends three write commands to the remote IWareneingangsServiceCommand service over a WCF channel
 * that InitServiceClient builds once. Each command checks the optional status holder, copies the
 * current channel under _lock and calls it outside the lock. Declared faults carrying
 * ElementNotFoundException, DataModificationException or ElementLockedException are unwrapped and
 * thrown as those exceptions, and the channel is kept. Every other caught failure runs Close and
 * then InitServiceClient, so the next call uses a new channel, before the error is rethrown or
 * wrapped. Dispose closes the channel.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v7;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using QUAVABEX.WCF.Serialization;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v7
{
    /// <summary>
    /// The public commands implement both the v7 and v6 contracts wherever those declare matching
    /// members.
    /// </summary>
    public class WareneingangsServiceCommandV7BaseClient : IWareneingangsServiceCommand,
        JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceCommand,
        IDisposable
    {
        /// <summary>
        /// Passes all three arguments through unchanged and returns nothing; returning normally
        /// means the remote call completed without a fault. The typed FaultException clauses must
        /// precede the untyped one, because FaultException&lt;T&gt; derives from FaultException.
        /// </summary>
        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, String erpUserId, String positionsNotiz)
        {
            try
            {
                // Skipped when no status holder was assigned.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceCommand remoteService;
                lock (_lock)
                {
                    // Copied under the lock so the long remote call does not hold it. A concurrent
                    // Close cannot null this local reference.
                    remoteService = _remoteService;
                }
                remoteService.CreateOrderForAktionen(createOrder, erpUserId, positionsNotiz);

            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                // Detail is the exception object carried in the declared fault, so the caller
                // receives the service's own ElementNotFoundException. No Close or rebuild happens
                // for these three typed cases.
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ElementLockedException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Close runs first so that InitServiceClient, which returns early while a channel
                // exists, actually builds a new one. The original fault is then passed on.
                this.Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException stbEx)
            {
                // A busy server surfaces as a configuration exception, with the original kept as
                // the inner exception.
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", stbEx);
            }
            catch (CommunicationException e)
            {
                // This clause sits after the fault and busy-server clauses because both derive
                // from CommunicationException. Any other exception of that family lands here.
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (WebException e)
            {
                // WebException is not a CommunicationException, so it needs its own clause.
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (TimeoutException e)
            {
                // Raised when a call exceeds the ten-minute OperationTimeout set on the channel.
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (XmlException xpEx)
            {
                // Malformed XML in the reply is reported the same way as a busy server.
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", xpEx);
            }
        }

        /// <summary>
        /// Follows the same flow as CreateOrderForAktionen but with two arguments. It catches the
        /// same three typed faults and rethrows their details.
        /// </summary>
        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, String erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceCommand remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                remoteService.CreateOrderForRueckstand(createOrder, erpUserId);

            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ElementLockedException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                this.Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException stbEx)
            {
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", stbEx);
            }
            catch (CommunicationException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (WebException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (TimeoutException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (XmlException xpEx)
            {
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", xpEx);
            }
        }

        /// <summary>
        /// Error handling is identical to the two create commands; only the remote operation and
        /// its arguments differ.
        /// </summary>
        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, String erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceCommand remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                remoteService.UpdateRueckstand(updateRueckstand, erpUserId);

            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ElementLockedException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                this.Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException stbEx)
            {
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", stbEx);
            }
            catch (CommunicationException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (WebException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (TimeoutException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (XmlException xpEx)
            {
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", xpEx);
            }
        }

        #region base client

        /// <summary>
        /// Serialises access to _remoteService between calls, Close and InitServiceClient.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the current channel proxy. It is null from Close until the next InitServiceClient.
        /// </summary>
        private IWareneingangsServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;

        public WareneingangsServiceCommandV7BaseClient(string uri)
            : this(uri, true, true, "v7/IWareneingangsServiceCommand")
        {
        }

        public WareneingangsServiceCommandV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IWareneingangsServiceCommand")
        {
        }

        /// <summary>
        /// The public constructors supply the v7 path, and derived classes may pass another. The
        /// channel is created here, so construction fails if the channel cannot be built.
        /// </summary>
        protected WareneingangsServiceCommandV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                if (_remoteService != null)
                {
                    return;
                }
                // The strings are concatenated as they are, so uri must already end with a
                // separator before the "v7/IWareneingangsServiceCommand" path.
                var endpoint = new EndpointAddress(_uri + _serviceAddress);

                var basicHttpBinding = new BasicHttpBinding();
                // 20971520 = 20 × 1024 × 1024 bytes, the largest reply accepted.
                basicHttpBinding.MaxReceivedMessageSize = 20971520L;


                var xmlReaderQuotas = new XmlDictionaryReaderQuotas();
                xmlReaderQuotas.MaxStringContentLength = 20971520;
                xmlReaderQuotas.MaxArrayLength = 20971520;
                xmlReaderQuotas.MaxBytesPerRead = 20971520;
                xmlReaderQuotas.MaxDepth = 20971520;
                xmlReaderQuotas.MaxNameTableCharCount = 20971520;
                // Assigns the quotas through reflection by property name, with every limit set to
                // the same 20971520 figure.
                basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, xmlReaderQuotas, null);

                var channel = new ChannelFactory<IWareneingangsServiceCommand>(basicHttpBinding, endpoint);
                foreach (var op in channel.Endpoint.Contract.Operations)
                {
                    // The behavior is added to each operation of the contract before the channel
                    // is created, so every command uses it.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The proxy is cast to IContextChannel to set a ten-minute limit for each call.
                _remoteService = channel.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);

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
                        // Faulted channels are aborted because a graceful Close would throw. If
                        // Close fails anyway, the catch aborts, and the field is nulled in every
                        // case.
                        if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((ICommunicationObject)_remoteService).Abort();
                        }
                        else
                        {
                            ((ICommunicationObject)_remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((ICommunicationObject)_remoteService).Abort();
                    }
                    _remoteService = null;
                }
            }
        }


        /// <summary>
        /// Write-only. Setting it to null turns the pre-call check off.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        private IStatusHolder _statusHolder = null;

        #region IDisposable Members

        /// <summary>
        /// Leaves the channel null with no rebuild, so later commands on this instance throw
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
        #endregion

        #endregion
    }
}
