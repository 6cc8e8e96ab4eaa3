/*
 * Holds five strings that are fixed when the struct is built: GlobalWarning, plus one each for
 * Gutschrift, Lastschrift, Nachlieferung and Retoure.
 */
namespace JALRINIX.Common.Services
{
	public readonly struct EvidenzNotPossible
	{
		public readonly string GlobalWarning;
		public readonly string Gutschrift;
		public readonly string Lastschrift;
		public readonly string Nachlieferung;
		public readonly string Retoure;

		/// <summary>
		/// The values are stored as given, and null is not rejected.
		/// </summary>
		public EvidenzNotPossible(string globalWarning, string gutschrift, string lastschrift, string nachlieferung, string retoure)
		{
			this.GlobalWarning = globalWarning;
			this.Gutschrift = gutschrift;
			this.Lastschrift = lastschrift;
			this.Nachlieferung = nachlieferung;
			this.Retoure = retoure;
		}
	}
}
