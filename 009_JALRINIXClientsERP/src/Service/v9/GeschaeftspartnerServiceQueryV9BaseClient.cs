/*
 * Gives callers the v9 IGeschaeftspartnerServiceQuery contract and forwards ReadAllGH over a WCF
 * channel that this object owns. The constructor builds the channel through InitServiceClient.
 * Each call copies the channel under _lock and runs it outside the lock. On any caught error the
 * call runs Close and then InitServiceClient, so the next call gets a new channel, and then
 * throws. Close and InitServiceClient share _remoteService and _lock. InitServiceClient builds
 * only when the field is null, so it must come after Close.
 */
using System;
using System.Collections.Generic;

namespace JALRINIX.Clients.ERP.Service.v9;

/// <summary>
/// Implements the v9 contract and its v8 to v4 versions, so one instance can be passed to code
/// typed against any of them.
/// </summary>
public class GeschaeftspartnerServiceQueryV9BaseClient : Contracts.ERP.Service.v9.IGeschaeftspartnerServiceQuery, Contracts.ERP.Service.v8.IGeschaeftspartnerServiceQuery, Contracts.ERP.Service.v7.IGeschaeftspartnerServiceQuery, Contracts.ERP.Service.v6.IGeschaeftspartnerServiceQuery, Contracts.ERP.Service.v5.IGeschaeftspartnerServiceQuery, Contracts.ERP.Service.v4.IGeschaeftspartnerServiceQuery, IDisposable
{
    /// <summary>
    /// The current channel, read and written only under _lock. It is null between a Close and the
    /// next InitServiceClient.
    /// </summary>
    private Contracts.ERP.Service.v9.IGeschaeftspartnerServiceQuery _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    private readonly bool _useLostConnectionHandler;
    private Helper.IStatusHolder _statusHolder;

    /// <summary>
    /// Write-only. When it is set, EnsureConnected runs on it before each remote call. When it is
    /// null, that step is skipped.
    /// </summary>
    internal Helper.IStatusHolder StatusHolder
    {
        set => _statusHolder = value;
    }

    public List<Contracts.ERP.Data.LieferantDtoV1> ReadAllGH()
    {
        try
        {
            _statusHolder?.EnsureConnected();
            Contracts.ERP.Service.v9.IGeschaeftspartnerServiceQuery service;
            // The channel is copied under the lock and called outside it, so a call that lasts up
            // to the ten-minute OperationTimeout does not hold _lock.
            lock (_lock) service = _remoteService;
            return service.ReadAllGH();
        }
        catch (global::System.ServiceModel.FaultException e)
        {
            // A fault reply still resets the channel before the same exception is rethrown. This
            // catch and the ServerTooBusyException catch must stay above the
            // CommunicationException catch, because C# rejects a catch for a derived type that
            // comes after its base.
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
            // The shared LostConnectionHandler runs only when the constructor flag allows it.
            // LostWCFRemoteException is thrown in both cases and wraps the original exception.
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
    /// Sets both handler flags to true and uses the fixed address suffix.
    /// </summary>
    public GeschaeftspartnerServiceQueryV9BaseClient(string uri) : this(uri, true, true, "v9/IGeschaeftspartnerServiceQuery")
    {
    }

    public GeschaeftspartnerServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler,
        bool useLostConnectionHandler) :
        this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IGeschaeftspartnerServiceQuery")
    {
    }

    private readonly object _lock = new();

    /// <summary>
    /// Derived classes can pass their own serviceAddress. The channel is created here, so an
    /// endpoint that cannot be built fails at construction.
    /// </summary>
    protected GeschaeftspartnerServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler,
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
            if (_remoteService == null)
            {
                // Plain concatenation adds no separator, so _uri has to end with the slash that
                // comes before the suffix.
                var endpoint = new global::System.ServiceModel.EndpointAddress(_uri + _serviceAddress);
                var binding = new global::System.ServiceModel.BasicHttpBinding
                {
                    // 20971520 is 20 × 1024 × 1024, a 20 MiB cap on one received message. The
                    // reader quotas below reuse the same number.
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
                // ReaderQuotas is set through reflection on the binding's runtime type, not
                // through the property setter.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, xmlDictionaryReaderQuotas);
                var cFactory = new global::System.ServiceModel.ChannelFactory<Contracts.ERP.Service.v9.IGeschaeftspartnerServiceQuery>(binding, endpoint);
                
                // The behavior is added to every contract operation before CreateChannel, which
                // opens the factory and fixes its description.
                foreach (var operationDescription in cFactory.Endpoint.Contract.Operations)
                {
                    operationDescription.Behaviors.Add(new global::QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                }
                
                // TimeSpan(0, 10, 0) reads as hours, minutes, seconds, so each call may run for
                // ten minutes before it times out.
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
                    // A faulted channel is aborted. Any other channel is closed gracefully, and if
                    // that throws it is aborted.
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

                // Clearing the field is what lets the next InitServiceClient build a new channel.
                _remoteService = null;
            }
        }
    }

    /// <summary>
    /// Releases the channel and does not create a new one.
    /// </summary>
    public void Dispose()
    {
        Close();
    }
}
