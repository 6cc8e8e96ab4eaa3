using QUAVABEX.Time;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QUAVABEX.Threading
{
    /// <summary>
    /// Releases the semaphore exactly once, on whichever comes first: Dispose, an explicit Release,
    /// or the timer. The semaphore must already have been entered before this is created.
    /// </summary>
    public class SemaphoreSlimAutoRelease : IDisposable
    {
        private readonly SemaphoreSlim _sem;
        private readonly CancellationTokenSource _cts;

        #region Dispose twice cleanly
        /// <summary>
        /// Guarded by _releaseLck, so that the timer and Dispose racing each other cannot both call
        /// Release.
        /// </summary>
        private bool _releaseCalled = false;
        private readonly object _releaseLck = new object();
        #endregion

        /// <param name="sem">Darf nicht null sein.</param>
        /// <param name="releaseAfterMs">Optional; wenn größer als 0 wird <paramref name="sem"/>.Release() nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        /// <param name="beforeAutoRelease">Optionaler Aufruf vor am automatischen Release (<paramref name="releaseAfterMs"/> lief ab).</param>
        public SemaphoreSlimAutoRelease(SemaphoreSlim sem, int releaseAfterMs, Action beforeAutoRelease)
        {
            _sem = sem ?? throw new ArgumentNullException(nameof(sem));

            // 0 means no automatic release, and negative values are rejected.
            if (releaseAfterMs < 0)
                throw new ArgumentException($"The argument must not be negative.", nameof(releaseAfterMs));

            // No timer is started for 0, and _cts stays null. Release checks for that with ?.
            if (releaseAfterMs > 0)
            {
                _cts = new CancellationTokenSource();
                var token = _cts.Token;

                #pragma warning disable CS4014 // Da Aufruf nicht abgewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist."
                // Exceptions from beforeAutoRelease stay inside this unobserved task, and then
                // Release is skipped.
                Task.Run(async () => {
                        await Task.Delay(releaseAfterMs, token);
                        // The callback only runs if no manual Release has happened yet. Even so,
                        // Release could still run at the same moment, and then the callback fires
                        // although its own Release call does nothing.
                        if (!token.IsCancellationRequested) {
                            beforeAutoRelease?.Invoke();
                            Release();
                        }
                    },
                    token
                );
                #pragma warning restore CS4014 // Da Aufruf nicht abgewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist."
            }
        }
        public SemaphoreSlimAutoRelease(SemaphoreSlim sem, int releaseAfterMs)
            : this(sem, releaseAfterMs, null)
        { }

        /// <summary>Ohne automatischen 'Release' nach Ablauf-Zeit. Ruft die andere Ausprägung des Konstruktors mit '0' für 'releaseAfterMs' auf.</summary>
        public SemaphoreSlimAutoRelease(SemaphoreSlim sem)
            : this(sem, 0)
        { }

        /// <param name="releaseAfter">Optional; wenn größer als 0 wird <paramref name="sem"/>.Release() nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public SemaphoreSlimAutoRelease(SemaphoreSlim sem, TimeSpan releaseAfter)
            : this(sem, (int)Math.Max(0, Math.Min(int.MaxValue, releaseAfter.TotalMilliseconds)))
        { }

        /// <summary>
        /// The TimeSpan is clamped to 0..int.MaxValue ms, so a negative span means no auto-release
        /// rather than an exception.
        /// </summary>
        public SemaphoreSlimAutoRelease(SemaphoreSlim sem, TimeSpan releaseAfter, Action beforeAutoRelease)
            : this(sem, (int)Math.Max(0, Math.Min(int.MaxValue, releaseAfter.TotalMilliseconds)), beforeAutoRelease)
        { }
        
        public void Dispose()
        {
            Release();
        }

        public void Release()
        {
            // A check and a set under one lock: whoever gets the lock first releases, and later
            // calls do nothing.
            lock (_releaseLck)
            {
                if (!_releaseCalled)
                {
                    // Called before the flag is set: if SemaphoreSlim.Release throws, e.g.
                    // SemaphoreFullException, the flag stays false.
                    _sem.Release();
                    _releaseCalled = true;
                    // Stops the pending timer so it neither calls the callback nor releases again.
                    _cts?.Cancel();
                }
            }
        }
    }
    /// <summary>
    /// Wait overloads that pair entering the semaphore with a SemaphoreSlimAutoRelease, meant for
    /// use in using blocks.
    /// </summary>
    public static class SemaphoreSlimAutoReleaseExtensions
    {
        /// <inheritdoc cref="SemaphoreSlim.Wait()"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 ist, wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static void Wait( this SemaphoreSlim sem,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            // The semaphore is entered first, and the wrapper is created only once it is held.
            sem.Wait();
            autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
        }


        /// <inheritdoc cref="SemaphoreSlim.Wait(int)"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static bool Wait(this SemaphoreSlim sem, int millisecondsTimeout,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            if (sem.Wait(millisecondsTimeout)) {
                autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
                return true;
            }

            // On timeout or failure the semaphore is not held and the out value is null, so it
            // must not be disposed.
            autoReleaseSem = null;
            return false;
        }

        /// <inheritdoc cref="SemaphoreSlim.Wait(int, CancellationToken)"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static bool Wait(this SemaphoreSlim sem, int millisecondsTimeout, CancellationToken cancellationToken,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            if (sem.Wait(millisecondsTimeout, cancellationToken)) {
                autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
                return true;
            }

            autoReleaseSem = null;
            return false;
        }

        /// <inheritdoc cref="SemaphoreSlim.Wait(TimeSpan)"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static bool Wait(this SemaphoreSlim sem, TimeSpan timeout,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            if (sem.Wait(timeout)) {
                autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
                return true;
            }

            autoReleaseSem = null;
            return false;
        }

        /// <inheritdoc cref="SemaphoreSlim.Wait(TimeSpan, CancellationToken)"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static bool Wait(this SemaphoreSlim sem, TimeSpan timeout, CancellationToken cancellationToken,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            if (sem.Wait(timeout, cancellationToken)) {
                autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
                return true;
            }

            autoReleaseSem = null;
            return false;
        }


        /// <inheritdoc cref="SemaphoreSlim.Wait(CancellationToken)"/>
        /// <param name="autoReleaseAfterMs">Optional; wenn größer als 0 wird der Release-Aufruf nach der Zeit für dieses <paramref name="sem"/> aufgerufen.</param>
        public static void Wait(this SemaphoreSlim sem, CancellationToken cancellationToken,
                    out SemaphoreSlimAutoRelease autoReleaseSem, int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            // Throws OperationCanceledException on cancellation, and then no wrapper is created.
            sem.Wait(cancellationToken);
            autoReleaseSem = new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
        }

        /// <summary>
        /// Asynchronously waits to enter the <see cref="T:System.Threading.SemaphoreSlim"></see>.
        /// </summary>
        /// <returns>A task that will complete when the semaphore has been entered.</returns>
        /// <exception cref="T:System.ObjectDisposedException">The current instance has already been
        /// disposed.</exception>
        public static async Task<SemaphoreSlimAutoRelease> WaitAsync(this SemaphoreSlim sem,
            int autoReleaseAfterMs, Action beforeAutoRelease)
        {
            // Cannot be cancelled and has no timeout.
            await sem.WaitAsync();
            return new SemaphoreSlimAutoRelease(sem, autoReleaseAfterMs, beforeAutoRelease);
        }
    }
}
