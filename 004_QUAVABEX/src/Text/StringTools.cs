using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUAVABEX.Text
{
	public static class StringTools
	{
		/// <summary>
		/// True for null, empty or a string of spaces only.
		/// </summary>
		public static bool IsNullOrOnlySpaces(this string thiz) =>
			thiz == null || thiz.All(c => c == ' ');

		/// <summary>
		/// Trims the values and joins those that are not empty.
		/// </summary>
		public static string JoinNonEmptyTrimmed(string separator, params string[] values) =>
			string.Join(separator, (values ?? new string[0]).Select(v => v?.Trim()).Where(v => !string.IsNullOrEmpty(v)));

		/// <summary>
		/// Joins the values as in running text: "A und B", "A, B, C und D". With exactly two values
		/// only <paramref name="onlyTwoSeparator" /> is used; otherwise <paramref name="firstSeparator" /> follows
		/// the first value, <paramref name="lastSeparator" /> precedes the last one and <paramref name="separator" />
		/// stands between the others. <paramref name="count" /> gets the number of values joined.
		/// </summary>
		public static string JoinEx(IEnumerable<string> values, string firstSeparator, string separator, string lastSeparator, string onlyTwoSeparator, out int count)
		{
			var list = values?.ToList() ?? new List<string>();
			count = list.Count;
			var sb = new StringBuilder();
			for (var i = 0; i < list.Count; i++)
			{
				if (i > 0)
				{
					if (list.Count == 2) sb.Append(onlyTwoSeparator);
					else if (i == list.Count - 1) sb.Append(lastSeparator);
					else if (i == 1) sb.Append(firstSeparator);
					else sb.Append(separator);
				}
				sb.Append(list[i]);
			}
			return sb.ToString();
		}
	}
}
