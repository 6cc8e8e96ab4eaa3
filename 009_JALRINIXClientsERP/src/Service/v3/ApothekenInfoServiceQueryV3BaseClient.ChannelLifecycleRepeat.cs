/*
 * Holds the connection state of a v3 IApothekenInfoServiceQuery client: builds a WCF channel over
 * basic HTTP when constructed, can tear it down and rebuild it, and releases it on Dispose. The
 * channel reference is read and replaced only under one lock, and InitServiceClient creates a
 * channel only when the field is null, so Close must run first for a rebuild to take effect.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.ServiceModel;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public class ApothekenInfoServiceQueryV3BaseClient : IApothekenInfoServiceQuery, IDisposable
    {
        /// <summary>
        /// Serialises InitServiceClient and Close against each other.
        /// </summary>
        private readonly object _lock = new object();
        private IApothekenInfoServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Readable and writable here. While null, no connection check applies.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            get { return _statusHolder; }
            set{ _statusHolder = value; }
        }

        public ApothekenInfoServiceQueryV3BaseClient(string uri) : this(uri, true, true, "v3/IApothekenInfoServiceQuery")
        {
        }

        public ApothekenInfoServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IApothekenInfoServiceQuery")
        {
        }

        /// <summary>
        /// Both public constructors chain here. The channel exists once the constructor returns.
        /// </summary>
        protected ApothekenInfoServiceQueryV3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                if (_remoteService == null)
                {
                    // Concatenation only: uri must end with "/" for the
                    // "v3/IApothekenInfoServiceQuery" path to join correctly.
                    var remoteAddr = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 = 20 × 1024 × 1024 bytes, the largest reply accepted. The quotas
                    // below reuse the figure.
                    var binding = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };
                    var quotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520,
                    };
                    // Assigned by name through reflection. GetProperty returning null would make
                    // this line throw.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channel = new ChannelFactory<IApothekenInfoServiceQuery>(binding, remoteAddr);
                    foreach (var operation in channel.Endpoint.Contract.Operations)
                    {
                        // Every operation gets the formatter behavior before CreateChannel opens
                        // the factory.
                        operation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    // After creation, the proxy's OperationTimeout is set to ten minutes.
                    _remoteService = channel.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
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
                        // Faulted channels are aborted, because Close would fail on them. Healthy
                        // ones are closed, and any error from Close leads to Abort.
                        if ((_remoteService as IContextChannel).State == CommunicationState.Faulted)
                        {
                            (_remoteService as IContextChannel).Abort();
                        }
                        else
                        {
                            (_remoteService as IContextChannel).Close();
                        }
                    }
                    catch (Exception)
                    {
                        (_remoteService as IContextChannel).Abort();
                    }

                    // With the field cleared, a repeated Close is a no-op and InitServiceClient
                    // will build anew.
                    _remoteService = null;
                }
            }

        }


        /// <summary>
        /// Delegates to Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
