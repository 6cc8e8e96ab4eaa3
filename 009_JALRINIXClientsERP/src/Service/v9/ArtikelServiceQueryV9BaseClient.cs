using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v9;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace JALRINIX.Clients.ERP.Service.v9
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("QuabeTro.HD.Generator", "0.1")]
	[System.Diagnostics.DebuggerStepThrough]
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public class ArtikelServiceQueryV9BaseClient : IArtikelServiceQuery, Contracts.ERP.Service.v8.IArtikelServiceQuery, IDisposable
	{
		private IArtikelServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly object _lock = new object();
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;

		private IStatusHolder _statusHolder;
		internal IStatusHolder StatusHolder
		{
			set
			{
				this._statusHolder = value;
			}
		}
		public List<ArtikelDtoV2> FindByKey(List<ArtikelKeyDtoV1> artikel)
		{
			try
			{
				if (_statusHolder != null) this._statusHolder.EnsureConnected();
				IArtikelServiceQuery service;
				lock (this._lock)
				{
					service = this._remoteService;
				}
				return ((Contracts.ERP.Service.v8.IArtikelServiceQuery)service).FindByKey(artikel);
			}
			catch (FaultException f)
			{
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException st)
			{
				Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", st);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex2)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new LostWCFRemoteException("", ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new LostWCFRemoteException("", ex3);
			}
			catch (XmlException xe)
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", xe);
			}
		}
		public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel)
		{
			try
			{
				if (_statusHolder != null) this._statusHolder.EnsureConnected();
				IArtikelServiceQuery service;
				lock (this._lock)
				{
					service = this._remoteService;
				}
				return ((Contracts.ERP.Service.v8.IArtikelServiceQuery)service).OffeneNachfragenFor(artikel);
			}
			catch (FaultException f)
			{
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException st)
			{
				Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", st);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex2)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new LostWCFRemoteException("", ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new LostWCFRemoteException("", ex3);
			}
			catch (XmlException xe)
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", xe);
			}
		}
		public List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor)
		{
			try
			{
				if (_statusHolder != null) this._statusHolder.EnsureConnected();
				IArtikelServiceQuery service;
				lock (this._lock)
				{
					service = this._remoteService;
				}
				return ((Contracts.ERP.Service.v8.IArtikelServiceQuery)service).InventoryInfoFor(infosFor);
			}
			catch (FaultException f)
			{
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException st)
			{
				Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", st);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex2)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new LostWCFRemoteException("", ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new LostWCFRemoteException("", ex3);
			}
			catch (XmlException xe)
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", xe);
			}
		}
		public List<ArtikelAbsatzstatistikDtoV1> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
		{
			try
			{
				if (_statusHolder != null) this._statusHolder.EnsureConnected();
				IArtikelServiceQuery service;
				lock (this._lock)
				{
					service = this._remoteService;
				}
				return ((Contracts.ERP.Service.v8.IArtikelServiceQuery)service).GetAbsatzstatistik(artikel, startDatum, endDatum);
			}
			catch (FaultException f)
			{
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException st)
			{
				Close();
				this.InitServiceClient();
				throw new ErpDataServiceConfigurationException("", st);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex2)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new LostWCFRemoteException("", ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (this._useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new LostWCFRemoteException("", ex3);
			}
			catch (XmlException xe)
			{
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", xe);
			}
		}
		public ArtikelServiceQueryV9BaseClient(string uri)
			: this(uri, true, true, "v9/IArtikelServiceQuery")
		{
		}
		public ArtikelServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
			: this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IArtikelServiceQuery")
		{
		}

		protected ArtikelServiceQueryV9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			this._useClientCreationErrorHandler = useClientCreationErrorHandler;
			this._useLostConnectionHandler = useLostConnectionHandler;
			this._uri = uri;
			this._serviceAddress = serviceAddress;

			this.InitServiceClient();
		}
		internal void InitServiceClient()
		{
			lock (this._lock)
			{
				if (this._remoteService == null)
				{
					var lEndpointAddress = new EndpointAddress(this._uri + this._serviceAddress);
					var lBinding = new BasicHttpBinding();
					lBinding.MaxReceivedMessageSize = 20971520L;
					var quotas = new XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					lBinding.GetType().GetProperty("ReaderQuotas").SetValue(lBinding, quotas, null);
					var lChannelFactory = new ChannelFactory<IArtikelServiceQuery>(lBinding, lEndpointAddress);
					foreach (OperationDescription lOperation in lChannelFactory.Endpoint.Contract.Operations)
					{
						lOperation.Behaviors.Add(new QUAVABEX.WCF.Serialization.HyperionFormatterOperationBehavior());
					}
					this._remoteService = lChannelFactory.CreateChannel();
					((IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}
		internal void Close()
		{
			lock (this._lock)
			{
				if (this._remoteService != null)
				{
					try
					{
						if (((IContextChannel)this._remoteService).State == CommunicationState.Faulted)
						{
							((IContextChannel)this._remoteService).Abort();
						}
						else
						{
							((IContextChannel)this._remoteService).Close();
						}
					}
					catch (Exception)
					{
						((IContextChannel)this._remoteService).Abort();
					}
					this._remoteService = null;
				}
			}
		}
		public void Dispose()
		{
			this.Close();
		}
	}
}
