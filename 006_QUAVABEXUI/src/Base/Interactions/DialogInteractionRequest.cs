using System;
using System.Threading.Tasks;
using QUAVABEX.UI.Base.CloseStrategies;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Base.Interactions
{
	/// <summary>
	/// ViewInteractionRequest für Dialoge: Raise liefert die Notification zurück, sobald der Dialog geschlossen wurde.
	/// Ohne Strategie wird die View beim Schließen des Parents mitgeschlossen.
	/// </summary>
	public class DialogInteractionRequest<T> : ViewInteractionRequest<T>
		where T : INotification
	{
		public DialogInteractionRequest()
			: this(new CloseViewStrategy())
		{
		}

		public DialogInteractionRequest(ICloseStrategy closeStrategy)
			: base(closeStrategy)
		{
		}

		/// <summary>
		/// Zeigt den Dialog und wartet, bis er beendet ist. Wird er nicht gezeigt, kommt die Notification sofort zurück.
		/// </summary>
		public async Task<T> Raise(T context)
		{
			var closed = new TaskCompletionSource<T>();
			EventHandler<EventArgs> onClosed = null;
			onClosed = (s, e) =>
			{
				Closed -= onClosed;
				closed.TrySetResult(context);
			};
			Closed += onClosed;
			if (!await Show(context))
			{
				Closed -= onClosed;
				return context;
			}
			return await closed.Task;
		}
	}
}
