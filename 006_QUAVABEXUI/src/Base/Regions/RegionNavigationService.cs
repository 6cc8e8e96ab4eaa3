using CommonServiceLocator;
using Prism.Regions;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// Used to access from QUAVABEX.Interaction the Implementation Details of 
    /// navigation, i.e. content creation are relevant: does a navigation request return after the
    /// attempt to create the window or first after completion.
    /// </summary>
    public class RegionNavigationService : Prism.Regions.RegionNavigationService
    {
        /// <summary>
        /// Keep the constructor arguments readable, so other code can reach the locator and the
        /// content loader used for navigation.
        /// </summary>
        public IServiceLocator ServiceLocator {get;}
        public IRegionNavigationContentLoader RegionNavigationContentLoader {get;}

        public RegionNavigationService(
            IServiceLocator serviceLocator,
            IRegionNavigationContentLoader regionNavigationContentLoader,
            IRegionNavigationJournal journal)
        : base(serviceLocator, regionNavigationContentLoader, journal)
        {
            ServiceLocator = serviceLocator;
            RegionNavigationContentLoader = regionNavigationContentLoader;
        }
    }
}
