using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Threading
{
    /// <summary>
    /// Runs all queued work one after another on one dedicated background thread.
    /// After StopExecution, queued and later work is cancelled instead of run.
    /// </summary>
    public class SingleThreadExecutor : IExecutor
    {
        private readonly ILogger _logger;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public SingleThreadExecutor(ILogger logger, string threadName)
        {
            _logger = logger;
            var thread = new Thread(Run) { Name = threadName, IsBackground = true };
            thread.Start();
        }

        private void Run()
        {
            try
            {
                foreach (var action in _queue.GetConsumingEnumerable(_cancel.Token))
                {
                    action();
                }
            }
            catch (OperationCanceledException)
            {
                _logger?.LogDebug("Worker Thread {0} beendet.", Thread.CurrentThread.Name);
            }
        }

        public Task Queue(Action action)
        {
            return Queue<object>(() =>
            {
                action();
                return null;
            });
        }

        public Task<T> Queue<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            if (IsExecCanceled())
            {
                tcs.SetCanceled();
                return tcs.Task;
            }

            _queue.Add(() =>
            {
                if (IsExecCanceled())
                {
                    tcs.SetCanceled();
                    return;
                }

                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        public void StopExecution()
        {
            _cancel.Cancel();
            // Work still waiting in the queue is cancelled, so no caller blocks forever.
            while (_queue.TryTake(out var pending))
            {
                pending();
            }
        }

        public bool IsExecCanceled()
        {
            return _cancel.IsCancellationRequested;
        }
    }
}
