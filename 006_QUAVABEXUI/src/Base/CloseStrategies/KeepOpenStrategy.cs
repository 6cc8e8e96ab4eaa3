using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Base.CloseStrategies
{
	/// <summary>
	/// Das Kind bleibt offen und hält den Parent nicht auf.
	/// </summary>
	public class KeepOpenStrategy : ICloseStrategy
	{
		public Task<bool> Close(CloseContentReason reason, IWindowViewModel viewModel)
		{
			return Task.FromResult(true);
		}
	}
}
