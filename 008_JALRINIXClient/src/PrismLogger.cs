using Microsoft.Extensions.Logging;
using Prism.Logging;

namespace JALRINIX.Client
{
    /// <summary>
    /// Passes Prism's log messages to the client's logging (category "Prism"), with Prism's
    /// category as the log level.
    /// </summary>
    public class PrismLogger : ILoggerFacade
    {
        private readonly ILogger _logger;

        public PrismLogger(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Prism");
        }

        public void Log(string message, Category category, Priority priority)
        {
            switch (category)
            {
                case Category.Debug:
                    _logger.LogDebug(message);
                    break;
                case Category.Exception:
                    _logger.LogError(message);
                    break;
                case Category.Warn:
                    _logger.LogWarning(message);
                    break;
                default:
                    _logger.LogInformation(message);
                    break;
            }
        }
    }
}
