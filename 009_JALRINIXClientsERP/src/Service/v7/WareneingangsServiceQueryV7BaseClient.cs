/*
 * Exposes four read queries of the remote IWareneingangsServiceQuery service through a WCF channel
 * that the constructor builds once via InitServiceClient. Each query runs the optional
 * status-holder check, copies the current channel under _lock, calls it outside the lock and
 * returns its result unchanged. On any caught failure it runs Close and then InitServiceClient, so
 * the next query gets a new channel, and then rethrows or wraps the error. Dispose closes the
 * channel without rebuilding it.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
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
    /// One implementation of each query serves the v1 to v7 contracts wherever they declare a
    /// matching member.
    /// </summary>
    public class WareneingangsServiceQueryV7BaseClient : IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v5.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v4.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v3.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery,
        IDisposable
    {
        /// <summary>
        /// Forwards the article keys and the two dates without checking them here. Catch order
        /// follows inheritance: FaultException and ServerTooBusyException sit before
        /// CommunicationException, which would otherwise take them.
        /// </summary>
        public List<BestellInfoDtoV1> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            try
            {
                // EnsureConnected runs only when a status holder has been assigned.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IWareneingangsServiceQuery remoteService;
                // Holding the lock only for the copy keeps a call of up to ten minutes from
                // blocking Close or InitServiceClient on other threads. The local keeps the old
                // channel even if the field is cleared meanwhile.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return remoteService.GetBestellInfo(artikel, startDatum, endDatum);

            }
            catch (FaultException ex)
            {
                // Close nulls the field so that InitServiceClient, which returns early while a
                // channel exists, builds a new one. The fault then goes to the caller unwrapped.
                this.Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException stbEx)
            {
                this.Close();
                InitServiceClient();
                // Wrapped as a configuration exception, with the original kept as the inner
                // exception.
                throw new ErpDataServiceConfigurationException(@"", stbEx);
            }
            catch (CommunicationException e)
            {
                this.Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Runs the shared lost-connection handler only when it was enabled at
                    // construction. The wrapped exception is thrown after the handler returns.
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException(@"", e);
            }
            catch (WebException e)
            {
                // WebException is outside the CommunicationException family and needs its own
                // clause.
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
                // Reached when the ten-minute OperationTimeout elapses.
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
                // An XmlException while reading the reply is reported the same way as a busy
                // server.
                this.Close();
                InitServiceClient();
                throw new ErpDataServiceConfigurationException(@"", xpEx);
            }
        }

        /// <summary>
        /// Takes no arguments and returns the remote list as it is. Error handling matches
        /// GetBestellInfo.
        /// </summary>
        public List<WareneingangDtoV1> GetRueckstaende()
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
                return remoteService.GetRueckstaende();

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
        /// Same flow, with the single since value passed through to the remote query.
        /// </summary>
        public List<WareneingangDtoV1> GetWareneingaengeModifiedSince(DateTime since)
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
                return remoteService.GetWareneingaengeModifiedSince(since);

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
        /// Sends the given object as the lookup argument and returns whatever the remote side
        /// returns for it. The object is passed on without checks here.
        /// </summary>
        public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang)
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
                return remoteService.FindOneByKey(wareneingang);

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
        /// Serialises every read and write of _remoteService across threads.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the current proxy. It is null after Close until InitServiceClient runs again.
        /// </summary>
        private IWareneingangsServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;

        public WareneingangsServiceQueryV7BaseClient(string uri)
            : this(uri, true, true, "v7/IWareneingangsServiceQuery")
        {
        }

        public WareneingangsServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IWareneingangsServiceQuery")
        {
        }

        /// <summary>
        /// The public constructors pass the v7 path, while derived classes can give another one
        /// appended to uri. The channel is built before the constructor returns, so a failure there
        /// surfaces from construction.
        /// </summary>
        protected WareneingangsServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists, so only a prior Close makes it build a fresh one.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    return;
                }
                // The strings are simply concatenated, so uri must end with a separator for the
                // "v7/IWareneingangsServiceQuery" path to join correctly.
                var endpoint = new EndpointAddress(_uri + _serviceAddress);

                var basicHttpBinding = new BasicHttpBinding();
                // 20971520 is 20 × 1024 × 1024, so replies up to 20 MiB are accepted.
                basicHttpBinding.MaxReceivedMessageSize = 20971520L;


                var xmlReaderQuotas = new XmlDictionaryReaderQuotas();
                xmlReaderQuotas.MaxStringContentLength = 20971520;
                xmlReaderQuotas.MaxArrayLength = 20971520;
                xmlReaderQuotas.MaxBytesPerRead = 20971520;
                xmlReaderQuotas.MaxDepth = 20971520;
                xmlReaderQuotas.MaxNameTableCharCount = 20971520;
                // Sets the ReaderQuotas property through reflection by name, with every quota
                // given the same 20971520 value.
                basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, xmlReaderQuotas, null);

                var channel = new ChannelFactory<IWareneingangsServiceQuery>(basicHttpBinding, endpoint);
                foreach (var op in channel.Endpoint.Contract.Operations)
                {
                    // The behavior is added to every operation before CreateChannel, so all four
                    // queries use it.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The proxy is cast to IContextChannel to set a ten-minute OperationTimeout on
                // each call.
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
                        // A faulted channel is aborted because a graceful Close on it throws. A
                        // Close that fails for another reason is aborted in the catch, and the
                        // field is cleared afterwards in all cases.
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
        /// Write-only. Assigning null disables the pre-call check again.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        private IStatusHolder _statusHolder = null;

        #region IDisposable Members

        /// <summary>
        /// Only closes the channel, with no rebuild, so a later query on this instance finds a null
        /// channel.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
        #endregion

        #endregion
    }
}
