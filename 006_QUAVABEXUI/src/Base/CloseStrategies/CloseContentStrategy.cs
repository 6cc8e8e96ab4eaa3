using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Base.CloseStrategies
{
	/// <summary>
	/// Schließt nur den Inhalt; die View bleibt in ihrer Region.
	/// </summary>
	public class CloseContentStrategy : ICloseStrategy
	{
		public Task<bool> Close(CloseContentReason reason, IWindowViewModel viewModel)
		{
			return viewModel.CloseContent(reason);
		}
	}
}
