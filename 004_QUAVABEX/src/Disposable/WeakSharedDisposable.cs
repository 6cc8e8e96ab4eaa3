/*
 * Hands out pinned, reference-counted access to a resource while holding no count of its own, so
 * the resource lives only while someone holds a pin. In factory mode a Pin with no live wrapper
 * creates and wraps a fresh object; when built from an existing wrapper, Pin only duplicates it.
 * All state changes happen under one lock.
 */
using System;

namespace QUAVABEX.Disposable
{
    public class WeakSharedDisposable<T> : IWeakSharedDisposable<T> where T : class, System.IDisposable
    {
        readonly Func<T> _instanceFactory;
        readonly Func<T, ISharedIDisposable<T>> _sharedDispFactory;
        readonly object _lck = new object();

        T _instance;
        ISharedIDisposable<T> _instanceShared;
        bool _disposed = false;

        public WeakSharedDisposable(Func<T> instanceFactory, Func<T, ISharedIDisposable<T>> sharedDispFactory)
        : this(instanceFactory ?? throw new ArgumentNullException(nameof(instanceFactory)), null, sharedDispFactory ?? throw new ArgumentNullException(nameof(sharedDispFactory)), null)
        {
        }

        public WeakSharedDisposable(ISharedIDisposable<T> instanceShared)
            : this(null, null, null, instanceShared ?? throw new ArgumentNullException(nameof(instanceShared)))
        {
        }

        /// <summary>
        /// Both public constructors pass a null instance, so _instance starts out null and the
        /// raw-instance branch of Pin is not reached through them.
        /// </summary>
        WeakSharedDisposable(Func<T> instanceFactory, T instance, Func<T, ISharedIDisposable<T>> sharedDispFactory, ISharedIDisposable<T> instanceShared)
        {
            _instanceFactory = instanceFactory;
            _sharedDispFactory = sharedDispFactory;
            _instance = instance;
            _instanceShared = instanceShared;
        }

        public void Dispose()
        {
            lock (_lck)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    // Only a raw, unwrapped instance is disposed here; wrappers already returned
                    // by Pin stay with their holders, and later Pin calls throw.
                    _instance?.Dispose();
                }
            }
        }

        public ISharedIDisposable<T> Pin()
        {
            lock (_lck)
            {
                if (_disposed)
                    throw new ObjectDisposedException("Die Resource konnte nicht gepinned werden da WeakSharedDisposable schon disposed wurde.");

                if (_instance is object)
                {
                    _instanceShared = _sharedDispFactory(_instance);
                    _instance = null;
                    return _instanceShared;
                }

                if (_instanceShared is object)
                {
                    try
                    {
                        return _instanceShared.Duplicate();
                    }
                    catch (ObjectDisposedException)
                    {
                        // A wrapper whose count has already reached zero is rethrown only when
                        // nothing can recreate the resource; in factory mode control falls through
                        // and builds a new one.
                        if (_instanceFactory == null)
                            throw;
                    }
                }

                // The caller owns the new wrapper's only count; the field keeps the wrapper just
                // so later Pins can duplicate it while it is alive.
                _instanceShared = _sharedDispFactory(_instanceFactory());
                return _instanceShared;
            }
        }

        /// <summary>
        /// Turns Pin's disposed cases, whether this holder or a fixed wrapper is disposed, into a
        /// null result.
        /// </summary>
        public ISharedIDisposable<T> TryPin()
        {
            try
            {
                return Pin();
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }
    }
}
