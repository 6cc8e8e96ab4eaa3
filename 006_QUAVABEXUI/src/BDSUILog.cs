using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace QUAVABEX.UI
{
	/// <summary>
	/// Gemeinsamer Logger der Oberfläche. Die Anwendung setzt LoggerFactory beim Start; bis dahin wird nichts protokolliert.
	/// </summary>
	public static class BDSUILog
	{
		private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;
		private static ILogger _logger;

		public static ILoggerFactory LoggerFactory
		{
			get { return _loggerFactory; }
			set
			{
				_loggerFactory = value ?? NullLoggerFactory.Instance;
				_logger = null;
			}
		}

		public static ILogger Logger
		{
			get { return _logger ?? (_logger = _loggerFactory.CreateLogger("QUAVABEX.UI")); }
			set { _logger = value; }
		}
	}
}
