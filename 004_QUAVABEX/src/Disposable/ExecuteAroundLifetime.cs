/*
 * Runs an optional action when the object is built and another when it is disposed, so a using
 * block can wrap setup and teardown around a scope.
 */
using System;

namespace QUAVABEX.Disposable
{
    /// <summary>
    /// Führt beim Erstellen einmal eine Aktion aus und beim disposen eine andere.
    /// </summary>
    public class ExecuteAroundLifetime : IDisposable
    {
        volatile bool _wasDisposed = false;

        readonly Action _execAtDisposal;

        public ExecuteAroundLifetime(Action execAtDisposal)
        {
            _execAtDisposal = execAtDisposal;
        }

        public ExecuteAroundLifetime(Action execAtConstruction, Action execAtDisposal)
        {
            _execAtDisposal = execAtDisposal;
            execAtConstruction?.Invoke();
        }

        public void Dispose()
        {
            // With a null disposal action Dispose does nothing; otherwise the flag is set before
            // the action runs, so a repeated Dispose skips the action, even one made from inside
            // it.
            if(_execAtDisposal != null && !_wasDisposed)
            {
                _wasDisposed = true;
                _execAtDisposal();
            }
        }
    }
}
