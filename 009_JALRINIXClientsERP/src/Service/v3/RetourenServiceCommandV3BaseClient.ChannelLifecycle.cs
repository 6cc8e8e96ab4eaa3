/*
 * Owns the lifecycle of the one WCF channel behind the Retouren command client. The constructor
 * records the address parts and handler flags and calls InitServiceClient, which creates a channel
 * only when _remoteService is null. Close shuts the channel down and nulls the field, so calling
 * Close and then InitServiceClient replaces a broken channel. Both methods run under _lock, the
 * same lock the command methods take to read the channel.
 */
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Service.v3;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v3
{
    public partial class RetourenServiceCommandV3BaseClient
    {
        /// <summary>
        /// _uri and _serviceAddress must be set before InitServiceClient runs, because it builds
        /// the endpoint from them.
        /// </summary>
        protected RetourenServiceCommandV3BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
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
                // Creation is skipped if a channel already exists, for example when another thread
                // rebuilt it after a Close.
                if (_remoteService == null)
                {
                    // The parts are joined without a separator, so _uri needs a trailing slash for
                    // the path to read as the base followed by v3/IRetourenServiceCommand.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);
                    BasicHttpBinding binding = new BasicHttpBinding();

                    // 20971520 = 20 × 1,048,576, which caps each reply at 20 MiB.
                    binding.MaxReceivedMessageSize = 20971520;

                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    binding.GetType()
                        .GetProperty("ReaderQuotas")
                        .SetValue(binding, readerQuotas, null);

                    ChannelFactory<IRetourenServiceCommand> factory = new ChannelFactory<IRetourenServiceCommand>(binding, address);

                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        // These are added before CreateChannel, because the factory applies
                        // operation behaviors when it opens.
                        op.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }

                    // The OperationTimeout set next makes a call fail with TimeoutException after
                    // ten minutes.
                    _remoteService = factory.CreateChannel();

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
                        // Faulted channels are aborted because they cannot close gracefully. If
                        // Close itself throws, the catch aborts the channel instead.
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

                    // With the field null, the next InitServiceClient creates a fresh channel.
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}
