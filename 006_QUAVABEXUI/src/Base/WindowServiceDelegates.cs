using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;

namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Ein Fenster wurde mit seinem ViewModel initialisiert.
	/// </summary>
	public delegate void WindowInitialized(BaseWindow window, IWindowViewModel viewModel);

	/// <summary>
	/// Ein BaseUserControl wurde mit seinem ViewModel initialisiert.
	/// </summary>
	public delegate void ControlInitialized(BaseUserControl control, IWindowViewModel viewModel);
}
