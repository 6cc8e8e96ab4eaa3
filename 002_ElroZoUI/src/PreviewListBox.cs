using System.Windows.Controls;

namespace ElroZo.UI
{
	/// <summary>
	/// Vorschauliste der Dokumente: umschließt die TListBox-Listen, die ihre Einträge per Drag &amp; Drop austauschen.
	/// Eine TListBox findet ihre Vorschauliste über plbParent.
	/// </summary>
	public class PreviewListBox : UserControl
	{
		public PreviewListBox()
		{
			Dokumente = new TListBox();
			Content = Dokumente;
		}

		/// <summary>
		/// Die Liste der Dokumente; die Views binden ihre ItemsSource an die Dokumente ihres ViewModels.
		/// </summary>
		public TListBox Dokumente { get; }
	}
}
