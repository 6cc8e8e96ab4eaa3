namespace EvriTia
{
	/// <summary>
	/// Ein Laufwerk oder Ordner, wie ihn der Datenbankserver sieht (siehe ISqlPathAccess).
	/// </summary>
	public class DSQLFolder
	{
		public string Name { get; set; }

		/// <summary>
		/// Name in Kleinbuchstaben, zum Suchen und Vergleichen.
		/// </summary>
		public string Name_Lower { get; set; }

		/// <summary>
		/// Vollständiger Pfad mit abschließendem Backslash.
		/// </summary>
		public string Fullpath { get; set; }

		public string Description { get; set; }

		public bool IsHDD { get; set; }

		public bool IsFolder { get; set; }

		public override string ToString() => Name;
	}
}
