using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace QUAVABEX.Tools
{
    /// <summary>
    /// Extensions for System.Diagnostics.Process.
    /// </summary>
    public static class ProcessExtension
    {
        /// <summary>Wartet asynchron auf das Ende des Prozesses.</summary>
        /// <param name="process"></param>
        /// <param name="logger">optional, für Fehler beim Abfragen des Exitcodes</param>
        /// <param name="cancellationToken">cancellationToken.Register(tcs.TrySetCanceled)</param>
        /// <returns>The exit code of the process or NULL, if the process exited without setting exit code.</returns>
        public static Task<int?> WaitForExitAsync(this Process process,
            CancellationToken cancellationToken = default, ILogger logger = null)
        {
            // The task completes from the Exited event, or from cancellation, whichever comes
            // first. TrySet* keeps the second one from throwing.
            var tcs = new TaskCompletionSource<int?>();

            // Exited is only raised when EnableRaisingEvents is true. The handler is attached
            // before this, and an exit that already happened is checked afterwards.
            System.EventHandler onExited = (sender, args) =>
            {
                int? exitCode =null;
                if (sender is Process p)
                {
                    try
                    {
                        // Falls der Process noch nie gestartet wurde ist dies NULL statt 0.
                        // Falls der Exit-Code beim exit nicht gesetzt wurde (z.b. beim Abschießen des Prozesses/forced closed), 
                        // geht p.ExitCode auch hoch aber der 'Process has not exited'.
                        exitCode = p.ExitCode;
                    }
                    catch (System.Exception ex) { 
                        // If reading ExitCode fails, the error is logged and the task still
                        // completes, with null.
                        logger?.LogError(ex, "Fehler beim Abfragen des Exitcodes.");
                    }
                }
                // Completes with null when sender is not a Process or ExitCode could not be read.
                tcs.TrySetResult(exitCode);
            };
            process.Exited += onExited;
            process.EnableRaisingEvents = true;

            // Falls der Prozess bereits beendet war, bevor der Handler registriert wurde.
            bool alreadyExited = false;
            try { alreadyExited = process.HasExited; } catch (System.InvalidOperationException) { }
            if (alreadyExited)
            {
                onExited(process, System.EventArgs.Empty);
            }

            //Falls eine Task-Cancellation aufgerufen wird.
            if (cancellationToken != default)
            {
                // Cancelling only ends the wait on the task. The process itself keeps running.
                cancellationToken.Register(() => tcs.TrySetCanceled());
            }

            return tcs.Task;
        }
    }
}
