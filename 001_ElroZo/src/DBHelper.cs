/*
 * Reads typed column values from a data reader. Database NULL becomes default(T), or, for strings
 * in the Leerstring variants, an empty or caller-chosen text. A small extension also clips strings
 * to a maximum length. Each reader overload looks the value up by column name or by ordinal and
 * unboxes it directly.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace ElroZo
{
    public static class DBHelper
    {
        /// <summary>
        /// A non-NULL value is cast straight to T, so T must match the column's runtime type
        /// exactly: an int column read as Int64 throws InvalidCastException. NULL gives default(T),
        /// e.g. 0 for Int64 or null for string.
        /// </summary>
        public static T GetValue<T>(DbDataReader dr, String key)
        {
            var o = dr[key];
            if (o == System.DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)o;
            }
        }
        /// <summary>
        /// Same as the name overload, but the column is found by its zero-based ordinal.
        /// </summary>
        public static T GetValue<T>(DbDataReader dr, Int32 nColumnID)
        {
            var o = dr[nColumnID];
            if (o == System.DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)o;
            }
        }

        /// <summary>
        /// For T = string a NULL column yields String.Empty instead of null; every other T behaves
        /// like GetValue.
        /// </summary>
        public static T GetValueLeerstring<T>(DbDataReader dr, string key)
        {
            var o = dr[key];
            if (o == System.DBNull.Value && typeof(T) == typeof(string))
            {
                // The double cast through object is needed because a string cannot be converted to
                // an open T directly.
                return (T)(object)String.Empty;
            }
            else
                if (o == System.DBNull.Value)
                {
                    return default(T);
                }
                else
                {
                    return (T)o;
                }
        }
        /// <summary>
        /// Like the overload above, but a NULL string becomes the caller's strLeerString, e.g. "-"
        /// for a missing name.
        /// </summary>
        public static T GetValueLeerstring<T>(DbDataReader dr, string key, string strLeerString)
        {
            var o = dr[key];
            if (o == System.DBNull.Value && typeof(T) == typeof(string))
            {
                return (T)(object)strLeerString;
            }
            else
                if (o == System.DBNull.Value)
                {
                    return default(T);
                }
                else
                {
                    return (T)o;
                }
        }
        
        

        /// <summary>
        /// Returns the top chars of the string
        /// </summary>
        /// <param name="str">The original string.</param>
        /// <param name="count">The number of chars to return.</param>
        /// <returns>A string with length count consisting of the first chars of the string str</returns>
        public static String TopChars(this String str, Int32 count)
        {
            // Example: "Beleg" with count 3 gives "Bel", with count 10 it comes back unchanged;
            // null gives "".
            if (str == null)
            {
                return "";
            }
            if (str.Length < count)
            {
                return str;
            }
            // A negative count reaches Substring and throws ArgumentOutOfRangeException.
            return str.Substring(0, count);
        }
    }

}
