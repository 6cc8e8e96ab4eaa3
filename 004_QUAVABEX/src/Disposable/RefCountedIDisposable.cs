/*
 * Shares one disposable object among several owners by counting references: the creator holds the
 * first count, Duplicate adds one and returns this same wrapper, and each Dispose removes one.
 * When the count reaches zero the wrapped object is disposed and OnAfterDispose runs; after that,
 * RawObject and Duplicate throw ObjectDisposedException.
 */
using Microsoft.Extensions.Logging;
using System;

namespace QUAVABEX.Disposable
{
    public class RefCountedIDisposable<T> : ISharedIDisposable<T> where T : IDisposable
    {
        readonly ILogger _logger;
        int _counter;

        T _rawObject;
        
        public RefCountedIDisposable(T rawObject, ILogger logger)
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
            if (!IsStillValid())
                throw new ObjectDisposedException("Das Objekt in RefCountedIDisposable wurde bereits freigegeben.");
            _counter++;
            return this;
        }

        public bool IsStillValid() => _counter > 0;

        public void Dispose()
        {
            // A surplus Dispose only logs a warning and pushes the count below zero, so the object
            // is disposed once, on the step from 1 to 0; for example, two Duplicate calls need
            // three Dispose calls.
            if (_counter <= 0)
                _logger?.LogWarning($"Dispose wurde aufgerufen obwohl der Zähler bereits bei {_counter} ist.");

            _counter--;

            if (_counter == 0)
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
