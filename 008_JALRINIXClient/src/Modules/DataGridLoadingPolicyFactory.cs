/*
 * Wraps data-grid loading from an OLE DB source in Polly policies and turns failures into a user
 * message. From outside in, the policies are: a general fallback that logs, shows a message and
 * clears positions; a fallback that swallows cancellation; one retry for lost connections; and a
 * circuit breaker for failed connects. The two SQLSTATE checks at the end decide which exceptions
 * each stage reacts to.
 */
using JALRINIX.Client.App_;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.CircuitBreaker;
using System;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Client.Modules
{
    internal static class DataGridLoadingPolicyFactory
    {
        public static AsyncPolicy CreateDataGridLoadingPolicy(ILogger logger, Action<string> setErrorMessage, Action clearPositions)
        {
            // Opens after a single failed connect and rejects calls for 30 seconds. The rejection
            // exception is not an OleDbException, so it passes the retry and reaches the outer
            // fallback with an empty message.
            var breakerPolicy = Policy.Handle<OleDbException>(IsConnectionFailure)
               .CircuitBreakerAsync(1, TimeSpan.FromSeconds(30),
               (ex, span) => logger.LogDebug(ex, "Circuit Breaker open for {span}.", span),
               () => logger.LogDebug("Circuit Breaker closed."),
               () => logger.LogDebug("Circuit Breaker half open."));

            // Without a count this retries once, and only for lost connections.
            var retryPolicy = Policy.Handle<OleDbException>(IsConnectionLost).RetryAsync(
                (ex, retryCount) => logger.LogWarning(ex, "Fehler beim Laden der Daten, versuche es erneut."));

            var timeOutPolicy = Policy.Handle<OperationCanceledException>().FallbackAsync(
                (token) =>
                {
                    logger.LogDebug("Laden der Daten abgebrochen.");
                    return Task.CompletedTask;
                });

            var databaseFallback = Policy.Handle<Exception>(x => !(x is OperationCanceledException)).FallbackAsync((ex, context, token) =>
            {
                logger.LogError(ex, "Fehler beim Laden der Daten.");
                string msg = "";
                // Connection failure is checked first, so an error carrying codes of both kinds
                // counts as a failed connect. Any other exception leaves the message empty.
                if (ex is OleDbException e)
                {
                    if (IsConnectionFailure(e))
                    { 
                        msg = "Es konnte keine Verbindung zur Datenbank hergestellt werden.";
                    }
                    else if (IsConnectionLost(e))
                    {
                        msg = "Die Verbindung zur Datenbank wurde unterbrochen.";
                    }
                }
                setErrorMessage(msg);
                clearPositions();
                return Task.CompletedTask;
            }, (ex, context) => Task.CompletedTask);

            return Policy.WrapAsync(databaseFallback, timeOutPolicy, retryPolicy, breakerPolicy);
        }

        internal static bool IsConnectionFailure(OleDbException x) 
                    => x.Errors.Cast<OleDbError>().Any(e => e.SQLState == "08001" || e.SQLState == "08004" );

        internal static bool IsConnectionLost(OleDbException x)
            => x.Errors.Cast<OleDbError>().Any(e => e.SQLState == "08003" || e.SQLState == "08007" || e.SQLState == "08S01");
    }
}
