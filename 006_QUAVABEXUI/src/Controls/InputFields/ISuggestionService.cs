using System.Threading.Tasks;
using QUAVABEX.DataModel;

namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Liefert Vorschläge zu einer Eingabe (Text, Cursor, Auswahl).
	/// </summary>
	public interface ISuggestionService<T>
	{
		/// <summary>
		/// Der Text, den ein Vorschlag in das Eingabefeld schreibt.
		/// </summary>
		string DisplayTextConverter(T suggestion);

		/// <summary>
		/// Ob es zu dieser Eingabe überhaupt Vorschläge geben kann.
		/// </summary>
		bool CanGet(SuggestionRequest request);

		/// <summary>
		/// Vorschläge zu newRequest; oldRequest ist die vorige Anfrage, deren Ergebnis noch angezeigt wird (falls vorhanden).
		/// Ein leeres Ergebnis heißt: nichts Neues.
		/// </summary>
		Task<OptionalValue<SuggestionResult<T>>> GetAsync(OptionalValue<SuggestionRequest> oldRequest, SuggestionRequest newRequest);
	}
}
