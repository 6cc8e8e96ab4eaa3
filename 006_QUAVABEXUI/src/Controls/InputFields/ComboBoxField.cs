namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Auswahlfeld der Eingabemasken.
	/// </summary>
	public class ComboBoxField : ComboBox
	{
		public ComboBoxField()
		{
			TooltipUserControl.ConfigureTooltip(this);
		}
	}

	/// <summary>
	/// Auswahlfeld, dessen Einträge als Tabelle (mehrere Spalten) erscheinen.
	/// </summary>
	public class ComboBoxTableField : ComboBoxField
	{
	}

	/// <summary>
	/// Zweite Fassung des tabellarischen Auswahlfelds.
	/// </summary>
	public class ComboBoxTableField2 : ComboBoxTableField
	{
	}
}
