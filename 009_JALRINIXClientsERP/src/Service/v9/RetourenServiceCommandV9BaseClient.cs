/*
 * Gives callers the v9 IRetourenServiceCommand contract and forwards its three commands over a WCF
 * channel that this object owns. Every command follows the same path. It optionally runs
 * EnsureConnected on the status holder, copies the channel under _lock, calls it, and maps
 * failures. Typed faults that carry an ElementNotFoundException or DataModificationException are
 * unwrapped and the channel is kept. All other failures run Close and then InitServiceClient
 * before throwing, so the following call uses a new channel. The constructor builds the first
 * channel, and Dispose closes it without a replacement.
 */
using System;

namespace JALRINIX.Clients.ERP.Service.v9;

/// <summary>
/// Implements v9 and the v8 to v6 versions of the contract, so one instance serves code typed
/// against any of them.
/// </summary>
public class RetourenServiceCommandV9BaseClient : Contracts.ERP.Service.v9.IRetourenServiceCommand, Contracts.ERP.Service.v8.IRetourenServiceCommand, Contracts.ERP.Service.v7.IRetourenServiceCommand, Contracts.ERP.Service.v6.IRetourenServiceCommand, IDisposable
{
    /// <summary>
    /// Shared by the commands, Close and InitServiceClient, and always accessed under _lock. Close
    /// sets it to null, and only InitServiceClient fills it again.
    /// </summary>
    private Contracts.ERP.Service.v9.IRetourenServiceCommand _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    private readonly bool _useLostConnectionHandler;
    private Helper.IStatusHolder _statusHolder;

    /// <summary>
    /// Optional. Assigned after construction, it makes each command first run EnsureConnected on
    /// the holder.
    /// </summary>
    internal Helper.IStatusHolder StatusHolder
    {
        set => _statusHolder = value;
    }

