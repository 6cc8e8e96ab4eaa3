/*
 * Provides the client for the v8 IWareneingangsServiceQuery contract and the Unity registrations
 * for the v8 service clients. The client keeps one WCF channel. The constructor builds it through
 * InitServiceClient, and after each caught failure Close and InitServiceClient replace it. Each
 * query first runs the optional status holder's EnsureConnected, copies the channel under _lock,
 * then calls it outside the lock through an older contract type, from v7 down to v1.
 * DataServiceClients.SetupContainer registers one shared status holder and transient clients for a
 * base uri, so each resolve yields a new client with its own channel that shares that holder.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using Unity;
using QUAVABEX.WCF.Serialization;
using Services = JALRINIX.Clients.ERP.Services;
using Reflection = System.Reflection;
using JALRINIX.Clients.ERP.Exceptions;

namespace JALRINIX.Clients.ERP.Service.v8
{
	using Contracts = JALRINIX.Contracts.ERP;
	/// <summary>
	/// Client for the Wareneingangs service.
	/// </summary>
	public class WareneingangsServiceQueryV8BaseClient : global::JALRINIX.Contracts.ERP.Service.v8.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v7.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v5.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v4.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v3.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v2.IWareneingangsServiceQuery,
		global::JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery,
		IDisposable
	{
		/// <summary>
		/// Typed as the v8 contract, which is what the factory builds the channel for; the queries
		/// cast it to older contract types before calling.
		/// </summary>
		private Contracts.Service.v8.IWareneingangsServiceQuery _remoteService;

		private readonly object _lock = new object();
		private readonly string _serviceAddress = null;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;

		private Helper.IStatusHolder _statusHolder;
		/// <summary>
		/// Filled by SetupContainer through InjectionProperty. It stays null when the client is
		/// constructed directly, and then no connection check runs.
		/// </summary>
		internal Helper.IStatusHolder StatusHolder
		{
			set
			{
				_statusHolder = value;
			}
		}

		/// <summary>
		/// SetupContainer's InjectionConstructor(uri) selects this overload, so clients from the
		/// container run with both handler flags set and the default service path.
		/// </summary>
		public WareneingangsServiceQueryV8BaseClient(string uri) : this(uri, true, true)
		{
		}
		public WareneingangsServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IWareneingangsServiceQuery")
		{
		}

		/// <summary>
		/// Builds the channel at once; a uri that does not join with serviceAddress into an
		/// absolute URI makes construction throw.
		/// </summary>
		protected WareneingangsServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
				// Returns early while a channel exists, so the catch blocks can call it right
				// after Close and it builds at most one channel per reset.
				if (_remoteService != null) return;

				// No separator is added: with a uri ending in '/' the address is the uri followed
				// by v8/IWareneingangsServiceQuery, and without the slash the two parts run
				// together.
				var endpoint = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

				var basicHttpBinding = new System.ServiceModel.BasicHttpBinding
				{
					MaxReceivedMessageSize = 20971520
				};
				// All reader quotas use the same 20971520 as MaxReceivedMessageSize. They reach
				// the binding only through the reflective ReaderQuotas assignment below; skipping
				// it leaves the smaller default quotas in place.
				var quotas = new System.Xml.XmlDictionaryReaderQuotas
				{
					MaxStringContentLength = 20971520,
					MaxArrayLength = 20971520,
					MaxBytesPerRead = 20971520,
					MaxDepth = 20971520,
					MaxNameTableCharCount = 20971520
				};
				((Reflection::PropertyInfo) basicHttpBinding.GetType().GetProperty("ReaderQuotas")).SetValue(basicHttpBinding, quotas);

				var channelFactory = new System.ServiceModel.ChannelFactory<Contracts.Service.v8.IWareneingangsServiceQuery>(basicHttpBinding, endpoint);
				// Behaviors have to be attached before CreateChannel opens the factory; later
				// changes to the description would not apply.
				foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
				{
					op.Behaviors.Add(new HyperionFormatterOperationBehavior());
				}
				// The channel's operation timeout is then set to ten minutes, and longer calls
				// surface as TimeoutException in the query methods.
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
						// A faulted channel is aborted because it cannot close gracefully; if
						// Close throws on a healthy channel, the catch aborts it instead.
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
					// Nulling the field lets the following InitServiceClient build a fresh
					// channel.
					_remoteService = null;
				}
			}
		}
		/// <summary>
		/// Passes the article list and date range through unchanged and invokes the operation
		/// through the v7 contract type.
		/// </summary>
		public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.BestellInfoDtoV1> GetBestellInfo(System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel,System.DateTime startDatum,System.DateTime endDatum)
		{
			// Every catch resets the channel before leaving. FaultException and
			// ServerTooBusyException derive from CommunicationException, so their catches must
			// precede it, or C# rejects the order.
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.Service.v8.IWareneingangsServiceQuery remote;
				// Only the copy of the field is locked, so several calls can be in flight on the
				// same channel at once.
				lock (_lock)
				{
					remote = _remoteService;
				}
				return ((global::JALRINIX.Contracts.ERP.Service.v7.IWareneingangsServiceQuery) remote).GetBestellInfo(artikel, startDatum, endDatum);
			}
			catch (FaultException faultException) //thrown by the service.
			{
				Close();
				InitServiceClient();
				// Faults raised by the service are passed on as they are.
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
				// Communication, web and timeout failures are reported to the shared
				// lost-connection handler only when the flag is set, and are wrapped in
				// LostWCFRemoteException either way.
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
				// XML and server-busy failures become configuration errors and skip the
				// lost-connection handler.
				throw new ErpDataServiceConfigurationException("", xmlException);
			}
		}
		/// <summary>
		/// Same guard and error handling as GetBestellInfo; only the contract type used for the
		/// call differs, here v3.
		/// </summary>
		public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.WareneingangDtoV1> GetRueckstaende()
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.Service.v8.IWareneingangsServiceQuery remote;
				lock (_lock)
				{
					remote = _remoteService;
				}
				return ((global::JALRINIX.Contracts.ERP.Service.v3.IWareneingangsServiceQuery) remote).GetRueckstaende();
			}
			catch (FaultException faultException) //thrown by the service.
			{
				Close();
				InitServiceClient();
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
				throw new ErpDataServiceConfigurationException("", xmlException);
			}
		}
		/// <summary>
		/// Invoked through the v1 contract with the since value passed unchanged.
		/// </summary>
		public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.WareneingangDtoV1> GetWareneingaengeModifiedSince(System.DateTime since)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.Service.v8.IWareneingangsServiceQuery remote;
				lock (_lock)
				{
					remote = _remoteService;
				}
				return ((global::JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery) remote).GetWareneingaengeModifiedSince(since);
			}
			catch (FaultException faultException) //thrown by the service.
			{
				Close();
				InitServiceClient();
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
				throw new ErpDataServiceConfigurationException("", xmlException);
			}
		}
		/// <summary>
		/// Sends the given DTO as the only argument through the v1 contract and returns the
		/// service's reply as it comes.
		/// </summary>
		public JALRINIX.Contracts.ERP.Data.WareneingangDtoV1 FindOneByKey(JALRINIX.Contracts.ERP.Data.WareneingangDtoV1 wareneingang)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				Contracts.Service.v8.IWareneingangsServiceQuery remote;
				lock (_lock)
				{
					remote = _remoteService;
				}
				return ((global::JALRINIX.Contracts.ERP.Service.v1.IWareneingangsServiceQuery) remote).FindOneByKey(wareneingang);
			}
			catch (FaultException faultException) //thrown by the service.
			{
				Close();
				InitServiceClient();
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
				throw new ErpDataServiceConfigurationException("", xmlException);
			}
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>
	/// Holds only the Unity wiring for the v8 clients and keeps no state of its own.
	/// </summary>
	public class DataServiceClients
	{
		public static void SetupContainer(Unity.IUnityContainer container, string uri)
		{
			// An IStatusHolder the caller registered beforehand is kept. Otherwise StatusHolder is
			// registered as a singleton, so all clients resolved from this container share one
			// instance.
			if (!container.IsRegistered<Helper.IStatusHolder>())
			{
				container.RegisterType<Helper.IStatusHolder, Helper.StatusHolder>(new Unity.Lifetime.SingletonLifetimeManager());
			}

			// Each client type is registered transient. InjectionConstructor(uri) picks the
			// single-string constructor, and InjectionProperty("StatusHolder") has Unity set that
			// property from the container's IStatusHolder registration.
			container.RegisterType<Service.v8.ApothekenInfoServiceQueryV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			// Mapping the contract interface onto the concrete type makes resolving the interface
			// go through the concrete registration above, so it gets the same uri and status
			// holder.
			container.RegisterType<Contracts.Service.v8.IApothekenInfoServiceQuery, Service.v8.ApothekenInfoServiceQueryV8BaseClient>();
			container.RegisterType<Service.v8.ArtikelServiceQueryV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IArtikelServiceQuery, Service.v8.ArtikelServiceQueryV8BaseClient>();
			container.RegisterType<Service.v8.GeschaeftspartnerServiceQueryV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IGeschaeftspartnerServiceQuery, Service.v8.GeschaeftspartnerServiceQueryV8BaseClient>();
			container.RegisterType<Service.v8.RetourenServiceCommandV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IRetourenServiceCommand, Service.v8.RetourenServiceCommandV8BaseClient>();
			container.RegisterType<Service.v8.RetourenServiceQueryV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IRetourenServiceQuery, Service.v8.RetourenServiceQueryV8BaseClient>();
			container.RegisterType<Service.v8.WareneingangsServiceCommandV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IWareneingangsServiceCommand, Service.v8.WareneingangsServiceCommandV8BaseClient>();
			// The same pair repeats for every v8 client; a new client type needs both lines,
			// because a type registered only by interface would be built without the uri and
			// status-holder injection.
			container.RegisterType<Service.v8.WareneingangsServiceQueryV8BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
			container.RegisterType<Contracts.Service.v8.IWareneingangsServiceQuery, Service.v8.WareneingangsServiceQueryV8BaseClient>();
		}
	}
}
