using Prism.Regions;

namespace QUAVABEX.UI.Base.Regions
{
	/// <summary>
	/// Views oder ViewModels, die erfahren wollen, in welche Region und unter welches Parent-ViewModel sie gelegt wurden.
	/// </summary>
	public interface IParentViewModelAware
	{
		void ViewAdded(IRegion region, object parentViewModel);
		void ViewRemoved(IRegion region);
	}
}
