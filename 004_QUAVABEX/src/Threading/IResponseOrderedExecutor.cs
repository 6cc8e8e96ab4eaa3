/*
 * Declares running a cancellable asynchronous request, with one callback for its result and
 * another for an error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QUAVABEX.Threading {

    public interface IResponseOrderedExecutor {

        Task Execute<R>(Func<CancellationToken, Task<R>> request, Action<R, CancellationToken> onResponse, Action<Exception> onError);
    }
}
