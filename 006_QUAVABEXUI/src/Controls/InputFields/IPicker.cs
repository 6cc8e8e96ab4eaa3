using System;
using QUAVABEX.DataModel;

namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Eine Auswahlliste, die per Tastatur aus einem Eingabefeld heraus bedient wird (z. B. Vorschläge).
	/// </summary>
	public interface IPicker<T>
	{
		/// <summary>
		/// Der Benutzer hat die Auswahl bestätigt (Klick oder Enter).
		/// </summary>
		event Action<T> SelectionConfirmed;

		event Action<OptionalValue<T>> SelectionChanged;

		OptionalValue<T> Selected { get; }

		void ClearSelection();

		void SelectNext();

		void SelectPrevious();
	}
}
