using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Base.CloseStrategies
{
	/// <summary>
	/// Beschreibt, was mit einem Kind-ViewModel geschieht, wenn sein Parent geschlossen wird
	/// (Compositum: jedes Child wird mit dem Parent geschlossen).
	/// </summary>
	public interface ICloseStrategy
	{
		/// <summary>
		/// Schließt das ViewModel nach der Strategie. true: der Parent darf schließen.
		/// </summary>
		Task<bool> Close(CloseContentReason reason, IWindowViewModel viewModel);
	}
}
