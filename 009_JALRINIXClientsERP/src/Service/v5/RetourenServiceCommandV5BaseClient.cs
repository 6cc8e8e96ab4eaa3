/*
 * Exposes the remote returns command service through IRetourenServiceCommand by forwarding each
 * command over a WCF channel that the constructor builds through InitServiceClient. Each command
 * optionally checks the connection through the status holder, takes a snapshot of the channel
 * under the lock and calls it outside the lock. The two typed service faults are unwrapped, and
 * their detail exceptions are thrown to the caller with the channel left in place. Any other
 * handled error closes and rebuilds the channel before it is rethrown or wrapped in the client's
 * configuration or lost-connection exception.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v5;

namespace JALRINIX.Clients.ERP.Service.v5
{
    public class RetourenServiceCommandV5BaseClient : IRetourenServiceCommand, IDisposable
    {
        /// <summary>
        /// Current channel; null only between Close and the following InitServiceClient, or after
        /// Dispose; accessed only under _lock.
        /// </summary>
        private IRetourenServiceCommand _remoteService;
        /// <summary>
        /// Appended to _uri without a separator to form the endpoint address.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// When null, commands skip the EnsureConnected check.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        public RetoureDtoV2 CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                // Inside the try, so an error from EnsureConnected passes through the same catch
                // blocks as a failed command.
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IRetourenServiceCommand remote;
                // Only the field read is locked, so a command that runs up to the ten-minute
                // timeout does not block Close or InitServiceClient on other threads.
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.CreateRueckrufRetoure(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();

                throw;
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
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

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
        /// Same sequence as CreateRueckrufRetoure, including the unwrapping of the two typed
        /// faults, forwarding to the remote CreateLieferantenRetoureOhneEntgelt.
        /// </summary>
        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId)
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IRetourenServiceCommand remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                return remote.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();

                throw;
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
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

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
        /// Same sequence as CreateRueckrufRetoure, but the remote command returns nothing, so
        /// success is simply returning without an exception.
        /// </summary>
        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId)
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                IRetourenServiceCommand remote;
                lock (_lock)
                {
                    remote = _remoteService;
                }
                // Because the command has no result, a typed fault thrown below is the caller's
                // only sign of a missing or unmodifiable element.
                remote.SetRetourenPositionAsGutgeschrieben(retoureDtoPK, erpUserId);
            }
            catch (FaultException<ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<DataModificationException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                Close();
                InitServiceClient();

                throw;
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
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

                throw new LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);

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
        /// Enables both handler flags.
        /// </summary>
        public RetourenServiceCommandV5BaseClient(string uri)
            : this(uri, true, true)
        {
        }

        /// <summary>
        /// Fixes the service path to "v5/IRetourenServiceCommand"; the protected overload takes
        /// another path.
        /// </summary>
        public RetourenServiceCommandV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IRetourenServiceCommand")
        {
        }
        /// <summary>
        /// Guards every read and write of _remoteService across the commands, Close and
        /// InitServiceClient.
        /// </summary>
        readonly object _lock = new object();

        protected RetourenServiceCommandV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // Builds the channel in the constructor, so an error creating it surfaces here.
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Skips creation when a channel exists, so only the Close before it in the catch
                // blocks forces a new channel.
                if (_remoteService == null)
                {
                        var endPointAddress = new EndpointAddress(_uri + _serviceAddress);
                        var basicHttpBinding = new BasicHttpBinding();

                        // The same value 0x1400000 is used for the message size limit and for all
                        // five reader quotas.
                        basicHttpBinding.MaxReceivedMessageSize = 0x1400000L;

                        XmlDictionaryReaderQuotas readerWriterQuotas = new XmlDictionaryReaderQuotas();
                        readerWriterQuotas.MaxStringContentLength = 0x1400000;
                        readerWriterQuotas.MaxArrayLength = 0x1400000;
                        readerWriterQuotas.MaxBytesPerRead = 0x1400000;
                        readerWriterQuotas.MaxDepth = 0x1400000;
                        readerWriterQuotas.MaxNameTableCharCount = 0x1400000;

                        // Assigns the whole quota object through reflection on the binding's
                        // ReaderQuotas property.
                        basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, readerWriterQuotas, null);

                        var channelFactory = new ChannelFactory<IRetourenServiceCommand>(basicHttpBinding, endPointAddress);
                        // Adds the formatter behavior to each contract operation before
                        // CreateChannel, so every command uses it from the first call.
                        foreach (var operation in channelFactory.Endpoint.Contract.Operations)
                        {
                            operation.Behaviors.Add(
                                new HyperionFormatterOperationBehavior());
                        }
                        // The ten-minute OperationTimeout applies to every command on this
                        // channel.
                        _remoteService = channelFactory.CreateChannel();
                        (_remoteService as IContextChannel).OperationTimeout = TimeSpan.FromMinutes(10);
                }
            }
        }

        /// <summary>
        /// Clears _remoteService on every path, so the next InitServiceClient builds a new channel;
        /// does nothing when no channel exists.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // A faulted channel is aborted, because it cannot be closed gracefully; if
                        // Close throws on a healthy channel, the catch aborts it instead.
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
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Closes the channel; a repeated Dispose finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
