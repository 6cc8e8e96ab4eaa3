using QUAVABEX.UI.Controls.InputFields;
using Xunit;

namespace QUAVABEX.UI.Tests
{
    /// <summary>
    /// Suggestion requests are compared by text, caret and selection, so an unchanged input does
    /// not ask the suggestion service again.
    /// </summary>
    public class SuggestionRequestTests
    {
        [Fact]
        public void RequestsWithTheSameInput_AreEqual_AndAnyDifferenceCounts()
        {
            var plain = new SuggestionRequest("Aspirin", 3);

            Assert.Equal(plain, new SuggestionRequest("Aspirin", 3, 0, 0));
            Assert.Equal(plain.GetHashCode(), new SuggestionRequest("Aspirin", 3, 0, 0).GetHashCode());
            Assert.NotEqual(plain, new SuggestionRequest("Aspirin", 4));
            Assert.NotEqual(plain, new SuggestionRequest("Aspirin", 3, 1, 2));
            Assert.NotEqual(plain, new SuggestionRequest("aspirin", 3));
        }
    }
}
