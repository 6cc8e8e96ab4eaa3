/*
 * Forwards return (Retoure) commands to one WCF channel that InitServiceClient builds and Close
 * tears down, both under one lock. Each command checks the optional status holder, takes the
 * channel reference under the lock, then calls the service. Typed faults carrying
 * ElementNotFoundException or DataModificationException are unwrapped and their detail thrown,
 * leaving the channel in place. Every other failure closes and rebuilds the channel before
 * throwing: generic faults as they are, transport losses as LostWCFRemoteException, and
 * busy-server or XML errors as ErpDataServiceConfigurationException.
 */
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v7;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Services;
using System;
using System.Net;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Description;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v7
{
    /// <summary>
    /// Can stand in for the remote command contract; disposing it closes the held channel.
    /// </summary>
    public class RetourenServiceCommandV7BaseClient : IRetourenServiceCommand, IDisposable
    {

        /// <summary>
        /// Every access to _remoteService goes through this lock, but Close and InitServiceClient
        /// take it separately.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Null after Close; a command that reads it as null fails with a NullReferenceException
        /// that no handler below catches.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Optional; when set, EnsureConnected runs before every command.
        /// </summary>
        internal Helper.IStatusHolder StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Sends the return data and the ERP user id to CreateLieferantenRetoureOhneEntgelt and
        /// returns the remote result unchanged.
        /// </summary>
        public CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt( JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
        {
            // The two typed fault handlers must come before the plain FaultException handler,
            // since FaultException<T> derives from it. FaultException and ServerTooBusyException
            // in turn must precede CommunicationException.
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IRetourenServiceCommand remoteService;

                lock (_lock)
                {
                    // Only the reference copy is locked; the remote command runs outside the lock.
                    remoteService = _remoteService;
                }

                return  remoteService.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
			catch (FaultException<ElementNotFoundException> ex)
			{
				// Throws the detail object carried by the typed fault, so callers catch
				// ElementNotFoundException directly. Unlike the generic fault handler, the channel
				// is neither closed nor rebuilt here.
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (System.ServiceModel.FaultException ex)
            {
                // Any other fault replaces the channel, then is thrown on unchanged.
                Close();
                InitServiceClient();

                throw ex;
            }
			catch (ServerTooBusyException ex)
			{
				Close();
				InitServiceClient();

				// A busy server yields a configuration exception with an empty message and the
				// cause kept as the inner exception.
				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();

                // Only communication, web and timeout errors reach the lost-connection handler,
                // and only when the constructor flag is true.
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
				
				// XML read errors become configuration exceptions and skip the lost-connection
				// handler.
				throw new ErpDataServiceConfigurationException("", ex);
			}
        }
        /// <summary>
        /// Same flow as CreateLieferantenRetoureOhneEntgelt, including unwrapping the two typed
        /// faults, but calls CreateRueckrufRetoure.
        /// </summary>
        public CreateRetoureResultDtoV1 CreateRueckrufRetoure( JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IRetourenServiceCommand remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.CreateRueckrufRetoure(retoureDto, erpUserId);
            }
			catch (FaultException<ElementNotFoundException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (System.ServiceModel.FaultException ex)
            {
                Close();
                InitServiceClient();

                throw ex;
            }
			catch (ServerTooBusyException ex)
			{
				Close();
				InitServiceClient();

				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
				
				throw new ErpDataServiceConfigurationException("", ex);
			}
        }
        /// <summary>
        /// Passes the return, user id, document number and decimal amount to the service; it
        /// returns nothing, so success means only that no exception came back.
        /// </summary>
        public void SetRetourenPositionAsGutgeschrieben( JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert)
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IRetourenServiceCommand remoteService;

                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                 // The call has no result to pass on; failures take the same handlers as the other
                 // commands.
                 remoteService.SetRetourenPositionAsGutgeschrieben(retourenPositionDtoPk, erpUserId, belegnummer, wert);
            }
			catch (FaultException<ElementNotFoundException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (System.ServiceModel.FaultException ex)
            {
                Close();
                InitServiceClient();

                throw ex;
            }
			catch (ServerTooBusyException ex)
			{
				Close();
				InitServiceClient();

				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
				
				throw new ErpDataServiceConfigurationException("", ex);
			}
        }
        /// <summary>
        /// Uses both handler flags as true and the default v7 return-command path.
        /// </summary>
        public RetourenServiceCommandV7BaseClient(string uri) :
            this(uri, true, true, "v7/IRetourenServiceCommand")
        {
        }

        public RetourenServiceCommandV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) :
            this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IRetourenServiceCommand")
        {
        }

        /// <summary>
        /// Fields are set before InitServiceClient because it reads _uri and _serviceAddress; a
        /// derived class may supply another path, and a channel-building failure propagates out of
        /// the constructor.
        /// </summary>
        protected RetourenServiceCommandV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        /// <summary>
        /// Builds a channel only if none is held; both the constructor and each failure handler
        /// rely on this.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The address is _uri followed directly by _serviceAddress, e.g. "base/" plus
                    // "v7/IRetourenServiceCommand".
                    var serviceEndpoint = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();

                    // 20 MiB (20 × 1024 × 1024 bytes) caps the reply size, and each reader quota
                    // below repeats that figure.
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;

                    // The quotas are assigned by reflection on the property name; if that property
                    // were missing, GetProperty would return null and this line would throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

                    var factory = new System.ServiceModel.ChannelFactory<IRetourenServiceCommand>(binding, serviceEndpoint);

                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        // Every contract operation receives a HyperionFormatterOperationBehavior
                        // before CreateChannel opens the factory.
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The channel created here then gets a ten-minute operation timeout, after
                    // which a call throws TimeoutException.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Tears down the held channel under the lock; with no channel held it does nothing.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {

                    try
                    {
                        // A faulted channel is aborted; any other is closed gracefully, with Abort
                        // as the fallback if that Close throws.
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

                    // Leaving the field null lets the next InitServiceClient build a replacement.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Closes the channel only; nothing rebuilds it afterwards, so later commands fail.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
    
}
