using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.DialogManagement
{
	/// <summary>
	/// Angaben für einen Dialog aus der Factory: seine Notification, ob er in der Taskleiste steht und was auf seinem
	/// Dispatcher laufen soll, sobald er bereit ist.
	/// </summary>
	public class DialogParameters
	{
		public INotification notification;
		public bool showInTaskbar;
		public Action<Window> executeAfterReadyOnDispatcher;
	}

	/// <summary>
	/// Liefert Dialogfenster (eigener UI-Thread je Dialog); resultCallback erhält die Notification nach dem Ende.
	/// </summary>
	public interface IDialogFactory
	{
		Window GetDialog(Type type, Action<INotification> resultCallback, DialogParameters newWindowParams);

		Task<Window> GetDialogAsync(Type type, Action<INotification> resultCallback, DialogParameters windowParams);

		Task DisposeAsync();
	}
}
