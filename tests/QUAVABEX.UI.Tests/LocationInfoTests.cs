using QUAVABEX.UI.Base;
using Xunit;

namespace QUAVABEX.UI.Tests
{
    /// <summary>
    /// The stored window location: Deflate takes a border off every side, keeps unknown values
    /// unknown and never yields a negative size.
    /// </summary>
    public class LocationInfoTests
    {
        [Fact]
        public void Deflate_MovesInwardAndShrinksBothSides()
        {
            var info = new WindowLocationService.LocationInfo(100, 50, 800, 10, true);

            var deflated = info.Deflate(8);

            Assert.Equal(new WindowLocationService.LocationInfo(108, 58, 784, 0, true), deflated);
        }

        [Fact]
        public void Deflate_KeepsUnknownValuesUnknown()
        {
            var info = new WindowLocationService.LocationInfo(null, 5, null, 20, null);

            Assert.Equal(new WindowLocationService.LocationInfo(null, 7, null, 16, null), info.Deflate(2));
        }
    }
}
