/*
 * Holds process-wide callbacks that service clients invoke on endpoint-creation failures and on
 * lost connections; each can be replaced at runtime and falls back to a default.
 */
using System;
using System.ServiceModel;

namespace JALRINIX.Clients.ERP.Services
{
	public static class ServiceClientConfig
	{
		public static ServiceClientConfig.HandleCreationEndpointNotFoundEx ClientCreationErrorHandler
		{
			get { return _clientCreationErrorHandler; }
			set
			{
				// Assigning null restores the default, so the getter never returns null.
				if (value != null)
				{
					_clientCreationErrorHandler = value;
				}
				else
				{
					_clientCreationErrorHandler = _defaultClientCreationErrorHandler;
				}
			}
		}
		
		public static ServiceClientConfig.HandleLostConnection LostConnectionHandler
		{
			get { return _lostConnectionHandler; }
			set
			{
				if (value != null)
				{
					_lostConnectionHandler = value;
				}
				else
				{
					_lostConnectionHandler = _defaultLostConnectionHandler;
				}
			}
		}

		/// <summary>
		/// The default creation handler rethrows the exception, so the failure surfaces unless a
		/// custom handler is installed.
		/// </summary>
		private static ServiceClientConfig.HandleCreationEndpointNotFoundEx
			_defaultClientCreationErrorHandler = (ex, tryNumber) =>
			{
				throw ex;
			};

		private static volatile ServiceClientConfig.HandleCreationEndpointNotFoundEx
			_clientCreationErrorHandler = _defaultClientCreationErrorHandler;

		/// <summary>
		/// The default lost-connection handler ignores the exception.
		/// </summary>
		private static ServiceClientConfig.HandleLostConnection
			_defaultLostConnectionHandler = ex =>
			{
				return;
			};

		private static volatile ServiceClientConfig.HandleLostConnection
			_lostConnectionHandler = _defaultLostConnectionHandler;

		public delegate bool HandleCreationEndpointNotFoundEx(EndpointNotFoundException ex, int tryNumber);

		public delegate void HandleLostConnection(Exception ex);
	}
}
