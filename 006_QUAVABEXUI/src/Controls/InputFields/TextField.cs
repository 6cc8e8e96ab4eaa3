namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Einzeiliges Textfeld der Eingabemasken (mit Hinweistext); Enter springt wie Tab weiter, wenn so eingestellt (CueTextBox).
	/// </summary>
	public class TextField : CueTextBox
	{
		public TextField()
		{
			TooltipUserControl.ConfigureTooltip(this);
		}
	}
}
