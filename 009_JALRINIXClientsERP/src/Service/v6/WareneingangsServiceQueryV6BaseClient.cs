/*
 * Queries goods-receipt data from a remote v6 IWareneingangsServiceQuery endpoint over WCF. One
 * client instance answers for the v1 through v6 versions of the contract. Construction stores the
 * base URI and service path and builds the channel at once through InitServiceClient, which acts
 * only while _remoteService is null. Each of the three query methods follows the same path: an
 * optional connection check through the status holder, a locked read of the current channel, then
 * the remote call made outside the lock. On a handled error the method closes the channel and
 * immediately rebuilds it, then rethrows or wraps the error, so the next call runs on a fresh
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Clients.ERP.Service.v6
{
	/// <summary>
	/// The class implements all six contract versions, but its channel is always created for the v6
	/// contract and reached through casts.
	/// </summary>
	public class WareneingangsServiceQueryV6BaseClient : JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery,
		JALRINIX.Contracts.ERP.Service.v5.IWareneingangsServiceQuery, JALRINIX.Contracts.ERP.Service.v4.IWareneingangsServiceQuery, JALRINIX.Contracts.ERP.Service.v3.IWareneingangsServiceQuery,
		JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery, JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery, IDisposable
	{
		#region IWareneingangsServiceQuery Members

		/// <summary>
		/// Returns the service's list as received; nothing is filtered or copied on the client
		/// side.
		/// </summary>
		public System.Collections.Generic.List<WareneingangDtoV1> GetRueckstaende()
		{
			try
			{
				// While no status holder has been injected, EnsureConnected is skipped and a dead
				// connection only shows up as an exception from the remote call.
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.ERP.Service.v6.IWareneingangsServiceQuery remoteService;
				// The reference is copied under the lock so that a concurrent Close and rebuild
				// cannot swap the channel in the middle of this method.
				lock (_lock)
				{
					remoteService = _remoteService;
				}
				// The v6 channel is cast to the v3 contract so that GetRueckstaende is called as
				// that contract's operation.
				return ((JALRINIX.Contracts.ERP.Service.v3.IWareneingangsServiceQuery)remoteService).GetRueckstaende();
			}
			catch (FaultException ex)
			{
				// FaultException must be caught before CommunicationException, its base type. The
				// rethrown fault still reaches the caller, but only after the channel has been
				// replaced.
				Close();
				InitServiceClient();
				throw ex;
			}
			catch (ServerTooBusyException ex)
			{
				Close();
				InitServiceClient();
				// A busy server is reported as ErpDataServiceConfigurationException, not as a lost
				// connection, and the lost-connection handler is not called.
				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				// LostConnectionHandler is called only when the constructor flag allows it;
				// LostWCFRemoteException is thrown in both cases.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (TimeoutException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (XmlException ex)
			{
				// Malformed or over-quota XML in a reply is reported as a configuration error.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}

		/// <summary>
		/// The since value is sent unchanged to the service, which decides what counts as modified
		/// after it.
		/// </summary>
		public System.Collections.Generic.List<WareneingangDtoV1> GetWareneingaengeModifiedSince(System.DateTime since)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.ERP.Service.v6.IWareneingangsServiceQuery remoteService;
				lock (_lock)
				{
					remoteService = _remoteService;
				}
				// This call goes through the v1 contract.
				return ((JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery)remoteService).GetWareneingaengeModifiedSince(since);
			}
			catch (FaultException ex)
			{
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
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (TimeoutException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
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
		/// The DTO passed in carries the key to look up, and the service's matching object is
		/// returned as is.
		/// </summary>
		public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.ERP.Service.v6.IWareneingangsServiceQuery remoteService;
				lock (_lock)
				{
					remoteService = _remoteService;
				}
				return ((JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery)remoteService).FindOneByKey(wareneingang);
			}
			catch (FaultException ex)
			{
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
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (TimeoutException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (XmlException ex)
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}

		#endregion

		/// <summary>
		/// Both handler flags default to true, and the client targets the v6 service path.
		/// </summary>
		public WareneingangsServiceQueryV6BaseClient(string uri) : this(uri, true, true, "v6/IWareneingangsServiceQuery")
		{
		}

		public WareneingangsServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IWareneingangsServiceQuery")
		{
		}

		/// <summary>
		/// Protected so that a derived client can supply a different service path while reusing the
		/// same setup.
		/// </summary>
		protected WareneingangsServiceQueryV6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// The channel exists as soon as construction finishes, so the first call does not need
			// to build it.
			InitServiceClient();
		}

		private readonly object _lock = new object();

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				// The null check makes repeated calls harmless; only a preceding Close makes this
				// build a new channel.
				if (_remoteService == null)
				{
					// Plain concatenation, so the base URI needs its trailing separator for the v6
					// path to attach correctly.
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var binding = new BasicHttpBinding();
					// 20 * 1024 * 1024 gives a 20,971,520-byte limit for a received message, and
					// the same value is reused for each reader quota.
					binding.MaxReceivedMessageSize = 20 * 1024 * 1024;

					var readerQuotas = new XmlDictionaryReaderQuotas();
					readerQuotas.MaxStringContentLength = 20 * 1024 * 1024;
					readerQuotas.MaxArrayLength = 20 * 1024 * 1024;
					readerQuotas.MaxBytesPerRead = 20 * 1024 * 1024;
					readerQuotas.MaxDepth = 20 * 1024 * 1024;
					readerQuotas.MaxNameTableCharCount = 20 * 1024 * 1024;
					// The quotas are applied to the binding through reflection on its ReaderQuotas
					// property.
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);

					var factory = new ChannelFactory<JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery>(binding, endpoint);
					foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
					{
						// Every operation of the v6 contract gets the formatter behavior, and this
						// happens before the channel is created from that description.
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// The new channel's operation timeout is set to ten minutes.
					_remoteService = factory.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

		/// <summary>
		/// This property is set-only and is the target that DataServiceClients injects by name.
		/// </summary>
		internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

		private JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;

		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
						// Abort is used for a faulted channel and as the fallback when a graceful
						// Close throws, so Close itself never lets an exception escape.
						if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
						{
							((ICommunicationObject)_remoteService).Abort();
						}
						else
						{
							((ICommunicationObject)_remoteService).Close();
						}
					}
					catch (Exception)
					{
						((ICommunicationObject)_remoteService).Abort();
					}
					// Nulling the field under the same lock is what allows InitServiceClient to
					// build the replacement.
					_remoteService = null;
				}
			}
		}

		/// <summary>
		/// Disposing closes the channel through the same path used after errors.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
