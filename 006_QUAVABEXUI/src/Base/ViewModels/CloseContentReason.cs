namespace QUAVABEX.UI.Base.ViewModels
{
	/// <summary>
	/// Grund, aus dem ein Inhalt geschlossen werden soll.
	/// </summary>
	public enum CloseContentReason
	{
		Exit,
		Cancel,
		Confirmed,
		ParentClose,
		UnloadedContent,
		Navigation,
		UserNavigation,
		CancelClicked,
		CloseClicked,
		EscapePressed,
		OnOk,
		TabClosing,
		WindowClosed
	}
}
