using System;
using Prism.Regions;
using Unity;

namespace QUAVABEX.UI.Base.Regions
{
	/// <summary>
	/// Lädt Navigationsziele als QUAVABEX-Views: eine neue View wird mit ihrem ViewModel aus dem Container des
	/// Fensters erzeugt und initialisiert. GetNavigationTarget nennt die View, die eine Navigation wiederverwenden würde.
	/// </summary>
	public class RegionNavigationContentLoader : Prism.Regions.RegionNavigationContentLoader
	{
		private readonly IUnityContainer _container;

		public RegionNavigationContentLoader(IUnityContainer container)
			: base(new ServiceLocator(container))
		{
			_container = container;
		}

		/// <summary>
		/// Die View der Region, die die Navigation annimmt, oder null, wenn eine neue erzeugt würde.
		/// </summary>
		public object GetNavigationTarget(IRegion region, NavigationContext navigationContext)
		{
			if (region == null)
				throw new ArgumentNullException(nameof(region));
			return FindAcceptingCandidate(region, navigationContext);
		}

		protected override object CreateNewRegionItem(string candidateTargetContract)
		{
			return _container.CreateQuavabexView(candidateTargetContract);
		}
	}
}
