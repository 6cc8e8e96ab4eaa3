using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Regions;

namespace QUAVABEX.UI.Base.Regions
{
	/// <summary>
	/// RegionManager eines Containers (je Fenster): Views, Adapter und Navigation kommen aus dessen ServiceLocator.
	/// Zusätzlich liefert er die für eine Region registrierten Inhalte (für AutoPopulateRegionBehavior).
	/// </summary>
	public class RegionManager : Prism.Regions.RegionManager
	{
		private readonly IRegionViewRegistry _regionViewRegistry;

		public RegionManager(IServiceLocator serviceLocator, IRegionViewRegistry regionViewRegistry)
			: base(serviceLocator, regionViewRegistry)
		{
			_regionViewRegistry = regionViewRegistry;
		}

		/// <summary>
		/// Erzeugt die Inhalte, die für die Region registriert sind.
		/// </summary>
		public IEnumerable<object> GetContents(string regionName)
		{
			return _regionViewRegistry.GetContents(regionName);
		}

		public override IRegionManager CreateRegionManager()
		{
			return new RegionManager(ServiceLocator, _regionViewRegistry);
		}
	}
}
