/*
 * Wraps a WCF channel to the Wareneingangs query service so that each call first checks that the
 * data service is ready and then runs on the current channel. On a transport, timeout, fault or
 * XML error, the channel is torn down and rebuilt before the error is rethrown or wrapped, so the
 * next call starts on a new channel. The channel is created in the constructor and replaced only
 * by Close followed by InitServiceClient, both under one lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v1;

namespace JALRINIX.Clients.ERP.Service.v1
{
	public class WareneingangsServiceQueryV1BaseClient :
		IWareneingangsServiceQuery, IDisposable
	{
		private readonly object _lock = new object();
		/// <summary>
		/// The current channel; it is null only between Close and the InitServiceClient that
		/// follows it.
		/// </summary>
		private IWareneingangsServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private IStatusHolder _statusHolder;

		/// <summary>
		/// Set by the container through property injection; when it is left null, calls skip the
		/// readiness check.
		/// </summary>
		internal IStatusHolder StatusHolder
		{
			set { _statusHolder = value; }
		}

		public List<WareneingangDtoV1> GetWareneingaengeModifiedSince(DateTime since)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}

				var remoteService = default(IWareneingangsServiceQuery);
				// Reads the channel under the lock and then calls outside it, so a slow request
				// does not block Close or InitServiceClient on other threads.
				lock (_lock)
				{
					remoteService = _remoteService;
				}

				return remoteService.GetWareneingaengeModifiedSince(since);
			}
			catch (FaultException faultEx)
			{
				// FaultException and ServerTooBusyException derive from CommunicationException, so
				// their handlers must stay ahead of that one or they would never run. A fault is
				// passed on unchanged once the channel is renewed.
				this.Close();
				this.InitServiceClient();
				throw faultEx;
			}
			catch (ServerTooBusyException busyEx)
			{
				this.Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", busyEx);
			}
			catch (CommunicationException commEx)
			{
				this.Close();
				this.InitServiceClient();
				// The configured handler is only notified; LostWCFRemoteException is thrown
				// afterwards unless the handler itself throws.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(commEx);
				}
				throw new LostWCFRemoteException("", commEx);
			}
			catch (WebException webEx)
			{
				this.Close();
				this.InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(webEx);
				}
				throw new LostWCFRemoteException("", webEx);
			}
			catch (TimeoutException toEx)
			{
				this.Close();
				this.InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(toEx);
				}
				throw new LostWCFRemoteException("", toEx);
			}
			catch (XmlException xmlEx)
			{
				this.Close();
				this.InitServiceClient();
				// An unreadable XML reply is reported as a configuration problem rather than as a
				// lost connection.
				throw new ErpDataServiceConfigurationException("", xmlEx);
			}
		}

		/// <summary>
		/// Uses the same guard, channel read and error handling as GetWareneingaengeModifiedSince.
		/// </summary>
		public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}

				var remoteService = default(IWareneingangsServiceQuery);
				lock (_lock)
				{
					remoteService = _remoteService;
				}

				return remoteService.FindOneByKey(wareneingang);
			}
			catch (FaultException faultEx)
			{
				this.Close();
				this.InitServiceClient();
				throw faultEx;
			}
			catch (ServerTooBusyException busyEx)
			{
				this.Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", busyEx);
			}
			catch (CommunicationException commEx)
			{
				this.Close();
				this.InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(commEx);
				}
				throw new LostWCFRemoteException("", commEx);
			}
			catch (WebException webEx)
			{
				this.Close();
				this.InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(webEx);
				}
				throw new LostWCFRemoteException("", webEx);
			}
			catch (TimeoutException toEx)
			{
				this.Close();
				this.InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(toEx);
				}
				throw new LostWCFRemoteException("", toEx);
			}
			catch (XmlException xmlEx)
			{
				this.Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", xmlEx);
			}
		}

		/// <summary>
		/// Enables both handler flags and uses the default relative address, which is appended to
		/// uri as plain text, so uri must end with a separator.
		/// </summary>
		public WareneingangsServiceQueryV1BaseClient(
			string uri) : this(uri, true, true, "v1/IWareneingangsServiceQuery")
		{
		}

		public WareneingangsServiceQueryV1BaseClient(
			string uri,
			bool useClientCreationErrorHandler, 
			bool useLostConnectionHandler) : this(
				uri, 
				useClientCreationErrorHandler, 
				useLostConnectionHandler, "v1/IWareneingangsServiceQuery")
		{
		}

		protected WareneingangsServiceQueryV1BaseClient(
			string uri,
			bool useClientCreationErrorHandler, 
			bool useLostConnectionHandler, 
			string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			this.InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				// Does nothing while a channel exists, so repeated calls create at most one
				// channel.
				if (_remoteService == null)
				{
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var binding = new BasicHttpBinding();
					// The same 20971520 limit is applied to the received message size and to each
					// reader quota.
					binding.MaxReceivedMessageSize = 20971520;
					var quotas = new XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
					var factory = new ChannelFactory<IWareneingangsServiceQuery>(binding, endpoint);
					foreach (var operationDescription in factory.Endpoint.Contract.Operations)
					{
						// Each operation of the contract gets the formatter behavior before the
						// channel is created, which changes how its messages are serialized.
						operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// Each call on this channel may run for up to ten minutes before a
					// TimeoutException is raised.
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
						var commClient = ((IContextChannel) _remoteService);
						// A faulted channel cannot be closed gracefully, so it is aborted, and if
						// Close throws, the catch aborts it instead. In every case the field is
						// cleared so that InitServiceClient builds a new channel.
						if (commClient.State == CommunicationState.Faulted)
						{
							commClient.Abort();
						}
						else
						{
							commClient.Close();
						}
					}
					catch (Exception)
					{
						((IContextChannel) _remoteService).Abort();
					}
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
