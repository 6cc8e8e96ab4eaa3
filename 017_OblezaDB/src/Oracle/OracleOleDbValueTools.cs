using System;
using System.Data.OleDb;


namespace Obleza.DB.Oracle
{
    public static class OracleOleDbValueTools
    {
        /// <summary>
        /// Reads a decimal column and fails with FormatException unless it holds a whole number
        /// that fits in an int.
        /// </summary>
        public static int GetInt32FromDecimal(this OleDbDataReader reader, int ordinal)
        {
            return Int32FromDecimal(reader.GetDecimal(ordinal));
        }

        public static int? GetOptionalInt32FromDecimal(this OleDbDataReader reader, int ordinal)
        {
            int? result = null;
            // DBNull becomes null, so a NULL column yields null instead of failing the conversion.
            var optionalValue = reader.CheckForDBNull<decimal?>(ordinal);
            if(optionalValue != null)
            {
                result = Int32FromDecimal(optionalValue.Value);
            }
            return result;
        }

        /// <summary>
        /// Oracle liefert aus der DB nur decimal als Datentyp. Im Datenmodell gibt es aber auch Ganzzahlen-Felder,
        /// von denen man eine Konversion ohne Rest erwartet. Mit dieser Methode lässt sich das prüfen.
        /// </summary>
        /// <param name="rawValue">Der Wert aus der DB</param>
        /// <returns>Die Zahl als Ganze Zahl</returns>
        public static int Int32FromDecimal(decimal rawValue)
        {
            // The cast truncates toward zero, so 3.7 becomes 3. Comparing back detects the lost
            // fraction: 3 is not 3.7, so a FormatException is thrown. A value outside the int
            // range already throws OverflowException on the cast.
            int value = (int)rawValue;
            if((decimal)value != rawValue)
            {
                throw new FormatException(string.Format("{0} ist keine Ganze Zahl", rawValue));
            }
            return value;
        }

        public static long GetInt64FromDecimal(this OleDbDataReader reader, int ordinal)
        {
            return Int64FromDecimal(reader.GetDecimal(ordinal));
        }

        public static long? GetOptionalInt64FromDecimal(this OleDbDataReader reader, int ordinal)
        {
            long? result = null;
            var optionalValue = reader.CheckForDBNull<decimal?>(ordinal);
            if (optionalValue != null)
            {
                result = Int64FromDecimal(optionalValue.Value);
            }
            return result;
        }

        /// <summary>
        /// Oracle liefert aus der DB nur decimal als Datentyp. Im Datenmodell gibt es aber auch Ganzzahlen-Felder,
        /// von denen man eine Konversion ohne Rest erwartet. Mit dieser Methode lässt sich das prüfen.
        /// </summary>
        /// <param name="rawValue">Der Wert aus der DB</param>
        /// <returns>Die Zahl als Ganze Zahl</returns>
        public static long Int64FromDecimal(decimal rawValue)
        {
            // Same check as the int variant: 12.0 converts to 12, while 12.5 throws
            // FormatException. A value beyond the long range throws OverflowException on the cast.
            long value = (long)rawValue;
            if ((decimal)value != rawValue)
            {
                throw new FormatException(string.Format("{0} ist keine Ganze Zahl", rawValue));
            }
            return value;
        }
    }
}