    public Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt(Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
    {
        try
        {
            _statusHolder?.EnsureConnected();
            Contracts.ERP.Service.v9.IRetourenServiceCommand service;
            // The lock only guards the read of the field. The remote call itself runs on the local
            // copy without holding _lock.
            lock (_lock) service = _remoteService;
            return service.CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.ElementNotFoundException> e)
        {
            // The server-side exception is taken out of the fault's Detail and thrown as is. The
            // channel is not reset, because a typed fault is an application reply and not a broken
            // connection.
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.DataModificationException> e)
        {
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException e)
        {
            // Untyped faults reset the channel and are rethrown. The typed catches above must come
            // first, because FaultException<T> derives from FaultException.
            Close();
            InitServiceClient();
            throw e;
        }
        catch (global::System.ServiceModel.ServerTooBusyException ex)
        {
            // ServerTooBusyException derives from CommunicationException, so this catch has to
            // stay above the general one. It is reported as a configuration error, not as a lost
            // connection.
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", ex);
        }
        catch (global::System.ServiceModel.CommunicationException e)
        {
            Close();
            InitServiceClient();
            // Only with the lost-connection flag set does the shared handler get notified. A
            // LostWCFRemoteException wrapping the cause is thrown either way.
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Net.WebException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.TimeoutException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Xml.XmlException e)
        {
            // XML reading errors reset the channel like the others and surface as
            // ErpDataServiceConfigurationException.
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", e);
        }
    }
    /// <summary>
    /// Same sequence and error mapping as CreateLieferantenRetoureOhneEntgelt. Only the forwarded
    /// operation differs.
    /// </summary>
    public Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateRueckrufRetoure(Contracts.ERP.Data.RetoureDtoV2 retoureDto, string erpUserId)
    {
        try
        {
            _statusHolder?.EnsureConnected();
            Contracts.ERP.Service.v9.IRetourenServiceCommand service;
            lock (_lock) service = _remoteService;
            return service.CreateRueckrufRetoure(retoureDto, erpUserId);
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.ElementNotFoundException> e)
        {
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.DataModificationException> e)
        {
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException e)
        {
            Close();
            InitServiceClient();
            throw e;
        }
        catch (global::System.ServiceModel.ServerTooBusyException ex)
        {
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", ex);
        }
        catch (global::System.ServiceModel.CommunicationException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Net.WebException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.TimeoutException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Xml.XmlException e)
        {
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", e);
        }
    }
    /// <summary>
    /// Returns nothing. Success means the remote call finished without an exception. Failures
    /// follow the same mapping as the create commands.
    /// </summary>
    public void SetRetourenPositionAsGutgeschrieben(Contracts.ERP.Data.RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert)
    {
        try
        {
            _statusHolder?.EnsureConnected();
            Contracts.ERP.Service.v9.IRetourenServiceCommand service;
            lock (_lock) service = _remoteService;
            service.SetRetourenPositionAsGutgeschrieben(retourenPositionDtoPk, erpUserId, belegnummer, wert);
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.ElementNotFoundException> e)
        {
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException<Contracts.ERP.Exceptions.DataModificationException> e)
        {
            throw e.Detail;
        }
        catch (global::System.ServiceModel.FaultException e)
        {
            Close();
            InitServiceClient();
            throw e;
        }
        catch (global::System.ServiceModel.ServerTooBusyException ex)
        {
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", ex);
        }
        catch (global::System.ServiceModel.CommunicationException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Net.WebException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.TimeoutException e)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) Services.ServiceClientConfig.LostConnectionHandler(e);
            throw new Exceptions.LostWCFRemoteException("", e);
        }
        catch (global::System.Xml.XmlException e)
        {
            Close();
            InitServiceClient();
            throw new Exceptions.ErpDataServiceConfigurationException("", e);
        }
    }

    /// <summary>
    /// Sets both handler flags to true and uses the fixed suffix.
    /// </summary>
    public RetourenServiceCommandV9BaseClient(string uri) : this(uri, true, true, "v9/IRetourenServiceCommand")
    {
    }

    public RetourenServiceCommandV9BaseClient(string uri, bool useClientCreationErrorHandler,
        bool useLostConnectionHandler) :
        this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IRetourenServiceCommand")
    {
    }

    private readonly object _lock = new();

    /// <summary>
    /// Stores the settings before InitServiceClient, because the endpoint is built from _uri and
    /// _serviceAddress.
    /// </summary>
    protected RetourenServiceCommandV9BaseClient(string uri, bool useClientCreationErrorHandler,
        bool useLostConnectionHandler,
        string serviceAddress)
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
            // Does nothing while a channel exists, so callers that want a new channel must run
            // Close first.
            if (_remoteService == null)
            {
                // The suffix is appended to _uri directly, so _uri must already end with a slash.
                var endpoint = new global::System.ServiceModel.EndpointAddress(_uri + _serviceAddress);
                var binding = new global::System.ServiceModel.BasicHttpBinding
                {
                    // 20971520 bytes is 20 MiB. The same figure caps string, array and name-table
                    // sizes, bytes per read and nesting depth in the quotas below.
                    MaxReceivedMessageSize = 20971520
                };
                var xmlDictionaryReaderQuotas = new global::System.Xml.XmlDictionaryReaderQuotas
                {
                    MaxStringContentLength = 20971520,
                    MaxArrayLength = 20971520,
                    MaxBytesPerRead = 20971520,
                    MaxDepth = 20971520,
                    MaxNameTableCharCount = 20971520
                };
                // The quotas are assigned by reflection on the binding's ReaderQuotas property.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, xmlDictionaryReaderQuotas);
                var cFactory = new global::System.ServiceModel.ChannelFactory<Contracts.ERP.Service.v9.IRetourenServiceCommand>(binding, endpoint);
                
                // Every operation gets the behavior before CreateChannel opens the factory. After
                // that point the description is fixed.
                foreach (var operationDescription in cFactory.Endpoint.Contract.Operations)
                {
                    operationDescription.Behaviors.Add(new global::QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                }
                
                // A ten-minute OperationTimeout applies to every command on this channel.
                // Exceeding it raises TimeoutException, which the commands report as a lost
                // connection.
                _remoteService = cFactory.CreateChannel();
                ((global::System.ServiceModel.IContextChannel) _remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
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
                    // Abort is the only valid exit for a faulted channel. Close is tried
                    // otherwise, and Abort is the fallback if it throws.
                    if (((global::System.ServiceModel.IContextChannel) _remoteService).State ==
                        global::System.ServiceModel.CommunicationState.Faulted)
                        ((global::System.ServiceModel.IContextChannel) _remoteService).Abort();
                    else
                        ((global::System.ServiceModel.IContextChannel) _remoteService).Close();
                }
                catch (Exception)
                {
                    ((global::System.ServiceModel.IContextChannel) _remoteService).Abort();
                }

                // Leaving the field null allows the next InitServiceClient to build a new channel.
                _remoteService = null;
            }
        }
    }

    /// <summary>
    /// Closes the channel without building another one.
    /// </summary>
    public void Dispose()
    {
        Close();
    }
}
