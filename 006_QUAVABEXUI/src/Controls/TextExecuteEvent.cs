namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Der Benutzer hat einen Text bestätigt (Enter oder Verlassen des Feldes).
	/// </summary>
	public delegate void TextExecuteEvent(TextExecuteEventArgs e);
}
