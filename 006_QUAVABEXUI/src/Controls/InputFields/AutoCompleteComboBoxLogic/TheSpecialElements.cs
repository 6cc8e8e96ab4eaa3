namespace QUAVABEX.UI.Controls.InputFields.AutoCompleteComboBoxLogic
{
	/// <summary>
	/// Eintrag "leer" der AutoCompleteComboBox (HasEmptyElement): wählt keinen Wert.
	/// </summary>
	public class TheEmptyElement : TheBaseSpecialElement
	{
		public TheEmptyElement()
			: base("<leer>", 0)
		{
		}
	}

	/// <summary>
	/// Eintrag "neu anlegen" der AutoCompleteComboBox (HasCreateElement): löst CreateNewElement aus.
	/// </summary>
	public class TheCreateElement : TheBaseSpecialElement
	{
		public TheCreateElement()
			: base("<neu anlegen>", int.MaxValue)
		{
		}
	}
}
