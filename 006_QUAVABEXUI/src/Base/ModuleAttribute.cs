/*
 * Marks a class with a module name; the attribute is applied once and is not inherited by
 * subclasses.
 */
using System;

namespace QUAVABEX.UI.Base
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class ModuleAttribute : Attribute
	{
		public ModuleAttribute(string module)
		{
			Module = module;
		}
		public string Module { get; }
	}
}
