/*
 * Extension methods that wrap a log call in a scope holding a source name. The WC variants take
 * the source from the caller's member name through CallerMemberName and forward to the WS
 * variants. The WS variants open BeginScope with the source, log at their level, and dispose the
 * scope. Success entries are information entries tagged with a fixed event id. The If overloads
 * return a wrapper that forwards to the inner logger but drops entries when a fixed flag is false
 * or a per-entry predicate returns false.
 */
using System;
using System.Runtime.CompilerServices;
using QUAVABEX.LoggingMS;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.LoggingMS
{
    public static class MSILoggerExtensions
    {
        /// <summary>
        /// quelle is filled in by the compiler with the calling member's name unless the caller
        /// passes a value explicitly.
        /// </summary>
        public static void LogDebugWC(this ILogger logger, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogDebugWS(quelle, message);
        }

        public static void LogDebugWC(this ILogger logger, Exception exception, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogDebugWS(exception, quelle, message);
        }

        /// <summary>
        /// Passing a null exception routes the call to the exception overload, so a single method
        /// opens the scope for each level.
        /// </summary>
        public static void LogDebugWS(this ILogger logger, string quelle, string message, params object[] args)
        {
            logger.LogDebugWS(null, quelle, message, args);
        }

        public static void LogDebugWS(this ILogger logger, Exception exception, string quelle, string message, params object[] args)
        {
            // The scope is disposed right after the single entry, so only that entry carries the
            // source name. Whether the name is visible depends on whether the provider includes
            // scopes.
            using (logger.BeginScope(quelle))
            {
                logger.LogDebug(exception, message, args);
            }
        }

        public static void LogInformationWC(this ILogger logger, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogInformationWS(quelle, message);
        }

        public static void LogInformationWS(this ILogger logger, string quelle, string message, params object[] args)
        {
            using (logger.BeginScope(quelle))
            {
                logger.LogInformation(message, args);
            }
        }

        public static void LogSuccessWC(this ILogger logger, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogSuccessWS(quelle, message);
        }

        public static void LogSuccessWS(this ILogger logger, string quelle, string message, params object[] args)
        {
            using (logger.BeginScope(quelle))
            {
                logger.LogSuccess(message, args);
            }
        }

        /// <summary>
        /// Success is logged at Information level and can be told apart from other entries only by
        /// SuccessEventId; the event name is empty.
        /// </summary>
        public static void LogSuccess(this ILogger logger, string message, params object[] args)
        {
            logger.LogInformation(new EventId(SuccessEventId, ""), message, args);
        }

        public static void LogWarningWC(this ILogger logger, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogWarningWS(quelle, message);
        }

        public static void LogWarningWC(this ILogger logger, Exception exception, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogWarningWS(exception, quelle, message);
        }

        public static void LogWarningWS(this ILogger logger, string quelle, string message, params object[] args)
        {
            logger.LogWarningWS(null, quelle, message, args);
        }

        public static void LogWarningWS(this ILogger logger, Exception exception, string quelle, string message, params object[] args)
        {
            using (logger.BeginScope(quelle))
            {
                logger.LogWarning(exception, message, args);
            }
        }

        public static void LogErrorWC(this ILogger logger, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogErrorWS(quelle, message);
        }

        public static void LogErrorWC(this ILogger logger, Exception exception, string message, [CallerMemberName] string quelle = null)
        {
            logger.LogErrorWS(exception, quelle, message);
        }

        public static void LogErrorWS(this ILogger logger, string quelle, string message, params object[] args)
        {
            logger.LogErrorWS(null, quelle, message, args);
        }

        public static void LogErrorWS(this ILogger logger, Exception exception, string quelle, string message, params object[] args)
        {
            using (logger.BeginScope(quelle))
            {
                logger.LogError(exception, message, args);
            }
        }
        
        /// <summary>
        /// Event id that LogSuccess puts on every success entry.
        /// </summary>
        public const int SuccessEventId = -999999;
        
        /// <summary>
        /// Returns a filtering wrapper. With false, Log drops every entry, while BeginScope and
        /// IsEnabled still go straight to the inner logger.
        /// </summary>
        public static ILogger If(this ILogger thiz, bool logPredicate)
        {
            return new ConditionalLogger(thiz, logPredicate);
        }

        public static ILogger<T> If<T>(this ILogger<T> thiz, bool logPredicate)
        {
            return new ConditionalLogger<T>(thiz, logPredicate);
        }

        /// <summary>
        /// The predicate is evaluated on each Log call, after the level check. Its answer can
        /// therefore change between entries, and it is not called for disabled levels.
        /// </summary>
        public static ILogger If(this ILogger thiz, Func<bool> logPredicate)
        {
            return new ConditionalLogger(thiz, logPredicate);
        }

        public static ILogger<T> If<T>(this ILogger<T> thiz, Func<bool> logPredicate)
        {
            return new ConditionalLogger<T>(thiz, logPredicate);
        }

        /// <summary>
        /// A struct wrapper holding only readonly fields. It is boxed when returned as ILogger, and
        /// a null inner logger is rejected at construction.
        /// </summary>
        private struct ConditionalLogger : ILogger
        {
            private readonly ILogger _logger;

            private readonly bool _logPredicateVal;

            private readonly Func<bool> _logPredicateLambda;

            public ConditionalLogger(ILogger logger, bool logPredicateVal)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _logPredicateVal = logPredicateVal;
                this._logPredicateLambda = null;
            }

            public ConditionalLogger(ILogger logger, Func<bool> logPredicateLambda)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                // The flag is fixed to true so that only the lambda decides.
                _logPredicateVal = true;
                _logPredicateLambda = logPredicateLambda ?? throw new ArgumentNullException(nameof(logPredicateLambda));
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return _logger.BeginScope(state);
            }

            /// <summary>
            /// IsEnabled ignores the predicate, so callers that gate on it may still prepare
            /// entries that Log then drops.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel)
            {
                return _logger.IsEnabled(logLevel);
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Checks run cheapest first: the fixed flag, then the inner level check, then the
                // lambda, where a null lambda counts as true. Example: If(false) never reaches the
                // lambda, and If(() => n > 0) with Debug disabled writes nothing at Debug without
                // calling the lambda.
                if (_logPredicateVal && _logger.IsEnabled(logLevel))
                {
                    if (_logPredicateLambda?.Invoke() ?? true)
                    {
                        _logger.Log(logLevel, eventId, state, exception, formatter);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the ILogger&lt;T&gt; type when If is called on a typed logger. Every member
        /// delegates to an inner ConditionalLogger, so the filtering rules are the same.
        /// </summary>
        private struct ConditionalLogger<T> : ILogger<T>
        {
            private readonly ConditionalLogger conditionalLogger;

            public ConditionalLogger(ILogger logger, bool logPredicateVal)
            {
                conditionalLogger = new ConditionalLogger(logger, logPredicateVal);
            }

            public ConditionalLogger(ILogger logger, Func<bool> logPredicateLambda)
            {
                conditionalLogger = new ConditionalLogger(logger, logPredicateLambda);
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return conditionalLogger.BeginScope(state);
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return conditionalLogger.IsEnabled(logLevel);
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                conditionalLogger.Log(logLevel, eventId, state, exception, formatter);
            }
        }
    }
}
