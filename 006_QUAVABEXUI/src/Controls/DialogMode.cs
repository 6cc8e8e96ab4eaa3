namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Modus einer Liste im Dialog: auswählen oder Einträge verschieben.
	/// </summary>
	public enum DialogMode
	{
		Select,
		Move
	}

	/// <summary>
	/// Tastaturnavigation in einer Liste.
	/// </summary>
	public enum NavigationCommand
	{
		None,
		NavigateUp,
		NavigateDown,
		NavigatePageUp,
		NavigatePageDown,
		NavigateFirst,
		NavigateLast
	}
}
