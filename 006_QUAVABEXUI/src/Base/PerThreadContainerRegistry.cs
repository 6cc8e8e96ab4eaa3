/*
 * Gives each instance its own child of the given Unity root, so registrations made in it stay out
 * of the root.
 */
using JetBrains.Annotations;

using Unity;

namespace QUAVABEX.UI.Base
{
	public class PerThreadContainerRegistry : IContainerRegistry
	{
		public PerThreadContainerRegistry([NotNull] IUnityContainer rootContainer)
		{
			Container = rootContainer.CreateChildContainer();
		}

		public IUnityContainer Container { get; private set; }
	}
}
