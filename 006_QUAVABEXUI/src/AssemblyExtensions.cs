using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QUAVABEX.UI
{
	public static class AssemblyExtensions
	{
		/// <summary>
		/// Die Typen der Assembly, die sich laden lassen. Scheitert das Laden einzelner Typen, kommen die übrigen zurück
		/// und loadException enthält den Fehler; sonst ist loadException null.
		/// </summary>
		public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly, out ReflectionTypeLoadException loadException)
		{
			try
			{
				loadException = null;
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				loadException = e;
				return e.Types.Where(t => t != null).ToList();
			}
		}
	}
}
