/*
 * Forwards the business-partner query contract to one WCF channel, built and rebuilt by
 * InitServiceClient and torn down by Close, with both steps serialized on one lock. The single
 * query checks the optional status holder, reads the channel under the lock and calls it. On
 * failure it resets the channel and then rethrows faults as they are, wraps transport losses in
 * LostWCFRemoteException, and wraps busy-server and XML errors in
 * ErpDataServiceConfigurationException.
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
using System.Collections.Generic;
using System.ServiceModel.Description;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v7
{
    /// <summary>
    /// Usable wherever the remote contract is expected; Dispose closes the held channel.
    /// </summary>
    public class GeschaeftspartnerServiceQueryV7BaseClient : IGeschaeftspartnerServiceQuery, IDisposable
    {

        /// <summary>
        /// Serializes every read and replacement of _remoteService.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Becomes null after Close and is refilled only by InitServiceClient, which must follow
        /// Close for a new channel to exist.
        /// </summary>
        private IGeschaeftspartnerServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// When set, each query calls EnsureConnected first; when null, that check is skipped.
        /// </summary>
        internal Helper.IStatusHolder StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Takes no arguments and returns the remote list of LieferantDtoV1 as it arrives.
        /// </summary>
        public List<LieferantDtoV1> ReadAllGH()
        {
            try
            {
					if(_statusHolder != null)
						_statusHolder.EnsureConnected();
				
                IGeschaeftspartnerServiceQuery remoteService;

                // The lock covers only the copy of the reference; the remote call runs unlocked.
                lock (_lock)
                {
                    remoteService = _remoteService;
                }

                return  remoteService.ReadAllGH();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A fault drops and rebuilds the channel before the same fault is thrown on, so
                // the next call gets a fresh channel.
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

                // The lost-connection handler is called only for communication, web and timeout
                // errors, and only if the constructor flag is true.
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
				
				// Unreadable reply XML counts as a configuration error, not a lost connection.
				throw new ErpDataServiceConfigurationException("", ex);
			}
        }
        /// <summary>
        /// Defaults both handler flags to true and uses the v7 business-partner path.
        /// </summary>
        public GeschaeftspartnerServiceQueryV7BaseClient(string uri) :
            this(uri, true, true, "v7/IGeschaeftspartnerServiceQuery")
        {
        }

        public GeschaeftspartnerServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) :
            this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IGeschaeftspartnerServiceQuery")
        {
        }

        protected GeschaeftspartnerServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel is held; otherwise it builds one with the same binding
        /// limits and ten-minute operation timeout as the other v7 clients.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // Joins the base uri and the service path with no separator, so a uri of
                    // "base/" gives "base/v7/IGeschaeftspartnerServiceQuery".
                    var serviceEndpoint = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();

                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;

                    // Sets the binding's ReaderQuotas property by name through reflection; a
                    // missing property would make this line throw a NullReferenceException.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

                    var factory = new System.ServiceModel.ChannelFactory<IGeschaeftspartnerServiceQuery>(binding, serviceEndpoint);

                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Creating the channel does not contact the server; connection problems
                    // surface on the first call through the query's catch blocks.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Clears the channel under the lock and does nothing when none is held.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {

                    try
                    {
                        // Aborts a faulted channel, closes any other, and falls back to Abort if
                        // that Close throws.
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

                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel; queries made after this find the field null.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
    
}
