/*
 * Exposes a wrapped disposable T, a validity check and duplication of the wrapper.
 */
using System;

namespace QUAVABEX.Disposable {

    public interface ISharedIDisposable <T> : IDisposable where T : IDisposable {
        T RawObject { get; }
        Boolean IsStillValid ();
        ISharedIDisposable <T> Duplicate ();
    }
}
