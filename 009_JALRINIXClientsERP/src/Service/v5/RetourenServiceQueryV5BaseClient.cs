/*
 * Wraps a WCF channel to the v5 returns query endpoint behind the same IRetourenServiceQuery
 * interface, so callers never touch the channel. The constructor builds the channel through
 * InitServiceClient. Each call first asks the optional status holder to ensure a connection, then
 * reads the current channel under a lock and forwards the call. On each handled failure the
 * channel is closed and rebuilt before the exception is rethrown or wrapped, so the next call
 * starts on a fresh channel. Lost connections can also be reported to a shared handler, and
 * Dispose closes the channel.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v5;
using JALRINIX.Clients.ERP.Exceptions;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using QUAVABEX.WCF.Serialization;

// ReSharper disable PartialTypeWithSinglePart 
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantUsingDirective

namespace JALRINIX.Clients.ERP.Service.v5
{
    public class RetourenServiceQueryV5BaseClient : IRetourenServiceQuery, IDisposable
    {
        /// <summary>
        /// Current channel proxy. It is null after Close until InitServiceClient runs again, and
        /// every read or replacement happens under _lock.
        /// </summary>
        private IRetourenServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Guards _remoteService so that Close, InitServiceClient and the calls never see a
        /// half-swapped field.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Write-only. It is set through the container registration in DataServiceClients; when it
        /// is left null, calls skip EnsureConnected.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        
        private IStatusHolder _statusHolder;

        public List<RetoureDtoV2> GetRetourenModifiedSince (DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IRetourenServiceQuery remote;
                // Takes a snapshot under the lock, so a concurrent Close cannot swap the field
                // mid-read. The remote call itself runs outside the lock, so calls are not
                // serialized.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.GetRetourenModifiedSince(since);
            }
            catch (FaultException e)
            {
                // Catch order matters: FaultException and ServerTooBusyException both derive from
                // CommunicationException, so they must come first to get their own handling. A
                // fault is passed on unchanged, but only after the channel has been renewed.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // A busy server is reported as a configuration error with an empty message, and
                // the original is kept as the inner exception.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Runs only when the constructor flag enabled it, and before the wrapped
                    // exception is thrown.
                    ServiceClientConfig.LostConnectionHandler.Invoke(e);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", e);
            }
            catch (System.Net.WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(e);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", e);
            }
            catch (TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(e);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                 // Malformed XML, or XML over the reader quotas, in the reply is treated like a
                 // configuration error.
                 Close();
                InitServiceClient();
                 throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            
        }
        
        /// <summary>
        /// Entry point used by the container: both handler flags are on and the fixed v5 service
        /// path is used.
        /// </summary>
        public RetourenServiceQueryV5BaseClient(string uri) : this(uri, true, true, "v5/IRetourenServiceQuery")
        {}

        public RetourenServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IRetourenServiceQuery")
        {}

		/// <summary>
		/// Protected so a subclass can supply another service path. The channel is built at once,
		/// so a malformed address throws during construction.
		/// </summary>
		protected RetourenServiceQueryV5BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
            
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
                // Returns early when a channel exists, so calling this after each failure never
                // replaces a working channel.
                if (_remoteService != null)
                {
                    return;
                }
                // The path is appended as plain text, so the base uri needs a trailing slash: a
                // base ending in "/" plus "v5/IRetourenServiceQuery" gives
                // ".../v5/IRetourenServiceQuery".
                var endpoint = new EndpointAddress(_uri + _serviceAddress);
                // 20971520 bytes is 20 × 1024 × 1024. The same value caps every reader quota
                // below.
                var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };//20 MB
                var quotas = new System.Xml.XmlDictionaryReaderQuotas();
                quotas.MaxStringContentLength = 20971520;
                quotas.MaxArrayLength = 20971520;
                quotas.MaxBytesPerRead = 20971520;
                quotas.MaxDepth = 20971520;
                quotas.MaxNameTableCharCount = 20971520;
                // Assigns the quotas through reflection on the ReaderQuotas property instead of a
                // direct property assignment.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
                var factory = new ChannelFactory<IRetourenServiceQuery>(binding, endpoint);

                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    // Operation behaviors must be in place before the factory opens, and
                    // CreateChannel opens it. The formatter is therefore attached to every
                    // operation first.
                    operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }


                // A single call may run up to ten minutes before WCF raises a TimeoutException.
                _remoteService = factory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = TimeSpan.FromMinutes(10);
            }
        }
        
        internal void Close()
        {
            lock (_lock)
            {
                // With no channel there is nothing to release, so a second Close in a row does
                // nothing.
                if (_remoteService == null)
                {
                    return;
                }
                try
                {
                    // Wenn die Verbindung noch in einem fehlerfreien Zustand ist, einfach schließen.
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
                    // Der Kanal ist in einem Fehlerzustand, als Fallback das Abort.
                    ((IContextChannel)_remoteService).Abort();
                }
                //das aktuelle proxy-objekt freigeben 
                _remoteService = null;
            }
        }

        #region IDisposable
        /// <summary>
        /// Same as Close. Afterwards the client has no channel until InitServiceClient runs again.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
