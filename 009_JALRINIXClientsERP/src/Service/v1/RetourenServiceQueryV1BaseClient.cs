/*
 * Presents the remote v1 returns query as a local IRetourenServiceQuery by forwarding
 * GetRetourenModifiedSince over a WCF channel built in the constructor. The call reads the channel
 * reference under _lock and invokes it unlocked. Any handled exception makes the client discard
 * the channel with Close and build a replacement with InitServiceClient, so the next call starts
 * on a fresh channel. The exception is then rethrown, either unchanged or wrapped in one of two
 * client exception types. Close is also the whole of Dispose, after which no channel exists.
 */
namespace JALRINIX.Clients.ERP.Service.v1
{
    using System;
    using System.ServiceModel;
    using Exceptions;
    using System.Xml;
    using JALRINIX.Contracts.ERP.Service.v1;
    using JALRINIX.Contracts.ERP.Data;
    using System.Collections.Generic;
    using JALRINIX.Clients.ERP.Helper;

    public class RetourenServiceQueryV1BaseClient : JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery, System.IDisposable
    {
        /// <summary>
        /// Proxy shared by the query method, Close and InitServiceClient; every read and write of
        /// it happens under _lock.
        /// </summary>
        private JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery _remoteService;

        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Decides whether ServiceClientConfig.LostConnectionHandler sees communication, web and
        /// timeout failures; it is fixed at construction.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only hook for an injected holder; with none set, calls go straight to the channel.
        /// </summary>
        internal JALRINIX.Clients.ERP.Helper.IStatusHolder StatusHolder
        {            
            set
            {
                this._statusHolder = value;
            }
        }

        public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.RetoureDtoV1> GetRetourenModifiedSince(System.DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // An exception from this check of a type caught below also triggers the
                    // rebuild.
                    _statusHolder.EnsureConnected();
                }
                JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery localRemoteService;
                // Copying the reference under the lock means a concurrent rebuild cannot swap it
                // mid-read; the call itself holds no lock.
                lock (_lock)
                {
                    localRemoteService = this._remoteService;
                }
                // since is passed through unchanged and the list comes back as received. A null
                // reference here, which is only possible after Dispose, escapes every catch below.
                return localRemoteService.GetRetourenModifiedSince(since);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // This block sits above CommunicationException because FaultException derives from
                // it. The fault is rethrown unwrapped and is not reported.
                this.Close();
                this.InitServiceClient();
                throw ex;
            }
            catch (System.ServiceModel.ServerTooBusyException ex)
            {
                // ServerTooBusyException also derives from CommunicationException and is caught
                // first; it surfaces as ErpDataServiceConfigurationException.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Close nulls the field so that InitServiceClient, which builds only on null,
                // actually replaces the channel.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Reporting happens before wrapping, so the handler receives the original
                    // exception.
                    JALRINIX.Clients.ERP.Services.ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // Needs its own block because WebException is outside the CommunicationException
                // hierarchy.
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
                // Thrown once a call exceeds the ten-minute OperationTimeout.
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
                // A reply that cannot be read as XML is reported as a configuration problem, and
                // the lost-connection handler is skipped.
                this.Close();
                this.InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Defaults both flags to true and uses the v1 returns-query path.
        /// </summary>
        public RetourenServiceQueryV1BaseClient(string uri)
            :this(uri, true, true)
        {
        }

        public RetourenServiceQueryV1BaseClient(string uri, System.Boolean useClientCreationErrorHandler, System.Boolean useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,"v1/IRetourenServiceQuery")
        {
        }




        readonly object _lock = new object();

        /// <summary>
        /// A subclass can pass its own serviceAddress here; the channel is ready before the
        /// constructor returns.
        /// </summary>
        protected RetourenServiceQueryV1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                // Skips building while a channel is present, so calling this twice in a row builds
                // once.
                if (this._remoteService == null)
                {
                    // _uri and the path are joined without a separator, so a _uri without a
                    // trailing slash runs straight into "v1".
                    System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(this._uri + this._serviceAddress);

                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    // Caps incoming messages at 20971520 bytes; a larger list fails in WCF.
                    binding.MaxReceivedMessageSize = 20971520;

                    System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Reflection assigns the quota object through the ReaderQuotas property
                    // setter.
                    binding.GetType().GetProperty ("ReaderQuotas").SetValue (binding, readerQuotas, null);

                    System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery> _RetourenServiceQueryV1BaseClient__channelFactory = new System.ServiceModel.ChannelFactory<JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery>(binding, address);
                    foreach(System.ServiceModel.Description.OperationDescription operationDescription in _RetourenServiceQueryV1BaseClient__channelFactory.Endpoint.Contract.Operations){
                        // Each contract operation gets the Hyperion formatter behavior, and this
                        // must happen before CreateChannel opens the factory.
                        operationDescription.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }

                    // The factory stays local; the channel is the only thing kept, and the next
                    // statement gives it a ten-minute OperationTimeout.
                    this._remoteService = _RetourenServiceQueryV1BaseClient__channelFactory.CreateChannel();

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
                        // Abort is used for a faulted channel because a graceful Close would
                        // throw; any exception from a graceful Close also ends in Abort.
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
                    // With the field null, repeated Close calls are no-ops and the next
                    // InitServiceClient rebuilds.
                    this._remoteService = null;
                }
            }
        }

		#region IDisposable implementation

		/// <summary>
		/// Disposing only closes the channel; later calls are not rebuilt automatically.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}

		#endregion
	}
}
