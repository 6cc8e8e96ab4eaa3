/*
 * Hands out the Unity root container passed in, unchanged, as this registry's Container.
 */
using JetBrains.Annotations;

using Unity;

namespace QUAVABEX.UI.Base
{
	public class GlobalContainerRegistry : IContainerRegistry
	{
		public GlobalContainerRegistry([NotNull] IUnityContainer rootContainer)
		{
			Container = rootContainer;
		}

		public IUnityContainer Container { get; private set; }
	}
}
