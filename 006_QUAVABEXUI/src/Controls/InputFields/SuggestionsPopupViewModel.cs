/*
 * Holds the state shared by the popup and its picker UI: the latest suggestion result, whether the
 * text currently shows a picked suggestion, and whether the last refresh failed. Each setter goes
 * through Prism's SetProperty, which raises PropertyChanged only when the value differs.
 */
using System.Collections.Immutable;
using Prism.Mvvm;
using QUAVABEX.DataModel;

namespace QUAVABEX.UI.Controls.InputFields
{
    public class SuggestionsPopupViewModel<T> : BindableBase
    {
        private SuggestionResult<T> _suggestionResult;
        public SuggestionResult<T> SuggestionResult
        {
            get => _suggestionResult;
            set
            {
                this.SetProperty(ref _suggestionResult, value);
            }
        }

        private bool _suggestionSwitched;
        public bool SuggestionSwitched
        {
            get => _suggestionSwitched;
            set
            {
                this.SetProperty(ref _suggestionSwitched, value);
            }
        }

        public bool _suggestionRefreshErrored;
        public bool SuggestionRefreshErrored
        {
            get => _suggestionRefreshErrored;
            set
            {
                this.SetProperty(ref _suggestionRefreshErrored, value);
            }
        }

        public SuggestionsPopupViewModel()
        {
            // Starts with a result for an empty request, so the popup's reads of SuggestionSource
            // never meet a null result.
            SuggestionResult = new SuggestionResult<T>(new SuggestionRequest(null, 0), null, null, null, null);
        }
    }
}
