/*
 * Fixes the suggestions popup to strings, giving a non-generic type usable from XAML.
 */
namespace QUAVABEX.UI.Controls.InputFields
{
    public class SuggestionsPopupString : SuggestionsPopup<string>
    {
    }
}
