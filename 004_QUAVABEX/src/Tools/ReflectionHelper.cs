/*
 * Reflection helpers that match implemented interfaces and list an assembly's types even when some
 * of them fail to load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QUAVABEX.Tools
{
    public static class ReflectionHelper
    {

        public static bool HasAnyInterfaces(Type type, Type interfaceToCheck)
        {
            // Generic interfaces are compared by their open definition, so typeof(IEnumerable<>)
            // matches IEnumerable<int>.
            return type.GetInterfaces().Any(childInterface =>
                (childInterface.IsGenericType ? childInterface.GetGenericTypeDefinition() : childInterface)
                == interfaceToCheck
            );
        }

        /// <summary>Returns all loadable types, e.g. to resolve a type which needs to be initialized before </summary>
        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly, out ReflectionTypeLoadException exception)
        {
            exception = null;
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exc)
            {
                exception = exc;
                // Types that failed to load are null in exc.Types and are dropped here; the out
                // exception keeps the LoaderExceptions.
                return exc.Types.Where(e => e != null);
            }
        }


    }
}
