using System.Collections.Generic;
using System.Text;

namespace QUAVABEX.Text
{
    public static class StringBuilderTools
    {
        /// <summary>
        /// Hängt die Werte, jeweils mit dem Trennzeichen davor, an; die Werte werden getrimmt und leere
        /// Werte übersprungen.
        /// </summary>
        public static StringBuilder AppendWithDelimiterTrimmed(this StringBuilder builder, string delimiter, IEnumerable<string> values)
        {
            if (values == null)
                return builder;
            foreach (var value in values)
            {
                var trimmed = value?.Trim();
                if (string.IsNullOrEmpty(trimmed))
                    continue;
                builder.Append(delimiter).Append(trimmed);
            }

            return builder;
        }
    }
}
