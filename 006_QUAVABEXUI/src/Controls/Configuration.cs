namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Vorgaben der Eingabefelder, einmal beim Start der Anwendung gesetzt.
	/// </summary>
	public static class Configuration
	{
		/// <summary>
		/// Ob Enter in Eingabefeldern wie Tab zum nächsten Feld springt.
		/// </summary>
		public static bool EmulateTabOnEnterDefault { get; set; } = true;
	}
}
