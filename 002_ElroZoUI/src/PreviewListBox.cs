using System.Windows.Controls;

namespace ElroZo.UI
{
	/// <summary>
	/// Vorschauliste der Dokumente: umschließt die TListBox-Listen, die ihre Einträge per Drag &amp; Drop austauschen.
	/// Eine TListBox findet ihre Vorschauliste über plbParent.
	/// </summary>
	public class PreviewListBox : UserControl
	{
	}
}
