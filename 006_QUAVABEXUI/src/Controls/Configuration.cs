namespace QUAVABEX.UI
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

		/// <summary>
		/// Ob die Pfeiltasten auf/ab den Wert von Zahlenfeldern um eins erhöhen bzw. verringern.
		/// </summary>
		public static bool ChangeValueOnUpDownDefault { get; set; } = true;
	}
}
