/*
 * Holds the module name given at construction as the current module.
 */
namespace QUAVABEX.UI.Base
{
	public class ModuleService : IModuleService
	{
		public ModuleService(string current)
		{
			CurrentModule = current;
		}

		public string CurrentModule { get; }
	}
}
