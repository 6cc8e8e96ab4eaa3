using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using QUAVABEX.Collections;

namespace Obleza.DB {
	/// <summary>Bietet Funktionen an, um die Ordinal-Spaltennummern in ein Array zu laden.</summary>
	/// <remarks>Ordinals sind weder Konstant, noch in Reihenfolge des Selects.</remarks>
	public static class OrdinalTools	{

		/// <summary>Gibt ein Dictionary mit dem Mapping der Namen (klein geschrieben) der vom Reader zurückgelieferten Spalten auf die Ordinals zurück.</summary>
		public static Dictionary<string, int?> GetColumnName2Ordinal(this OleDbDataReader reader) {
			// Keys are lowercased, so two columns that differ only in case throw on ToDictionary.
			return reader.GetSchemaTable().Rows.Cast<System.Data.DataRow>()
				.Select(r => (name: r["ColumnName"] as string, nr: r["ColumnOrdinal"] as int?))
				.Where(c => c.name != null && c.nr != null)
				.ToDictionary(c => c.name.ToLower(), c => c.nr);
		}

		/// <summary>Sucht die Ordinal für den gesuchten Feldnamen aus dem Dictionary <paramref name="name2Ordinal"/> und trägt ihn in das out Parameter <paramref name="ordinal"/> ein.</summary>
		public static Dictionary<string, int?> FillOrdinal(this Dictionary<String, int?> name2Ordinal, out int ordinal, string name) {
			// Throws KeyNotFoundException for an unknown name; use the int? overload for optional
			// columns.
			ordinal = name2Ordinal[name.ToLower()].Value;
			return name2Ordinal;
		}

		/// <summary>Sucht die Ordinal für den gesuchten Feldnamen aus dem Dictionary <paramref name="name2Ordinal"/> und trägt ihn in das out <see cref="Nullable{Int32}"/> Parameter <paramref name="ordinal"/> ein.</summary>
		public static Dictionary<string, int?> FillOrdinal(this Dictionary<String, int?> name2Ordinal, out int? ordinal, string name) {
			// Leaves null when the column is absent.
			ordinal = name2Ordinal.GetValueOrDefault(name.ToLower());
			return name2Ordinal;
		}
	}
}
