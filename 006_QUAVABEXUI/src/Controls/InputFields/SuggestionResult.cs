/*
 * An immutable result of a suggestion lookup. It pairs the list of suggestions with the request
 * that produced it, plus three strings: a prefix, a base and a postfix. Values are set only
 * through the constructor; a default instance leaves every member null.
 */
using System.Collections.Immutable;

namespace QUAVABEX.UI.Controls.InputFields
{
    public readonly struct SuggestionResult<T>
    {
        public SuggestionResult(SuggestionRequest suggestionRequest,
                                ImmutableList<T> suggestions,
                                string suggestionPrefix,
                                string suggestionBase,
                                string suggestionPostfix)
        {
            Suggestions = suggestions;
            // The request is kept under the name SuggestionSource.
            SuggestionSource = suggestionRequest;
            SuggestionPrefix = suggestionPrefix;
            SuggestionBase = suggestionBase;
            SuggestionPostfix = suggestionPostfix;
        }

        public ImmutableList<T> Suggestions { get; }
        public SuggestionRequest SuggestionSource { get; }
        public string SuggestionPrefix  { get; }
        public string SuggestionBase    { get; }
        public string SuggestionPostfix { get; }
    }
}
