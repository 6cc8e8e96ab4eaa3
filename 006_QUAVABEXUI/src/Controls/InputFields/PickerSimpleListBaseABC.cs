using System.Windows.Controls;

namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Nicht generische Basis der PickerSimpleListBase&lt;T&gt;, damit Styles sie als Zieltyp nehmen können.
	/// </summary>
	public abstract class PickerSimpleListBaseABC : ListBox
	{
	}
}
