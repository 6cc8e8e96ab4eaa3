/*
 * Wraps the v9 Wareneingangs query and command contracts in client classes that forward each call
 * to a WCF channel built over BasicHttpBinding. Each class keeps one channel in a lock-guarded
 * field. InitServiceClient creates the channel only when the field is null, and Close shuts it
 * down and clears the field. Untyped faults and transport failures run Close, then
 * InitServiceClient, so the next call gets a fresh channel. Before each call an optional status
 * holder runs EnsureConnected, and transport failures are rethrown as LostWCFRemoteException or
 * ErpDataServiceConfigurationException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v9;
using QuavabexServDat = JALRINIX.Contracts.ERP.Data;
using QuavabexWcf = QUAVABEX.WCF;

namespace JALRINIX.Clients.ERP.Service.v9
{
    using IWareneingangsServiceQueryV8 = JALRINIX.Contracts.ERP.Service.v8.IWareneingangsServiceQuery;
    using IWareneingangsServiceCommandV8 = JALRINIX.Contracts.ERP.Service.v8.IWareneingangsServiceCommand;
    using WareneingangDtoV3 = JALRINIX.Contracts.ERP.Data.WareneingangDtoV3;
    using ArtikelKeyDtoV1 = JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1;
    using BestellInfoDtoV1 = JALRINIX.Contracts.ERP.Data.BestellInfoDtoV1;
    using RueckstandEntryDtoV1 = JALRINIX.Contracts.ERP.Data.RueckstandEntryDtoV1;
    /// <summary>
    /// Query client: each of its four methods follows one pattern. It runs the status check,
    /// snapshots the channel, calls the same-named remote operation and returns its result
    /// unchanged. Failures are mapped identically in all four methods.
    /// </summary>
    public class WareneingangsServiceQueryV9BaseClient : IDisposable, IWareneingangsServiceQuery
    {
        /// <summary>
        /// Guards _remoteService. It is held only while reading, creating or closing the channel,
        /// never during the remote call itself, so a slow call does not block another thread's
        /// reset.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Null after Close or Dispose until InitServiceClient runs again.
        /// </summary>
        private IWareneingangsServiceQuery _remoteService;
        /// <summary>
        /// Relative contract path, appended to _uri to form the endpoint address.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, lost-connection failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapping exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Set-only; Unity fills it through the InjectionProperty in DataServiceClients. If it is
        /// left null, the EnsureConnected step is skipped and the call goes straight to the
        /// channel.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        private IStatusHolder _statusHolder;

        public List<WareneingangDtoV3> GetWareneingaengeModifiedSince(DateTime since)
        {
            try
            {
                // Runs before the channel snapshot, so whatever EnsureConnected does has finished
                // before the remote call starts.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remoteService;
                // The copy is taken under the lock so that the remote call runs unlocked and other
                // threads can still close or rebuild the channel meanwhile.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return (remoteService.GetWareneingaengeModifiedSince(since));
            }
            catch (FaultException fex)
            {
                // Close clears the field, and only that makes the following InitServiceClient
                // build a new channel. InitServiceClient on its own would keep the old one. The
                // original fault then goes to the caller.
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                // ServerTooBusyException derives from CommunicationException, and so does
                // FaultException. Both catches must stay above the CommunicationException one, or
                // the compiler rejects them as unreachable. This case is reported as a
                // configuration problem and does not call the lost-connection handler.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                // The handler is notified after the fresh channel already exists, and the caller
                // still receives the wrapped exception afterwards.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                // WebException is not a CommunicationException, so it gets its own branch but is
                // treated exactly like a lost connection.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Invoke is the same call as the direct delegate form used in the other
                    // branches. A TimeoutException here includes the ten-minute operation limit
                    // set in InitServiceClient.
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                // Unreadable XML in the exchange is reported as a configuration problem rather
                // than a lost connection, so the handler is not called.
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// Same wrapper as GetWareneingaengeModifiedSince. The given DTO is sent to the server as
        /// it is, and the server's result is returned unchanged.
        /// </summary>
        public WareneingangDtoV3 FindOneByKey(WareneingangDtoV3 wareneingang)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return (remoteService.FindOneByKey(wareneingang));
            }
            catch (FaultException fex)
            {
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// Takes no arguments; otherwise identical in status check, snapshot and failure mapping.
        /// </summary>
        public List<WareneingangDtoV3> GetRueckstaende()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return (remoteService.GetRueckstaende());
            }
            catch (FaultException fex)
            {
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// The article list and both dates pass through unchanged, with no checks on the client
        /// side.
        /// </summary>
        public List<BestellInfoDtoV1> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remoteService;
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return (remoteService.GetBestellInfo(artikel, startDatum, endDatum));
            }
            catch (FaultException fex)
            {
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// Default settings: both handler flags are on and the path is the v9 query path. No
        /// separator is added between uri and path, so uri must end in one. For example, a uri
        /// ending in "/erp/" gives ".../erp/v9/IWareneingangsServiceQuery".
        /// </summary>
        public WareneingangsServiceQueryV9BaseClient(string uri)
            : this(uri, true, true, "v9/IWareneingangsServiceQuery")
        {
        }
        public WareneingangsServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IWareneingangsServiceQuery")
        {
        }
        /// <summary>
        /// Only subclasses can choose a different contract path. The constructor already calls
        /// InitServiceClient, so a new instance holds a channel before its first call.
        /// </summary>
        protected WareneingangsServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            this._serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists, so repeated calls are harmless. A new channel
        /// appears only after Close has cleared the field.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if ((_remoteService == null))
                {
                    // The address is plain string concatenation of the base uri and the relative
                    // path.
                    var serviceAddress = new EndpointAddress(_uri + _serviceAddress);
                    var binding = new BasicHttpBinding();
                    // Responses up to this many bytes are accepted, and larger ones fail the call.
                    binding.MaxReceivedMessageSize = 20971520;
                    // Assigns ReaderQuotas through its reflected property setter. Every quota gets
                    // the same value as MaxReceivedMessageSize.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, new System.Xml.XmlDictionaryReaderQuotas
                            {
                                MaxStringContentLength = 20971520,
                                MaxArrayLength = 20971520,
                                MaxBytesPerRead = 20971520,
                                MaxDepth = 20971520,
                                MaxNameTableCharCount = 20971520
                            }, null);
                    // A new factory is made for each channel; it is not stored, only the channel
                    // it creates.
                    var factory = new ChannelFactory<IWareneingangsServiceQuery>(binding, serviceAddress);

                    // Each contract operation gets a HyperionFormatterOperationBehavior. This must
                    // happen before CreateChannel, which opens the factory and fixes its
                    // description.
                    foreach (var op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // The channel is also cast to IContextChannel to give every call a ten-minute
                    // limit. Past that limit the call fails with TimeoutException, which the
                    // methods handle in their lost-connection branch.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// In every case this leaves _remoteService null, even when closing the channel throws.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if ((_remoteService != null))
                {
                    try
                    {

                        // A faulted channel cannot be closed gracefully, so it is aborted. A
                        // graceful Close that throws falls back to Abort in the catch below.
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
                        ((IContextChannel)_remoteService).Abort();
                    }
                    // Clearing the field is what allows InitServiceClient to build a replacement
                    // afterwards.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel and clears the field. Nothing here recreates it, unlike the
        /// error paths.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        
    }
    /// <summary>
    /// Command client: its three methods return nothing and add typed-fault handling. Its public
    /// methods also implement the v8 command contract, imported under the alias
    /// IWareneingangsServiceCommandV8.
    /// </summary>
    public class WareneingangsServiceCommandV9BaseClient : IDisposable, IWareneingangsServiceCommand, IWareneingangsServiceCommandV8
    {
        private readonly object _lock = new object();

        private IWareneingangsServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;

        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Sends the backlog entries with user id and note; no return value, so success means the
        /// call completed without an exception.
        /// </summary>
        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, string erpUserId, string positionsNotiz)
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
                remoteService.CreateOrderForRueckstand(createOrder, erpUserId, positionsNotiz);
            }
            catch (FaultException<ElementNotFoundException> fex)
            {
                // A fault typed with ElementNotFoundException, DataModificationException or
                // ElementLockedException gives the caller the server's exception object itself.
                // The channel is not reset here, unlike in the untyped branch below. These catches
                // must come first because FaultException<T> derives from FaultException.
                throw fex.Detail;
            }
            catch (FaultException<DataModificationException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException<ElementLockedException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException fex)
            {
                // Any other fault: the channel is replaced and the fault is rethrown to the
                // caller.
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                // Same mapping as in the query client: too-busy is reported as configuration,
                // without calling the handler.
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                // The lost-connection branches match the query client: rebuild the channel,
                // optionally notify the handler, then throw LostWCFRemoteException.
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// Same pattern as CreateOrderForRueckstand, without a note argument.
        /// </summary>
        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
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
                // The list and user id pass through unchanged; the typed faults below surface as
                // the server's exceptions.
                remoteService.UpdateRueckstand(updateRueckstand, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException<DataModificationException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException<ElementLockedException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException fex)
            {
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }
        /// <summary>
        /// Takes BestellInfoDtoV1 entries, as returned by the query client's GetBestellInfo, and
        /// otherwise matches CreateOrderForRueckstand.
        /// </summary>
        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, string erpUserId, string positionsNotiz)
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
                // The remote call has no result; any failure goes through the catch chain below.
                remoteService.CreateOrderForAktionen(createOrder, erpUserId, positionsNotiz);
            }
            catch (FaultException<ElementNotFoundException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException<DataModificationException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException<ElementLockedException> fex)
            {
                throw fex.Detail;
            }
            catch (FaultException fex)
            {
                Close();
                InitServiceClient();
                throw fex;
            }
            catch (ServerTooBusyException stbex)
            {

                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", stbex);
            }
            catch (CommunicationException commex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(commex);
                }
                throw new LostWCFRemoteException("", commex);
            }
            catch (System.Net.WebException webex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webex);
                }
                throw new LostWCFRemoteException("", webex);
            }
            catch (TimeoutException tmex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tmex);
                }
                throw new LostWCFRemoteException("", tmex);
            }
            catch (XmlException xmlex)
            {
                Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException("", xmlex);
            }
        }

        /// <summary>
        /// Same defaults as the query client, with the command path.
        /// </summary>
        public WareneingangsServiceCommandV9BaseClient(string uri)
            : this(uri, true, true, "v9/IWareneingangsServiceCommand")
        {
        }

        public WareneingangsServiceCommandV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IWareneingangsServiceCommand")
        {
        }
        /// <summary>
        /// Sets the same fields as the query client's constructor and creates the channel right
        /// away.
        /// </summary>
        protected WareneingangsServiceCommandV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            this._serviceAddress = serviceAddress;
            InitServiceClient();
        }
        /// <summary>
        /// Same as the query client's InitServiceClient, but typed to the command contract.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if ((_remoteService == null))
                {
                    var serviceAddress = new EndpointAddress(_uri + _serviceAddress);
                    var binding = new BasicHttpBinding();
                    binding.MaxReceivedMessageSize = 20971520;
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, new System.Xml.XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    }, null);
                    // The channel implements only IWareneingangsServiceCommand. The v8 contract is
                    // implemented by this class, not by the channel.
                    var factory = new ChannelFactory<IWareneingangsServiceCommand>(binding, serviceAddress);

                    foreach (var op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // Also receives the ten-minute operation timeout through the IContextChannel
                    // cast.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// Mirrors the query client's Close: abort if faulted, otherwise close, abort on failure,
        /// then clear the field.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if ((_remoteService != null))
                {
                    try
                    {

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
                        ((IContextChannel)_remoteService).Abort();
                    }
                    // Clearing the field lets the next InitServiceClient build a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Closes the channel only; unlike the error paths, nothing here recreates it.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
