namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Eingabefelder, die den Fokus selbst an ihr inneres Element geben.
	/// </summary>
	public interface IFocusExtended
	{
		void SetFocus();
	}

	/// <summary>
	/// Eingabefelder mit einem Vorgabewert, auf den sie zurückgesetzt werden können.
	/// </summary>
	public interface IDefaultable
	{
		object DefaultValue { get; set; }

		object GetDefault();

		void ResetValue_ToDefaultValue();

		bool IsValue_DefaultValue();
	}
}
