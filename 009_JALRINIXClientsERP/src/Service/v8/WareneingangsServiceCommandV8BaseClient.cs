/*
 * Forwards calls to a remote IWareneingangsServiceCommand service through one shared WCF channel,
 * which is created at construction and guarded by _lock. Each operation optionally checks the
 * connection through IStatusHolder, reads the channel under the lock and calls it outside the
 * lock. Typed faults for missing, modified or locked elements are unwrapped to their Detail, and
 * the channel is kept. Any other failure runs Close then InitServiceClient before the exception is
 * rethrown or wrapped, so later calls use a new channel.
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
	/// <summary>
	/// Implements the remote contract, so callers can use this client in place of the channel
	/// itself.
	/// </summary>
	public class WareneingangsServiceCommandV8BaseClient : IWareneingangsServiceCommand, IDisposable
	{
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		/// <summary>
		/// Serializes reads and replacement of _remoteService across threads.
		/// </summary>
		private readonly object _lock = new object();

		internal IStatusHolder StatusHolder { set => _statusHolder = value; }

		/// <summary>
		/// Opens no connection itself, but leaves a ready channel in _remoteService. The endpoint
		/// is uri followed directly by serviceAddress.
		/// </summary>
		protected WareneingangsServiceCommandV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			InitServiceClient();
		}

		/// <summary>
		/// Enables both handlers and targets the default v8 service path.
		/// </summary>
		public WareneingangsServiceCommandV8BaseClient(string uri) : this(uri, true, true, "v8/IWareneingangsServiceCommand")
		{
		}

		public WareneingangsServiceCommandV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,
			"v8/IWareneingangsServiceCommand")
		{
		}

		/// <summary>
		/// Idempotent while a channel exists; it builds a new one only after Close has cleared the
		/// field.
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
					// Every reader quota is set to 20 * 1024 * 1024 = 20,971,520.
					var quotas = new XmlDictionaryReaderQuotas
					{
						MaxStringContentLength = 20 * 1024 * 1024,
						MaxArrayLength = 20 * 1024 * 1024,
						MaxBytesPerRead = 20 * 1024 * 1024,
						MaxDepth = 20 * 1024 * 1024,
						MaxNameTableCharCount = 20 * 1024 * 1024
					};
					// Sets the binding's ReaderQuotas property through reflection.
					transport.GetType().GetProperty("ReaderQuotas").SetValue(transport, quotas, null);

					var chanFact = new ChannelFactory<IWareneingangsServiceCommand>(transport, remoteAddress);
					// Behaviors must be attached to each operation before CreateChannel opens the
					// factory.
					foreach (var op in chanFact.Endpoint.Contract.Operations)
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					// Gives each remote call up to ten minutes before it times out.
					_remoteService = chanFact.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		/// <summary>
		/// Aborts a faulted channel, because Close would throw on it. Otherwise it closes
		/// gracefully and falls back to Abort if that throws. It always clears the field so
		/// InitServiceClient can rebuild.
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

		/// <summary>
		/// Disposal closes the channel through Close.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		private IWareneingangsServiceCommand _remoteService;
		private IStatusHolder _statusHolder;

		/// <summary>
		/// Copies the channel under _lock, then calls it outside the lock so that a long call does
		/// not block channel replacement by other threads.
		/// </summary>
		public void CreateOrderForRueckstand(
			System.Collections.Generic.IList<JALRINIX.Contracts.ERP.Data.RueckstandEntryDtoV1> createOrder
			, System.String erpUserId
			, System.String positionsNotiz
			)
		{
			IWareneingangsServiceCommand remoteService;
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

				remoteService.CreateOrderForRueckstand(
					createOrder,
					erpUserId,
					positionsNotiz
					);
			}
			catch (FaultException<ElementNotFoundException> ex)
			{
				// Unlike the return-service clients, this client also unwraps
				// ElementLockedException faults.
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<ElementLockedException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException ex)
			{
				// Untyped faults rebuild the channel and are rethrown. This clause must follow the
				// typed clauses and precede CommunicationException, its base type.
				Close();
				InitServiceClient();
				throw ex;
			}
			catch (ServerTooBusyException ex)
			{
				// Must precede the CommunicationException clause, because ServerTooBusyException
				// derives from it.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
			{
				// Rebuilds the channel, notifies the global handler when enabled, and wraps the
				// cause in LostWCFRemoteException.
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
				// WebException and TimeoutException are not CommunicationException types, so they
				// need their own clauses with the same connection-loss handling.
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
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}


		/// <summary>
		/// Takes no positionsNotiz, but otherwise uses the same call pattern and error mapping as
		/// CreateOrderForRueckstand.
		/// </summary>
		public void UpdateRueckstand(
			System.Collections.Generic.IList<JALRINIX.Contracts.ERP.Data.RueckstandEntryDtoV1> updateRueckstand
			, System.String erpUserId
			)
		{
			IWareneingangsServiceCommand remoteService;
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

				remoteService.UpdateRueckstand(
					updateRueckstand,
					erpUserId
					);
			}
			catch (FaultException<ElementNotFoundException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<ElementLockedException> ex)
			{
				throw ex.Detail;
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
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}


		/// <summary>
		/// Takes BestellInfoDtoV1 entries instead of RueckstandEntryDtoV1. Connection check,
		/// channel snapshot and error mapping match the other operations.
		/// </summary>
		public void CreateOrderForAktionen(
			System.Collections.Generic.IList<JALRINIX.Contracts.ERP.Data.BestellInfoDtoV1> createOrder
			, System.String erpUserId
			, System.String positionsNotiz
			)
		{
			IWareneingangsServiceCommand remoteService;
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

				remoteService.CreateOrderForAktionen(
					createOrder,
					erpUserId,
					positionsNotiz
					);
			}
			catch (FaultException<ElementNotFoundException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<DataModificationException> ex)
			{
				throw ex.Detail;
			}
			catch (FaultException<ElementLockedException> ex)
			{
				throw ex.Detail;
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
				// XML parsing failures rebuild the channel and are reported as
				// ErpDataServiceConfigurationException.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}
	}
}
