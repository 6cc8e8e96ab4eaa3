using System;
using System.Text;

namespace QUAVABEX.Text
{
	/// <summary>
	/// Enthält statische Methoden zum Schreiben einer Zeichenkette mit fester Länge.
	/// </summary>
	public static class StringFixedLengthHelper
	{
		/// <summary>
		/// Gibt Richtung und Position an, wenn ein Textvorgang die Länge einer Zeichenkette ändert.
		/// </summary>
		public enum AlignmentEnum
		{
			/// <summary>
			/// Linksbündig.
			/// </summary>
			Left,
			/// <summary>
			/// Rechtsbündig.
			/// </summary>
			Right,
			/// <summary>
			/// Mitte links.
			/// </summary>
			CenterLeft,
			/// <summary>
			/// Mitte rechts.
			/// </summary>
			CenterRight
		}

		/// <summary>
		/// Gibt die übergebene Zeichenkette <paramref name="source"/> als Zeichenkette der angegebenen Länge 
		/// <paramref name="length"/> zurück. Wenn die Zeichenkette <paramref name="source"/> kürzer ist, wird sie
		/// gemäß <paramref name="outputAlignment"/> gefüllt (durch <paramref name="fillChar"/>), wenn sie länger ist wird sie abgeschnitten.
		/// </summary>
		/// <param name="source">Original-Zeichenkette, die umgewandelt wird.</param>
		/// <param name="length">Länge der zurückgegebenen Zeichenkette.</param>
		/// <param name="outputAlignment">Anordnung des Textes, wenn dieser verlängert wird </param>
		/// <param name="fillChar">Füllzeichen, wenn die Original-Zeichenkette kürzer ist.</param>
		/// <returns>Gibt die übergebene Zeichenkette <paramref name="source"/> als Zeichenkette der angegebenen Länge
		/// <paramref name="length"/> zurück.</returns>
		public static string GetFixedLength(string source, int length,
			AlignmentEnum outputAlignment, char fillChar = ' ')
		{
			StringBuilder builder = new StringBuilder();
			CopyFixedLength(builder, source, length, outputAlignment, fillChar);

			return builder.ToString();
		}

		/// <summary>
		/// Kopiert die übergebene Zeichenkette <paramref name="source"/> als Zeichenkette der angegebenen Länge 
		/// <paramref name="length"/> in den <see cref="StringBuilder">StringBuilder-Puffer</see>. Wenn die Zeichenkette
		/// <paramref name="source"/> kürzer ist, wird sie
		/// gemäß <paramref name="outputAlignment"/> gefüllt (durch <paramref name="fillChar"/>), wenn sie länger ist wird sie abgeschnitten.
		/// </summary>
		/// <param name="builder">Ausgabepuffer in dem die Zeichenkette abgelegt wird </param>
		/// <param name="source">Original-Zeichenkette, die umgewandelt wird.</param>
		/// <param name="length">Länge der zurückgegebenen Zeichenkette.</param>
		/// <param name="outputAlignment">Anordnung des Textes, wenn dieser verlängert wird </param>
		/// <param name="fillChar">Füllzeichen, wenn die Original-Zeichenkette kürzer ist.</param>
		public static void CopyFixedLength(StringBuilder builder, string source, int length,
			AlignmentEnum outputAlignment, char fillChar = ' ')
		{
			// Longer text keeps its first length characters regardless of alignment. A null source
			// throws.
			if (source.Length > length)//wenn der Text zu lange ist wird er abgeschnitten
			{
				builder.Append(source, 0, length);
				return;
			}

			// outputAlignment bestimmen
			int numChar = length - source.Length;
			int numCharRight, numCharLeft;
			switch (outputAlignment)
			{
				case AlignmentEnum.Left:
					numCharLeft = 0;
					numCharRight = numChar;
					break;
				case AlignmentEnum.Right:
					numCharLeft = numChar;
					numCharRight = 0;
					break;
				case AlignmentEnum.CenterLeft:
					// CenterLeft puts the odd fill character on the right: "AB" padded to 7 gets 2
					// on the left and 3 on the right.
					numCharLeft = numChar / 2;
					numCharRight = (numChar / 2) + (numChar % 2);
					break;
				case AlignmentEnum.CenterRight:
					// CenterRight puts the odd fill character on the left: 3 on the left, 2 on the
					// right.
					numCharLeft = (numChar / 2) + (numChar % 2);
					numCharRight = (numChar / 2);
					break;
				default:
					// Standard: outputAlignment.Right angenommen
					numCharLeft = numChar;
					numCharRight = 0;
					break;
			}

			builder.Append(fillChar, numCharLeft);
			builder.Append(source);
			builder.Append(fillChar, numCharRight);
		}

		/// <summary>
		/// Gibt die übergebene Zahl <paramref name="source"/> als positive Zeichenkette der angegebenen Länge 
		/// <paramref name="length"/> zurück. Wenn die Zeichenkette <paramref name="source"/> kürzer ist, wird sie
		/// rechtsbündig mit dem  Zeichen '0' gefüllt. 
		/// </summary>
		/// <param name="source">Original-Zeichenkette, die umgewandelt wird.</param>
		/// <param name="length">Länge der zurückgegebenen Zeichenkette bzw. Anzahl der Stellen der Zahl.</param>
		/// <returns>Gibt die übergebene Zeichenkette <paramref name="source"/> als Zeichenkette der angegebenen Länge
		/// <paramref name="length"/> zurück.</returns>
		public static string GetFixedLengthPositiveNumber(long source, int length)
		{
			StringBuilder builder = new StringBuilder();
			WriteFixedLengthPositiveNumber(builder, source, length);

			return builder.ToString();
		}

		/// <summary>
		/// Schreibt die übergebene Zahl <paramref name="source"/> als positive Zeichenkette der angegebenen Länge 
		/// <paramref name="length"/> in den <see cref="StringBuilder">StringBuilder-Puffer</see>. 
		/// Wenn die Zeichenkette <paramref name="source"/> kürzer ist, wird sie rechtsbündig mit dem  Zeichen '0' gefüllt. 
		/// </summary>
		/// <param name="builder">Ausgabepuffer in den der Text geschrieben wird</param>
		/// <param name="source">Original-Zeichenkette, die umgewandelt wird.</param>
		/// <param name="length">Länge der zurückgegebenen Zeichenkette bzw. Anzahl der Stellen der Zahl.</param>
		public static void WriteFixedLengthPositiveNumber(StringBuilder builder, long source, int length)
		{
			if (length <= 0)
				throw new ArgumentException("length muss größer als 0 sein.");

			// Length 4 gives "{0:0000}", which pads with leading zeros.
			string format = new StringBuilder().Append("{0:").Append('0', length).Append('}').ToString();

			long maxValue;
			try
			{
				// This is the largest value that fits in length digits, e.g. 9999 for length 4.
				// From 19 nines on, the string overflows Int64 and the limit becomes
				// Int64.MaxValue.
				maxValue = Int64.Parse(new StringBuilder().Append('9', length).ToString());
			}
			catch (OverflowException)
			{
				maxValue = Int64.MaxValue;
			}

			// Values that need more digits throw instead of being truncated: 12345 with length 4
			// fails.
			if ((source < 0) || (source > maxValue))
				throw new FormatException(string.Format("Der Wert von source muss im Bereich [0,{0}] liegen, er war aber {1}.", maxValue, source));

			builder.AppendFormat(format, source);
		}
	}
}
