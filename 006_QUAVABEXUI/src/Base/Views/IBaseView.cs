using Microsoft.Extensions.Logging;
using Prism.Regions;
using QUAVABEX.UI.Base.ViewModels;
using Unity;

namespace QUAVABEX.UI.Base.Views
{
	/// <summary>
	/// Gemeinsames von BaseWindow und BaseUserControl: ViewModel, Container, RegionManager und Logger der View.
	/// </summary>
	public interface IBaseView
	{
		IWindowViewModel ViewModel { get; }
		IUnityContainer UnityContainer { get; }
		IRegionManager RegionManager { get; }
		ILogger Logger { get; }
	}

	/// <summary>
	/// Element, das eine View eingebettet (statt in einem eigenen Fenster) anzeigen kann.
	/// </summary>
	public interface IEmbeddedWindowHost
	{
		void ShowEmbeddedWindow(BaseUserControl control, bool shouldAnimate);
		void CloseEmbeddedWindow(bool shouldAnimate);
	}
}
