using System.Threading.Tasks;

namespace QUAVABEX.UI.Base.OpenStrategies
{
	/// <summary>
	/// Entscheidet vor dem Öffnen einer View, ob sie geöffnet werden darf.
	/// </summary>
	public interface IOpenStrategy
	{
		Task<bool> Open();
	}
}
