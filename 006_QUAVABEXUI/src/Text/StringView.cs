using System;

namespace QUAVABEX.Text
{
	/// <summary>
	/// Ein Ausschnitt (Start, Länge) eines Textes, z. B. die Auswahl in einem Eingabefeld.
	/// </summary>
	public class StringView : IEquatable<StringView>
	{
		public StringView(string text, int start, int length)
		{
			text = text ?? string.Empty;
			if (start < 0 || start > text.Length)
				throw new ArgumentOutOfRangeException(nameof(start));
			if (length < 0 || start + length > text.Length)
				throw new ArgumentOutOfRangeException(nameof(length));
			Text = text;
			Start = start;
			Length = length;
		}

		public string Text { get; }
		public int Start { get; }
		public int Length { get; }
		public int End => Start + Length;

		public override string ToString() => Text.Substring(Start, Length);

		public bool Equals(StringView other) => other != null && Text == other.Text && Start == other.Start && Length == other.Length;

		public override bool Equals(object obj) => Equals(obj as StringView);

		public override int GetHashCode() => (Text.GetHashCode() * 397 ^ Start) * 397 ^ Length;
	}
}
