/*
 * Keeps the same reference-counting contract as RefCountedIDisposable, but changes the counter
 * with Interlocked operations so that owners on different threads can duplicate and dispose the
 * shared object concurrently.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;

namespace QUAVABEX.Disposable
{
    public class RefCountedLockfreeIDisposable<T> : ISharedIDisposable<T> where T : IDisposable
    {
        readonly ILogger _logger;
        int _counter;

        readonly T _rawObject;
        
        public RefCountedLockfreeIDisposable(T rawObject, ILogger logger)
        {
            _rawObject = rawObject;
            _counter = 1;
            _logger = logger;
        }

        public T RawObject
        {
            get => IsStillValid() ? _rawObject : throw new ObjectDisposedException("Das Objekt in RefCountedIDisposable wurde bereits freigegeben.");
        }

        public ISharedIDisposable<T> Duplicate()
        {
            // Compare-and-swap loop: the increment only lands if the counter still holds the value
            // just read, so a Duplicate cannot revive a count that another thread has already
            // taken to zero; a lost race rereads and tries again.
            while(true)
            {
                var counter = _counter;
                if (counter <= 0)
                    throw new ObjectDisposedException("Das Objekt in RefCountedIDisposable wurde bereits freigegeben.");
                var original = Interlocked.CompareExchange(ref _counter, counter + 1, counter);
                if (counter == original)
                    return this;
            }
        }

        public bool IsStillValid() => Volatile.Read(ref _counter) > 0;

        public void Dispose()
        {
            // Decrement returns the new value, so only the caller that sees exactly 0 disposes the
            // object; a negative result means a surplus Dispose, logged with the value before the
            // decrement.
            var counter = Interlocked.Decrement(ref _counter);

            if (counter < 0)
                _logger?.LogWarning($"Dispose wurde aufgerufen obwohl der Zähler bereits bei {counter + 1} war.");

            if (counter == 0)
            {
                _rawObject.Dispose();
                OnAfterDispose();
            }
        }

        protected virtual void OnAfterDispose()
        {

        }
    }
}
