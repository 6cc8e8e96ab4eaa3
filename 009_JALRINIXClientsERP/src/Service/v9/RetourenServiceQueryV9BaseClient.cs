/*
 * Gives callers the v9 IRetourenServiceQuery contract and forwards GetRetourenModifiedSince over a
 * WCF channel that this object owns. The constructor creates the channel. The query reads it under
 * _lock and calls it outside the lock. Any caught failure runs Close and then InitServiceClient
 * before rethrowing or wrapping, so the instance keeps working after an error. Transport failures
 * become LostWCFRemoteException. Server overload and XML errors become
 * ErpDataServiceConfigurationException.
 */
using System;

namespace JALRINIX.Clients.ERP.Service.v9;

/// <summary>
/// Implements the v9 contract and its v8 to v2 versions, so one object satisfies code typed against
/// any of those interfaces.
/// </summary>
public class RetourenServiceQueryV9BaseClient : Contracts.ERP.Service.v9.IRetourenServiceQuery, Contracts.ERP.Service.v8.IRetourenServiceQuery, Contracts.ERP.Service.v7.IRetourenServiceQuery, Contracts.ERP.Service.v6.IRetourenServiceQuery, Contracts.ERP.Service.v5.IRetourenServiceQuery, Contracts.ERP.Service.v4.IRetourenServiceQuery, Contracts.ERP.Service.v3.IRetourenServiceQuery, Contracts.ERP.Service.v2.IRetourenServiceQuery, IDisposable
{
    /// <summary>
    /// Protected by _lock and null only between Close and the next InitServiceClient.
    /// </summary>
    private Contracts.ERP.Service.v9.IRetourenServiceQuery _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    private readonly bool _useLostConnectionHandler;
    private Helper.IStatusHolder _statusHolder;

    /// <summary>
    /// When it is set, its EnsureConnected runs before each query. When it is unset, the query goes
    /// straight to the channel.
    /// </summary>
    internal Helper.IStatusHolder StatusHolder
    {
        set => _statusHolder = value;
    }

    public System.Collections.Generic.List<Contracts.ERP.Data.RetoureDtoV2> GetRetourenModifiedSince(
        System.DateTime since
    )
    {
        try
        {
            _statusHolder?.EnsureConnected();
            Contracts.ERP.Service.v9.IRetourenServiceQuery service;
            // The field is read under the lock. The call runs on the local copy, so _lock is not
            // held while waiting for the reply.
            lock (_lock) service = _remoteService;
            return service.GetRetourenModifiedSince(since);
        }
        catch (global::System.ServiceModel.FaultException e)
        {
            // Fault replies reset the channel and are rethrown. This catch must stay above
            // CommunicationException, which is its base type.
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
            // The shared handler is called only if the constructor enabled it. The wrapped
            // exception is thrown regardless.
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
    /// Defaults both handler flags to true and fixes the address suffix.
    /// </summary>
    public RetourenServiceQueryV9BaseClient(string uri) : this(uri, true, true, "v9/IRetourenServiceQuery")
    {
    }

    public RetourenServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler,
        bool useLostConnectionHandler) :
        this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IRetourenServiceQuery")
    {
    }

    private readonly object _lock = new();

    /// <summary>
    /// Stores the endpoint parts and handler flags, then builds the first channel.
    /// </summary>
    protected RetourenServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler,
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
            // Only builds when no channel exists, so a second call without Close does nothing.
            if (_remoteService == null)
            {
                // Concatenation inserts no separator, so _uri has to end with a slash.
                var endpoint = new global::System.ServiceModel.EndpointAddress(_uri + _serviceAddress);
                var binding = new global::System.ServiceModel.BasicHttpBinding
                {
                    // 20 × 1024 × 1024 = 20971520. The quota values below use the same limit.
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
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, xmlDictionaryReaderQuotas);
                var cFactory = new global::System.ServiceModel.ChannelFactory<Contracts.ERP.Service.v9.IRetourenServiceQuery>(binding, endpoint);
                
                // Behaviors have to be attached before CreateChannel opens the factory.
                foreach (var operationDescription in cFactory.Endpoint.Contract.Operations)
                {
                    operationDescription.Behaviors.Add(new global::QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
                }
                
                // Ten minutes per call is the operation timeout.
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
                    // A faulted channel is aborted. Otherwise it is closed, with Abort as the
                    // fallback.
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

                _remoteService = null;
            }
        }
    }

    /// <summary>
    /// Closes the channel and does not create a new one.
    /// </summary>
    public void Dispose()
    {
        Close();
    }
}
