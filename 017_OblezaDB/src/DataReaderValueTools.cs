/*
 * Extension helpers that read reader columns by name or ordinal, turning DBNull into a default or
 * null and reducing dates to their day. The name overloads look up the ordinal through GetOrdinal
 * and pass it to the ordinal overloads. Those in turn hand the raw value to the value-level
 * converters.
 */
using System;
using System.Data;
using System.Globalization;

namespace Obleza.DB {

	public static class DataReaderValueTools	{

		public static T CheckForDBNull<T> (this IDataReader reader, string feldname) {
			return CheckForDBNull<T>(reader, reader.GetOrdinal(feldname));
		}

		public static T CheckForDBNull<T> (this IDataReader reader, int feldOrdinal) {
			return CheckForDBNull<T>(reader.GetValue(feldOrdinal));
		}

		/// <summary>
		/// Null or DBNull gives default(T), for example 0 for int. Any other value is cast
		/// directly, so reading a boxed int as long throws InvalidCastException.
		/// </summary>
		public static T CheckForDBNull<T>(object eintrag) {
			return (eintrag != null && !eintrag.Equals(DBNull.Value)) ? (T) eintrag : default(T);
		}

		public static DateTime GetDBDate (this IDataReader reader, string feldname) {
			return GetDBDate(reader, reader.GetOrdinal(feldname));
		}

		public static DateTime GetDBDate (this IDataReader reader, int feldOrdinal) {
			return GetDBDateFromValue(reader.GetValue(feldOrdinal));
		}

		/// <summary>
		/// A string must match yyyy-MM-dd exactly, or ParseExact throws. A DateTime loses its time
		/// part. Anything else is cast, so DBNull throws here.
		/// </summary>
		public static DateTime GetDBDateFromValue (object value) {
			return value is string s
				? DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture)
				: value is DateTime d ? d.Date : (DateTime) value;
		}

		public static DateTime? CheckForDBNullDBDate(this IDataReader reader, string feldname) {
			return CheckForDBNullDBDate(reader, reader.GetOrdinal(feldname));
		}

		public static DateTime? CheckForDBNullDBDate(this IDataReader reader, int feldOrdinal) {
			var eintrag = reader.GetValue(feldOrdinal);
			// Checking for DBNull first turns missing dates into null instead of the cast failure
			// in GetDBDateFromValue.
			return (eintrag != null && !eintrag.Equals(DBNull.Value)) ? GetDBDateFromValue(eintrag) : (DateTime?) null ;
		}

	}

}
