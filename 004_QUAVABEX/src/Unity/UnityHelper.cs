/*
 * Registers classes in a Unity container as implementations of their interfaces, picking them from
 * a caller-supplied list of types by naming convention. All VerboseRegisterType overloads funnel
 * into _VerboseRegisterType_Internal. They differ in whether sub-namespaces count, whether
 * interfaces are found by name suffix or by a caller delegate, and whether one injection
 * constructor serves every mapping or one is chosen per mapping. The internal method filters the
 * classes and registers each interface-to-class pair with the given name, lifetime and
 * constructor. It logs each registration and warns about classes without interfaces.
 * RegisterGeneric separately pairs types by a shared base name and maps a closed generic interface
 * to each implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Registration;

namespace QUAVABEX.Unity
{
    public static class UnityHelper
    {
        /// <summary>
        /// Matches the namespace exactly by forwarding with inklusiveSubNamespaces set to false.
        /// </summary>
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, string serviceSuffix, string implOnlySuffix, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, InjectionConstructor injectionConstructor = null, Predicate<Type> include = null, ILogger logger = null)
            => VerboseRegisterType(container, types, namespaceName, false, serviceSuffix, implOnlySuffix, excludeByName, registerName, lifetimeManager, injectionConstructor, include, logger);
        /// <summary>
        /// Wraps the single constructor in a delegate that ignores the mapping. Every registration
        /// in this call therefore gets the same InjectionConstructor instance, or none when it is
        /// null.
        /// </summary>
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, bool inklusiveSubNamespaces, string serviceSuffix, string implOnlySuffix, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, InjectionConstructor injectionConstructor = null, Predicate<Type> include = null, ILogger logger = null)
            => VerboseRegisterType(container, types, namespaceName, inklusiveSubNamespaces, serviceSuffix, implOnlySuffix, excludeByName, registerName, lifetimeManager, (it, t) => injectionConstructor, include, logger);
        /// <summary>
        /// Derives each class's interface from the class name through _GetTypeFromByName and
        /// implOnlySuffix.
        /// </summary>
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, string serviceSuffix, string implOnlySuffix, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, Func<Type, Type, InjectionConstructor> injectionConstructorForMapping = null, Predicate<Type> include = null, ILogger logger = null)
            => _VerboseRegisterType_Internal(container, types, namespaceName, false, serviceSuffix, excludeByName, registerName, lifetimeManager, injectionConstructorForMapping, include, logger, _GetTypeFromByName(implOnlySuffix));
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, bool inklusiveSubNamespaces, string serviceSuffix, string implOnlySuffix, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, Func<Type, Type, InjectionConstructor> injectionConstructorForMapping = null, Predicate<Type> include = null, ILogger logger = null)
            => _VerboseRegisterType_Internal(container, types, namespaceName, inklusiveSubNamespaces, serviceSuffix, excludeByName, registerName, lifetimeManager, injectionConstructorForMapping, include, logger, _GetTypeFromByName(implOnlySuffix));
        /// <summary>
        /// The variants taking getTypeFromFor let the caller return any set of interfaces per
        /// class. Returning null or an empty set skips the class with a warning.
        /// </summary>
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, string serviceSuffix, Func<Type, ILogger, IEnumerable<Type>> getTypeFromFor, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, InjectionConstructor injectionConstructor = null, Predicate<Type> include = null, ILogger logger = null)
            => VerboseRegisterType(container, types, namespaceName, false, serviceSuffix, getTypeFromFor, excludeByName, registerName, lifetimeManager, injectionConstructor, include, logger);
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, bool inklusiveSubNamespaces, string serviceSuffix, Func<Type, ILogger, IEnumerable<Type>> getTypeFromFor, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, InjectionConstructor injectionConstructor = null, Predicate<Type> include = null, ILogger logger = null)
            => VerboseRegisterType(container, types, namespaceName, inklusiveSubNamespaces, serviceSuffix, getTypeFromFor, excludeByName, registerName, lifetimeManager, (it, t) => injectionConstructor, include, logger);
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, string serviceSuffix, Func<Type, ILogger, IEnumerable<Type>> getTypeFromFor, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, Func<Type, Type, InjectionConstructor> injectionConstructorForMapping = null, Predicate<Type> include = null, ILogger logger = null)
            => VerboseRegisterType(container, types, namespaceName, false, serviceSuffix, getTypeFromFor, excludeByName, registerName, lifetimeManager, injectionConstructorForMapping, include, logger);
        public static void VerboseRegisterType(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, bool inklusiveSubNamespaces, string serviceSuffix, Func<Type, ILogger, IEnumerable<Type>> getTypeFromFor, string[] excludeByName = null, string registerName = null, Func<Type, LifetimeManager> lifetimeManager = null, Func<Type, Type, InjectionConstructor> injectionConstructorForMapping = null, Predicate<Type> include = null, ILogger logger = null)
            => _VerboseRegisterType_Internal(container, types, namespaceName, inklusiveSubNamespaces, serviceSuffix, excludeByName, registerName, lifetimeManager, injectionConstructorForMapping, include, logger, getTypeFromFor);

        /// <summary>
        /// Builds the interface lookup by naming convention: implOnlySuffix is cut off the class
        /// name and "I" is prepended. Example: the suffix "Impl" and the class "OrderServiceImpl"
        /// give "IOrderService", which must be among the interfaces the class implements. The cut
        /// goes by the suffix's length alone, and a suffix longer than the class name makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static Func<Type, ILogger, IEnumerable<Type>> _GetTypeFromByName(string implOnlySuffix)
        {
            return (classType, logger) =>
            {
                string interfaceName = "I" + classType.Name.Substring(0, classType.Name.Length - implOnlySuffix.Length);
                var interfaceType = classType.GetInterface(interfaceName);
                if (interfaceType != null)
                {
                    return new[] { interfaceType };
                }
                else
                {
                    string message = "Das Interface " + interfaceName + " konnte für Typ " + classType.Name + " nicht gefunden werden.";
                    logger?.LogWarning(message);
                    // Returns null rather than an empty array; the caller turns it into an empty
                    // set and logs its own warning as well.
                    return null;
                }
            };
        }
        
        #region Private

        private static void _VerboseRegisterType_Internal(this IUnityContainer container, IEnumerable<Type> types, string namespaceName, bool inklusiveSubNamespaces, string serviceSuffix, string[] excludeByName, string registerName, Func<Type, LifetimeManager> lifetimeManager, Func<Type, Type, InjectionConstructor> injectionConstructorForMapping, Predicate<Type> include, ILogger logger, Func<Type, ILogger, IEnumerable<Type>> getTypeFromFor)
        {
            // Keeps concrete classes whose name ends with serviceSuffix, that are not listed in
            // excludeByName and that include accepts. A null excludeByName or include filters
            // nothing. With sub-namespaces, the namespace test is a plain string prefix and types
            // without a namespace drop out. Otherwise the namespace must equal namespaceName
            // exactly.
            var classTypes = from c in types
                             where inklusiveSubNamespaces ?
                                   c.Namespace?.StartsWith(namespaceName) ?? false
                                 : c.Namespace == namespaceName
                             where !c.IsAbstract
                             where !excludeByName?.Contains(c.Name) ?? true
                             where c.Name.EndsWith(serviceSuffix)
                             where include?.Invoke(c) ?? true
                             select c;
            // linq ist within lazy evaluation ->  need to turn it to list by calling ToList()

            foreach (var cType in classTypes.ToList())
            {
                // A null lookup result becomes an empty set, so the loop below runs zero times and
                // the warning after it fires.
                IEnumerable<Type> interfaceTypes = getTypeFromFor(cType, logger) ?? Enumerable.Empty<Type>();
                foreach (Type interfaceType in interfaceTypes)
                {
                    InjectionMember[] injectionMembers;
                    // Asked once per interface, so one class can get a different constructor for
                    // each of its interfaces; null means no injection members.
                    var ic = injectionConstructorForMapping?.Invoke(interfaceType, cType);
                    if (ic != null)
                    {
                        injectionMembers = new[] { ic };
                    }
                    else
                    {
                        injectionMembers = new InjectionMember[0];
                    }
                    // The lifetime manager is built per class through the delegate, and it must
                    // implement ITypeLifetimeManager or the cast throws. With no delegate, null is
                    // passed. Every mapping in one call uses the same registerName.
                    container.RegisterType(interfaceType, cType, registerName, (ITypeLifetimeManager)lifetimeManager?.Invoke(cType), injectionMembers);
                    logger?.LogDebug($"RegisterType {cType} für Interface {interfaceType} mit Name '{registerName}'.");
                }
                if (!interfaceTypes.Any())
                {
                    string message = "Es wurde kein Interface für " + cType.Name + " gefunden.";
                    logger?.LogWarning(message + " Dadurch wird der Typ " + cType.Name + " nicht in Unity registriert.");
                }
            }
        }

        /// <summary>
        /// Pairs types from two namespaces by base name: genericSuffix is cut from each argument
        /// type and implSuffix from each implementation. Example: with the suffixes "Dto" and
        /// "Repository", OrderDto and OrderRepository share "Order". genericInterfaceType closed
        /// over OrderDto is then mapped to OrderRepository.
        /// </summary>
        public static void RegisterGeneric(this IUnityContainer cont, IEnumerable<Type> types, Type genericInterfaceType, string genericArgNamespace, string implNamespace, string genericSuffix, string implSuffix, InjectionConstructor injectionConstructor = null)
        {
            var genericServices = types.Where(t => t.Namespace == genericArgNamespace && t.Name.EndsWith(genericSuffix)).ToList();
            var implServices = types.Where(t => t.Namespace == implNamespace && t.Name.EndsWith(implSuffix)).ToList();
            var injectionParams = new List<InjectionMember>();
            if (injectionConstructor != null)
            {
                injectionParams.Add(injectionConstructor);
            }
            foreach (var genService in genericServices)
            {
                var baseName = genService.Name.Substring(0, genService.Name.Length - genericSuffix.Length);
                // SingleOrDefault throws when two implementations share a base name, and an
                // argument type without a match is skipped silently.
                var implService = implServices.Where(t => t.Name.Substring(0, t.Name.Length - implSuffix.Length) == baseName).SingleOrDefault();
                if (implService != null)
                {
                    // genericInterfaceType must be an open generic with exactly one type
                    // parameter, otherwise MakeGenericType throws.
                    cont.RegisterType(genericInterfaceType.MakeGenericType(genService), implService, injectionParams.ToArray());
                }
            }
        }
        #endregion Private
    }
}
