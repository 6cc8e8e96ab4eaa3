/*
 * Exposes the v5 goods-receipt queries (backorders, receipts changed since a time, lookup by key)
 * through a WCF channel that can be renewed. Each query ensures the connection through the
 * optional status holder, takes the channel under the lock and returns the service result
 * unchanged. On each handled failure the channel is closed and rebuilt before the error leaves the
 * method. Transport problems become LostWCFRemoteException, while busy servers and XML errors
 * become ErpDataServiceConfigurationException. Unlike the command client, faults are not
 * unwrapped: every FaultException renews the channel and is passed on.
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
    public class WareneingangsServiceQueryV5BaseClient : IWareneingangsServiceQuery, IDisposable
    {
        /// <summary>
        /// Channel proxy shared by all three queries. It is swapped only under _lock.
        /// </summary>
        private IWareneingangsServiceQuery _remoteService;
        private readonly string _serviceAddress;
        /// <summary>
        /// Base uri prefixed to _serviceAddress when each channel is built.
        /// </summary>
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Decides whether lost-connection failures are also reported to
        /// ServiceClientConfig.LostConnectionHandler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Lock object for _remoteService. The remote calls themselves run outside it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Assigned through container property injection. A null value simply skips the connection
        /// check.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Returns all backorder receipts as delivered by the service. The list is passed through
        /// without any copy or filtering here.
        /// </summary>
        public List<WareneingangDtoV1> GetRueckstaende ()
        {
            try
            {
                // The connection check sits inside the try, so its exceptions of the caught types
                // also renew the channel.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remote;
                // Reads the proxy under the lock, so a concurrent Close cannot null it halfway
                // through the read.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.GetRueckstaende();
            }
            catch (FaultException e)
            {
                // Faults are caught before CommunicationException, which they derive from. The
                // channel is renewed and the fault itself is rethrown.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                // Must precede the CommunicationException catch, since ServerTooBusyException
                // derives from it.
                Close();
                InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                // Renews the channel, optionally notifies the shared handler, and then wraps the
                // error as LostWCFRemoteException with an empty message.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler.Invoke(e);
                }
                throw new JALRINIX.Clients.ERP.Exceptions.LostWCFRemoteException("", e);
            }
            catch (System.Net.WebException e)
            {
                // A WebException is not a CommunicationException, so it needs its own catch with
                // the same handling.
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
                // TimeoutException is also separate from CommunicationException and ends up as
                // LostWCFRemoteException as well.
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
                 // Unreadable XML in the reply, including reply content over the reader quotas, is
                 // reported as a configuration error.
                 Close();
                InitServiceClient();
                 throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            
        }
        /// <summary>
        /// Returns receipts that the service reports as changed since the given time. The DateTime,
        /// including its Kind, is sent as given.
        /// </summary>
        public List<WareneingangDtoV1> GetWareneingaengeModifiedSince (DateTime since)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                // The result goes to the caller as deserialized, with no further handling.
                return remote.GetWareneingaengeModifiedSince(since);
            }
            catch (FaultException e)
            {
                // Same recovery as in GetRueckstaende: close, rebuild, then rethrow the fault.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                // Notification happens before the throw, so the handler sees the original
                // exception, not the wrapper.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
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
                 Close();
                InitServiceClient();
                 throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            
        }
        /// <summary>
        /// Sends a receipt as a key sample and returns the matching receipt from the service. What
        /// counts as the key is decided by the service, not here.
        /// </summary>
        public WareneingangDtoV1 FindOneByKey (WareneingangDtoV1 wareneingang)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceQuery remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                // Both the argument and the result pass through this client unchanged.
                return remote.FindOneByKey(wareneingang);
            }
            catch (FaultException e)
            {
                // This query has no typed fault handling, so a fault from a failed lookup also
                // renews the channel.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                // Any communication failure other than a fault or a busy server lands here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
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
                 Close();
                InitServiceClient();
                 throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            
        }
        
        /// <summary>
        /// Parameterless path variant used by the container, with both handler flags on.
        /// </summary>
        public WareneingangsServiceQueryV5BaseClient(string uri) : this(uri, true, true, "v5/IWareneingangsServiceQuery")
        {}

        public WareneingangsServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IWareneingangsServiceQuery")
        {}

		/// <summary>
		/// Stores the settings and connects at once. InitServiceClient reads _uri and
		/// _serviceAddress, so they are set first.
		/// </summary>
		protected WareneingangsServiceQueryV5BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
            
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
                // Keeps an existing channel, so only a preceding Close leads to a rebuild.
                if (_remoteService != null)
                {
                    return;
                }
                // For example, a base ending in "/" gives ".../v5/IWareneingangsServiceQuery".
                // Without that slash the path runs into the last segment of the base.
                var endpoint = new EndpointAddress(_uri + _serviceAddress);
                // The 20 MB limit (20971520 bytes) bounds a whole reply, and the quotas bound
                // string, array, read size, depth and name table to the same figure.
                var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };//20 MB
                var quotas = new System.Xml.XmlDictionaryReaderQuotas();
                quotas.MaxStringContentLength = 20971520;
                quotas.MaxArrayLength = 20971520;
                quotas.MaxBytesPerRead = 20971520;
                quotas.MaxDepth = 20971520;
                quotas.MaxNameTableCharCount = 20971520;
                // Replaces the binding's ReaderQuotas by reflection so that all five limits apply
                // together.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
                var factory = new ChannelFactory<IWareneingangsServiceQuery>(binding, endpoint);

                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    // Attached to each operation before the factory opens. Behaviors added after
                    // opening would have no effect.
                    operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // CreateChannel opens the factory, and the proxy then gets a ten-minute
                // OperationTimeout.
                _remoteService = factory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = TimeSpan.FromMinutes(10);
            }
        }
        
        internal void Close()
        {
            lock (_lock)
            {
                // A missing channel means an earlier Close already ran, so there is nothing to
                // release.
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
        /// Releases the channel through Close. Calls made after this find no channel until
        /// InitServiceClient runs again.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
