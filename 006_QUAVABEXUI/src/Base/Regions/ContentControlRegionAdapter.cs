using Prism.Regions;
namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// In QUAVABEX benutzen wir ReLoadOnShow. Dazu müssen wir diesen Adapter benutzen, um die
    /// Aktivierung der Regions zu beachten.
    /// </summary>
    public class ContentControlRegionAdapter : Prism.Regions.ContentControlRegionAdapter
    {
      #region "Basisklasse"
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        /// <summary>
        /// Content controls get SingleActiveRegionReactivation instead of the default region, so
        /// the last active view comes back when the active one leaves.
        /// </summary>
        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegionReactivation();
        }
        #endregion
    }
}
