/*
 * Forwards the single read operation of IRetourenServiceQuery over a WCF channel that is built at
 * construction. The operation reads the channel under _lock and calls it. After any caught
 * failure, Close and InitServiceClient replace the channel before the exception leaves, so the
 * next query runs on a new channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net;
using System.Xml;
using QUAVABEX.WCF.Serialization;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Clients.ERP.Helper;
using JALRINIX.Clients.ERP.Services;
using System.Collections.Concurrent;
using System.Reflection;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.Contracts.ERP.Service.v8;

namespace JALRINIX.Clients.ERP.Service.v8
{
	public class RetourenServiceQueryV8BaseClient : IRetourenServiceQuery, IDisposable
	{
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private readonly object _lock = new object();

		/// <summary>
		/// Optional; if it is null, the EnsureConnected check is skipped.
		/// </summary>
		internal IStatusHolder StatusHolder { set => _statusHolder = value; }

		/// <summary>
		/// Builds the channel immediately. The endpoint is uri with serviceAddress appended as-is.
		/// </summary>
		protected RetourenServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			InitServiceClient();
		}

		public RetourenServiceQueryV8BaseClient(string uri) : this(uri, true, true, "v8/IRetourenServiceQuery")
		{
		}

		public RetourenServiceQueryV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,
			"v8/IRetourenServiceQuery")
		{
		}

		/// <summary>
		/// Does nothing while a channel exists. Otherwise it applies 20 MiB message and reader
		/// quotas and a ten-minute operation timeout.
		/// </summary>
		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					var remoteAddress = new EndpointAddress(
						_uri + _serviceAddress
					);
					var transport = new BasicHttpBinding
					{
						MaxReceivedMessageSize = 20 * 1024 * 1024
					};
					var quotas = new XmlDictionaryReaderQuotas
					{
						MaxStringContentLength = 20 * 1024 * 1024,
						MaxArrayLength = 20 * 1024 * 1024,
						MaxBytesPerRead = 20 * 1024 * 1024,
						MaxDepth = 20 * 1024 * 1024,
						MaxNameTableCharCount = 20 * 1024 * 1024
					};
					transport.GetType().GetProperty("ReaderQuotas").SetValue(transport, quotas, null);

					var chanFact = new ChannelFactory<IRetourenServiceQuery>(transport, remoteAddress);
					foreach (var op in chanFact.Endpoint.Contract.Operations)
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					_remoteService = chanFact.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		/// <summary>
		/// Aborts a faulted channel and closes any other one, falling back to Abort if Close
		/// throws. The field is cleared in every case.
		/// </summary>
		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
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

					_remoteService = null;
				}
			}
		}

		public void Dispose()
		{
			Close();
		}

		private IRetourenServiceQuery _remoteService;
		private IStatusHolder _statusHolder;

		/// <summary>
		/// Returns the list exactly as the remote call delivers it. There are no typed fault
		/// clauses here, so every service fault, typed or not, is handled by the FaultException
		/// clause and triggers a channel rebuild.
		/// </summary>
		public System.Collections.Generic.List<JALRINIX.Contracts.ERP.Data.RetoureDtoV2> GetRetourenModifiedSince(
			System.DateTime since
			)
		{
			IRetourenServiceQuery remoteService;
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}

				lock (_lock)
				{
					remoteService = _remoteService;
				}

				return remoteService.GetRetourenModifiedSince(
					since
					);
			}
			catch (FaultException ex)
			{
				// This clause must come before CommunicationException, from which FaultException
				// derives.
				Close();
				InitServiceClient();
				throw ex;
			}
			catch (ServerTooBusyException ex)
			{
				// ServerTooBusyException is also a CommunicationException, so its clause must
				// precede that one.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
			{
				// The connection-loss handler runs only if it was enabled in the constructor. The
				// cause is wrapped in LostWCFRemoteException either way.
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler.Invoke(ex);
				}

				throw new LostWCFRemoteException("", ex);
			}
			catch (WebException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler.Invoke(ex);
				}

				throw new LostWCFRemoteException("", ex);
			}
			catch (TimeoutException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler.Invoke(ex);
				}

				throw new LostWCFRemoteException("", ex);
			}
			catch (XmlException ex)
			{
				// XML parsing failures rebuild the channel and surface as a configuration error.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}
	}
}
