/*
 * Runs a callback once on a thread-pool task after a given delay, unless the instance is disposed
 * first. Every constructor ends in the TimeSpan and Action<CancellationToken> one, which starts
 * the delayed task at once. Dispose cancels the shared CancellationTokenSource. That ends a
 * pending delay so the callback is skipped, and a callback that is already running sees the same
 * token it was given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QUAVABEX.Threading
{
    /// <summary>
    /// Startet nach dem Ablauf der <paramref name="timeLimitMS"/> den Aufruf von <paramref name="code"/>.<br />
    /// Mit <see cref="Dispose()"/> kann vorher der <paramref name="code"/>-Aufruf abgebrochen werden.
    /// </summary>
    public class ExecuteIfLifetimeExceeds : IDisposable
    {
        private readonly CancellationTokenSource logTaskCancellationToken;


        public ExecuteIfLifetimeExceeds(Action code, long timeLimitMS) 
            : this(code, TimeSpan.FromMilliseconds(timeLimitMS))
        { }

        public ExecuteIfLifetimeExceeds(Action code, TimeSpan timeLimit)
            : this(_ => code(), timeLimit)
        { }

        public ExecuteIfLifetimeExceeds(Action<CancellationToken> code, long timeLimitMS)
            : this(code, TimeSpan.FromMilliseconds(timeLimitMS))
        { }

        public ExecuteIfLifetimeExceeds(Action<CancellationToken> code, TimeSpan timeLimit)
        {
            if (code == null) throw new ArgumentNullException("code");

            logTaskCancellationToken = new CancellationTokenSource();
            var token = logTaskCancellationToken.Token;

            #pragma warning disable CS4014 // Da Aufruf nicht abgewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist."
            Task.Run(async () => {
                    await Task.Delay(timeLimit, logTaskCancellationToken.Token);
                    // This check is still needed because Dispose can run after the delay has
                    // finished but before the callback starts. A cancel during the delay instead
                    // makes Task.Delay end as cancelled, so this line is never reached.
                    if (!logTaskCancellationToken.IsCancellationRequested)
                        code(token);
                },
                token
            );
            #pragma warning restore CS4014 // Da Aufruf nicht abgewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist."
        }

        public void Dispose()
        {
            logTaskCancellationToken.Cancel();
        }
    }
}
