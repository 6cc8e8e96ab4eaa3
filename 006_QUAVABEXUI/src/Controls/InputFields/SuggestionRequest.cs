/*
 * Holds a text, a caret position and a selected range as an immutable value, with equality and
 * hashing built from the text plus caret, selection start and selection length.
 */
namespace QUAVABEX.UI.Controls.InputFields
{
    using System;

    using QUAVABEX.Text;
    using JetBrains.Annotations;

    [PublicAPI]
    public readonly struct SuggestionRequest : IEquatable<SuggestionRequest>
    {
        private readonly string _text;
        private readonly int _caretPosition;
        /// <summary>
        /// Null only in a default-constructed struct, since both constructors assign it; Selection
        /// then falls back to an empty view at 0.
        /// </summary>
        private readonly StringView _selection;

        [PublicAPI]
        public string Text => this._text;

        [PublicAPI]
        public int CaretPosition => this._caretPosition;

        [PublicAPI]
        public StringView Selection => this._selection ?? new StringView(this.Text, 0, 0);

        /// <summary>
        /// The selection becomes an empty range at position 0.
        /// </summary>
        public SuggestionRequest(string text, int caretPosition)
            : this(text, caretPosition, 0, 0)
        {
        }

        public SuggestionRequest(string text, int caretPosition, int selectionStart, int selectionLength)
        {
            this._text = text;
            this._caretPosition = caretPosition;
            this._selection = new StringView(text, selectionStart, selectionLength);
        }

        public override bool Equals(object obj)
        {
            return obj is SuggestionRequest req && this.Equals(req);
        }

        public override int GetHashCode()
        {
            // Weighted sum of the same fields Equals compares, so equal requests share a hash;
            // e.g. null text, caret 2, start 1, length 3 gives 0 + 62 + 961 + 89373 = 90396.
            return (this.Text?.GetHashCode() ?? 0)
                + this.CaretPosition * 31
                + this.Selection.Start * 31 * 31
                + this.Selection.Length * 31 * 31 * 31;
        }

        public bool Equals(SuggestionRequest other)
        {
            // Selections match by start and length alone.
            return this.Text == other.Text
                && this.CaretPosition == other.CaretPosition
                && this.Selection.Start == other.Selection.Start
                && this.Selection.Length == other.Selection.Length;
        }

        public static bool operator ==(SuggestionRequest lhs, SuggestionRequest rhs) => lhs.Equals(rhs);

        public static bool operator !=(SuggestionRequest lhs, SuggestionRequest rhs) => !lhs.Equals(rhs);
    }
}
