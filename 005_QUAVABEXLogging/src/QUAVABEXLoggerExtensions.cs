/*
 * Bridges the library's buffered log items to a Microsoft.Extensions.Logging ILogger. The item's
 * LogType is mapped to a LogLevel, the item itself is passed as state with its exception
 * alongside, and the message text comes from the file processor's flat-text prefix formatter.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Logging
{
    public static class QUAVABEXLoggerExtensions
    {
        /// <summary>
        ///     Writes a log <see cref="LogOutputBufferItem">buffer item</see> to the <see cref="ILogger">logger</see>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="logItem">The <see cref="LogOutputBufferItem">output buffer item</see> to write.</param>
        public static void Log(this ILogger logger, LogOutputBufferItem logItem)
        {
            // The formatter ignores its exception argument and passes no detail providers, so the
            // message holds only the prefix text. The exception reaches the logger separately,
            // through the exception parameter.
            Func<LogOutputBufferItem, Exception, string> messageGenerator = (li, ex) =>
            {
                return FileLogProcessor.FormatFlatTextPrefix(li, new StringBuilder(), Enumerable.Empty<IExceptionDetailProvider>());
            };

            logger.Log(QUAVABEXLogLevelToMS(logItem.LogType), 0, logItem, logItem.Exception, messageGenerator);
        }

        /// <summary>
        /// Success shares Information with Info, and any LogType not listed here falls through to
        /// Critical.
        /// </summary>
        private static LogLevel QUAVABEXLogLevelToMS(LogType logType)
        {
            switch (logType)
            {
                case LogType.Trace:
                    return LogLevel.Trace;

                case LogType.Debug:
                    return LogLevel.Debug;

                case LogType.Info:
                    return LogLevel.Information;

                case LogType.Success:
                    return LogLevel.Information;

                case LogType.Warning:
                    return LogLevel.Warning;

                case LogType.Error:
                    return LogLevel.Error;
            }

            return LogLevel.Critical;
        }
    }
}
