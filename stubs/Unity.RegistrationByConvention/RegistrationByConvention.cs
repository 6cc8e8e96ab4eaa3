// Stand-in for Unity.RegistrationByConvention (not served by the registry): registers a set of
// types in one call, taking the mappings, names, lifetimes and injection members from delegates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Injection;
using Unity.Lifetime;

namespace Unity.RegistrationByConvention
{
    /// <summary>Sources of the types to register.</summary>
    public static class AllClasses
    {
        /// <summary>
        /// All public, non-abstract classes of the given assemblies; types that cannot be loaded
        /// are skipped.
        /// </summary>
        public static IEnumerable<Type> FromAssemblies(params Assembly[] assemblies)
        {
            return assemblies
                .SelectMany(LoadableExportedTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition);
        }

        private static IEnumerable<Type> LoadableExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null && t.IsVisible);
            }
        }
    }

    /// <summary>Ways to find the types a class is registered under.</summary>
    public static class WithMappings
    {
        public static IEnumerable<Type> None(Type implementationType) => Enumerable.Empty<Type>();

        /// <summary>The interface named "I" plus the class name, if the class implements one.</summary>
        public static IEnumerable<Type> FromMatchingInterface(Type implementationType)
        {
            return implementationType.GetInterfaces().Where(i => i.Name == "I" + implementationType.Name);
        }
    }

    /// <summary>Lifetimes for a registration.</summary>
    public static class WithLifetime
    {
        public static LifetimeManager ContainerControlled(Type type) => new ContainerControlledLifetimeManager();

        public static LifetimeManager Transient(Type type) => new TransientLifetimeManager();
    }

    /// <summary>Names for a registration.</summary>
    public static class WithName
    {
        public static string Default(Type type) => null;
    }

    /// <summary>Thrown when a convention would replace a mapping that another type already holds.</summary>
    public class DuplicateTypeMappingException : InvalidOperationException
    {
        public DuplicateTypeMappingException(string name, Type mappedFromType, Type currentMappedToType, Type newMappedToType)
            : base($"Mapping {mappedFromType} ('{name}') to {newMappedToType} would replace the mapping to {currentMappedToType}.")
        {
        }
    }

    public static class UnityContainerRegistrationByConventionExtensions
    {
        /// <summary>
        /// Registers each type under the types getFromTypes gives for it (or under itself when there
        /// are none and a lifetime or injection members are given). Without overwriteExistingMappings
        /// an existing mapping of the same type and name to another class is an error.
        /// </summary>
        public static IUnityContainer RegisterTypes(this IUnityContainer container,
            IEnumerable<Type> types,
            Func<Type, IEnumerable<Type>> getFromTypes = null,
            Func<Type, string> getName = null,
            Func<Type, LifetimeManager> getLifetimeManager = null,
            Func<Type, IEnumerable<InjectionMember>> getInjectionMembers = null,
            bool overwriteExistingMappings = false)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (types == null) throw new ArgumentNullException(nameof(types));

            foreach (var type in types.ToList())
            {
                var fromTypes = (getFromTypes?.Invoke(type) ?? Enumerable.Empty<Type>()).ToList();
                var name = getName?.Invoke(type);
                var members = getInjectionMembers?.Invoke(type)?.ToArray() ?? new InjectionMember[0];

                if (fromTypes.Count == 0)
                {
                    var lifetime = getLifetimeManager?.Invoke(type);
                    if (lifetime != null || members.Length > 0)
                        container.RegisterType(null, type, name, (ITypeLifetimeManager)lifetime, members);
                    continue;
                }

                foreach (var from in fromTypes)
                {
                    if (!overwriteExistingMappings)
                    {
                        var existing = container.Registrations.FirstOrDefault(r => r.RegisteredType == from && r.Name == name);
                        if (existing != null && existing.MappedToType != type)
                            throw new DuplicateTypeMappingException(name, from, existing.MappedToType, type);
                    }
                    // Each registration needs its own lifetime manager and member instances.
                    var lifetime = getLifetimeManager?.Invoke(type);
                    var regMembers = from == fromTypes[0] ? members : (getInjectionMembers?.Invoke(type)?.ToArray() ?? new InjectionMember[0]);
                    container.RegisterType(from, type, name, (ITypeLifetimeManager)lifetime, regMembers);
                }
            }
            return container;
        }
    }
}
