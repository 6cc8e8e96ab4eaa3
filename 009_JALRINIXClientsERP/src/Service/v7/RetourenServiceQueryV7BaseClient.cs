/*
 * Gives callers a plain method for the remote IRetourenServiceQuery operation over WCF. The
 * constructor builds one channel through InitServiceClient. Each call copies that channel under
 * _lock and invokes it. Every caught failure runs Close and then InitServiceClient, so the next
 * call starts on a fresh channel, and only then is the error rethrown or wrapped. An optional
 * status holder is checked before each call.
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
    /// The single public method implements every listed contract version that declares a matching
    /// member, so v2 to v7 callers all reach the same code.
    /// </summary>
    public class RetourenServiceQueryV7BaseClient : IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v5.IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v4.IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v3.IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v2.IRetourenServiceQuery,
        IDisposable
    {
        /// <summary>
        /// Returns the remote list unchanged. The catch order matters: FaultException and
        /// ServerTooBusyException derive from CommunicationException, so they must come before it
        /// or the compiler rejects the later clause.
        /// </summary>
        public List<RetoureDtoV2> GetRetourenModifiedSince(DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IRetourenServiceQuery remoteService;
                // Only the copy happens under the lock, so a call lasting up to the ten-minute
                // timeout does not block Close or InitServiceClient on other threads. The local
                // copy stays valid if another thread clears the field.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }
                return remoteService.GetRetourenModifiedSince(since);

            }
            catch (FaultException ex)
            {
                // Close must come first: it nulls _remoteService, and InitServiceClient returns
                // early while the field is non-null, which would keep the old channel.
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
                // The shared lost-connection handler runs only when it was enabled at
                // construction, and it runs before the exception is wrapped.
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

        private readonly object _lock = new object();
        private IRetourenServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;

        public RetourenServiceQueryV7BaseClient(string uri)
            : this(uri, true, true, "v7/IRetourenServiceQuery")
        {
        }

        public RetourenServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IRetourenServiceQuery")
        {
        }

        protected RetourenServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Returns at once while a channel exists, so only a prior Close triggers a rebuild.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    return;
                }
                // The two strings are simply concatenated, so uri needs its trailing separator: a
                // base ending in "/" is followed directly by "v7/IRetourenServiceQuery".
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
                basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, xmlReaderQuotas, null);

                var channel = new ChannelFactory<IRetourenServiceQuery>(basicHttpBinding, endpoint);
                foreach (var op in channel.Endpoint.Contract.Operations)
                {
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The proxy is also the channel, so it is cast to IContextChannel to give every
                // call a ten-minute timeout.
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
                        // A faulted channel is aborted because a graceful Close on it throws. Any
                        // other Close failure falls to the catch and is aborted too, and the field
                        // is cleared either way.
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


        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        private IStatusHolder _statusHolder = null;

        #region IDisposable Members

        /// <summary>
        /// Only closes the channel. Nothing rebuilds it, so a later call on this instance hits a
        /// null reference.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
        #endregion

        #endregion
    }
}
