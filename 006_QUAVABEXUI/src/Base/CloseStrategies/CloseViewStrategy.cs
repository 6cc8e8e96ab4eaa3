using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Base.CloseStrategies
{
	/// <summary>
	/// Schließt Inhalt und View; verweigert der Inhalt das Schließen, bleibt beides offen.
	/// </summary>
	public class CloseViewStrategy : ICloseStrategy
	{
		public Task<bool> Close(CloseContentReason reason, IWindowViewModel viewModel)
		{
			return viewModel.CloseView(reason);
		}
	}
}
