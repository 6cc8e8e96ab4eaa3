using System;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// String-Hilfen für Suche und Vorbelegung in den Beleglisten des Clients.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True, wenn <paramref name="part"/> in <paramref name="s"/> vorkommt, ohne Beachtung der
        /// Groß-/Kleinschreibung; false, wenn einer der beiden null ist.
        /// </summary>
        public static bool ContainsIgnoreCase(this string s, string part)
        {
            if (s == null || part == null)
                return false;
            return s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Der Text selbst, oder <paramref name="alternative"/>, wenn er null oder leer ist.
        /// </summary>
        public static string IfEmptyThen(this string s, string alternative = null)
        {
            return string.IsNullOrEmpty(s) ? alternative : s;
        }
    }
}
