/*
 * Forwards GetGeneralInfo to a remote v5 IApothekenInfoServiceQuery endpoint over WCF and turns
 * transport failures into the program's own exceptions. The constructors store the base URI and
 * service path, then call InitServiceClient, which builds a BasicHttpBinding channel only while
 * _remoteService is null. Each call first asks the optional status holder to ensure a connection,
 * copies the current channel under _lock and invokes it outside the lock. On any handled failure
 * Close discards the channel and InitServiceClient builds a new one, so the next call starts on a
 * fresh channel while the exception still reaches the caller.
 */
using System;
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

namespace JALRINIX.Clients.ERP.Service.v5
{
	public class ApothekenInfoServiceQueryV5BaseClient : JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery, IDisposable
	{
		#region IApothekenInfoServiceQuery Members

		public JALRINIX.Contracts.ERP.Data.ApothekenInfoDtoV2 GetGeneralInfo()
		{
			try
			{
				// When no status holder has been set, the connection check is skipped and the call
				// goes straight to the channel.
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery remoteService;
				// Only the copy of the reference is locked, so a slow remote call does not block
				// Close or InitServiceClient on other threads.
				lock (_lock)
				{
					remoteService = _remoteService;
				}
				return remoteService.GetGeneralInfo();
			}
			catch (FaultException ex)
			{
				// FaultException and ServerTooBusyException both derive from
				// CommunicationException, so their handlers must stay above the
				// CommunicationException handler or they would never be reached.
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
				// The lost-connection handler runs only when the constructor flag enabled it; the
				// wrapped exception is thrown either way.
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
		/// Both handler flags default to true, and the client targets the v5 service path.
		/// </summary>
		public ApothekenInfoServiceQueryV5BaseClient(string uri) : this(uri, true, true, "v5/IApothekenInfoServiceQuery")
		{
		}

		public ApothekenInfoServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IApothekenInfoServiceQuery")
		{
		}

		protected ApothekenInfoServiceQueryV5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			InitServiceClient();
		}

		private readonly object _lock = new object();

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// The URI and path are joined with no separator, so the base URI must already
					// end where the service path begins.
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var binding = new BasicHttpBinding();
					// 20 * 1024 * 1024 is 20,971,520, the same value used for the message size and
					// for every reader quota below.
					binding.MaxReceivedMessageSize = 20 * 1024 * 1024;

					var readerQuotas = new XmlDictionaryReaderQuotas();
					readerQuotas.MaxStringContentLength = 20 * 1024 * 1024;
					readerQuotas.MaxArrayLength = 20 * 1024 * 1024;
					readerQuotas.MaxBytesPerRead = 20 * 1024 * 1024;
					readerQuotas.MaxDepth = 20 * 1024 * 1024;
					readerQuotas.MaxNameTableCharCount = 20 * 1024 * 1024;
					// The quotas are assigned through reflection on the binding's ReaderQuotas
					// property.
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);

					var factory = new ChannelFactory<JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery>(binding, endpoint);
					foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
					{
						// Behaviors are added before CreateChannel because the channel is built
						// from the contract description as it stands at that moment.
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// Each new channel gets a ten-minute operation timeout; a call running longer
					// surfaces as TimeoutException in GetGeneralInfo.
					_remoteService = factory.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private JALRINIX.Clients.ERP.Helper.IStatusHolder _statusHolder;

		internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

		private JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery _remoteService;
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
						// A faulted channel cannot close gracefully, so it is aborted; if a
						// graceful Close throws, Abort is the fallback.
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
					// Clearing the field is what lets the next InitServiceClient call build a new
					// channel instead of doing nothing.
					_remoteService = null;
				}
			}
		}

		/// <summary>
		/// Dispose releases the channel through the same Close path used after errors.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
