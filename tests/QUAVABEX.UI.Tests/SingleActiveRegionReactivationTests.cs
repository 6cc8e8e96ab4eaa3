using System.Linq;
using QUAVABEX.UI.Base.Regions;
using Xunit;

namespace QUAVABEX.UI.Tests
{
    /// <summary>
    /// The region behind content controls: one active view at a time, and when the active view
    /// leaves, the view activated most recently before it comes back.
    /// </summary>
    public class SingleActiveRegionReactivationTests
    {
        [Fact]
        public void Activate_DeactivatesThePreviousView()
        {
            var region = new SingleActiveRegionReactivation();
            object a = new object(), b = new object();
            region.Add(a);
            region.Add(b);

            region.Activate(a);
            region.Activate(b);

            Assert.Equal(new[] { b }, region.ActiveViews.ToArray());
        }

        [Fact]
        public void RemovingTheActiveView_ReactivatesTheMostRecentlyActivatedOne()
        {
            var region = new SingleActiveRegionReactivation();
            object a = new object(), b = new object(), c = new object();
            region.Add(a);
            region.Add(b);
            region.Add(c);
            region.Activate(b);
            region.Activate(a);
            region.Activate(c);

            region.Remove(c);

            // a was activated after b, so a comes back, not the first view in the region.
            Assert.Equal(new[] { a }, region.ActiveViews.ToArray());
        }

        [Fact]
        public void RemovingTheOnlyActivatedView_LeavesTheNeverActivatedViewInactive()
        {
            var region = new SingleActiveRegionReactivation();
            object a = new object(), b = new object();
            region.Add(a);
            region.Add(b);
            region.Activate(a);

            region.Remove(a);

            // b was never activated, so nothing is reactivated and b stays in the region.
            Assert.Empty(region.ActiveViews);
            Assert.Equal(new[] { b }, region.Views.ToArray());
        }
    }
}
