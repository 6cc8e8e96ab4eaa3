/*
 * Forwards calls to a remote IRetourenServiceCommand service over a WCF channel and converts
 * transport failures into client exceptions. The constructor builds the channel through
 * InitServiceClient. Each operation reads the shared _remoteService under _lock and calls it. On a
 * failure it runs Close then InitServiceClient, so the next call gets a new channel. Close and
 * InitServiceClient also take _lock, so replacing the channel cannot interleave with the read.
 * When an IStatusHolder is set, it is asked to ensure the connection before every call.
 */
using System;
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
	/// Implements the remote contract itself, so callers can use this client wherever an
	/// IRetourenServiceCommand is expected.
	/// </summary>
	public class RetourenServiceCommandV8BaseClient : IRetourenServiceCommand, IDisposable
	{
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		/// <summary>
		/// Guards _remoteService; taken by InitServiceClient, Close and the short read at the start
		/// of each operation.
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Write-only; while it is unset, every operation skips the EnsureConnected check.
		/// </summary>
		internal IStatusHolder StatusHolder { set => _statusHolder = value; }

		/// <summary>
		/// Creates the channel before returning, so _remoteService is set right after construction.
		/// The endpoint is uri and serviceAddress joined with no separator added, so uri must
		/// already end where the service path follows.
		/// </summary>
		protected RetourenServiceCommandV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			InitServiceClient();
		}

		/// <summary>
		/// Enables both handlers and uses the default v8 service path.
		/// </summary>
		public RetourenServiceCommandV8BaseClient(string uri) : this(uri, true, true, "v8/IRetourenServiceCommand")
		{
		}

		public RetourenServiceCommandV8BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,
			"v8/IRetourenServiceCommand")
		{
		}

		/// <summary>
		/// Builds a channel only when none exists; repeated calls do nothing until Close clears the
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
					// 20 * 1024 * 1024 = 20,971,520 bytes is the largest response message
					// accepted.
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
					// Assigns the quotas to the binding's ReaderQuotas property through reflection
					// rather than direct assignment.
					transport.GetType().GetProperty("ReaderQuotas").SetValue(transport, quotas, null);

					var chanFact = new ChannelFactory<IRetourenServiceCommand>(transport, remoteAddress);
					// Adds the formatter behavior to every contract operation before CreateChannel
					// opens the factory, because behaviors added later would not be applied to
					// this channel.
					foreach (var op in chanFact.Endpoint.Contract.Operations)
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					// A call may run up to ten minutes before it fails with a TimeoutException.
					_remoteService = chanFact.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		/// <summary>
		/// Close on a faulted channel would throw, so a faulted channel is aborted instead.
		/// Otherwise a graceful Close is tried, with Abort as the fallback if it throws. The field
		/// is cleared in every case, so the next InitServiceClient builds a new channel.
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
		/// Disposal only closes the channel through Close.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		private IRetourenServiceCommand _remoteService;
		private IStatusHolder _statusHolder;

		/// <summary>
		/// Copies the channel reference under _lock, then makes the remote call outside the lock,
		/// so a slow call does not block Close or InitServiceClient. Typed service faults are
		/// unwrapped and their Detail is rethrown, leaving the channel in place.
		/// </summary>
		public JALRINIX.Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt(
			JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto
			, System.String erpUserId
			)
		{
			IRetourenServiceCommand remoteService;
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

				return remoteService.CreateLieferantenRetoureOhneEntgelt(
					retoureDto,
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
			catch (FaultException ex)
			{
				// Any other fault rebuilds the channel and is rethrown. This clause must follow
				// the typed FaultException<T> clauses and precede CommunicationException, because
				// FaultException derives from CommunicationException.
				Close();
				InitServiceClient();
				throw ex;
			}
			catch (ServerTooBusyException ex)
			{
				// ServerTooBusyException derives from CommunicationException, so it must be caught
				// first to be reported as a configuration error.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
			catch (CommunicationException ex)
			{
				// Connection loss: the channel is rebuilt, the global handler is notified when
				// enabled, and the cause is wrapped in LostWCFRemoteException.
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
				// XML parsing failures rebuild the channel and are reported as a configuration
				// error.
				Close();
				InitServiceClient();
				throw new ErpDataServiceConfigurationException("", ex);
			}
		}


		/// <summary>
		/// Follows the same call pattern and error mapping as CreateLieferantenRetoureOhneEntgelt.
		/// </summary>
		public JALRINIX.Contracts.ERP.Data.CreateRetoureResultDtoV1 CreateRueckrufRetoure(
			JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retoureDto
			, System.String erpUserId
			)
		{
			IRetourenServiceCommand remoteService;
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

				return remoteService.CreateRueckrufRetoure(
					retoureDto,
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
		/// Returns nothing, so success means no exception was thrown. Errors are mapped the same
		/// way as in the other operations.
		/// </summary>
		public void SetRetourenPositionAsGutgeschrieben(
			JALRINIX.Contracts.ERP.Data.RetoureDtoV2 retourenPositionDtoPk
			, System.String erpUserId
			, System.String belegnummer
			, System.Decimal wert
			)
		{
			IRetourenServiceCommand remoteService;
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

				remoteService.SetRetourenPositionAsGutgeschrieben(
					retourenPositionDtoPk,
					erpUserId,
					belegnummer,
					wert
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
	}
}
