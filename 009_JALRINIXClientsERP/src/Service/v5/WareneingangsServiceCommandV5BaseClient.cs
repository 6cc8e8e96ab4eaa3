/*
 * Forwards v5 goods-receipt commands for backorder entries over a WCF channel. Each command
 * ensures the connection through the optional status holder, then sends the call on the channel
 * snapshot taken under the lock. Service-side faults that carry an ElementNotFoundException or a
 * DataModificationException are unwrapped and thrown as those exceptions, and the channel is left
 * alone. Other faults and transport failures close and rebuild the channel first, then rethrow or
 * wrap the error. The channel comes from InitServiceClient in the constructor and is released by
 * Close or Dispose.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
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
    public class WareneingangsServiceCommandV5BaseClient : IWareneingangsServiceCommand, IDisposable
    {
        /// <summary>
        /// Live channel proxy. It is replaced only inside InitServiceClient and Close, both under
        /// _lock.
        /// </summary>
        private IWareneingangsServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, each lost-connection failure is also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private readonly object _lock = new object();
        /// <summary>
        /// Setter only, filled by the container registration in DataServiceClients. When it is
        /// null, EnsureConnected is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
        
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Sends the given backorder entries and the ERP user id to the service; nothing is
        /// returned. The arguments are passed through unchecked, so null or empty lists reach the
        /// service as they are.
        /// </summary>
        public void CreateOrderForRueckstand (IList<RueckstandEntryDtoV1> createOrder, string erpUserId)
        {
            try
            {
                // Runs inside the try, so an exception from EnsureConnected of one of the caught
                // types goes through the same handling as a failed call.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceCommand remote;
                // Copies the reference under the lock so that another thread running Close cannot
                // null it mid-read.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                 remote.CreateOrderForRueckstand(createOrder,erpUserId);
            }
            catch (FaultException<ElementNotFoundException> e)
            {
                // Typed faults must be caught before plain FaultException, which they derive from.
                // The fault's detail object is thrown as the exception itself, and the channel is
                // not renewed because it is still usable.
                throw e.Detail;
            }
            catch (FaultException<DataModificationException> e)
            {
                // Same unwrapping for a data-modification fault. The caller sees a
                // DataModificationException, not a WCF type.
                throw e.Detail;
            }            
            catch (FaultException e)
            {
                // Any other fault renews the channel and is passed on as the original
                // FaultException.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // A busy server surfaces as ErpDataServiceConfigurationException with an empty
                // message and the original as the inner exception.
                throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                // Reached for communication failures that are not faults or busy responses,
                // because those derived types were caught above.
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
                // Network-level web failures get the same handling as communication failures:
                // renew the channel, optionally notify, and throw LostWCFRemoteException.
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
                // Timeouts, including a call that exceeds the ten-minute operation timeout, are
                // also reported as a lost remote.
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
                 // XML that cannot be read from the reply is reported as a configuration error
                 // after the channel is renewed.
                 Close();
                InitServiceClient();
                 throw new JALRINIX.Clients.ERP.Exceptions.ErpDataServiceConfigurationException("", e);
            }
            
        }
        
        /// <summary>
        /// Sends updates for existing backorder entries together with the ERP user id. Error
        /// handling matches CreateOrderForRueckstand step for step.
        /// </summary>
        public void UpdateRueckstand (IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                IWareneingangsServiceCommand remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                 remote.UpdateRueckstand(updateRueckstand,erpUserId);
            }
            catch (FaultException<ElementNotFoundException> e)
            {
                // Unwrapped before the generic FaultException catch, so the caller receives the
                // ElementNotFoundException carried by the fault.
                throw e.Detail;
            }
            catch (FaultException<DataModificationException> e)
            {
                throw e.Detail;
            }            
            catch (FaultException e)
            {
                // Close then InitServiceClient leaves a fresh channel, because InitServiceClient
                // returns early only when the field is not null.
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
                // Must stay after the FaultException and ServerTooBusyException catches, since
                // both derive from CommunicationException.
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
        /// Used by the container: both handler flags are true and the path is
        /// "v5/IWareneingangsServiceCommand".
        /// </summary>
        public WareneingangsServiceCommandV5BaseClient(string uri) : this(uri, true, true, "v5/IWareneingangsServiceCommand")
        {}

        /// <summary>
        /// Lets the caller switch off the lost-connection notification. The creation flag is only
        /// stored.
        /// </summary>
        public WareneingangsServiceCommandV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IWareneingangsServiceCommand")
        {}

		/// <summary>
		/// Stores the settings before InitServiceClient, which reads _uri and _serviceAddress.
		/// </summary>
		protected WareneingangsServiceCommandV5BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
            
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
                // Base uri and path are joined by plain concatenation, so the base must end with a
                // slash.
                var endpoint = new EndpointAddress(_uri + _serviceAddress);
                // 20971520 bytes is 20 MB, and the reader quotas below use the same figure.
                var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };//20 MB
                var quotas = new System.Xml.XmlDictionaryReaderQuotas();
                quotas.MaxStringContentLength = 20971520;
                quotas.MaxArrayLength = 20971520;
                quotas.MaxBytesPerRead = 20971520;
                quotas.MaxDepth = 20971520;
                quotas.MaxNameTableCharCount = 20971520;
                // Sets ReaderQuotas through reflection instead of a direct assignment.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
                var factory = new ChannelFactory<IWareneingangsServiceCommand>(binding, endpoint);

                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    // Must precede CreateChannel, because the operation descriptions are fixed
                    // once the factory opens.
                    operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The new proxy gets a ten-minute per-call timeout through its IContextChannel
                // view.
                _remoteService = factory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = TimeSpan.FromMinutes(10);
            }
        }
        
        internal void Close()
        {
            lock (_lock)
            {
                // Returns early when no channel exists, so Dispose after a failed call does
                // nothing more.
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
        /// Only closes the channel. The client holds no other resources.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
