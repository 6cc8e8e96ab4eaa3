using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace QUAVABEX.UI
{
	public static class DispatcherExtensions
	{
		/// <summary>
		/// Führt die Aktion sofort aus, wenn der Aufrufer im Thread des Dispatchers ist, sonst synchron über Invoke.
		/// </summary>
		public static void ExecOrInvoke(this Dispatcher dispatcher, Action action)
		{
			if (dispatcher.CheckAccess())
				action();
			else
				dispatcher.Invoke(action);
		}

		/// <summary>
		/// Führt die Aktion sofort aus, wenn der Aufrufer im Thread des Dispatchers ist, sonst über InvokeAsync. Der Task
		/// endet mit der Aktion (und trägt ihren Fehler).
		/// </summary>
		public static Task ExecOrInvokeAsync(this Dispatcher dispatcher, Action action)
		{
			if (!dispatcher.CheckAccess())
				return dispatcher.InvokeAsync(action).Task;
			try
			{
				action();
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(e);
			}
		}
	}
}
