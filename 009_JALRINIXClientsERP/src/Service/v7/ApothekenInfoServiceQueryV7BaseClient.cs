/*
 * Keeps one WCF channel to the remote IApothekenInfoServiceQuery endpoint and forwards
 * GetGeneralInfo to it. The constructor builds the channel through InitServiceClient. Each call
 * first lets the optional status holder run EnsureConnected, then copies the channel under _lock
 * and calls it outside the lock. On any caught failure the channel is torn down by Close and
 * rebuilt by InitServiceClient before the exception is rethrown or wrapped, so the next call
 * starts on a fresh channel.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using Services = JALRINIX.Clients.ERP.Services;
using Reflection = System.Reflection;
using JALRINIX.Clients.ERP.Exceptions;

namespace JALRINIX.Clients.ERP.Service.v7
{
	using Contracts = JALRINIX.Contracts.ERP;
	/// <summary>
	/// Client to ApothekenInfoServcieQuery
	/// </summary>
	public class ApothekenInfoServiceQueryV7BaseClient : global::JALRINIX.Contracts.ERP.Service.v7.IApothekenInfoServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery,
		IDisposable
	{
		/// <summary>
		/// Shared by all calls and read or written only under _lock; it is null only between Close
		/// and the next InitServiceClient.
		/// </summary>
		private Contracts.Service.v7.IApothekenInfoServiceQuery _remoteService;

		private readonly object _lock = new object();
		private readonly string _serviceAddress = null;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;

		private Helper.IStatusHolder _statusHolder;
		/// <summary>
		/// Set-only; while it stays null, calls skip the EnsureConnected check.
		/// </summary>
		internal Helper.IStatusHolder StatusHolder
		{
			set
			{
				_statusHolder = value;
			}
		}

		public ApothekenInfoServiceQueryV7BaseClient(string uri) : this(uri, true, true)
		{
		}
		public ApothekenInfoServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IApothekenInfoServiceQuery")
		{
		}

		/// <summary>
		/// Lets subclasses use another service path; the channel is built here, so construction
		/// throws if _uri plus serviceAddress is not an absolute URI.
		/// </summary>
		protected ApothekenInfoServiceQueryV7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
				// Makes the method a no-op while a channel exists, so the catch blocks can call it
				// right after Close.
				if (_remoteService != null) return;

				// Plain concatenation with no separator: a uri ending in '/' gives uri followed by
				// v7/IApothekenInfoServiceQuery, while a uri without it runs the two parts
				// together.
				var endpoint = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

				var basicHttpBinding = new System.ServiceModel.BasicHttpBinding
				{
					MaxReceivedMessageSize = 20971520
				};
				// Every reader quota gets the same value as MaxReceivedMessageSize, 20971520. The
				// quotas are applied to ReaderQuotas by reflection just below; without that step
				// the binding keeps its smaller default quotas.
				var quotas = new System.Xml.XmlDictionaryReaderQuotas
				{
					MaxStringContentLength = 20971520,
					MaxArrayLength = 20971520,
					MaxBytesPerRead = 20971520,
					MaxDepth = 20971520,
					MaxNameTableCharCount = 20971520
				};
				((Reflection::PropertyInfo) basicHttpBinding.GetType().GetProperty("ReaderQuotas")).SetValue(basicHttpBinding, quotas);

				var channelFactory = new System.ServiceModel.ChannelFactory<Contracts.Service.v7.IApothekenInfoServiceQuery>(basicHttpBinding, endpoint);
				// Behaviors must be added before CreateChannel opens the factory, and each
				// operation of the contract gets its own instance.
				foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
				{
					op.Behaviors.Add(new HyperionFormatterOperationBehavior());
				}
				// The new channel gets a ten-minute operation timeout; a slower call ends in
				// TimeoutException, which the call's catch handles.
				_remoteService = channelFactory.CreateChannel();
				((IContextChannel)_remoteService).OperationTimeout = new System.TimeSpan(0, 10, 0);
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
						// A faulted channel cannot be closed gracefully, so it is aborted; Close
						// on a healthy channel can still throw, and the catch then aborts instead.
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
					// Clearing the field is what lets the next InitServiceClient build a new
					// channel.
					_remoteService = null;
				}
			}
		}
		public JALRINIX.Contracts.ERP.Data.ApothekenInfoDtoV3 GetGeneralInfo()
		{
			// Every handler resets the channel before leaving. FaultException and
			// ServerTooBusyException derive from CommunicationException, so their catches must
			// come before the CommunicationException catch, or C# rejects the order.
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.Service.v7.IApothekenInfoServiceQuery remote;
				lock (_lock)
				{
					remote = _remoteService;
				}
				// The operation is invoked through the v6 contract type.
				return ((global::JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery) remote).GetGeneralInfo();
			}
			catch (FaultException faultException) //thrown by the service.
			{
				Close();
				InitServiceClient();
				// Service faults are passed on unchanged, not wrapped.
				throw faultException;
			}
			catch (System.ServiceModel.ServerTooBusyException stbException) 
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", stbException);
			}
			catch (System.ServiceModel.CommunicationException cException) 
			{
				Close();
				InitServiceClient();
				// Communication, web and timeout failures go to the shared lost-connection handler
				// when the flag is set, and are then wrapped in LostWCFRemoteException whether or
				// not the flag is set.
				if (_useLostConnectionHandler)
				{
					Services.ServiceClientConfig.LostConnectionHandler(cException);
				}
				throw new LostWCFRemoteException("", cException);
			}
			catch (WebException webException) //thrown by a lost connection.
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					Services.ServiceClientConfig.LostConnectionHandler(webException);
				}
				throw new LostWCFRemoteException("", webException);
			}
			catch (System.TimeoutException tException)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					Services.ServiceClientConfig.LostConnectionHandler(tException);
				}
				throw new LostWCFRemoteException("", tException);
			}
			catch (XmlException xmlException)
			{
				Close();
				InitServiceClient();
				// XML and server-busy failures are wrapped as configuration errors and never reach
				// the lost-connection handler.
				throw new ErpDataServiceConfigurationException("", xmlException);
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
