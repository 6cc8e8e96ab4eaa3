/*
 * Computes a German phonetic code for text. GetEncoding uppercases each space-separated word and
 * maps it letter by letter to digit codes. CleanDoublesAndZeros then removes repeated codes and
 * zeros, and CalcKoelnerPhonetik joins the non-empty word codes with single spaces. H, non-letters
 * and letters outside all groups produce nothing. ERegelR only changes how R is coded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUAVABEX.Text
{
	public class KoelnerPhonetikCalc
	{
		/// <summary>
		/// Code groups for single letters. Despite their names, groupDTPrevious is checked against
		/// the next character, while groupXFollow and groupCPrevious are checked against the
		/// previous one.
		/// </summary>
		private static char[] group0 = { 'A', 'E', 'I', 'J', 'O', 'U', 'Y', 'Ä', 'Ö', 'Ü' };
		private static char[] group3 = { 'F', 'V', 'W' };
		private static char[] group4 = { 'G', 'K', 'Q' };
		private static char[] group6 = { 'M', 'N' };
		private static char[] group8 = { 'S', 'Z', 'ß' };
		private static char[] groupCFirst = { 'A', 'H', 'K', 'L', 'O', 'Q', 'R', 'T', 'U', 'X' };
		private static char[] groupCNoFirst = { 'A', 'C', 'H', 'K', 'L', 'O', 'Q', 'T', 'U', 'X' };
		private static char[] groupCPrevious = { 'S', 'Z' };
		private static char[] groupDTPrevious = { 'C', 'S', 'Z' };
		private static char[] groupXFollow = { 'C', 'K', 'Q' };

		private static string GetEncoding(ERegelR eRegelR, string input)
		{
			char[] chars = input.ToUpperInvariant().ToCharArray();
			StringBuilder sb = new StringBuilder();
			for (var index = 0; index < chars.Length; index++)
			{
				var curChar = chars[index];
				// A space stands in for a missing neighbour at either end of the word, so the
				// context checks below compare against ' '.
				char prevChar = index > 0 ? chars[index - 1] : ' ';
				char nextChar;
				if (index + 1 < chars.Length)
				{
					nextChar = chars[index + 1];
				}
				else
				{
					nextChar = ' ';
				}

				char postNextChar;
				if (index + 2 < chars.Length)
				{
					postNextChar = chars[index + 2];
				}
				else
				{
					postNextChar = ' ';
				}
				if (Char.IsLetter(curChar) && !curChar.Equals('H'))
				{
					if (group0.Contains(curChar))
					{ sb.Append("0"); }
					else if (group3.Contains(curChar))
					{ sb.Append("3"); }
					else if (group4.Contains(curChar))
					{ sb.Append("4"); }
					else if (group6.Contains(curChar))
					{ sb.Append("6"); }
					else if (group8.Contains(curChar))
					{ sb.Append("8"); }
					else if (curChar.Equals('B'))
					{ sb.Append("1"); }
					else if (curChar.Equals('L'))
					{ sb.Append("5"); }
					else if (curChar.Equals('R'))
					{
						// R gives 7 only with Immer7 or at the first position. Otherwise
						// it produces nothing.
						if (eRegelR == ERegelR.Immer7 || index == 0)
						{ sb.Append("7"); }
					}
					else if (curChar.Equals('P'))
					{
						// P codes 3 before H and 1 otherwise, including at the end of the word.
						if (index + 1 >= chars.Length)
						{ sb.Append("1"); }
						else
						{
							if (nextChar.Equals('H'))
							{ sb.Append("3"); }
							else
							{ sb.Append("1"); }
						}
					}
					else if (curChar.Equals('X'))
					{
						// X codes 48, except after C, K or Q, where only 8 is added.
						if (index == 0)
						{ sb.Append("48"); }
						else
						{
							if (groupXFollow.Contains(prevChar))
							{ sb.Append("8"); }
							else
							{ sb.Append("48"); }
						}
					}
					else if (curChar.Equals('D') || curChar.Equals('T'))
					{
						// D and T code 8 before C, S or Z, and T also codes 8 before "IE";
						// otherwise they code 2.
						if (index + 1 >= chars.Length)
						{ sb.Append("2"); }
						else
						{
							if (groupDTPrevious.Contains(nextChar))
							{ sb.Append("8"); }
							else if (curChar.Equals('T') && nextChar == 'I' && postNextChar == 'E')
							{ sb.Append("8"); }
							else
							{ sb.Append("2"); }
						}
					}
					else if (curChar.Equals('C'))
					{
						// At word start, C codes 4 before a groupCFirst letter and 8 otherwise.
						// Later in the word it codes 4 at the end, 8 after S or Z, 4 before a
						// groupCNoFirst letter, and 8 otherwise.
						if (index == 0)
						{
							if (groupCFirst.Contains(nextChar))
							{ sb.Append("4"); }
							else
							{ sb.Append("8"); }
						}
						else
						{
							if (nextChar == ' ')
							{ sb.Append("4"); }
							else if (index + 1 < chars.Length)
							{
								if (groupCPrevious.Contains(prevChar))
								{ sb.Append("8"); }
								else if (groupCNoFirst.Contains(nextChar))
								{ sb.Append("4"); }
								else
								{ sb.Append("8"); }
							}
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Always keeps the first code, then drops every '0' and any code equal to the last kept
		/// one. A dropped zero leaves lastChar unchanged, so codes separated only by zeros merge as
		/// well. Example: "MÜLLER" with Immer7 encodes to "605507" and cleans to "657".
		/// </summary>
		private static string CleanDoublesAndZeros(string input)
		{
			StringBuilder sb = new StringBuilder();
			char[] chars = input.ToCharArray();
			char lastChar = (char)0;
			for (var index = 0; index < chars.Length; index++)
			{
				char curChar = chars[index];
				if ((!curChar.Equals(lastChar) && curChar != '0') || index == 0)
				{
					sb.Append(curChar);
					lastChar = curChar;
				}
			}
			return sb.ToString();

		}

		public static string CalcKoelnerPhonetik(ERegelR eRegelR, string input)
		{
			// Empty or all-space input gives an empty string. Words whose code is empty, such as
			// "H", are left out of the join.
			var words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var encs = new List<string>();
			foreach (var s in words)
			{
				encs.Add(CleanDoublesAndZeros(GetEncoding(eRegelR, s)));
			}

			return string.Join(" ", encs.Where(s => !string.IsNullOrWhiteSpace(s)));
		}
	}
}
