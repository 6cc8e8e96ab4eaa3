/*
 * Serves goods-receipt lookups from a remote v2 endpoint and implements both the v2 and v1
 * IWareneingangsServiceQuery contracts. Its public methods match both contracts, so one instance
 * can be handed out as either. GetWareneingaengeModifiedSince and FindOneByKey follow the same
 * pattern: an optional connection check, a channel read under _lock, a remote call outside the
 * lock, and, on a handled exception, Close followed by InitServiceClient before rethrowing. The
 * only channel is for the v2 contract, and it is built in the constructor and released by Dispose.
 */
namespace JALRINIX.Clients.ERP.Service.v2
{
    using System;
    using System.ServiceModel;
    using Exceptions;
    using System.Xml;
    using JALRINIX.Contracts.ERP.Service.v2;
    using JALRINIX.Contracts.ERP.Data;
    using System.Collections.Generic;
    using JALRINIX.Clients.ERP.Helper;

    /// <summary>
    /// Implicit public implementations cover the v1 interface as well, but every call still goes to
    /// the v2 endpoint; DataServiceClients registers only the v2 mapping.
    /// </summary>
    public class WareneingangsServiceQueryV2BaseClient : JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery, JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery, System.IDisposable
    {
        /// <summary>
        /// Shared by both query methods and by the rebuild pair; it is accessed only under _lock.
        /// </summary>
        private JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery _remoteService;

        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Governs whether both methods report communication, web and timeout failures to
        /// ServiceClientConfig.LostConnectionHandler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Injected by Unity in DataServiceClients; if it is null, both methods skip the connection
        /// check.
        /// </summary>
        internal JALRINIX.Clients.ERP.Helper.IStatusHolder StatusHolder
        {            
            set
            {
                this._statusHolder = value;
            }
        }

        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.WareneingangDtoV1> GetWareneingaengeModifiedSince(System.DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // Inside the try, so exceptions of the caught types thrown here also cause a
                    // rebuild.
                    _statusHolder.EnsureConnected();
                }
                JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery localRemoteService;
                // The reference is copied under the lock, and the remote call is made without
                // holding it, so the two methods can run concurrently.
                lock (_lock)
                {
                    localRemoteService = this._remoteService;
                }
                // since is forwarded unchanged and the list is returned as received; a null
                // channel after Dispose throws outside every catch.
                return localRemoteService.GetWareneingaengeModifiedSince(since);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Must precede the CommunicationException block because FaultException derives
                // from it; rethrown unwrapped and not reported.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                // ServerTooBusyException is another CommunicationException subtype and is wrapped
                // as a configuration exception.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Close clears the field, which is what lets InitServiceClient build a
                // replacement.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // WebException is not a CommunicationException and therefore gets its own block.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.TimeoutException ex)
            {
                // A call longer than the ten-minute OperationTimeout ends here.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                // A reply that cannot be read as XML counts as a configuration problem, without
                // the handler.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Sends the given DTO to the remote FindOneByKey and returns its reply, with the same
        /// error handling as the method above.
        /// </summary>
        public JALRINIX.Contracts.ERP.Data.WareneingangDtoV1 FindOneByKey(JALRINIX.Contracts.ERP.Data.WareneingangDtoV1 wareneingang)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // Both methods read the same field, so a rebuild triggered by one method also
                // changes the channel the other method uses.
                JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery localRemoteService;
                lock (_lock)
                {
                    localRemoteService = this._remoteService;
                }
                // The argument is passed through unchanged, and the reply DTO is returned
                // unchanged.
                return localRemoteService.FindOneByKey(wareneingang);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A fault rebuilds the channel for both methods, because they share it, and is
                // rethrown without wrapping.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                // Wrapped as ErpDataServiceConfigurationException, as in
                // GetWareneingaengeModifiedSince.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Close before InitServiceClient, because the rebuild happens only on a null
                // field.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The handler sees the original exception, and only when the flag is set.
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // Treated like a CommunicationException, but caught separately because it is a
                // different type.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.TimeoutException ex)
            {
                // The ten-minute OperationTimeout applies per call, not across both methods.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                // An XML read failure skips the handler and is wrapped as a configuration
                // exception.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Both flags default to true, and the path is "v2/IWareneingangsServiceQuery".
        /// </summary>
        public WareneingangsServiceQueryV2BaseClient(string uri)
            :this(uri, true, true)
        {
        }

        public WareneingangsServiceQueryV2BaseClient(string uri, System.Boolean useClientCreationErrorHandler, System.Boolean useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,"v2/IWareneingangsServiceQuery")
        {
        }




        readonly object _lock = new object();

        /// <summary>
        /// A subclass may supply another path; the channel is built before this returns.
        /// </summary>
        protected WareneingangsServiceQueryV2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;

            this.InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Builds only when the field is null, so repeated calls keep the existing channel.
                if (this._remoteService == null)
                {
                    // _uri "base/" gives "base/v2/IWareneingangsServiceQuery"; _uri needs its
                    // trailing slash.
                    System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(this._uri + this._serviceAddress);

                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    // WCF rejects replies above 20971520 bytes.
                    binding.MaxReceivedMessageSize = 20971520;

                    System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // The quota object goes in through the ReaderQuotas setter, located by
                    // reflection.
                    binding.GetType().GetProperty ("ReaderQuotas").SetValue (binding, readerQuotas, null);

                    System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery> _WareneingangsServiceQueryV2BaseClient__channelFactory = new System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery>(binding, address);
                    foreach(System.ServiceModel.Description.OperationDescription operationDescription in _WareneingangsServiceQueryV2BaseClient__channelFactory.Endpoint.Contract.Operations){
                        // The behavior is added to every operation of the v2 contract before
                        // CreateChannel fixes the description.
                        operationDescription.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }

                    // Only the channel is stored; the next statement sets its OperationTimeout to
                    // ten minutes.
                    this._remoteService = _WareneingangsServiceQueryV2BaseClient__channelFactory.CreateChannel();

                    ((System.ServiceModel.IContextChannel)(this._remoteService)).OperationTimeout = new System.TimeSpan(0,10,0);
                }
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        // Abort for a faulted channel, graceful Close otherwise; if Close throws,
                        // the catch aborts.
                        if (((System.ServiceModel.IContextChannel)(this._remoteService)).State == System.ServiceModel.CommunicationState.Faulted)
                        {
                            ((System.ServiceModel.IContextChannel)(this._remoteService)).Abort();
                        }
                        else
                        {
                            ((System.ServiceModel.IContextChannel)(this._remoteService)).Close();
                        }
                    }
                    catch (System.Exception)
                    {
                        ((System.ServiceModel.IContextChannel)(this._remoteService)).Abort();
                    }
                    // Nulling the field lets either method's handler rebuild, and makes a repeated
                    // Close harmless.
                    this._remoteService = null;
                }
            }
        }

		#region IDisposable implementation

		public void Dispose()
		{
			// Releases the shared channel for both methods at once.
			this.Close();
		}

		#endregion
	}
}
