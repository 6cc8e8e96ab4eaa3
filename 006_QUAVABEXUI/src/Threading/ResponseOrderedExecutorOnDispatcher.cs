using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using QUAVABEX.Threading;

namespace QUAVABEX.UI.Threading
{
	/// <summary>
	/// Führt Anfragen nebenläufig aus und gibt die Antworten auf dem Dispatcher des Erzeugers weiter, in der Reihenfolge
	/// der Anfragen: eine Antwort, die nach der Antwort einer jüngeren Anfrage eintrifft, wird verworfen und ihr Token
	/// abgebrochen.
	/// </summary>
	public class ResponseOrderedExecutorOnDispatcher : IResponseOrderedExecutor
	{
		private readonly Dispatcher _dispatcher;
		private readonly DispatcherPriority _priority;
		private long _lastRequest;
		private long _lastDelivered;

		public ResponseOrderedExecutorOnDispatcher(DispatcherPriority priority)
		{
			_dispatcher = Dispatcher.CurrentDispatcher;
			_priority = priority;
		}

		public async Task Execute<R>(Func<CancellationToken, Task<R>> request, Action<R, CancellationToken> onResponse, Action<Exception> onError)
		{
			long number = Interlocked.Increment(ref _lastRequest);
			using (var cts = new CancellationTokenSource())
			{
				try
				{
					R response = await request(cts.Token).ConfigureAwait(false);
					await _dispatcher.InvokeAsync(() =>
					{
						if (number > _lastDelivered)
						{
							_lastDelivered = number;
							onResponse(response, cts.Token);
						}
						else
						{
							cts.Cancel();
						}
					}, _priority);
				}
				catch (Exception e)
				{
					await _dispatcher.InvokeAsync(() => onError(e), _priority);
				}
			}
		}
	}
}
