using Unity;

namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Der Container, in den Registrierungen gehen (global oder je Thread).
	/// </summary>
	public interface IContainerRegistry
	{
		IUnityContainer Container { get; }
	}
}
