using System;
using System.Threading;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Controls.Dialogs
{
	/// <summary>
	/// Fortschrittsanzeige, in die eine laufende Arbeit Text schreiben kann.
	/// </summary>
	public interface IProgressViewModel
	{
		void Update(string text);
	}

	/// <summary>
	/// Notification des WaitDialogs: Work läuft, während der Dialog offen ist. Confirmed heißt, die Arbeit ist fertig;
	/// Exception hält einen Fehler der Arbeit fest.
	/// </summary>
	public class WaitViewNotification : Confirmation
	{
		public Action<CancellationToken, IProgressViewModel> Work { get; set; }

		public Exception Exception { get; set; }

		/// <summary>
		/// Der Bediener kann die Arbeit abbrechen ("Abbrechen", Schließen des Dialogs); sonst läuft sie bis zum Ende.
		/// </summary>
		public bool CanCancel { get; set; } = true;
	}
}
