/*
 * Builds a WCF channel to a base URI plus the v8 contract path and forwards ReadAllGH through it.
 * It implements the v8 interface and the v7, v6, v5 and v4 interfaces with the same single method.
 * Calls copy the channel reference under _lock, call the proxy outside the lock, and on handled
 * failures call Close and then InitServiceClient before rethrowing or wrapping. The lock guards
 * the replaceable _remoteService field shared by the call, Close and InitServiceClient.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v8;
using QUAVABEX.WCF.Serialization;

namespace JALRINIX.Clients.ERP.Service.v8
{
    
    public class GeschaeftspartnerServiceQueryV8BaseClient
        : IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v7.IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v6.IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v5.IGeschaeftspartnerServiceQuery, JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery, IDisposable
    {

        /// <summary>
        /// Accessed only under _lock and set to null by Close until InitServiceClient recreates it.
        /// </summary>
        private IGeschaeftspartnerServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// When a holder is set, EnsureConnected runs before each call and inside the try block.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                this._statusHolder = value;
            }
        }

        
        /// <summary>
        /// Takes no arguments and returns the list as produced by the proxy. A FaultException is
        /// rethrown; ServerTooBusyException and XmlException become
        /// ErpDataServiceConfigurationException; other communication, web and timeout errors become
        /// LostWCFRemoteException, after the optional handler has run.
        /// </summary>
        public List<LieferantDtoV1> ReadAllGH()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                IGeschaeftspartnerServiceQuery tmpService;
                // Copying under the lock means a concurrent reset cannot swap the reference
                // halfway through the read, while the call itself runs unlocked.
                lock (this._lock)
                {
                    tmpService = _remoteService;
                }

                // The operation is reached through the v4 contract interface on the v8 proxy.
                return ((JALRINIX.Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery)tmpService).ReadAllGH();
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Must stay above the CommunicationException block, of which FaultException is a
                // subtype; the channel is rebuilt even for a fault.
                Close();
                this.InitServiceClient();
                throw e;
            }
            catch (System.ServiceModel.ServerTooBusyException e)
            {
                Close();
                InitServiceClient();

                // A busy server is reported as a configuration error, and the lost-connection
                // handler is skipped.
                throw new ErpDataServiceConfigurationException("None of the endpoints are available.",
                                                                e);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Any remaining CommunicationException counts as a lost connection.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.Net.WebException e)
            {
                // Not a CommunicationException, so it is caught separately with the same handling.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }
            catch (System.TimeoutException e)
            {
                // Includes the 10-minute OperationTimeout expiring.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }

                throw new LostWCFRemoteException("Connection to the ServiceHost closed",
                                                   e);
            }

            catch (System.Xml.XmlException e)
            {
                // Unreadable reply XML also gets a fresh channel before it is reported.
                Close();
                this.InitServiceClient();
                throw new ErpDataServiceConfigurationException("Error occuered during deserialization for WCF Request!", e);
            }
            
        }


        /// <summary>
        /// Default path "v8/IGeschaeftspartnerServiceQuery", with both flags true.
        /// </summary>
        public GeschaeftspartnerServiceQueryV8BaseClient(string uri)
            : this(uri, true, true, "v8/IGeschaeftspartnerServiceQuery")
        {

        }

        public GeschaeftspartnerServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IGeschaeftspartnerServiceQuery")
        {

        }

        private readonly object _lock = new object();
        /// <summary>
        /// _uri and _serviceAddress are assigned before the channel is built from them.
        /// </summary>
        protected GeschaeftspartnerServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            this._useClientCreationErrorHandler = useClientCreationErrorHandler;
            this._useLostConnectionHandler = useLostConnectionHandler;
            this._uri = uri;
            this._serviceAddress = serviceAddress;
            this.InitServiceClient();
        }

        /// <summary>
        /// A channel is built only when the field is null, so calling this while a channel exists
        /// has no effect.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (this._lock)
            {
                if (this._remoteService == null)
                {
                    // The path is appended with no separator, so the base URI needs a trailing
                    // '/'.
                    var remoteAddress = new System.ServiceModel.EndpointAddress(this._uri + this._serviceAddress);

                    var binding = new System.ServiceModel.BasicHttpBinding();
                    // 20 × 1,048,576 bytes, reused for every reader quota below.
                    binding.MaxReceivedMessageSize = 20971520;

                    var readerQuota = new System.Xml.XmlDictionaryReaderQuotas();
                    readerQuota.MaxStringContentLength = 20971520;
                    readerQuota.MaxArrayLength = 20971520;
                    readerQuota.MaxBytesPerRead = 20971520;
                    readerQuota.MaxDepth = 20971520;
                    readerQuota.MaxNameTableCharCount = 20971520;
                    // Set through reflection by property name, so a missing property shows up only
                    // at run time.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuota, null);
                    
                    var serviceFactory = new System.ServiceModel.ChannelFactory<IGeschaeftspartnerServiceQuery>(binding, remoteAddress);

                    // Added before CreateChannel so that every contract operation uses this
                    // behavior.
                    foreach (var op in serviceFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The per-call timeout is set to 10 minutes through the proxy's
                    // IContextChannel view.
                    this._remoteService = serviceFactory.CreateChannel();
                    ((System.ServiceModel.IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Aborts a faulted channel, otherwise closes it, and aborts if closing throws.
        /// </summary>
        internal void Close()
        {
            lock (this._lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        if (((System.ServiceModel.IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted)
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                        }
                        else
                        {
                            ((System.ServiceModel.IContextChannel)this._remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((System.ServiceModel.IContextChannel)this._remoteService).Abort();
                    }

                    // Always cleared, which lets the next InitServiceClient rebuild the channel.
                    this._remoteService = null;
                }
            }
        }

        /// <summary>
        /// Releases the channel only.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
