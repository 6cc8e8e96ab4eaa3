/*
 * Collects DataDependency attributes from a type's properties into a map from each dependent
 * property name to the names it depends on, merges such maps, and turns a map into a
 * PropertyChanged handler. The handler inverts the map once, so that a change notification for a
 * source property triggers the raise callback for every property listed as depending on it.
 * Example: FullName carrying DataDependency("FirstName") and DataDependency("LastName") yields
 * {FullName: {FirstName, LastName}}, and a FirstName change then raises FullName. The caller
 * subscribes the returned handler to the object's PropertyChanged event, and every returned map is
 * immutable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using QUAVABEX.Collections;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    ///     Provides methods to collect dependency chains in a type declaration and build PropertyChanged event handlers for
    ///     that.
    /// </summary>
    [PublicAPI]
    public static class DataDependencyTools
    {
        /// <summary>
        /// Only properties declared on TTargetType itself are read, and only attributes placed
        /// directly on them count.
        /// </summary>
        [NotNull]
        public static IImmutableDictionary<string, IImmutableSet<string>>
            CollectDependencies<TTargetType>() =>
            CollectDependenciesInternal(typeof(TTargetType), false);

        /// <summary>
        /// Also reads inherited properties, and counts attributes found on base declarations of
        /// overridden properties.
        /// </summary>
        [NotNull]
        public static IImmutableDictionary<string, IImmutableSet<string>>
            CollectDependenciesWithBase<TTargetType>() =>
            CollectDependenciesInternal(typeof(TTargetType), true);

        /// <summary>
        /// Non-generic form of the declared-only collection, for types known only at run time.
        /// </summary>
        [NotNull]
        public static IImmutableDictionary<string, IImmutableSet<string>> CollectDependencies(
            [NotNull] Type targetType) => CollectDependenciesInternal(targetType, false);

        /// <summary>
        /// Non-generic form of the collection that includes base members and inherited attributes.
        /// </summary>
        [NotNull]
        public static IImmutableDictionary<string, IImmutableSet<string>> CollectDependenciesWithBase(
            [NotNull] Type targetType) => CollectDependenciesInternal(targetType, true);

        /// <summary>
        /// Builds the map by reflection: each instance property, public or not, with at least one
        /// DataDependencyAttribute gets an entry whose set holds the PropertyName of every such
        /// attribute. Properties without the attribute get no entry, so a type without any yields
        /// an empty dictionary.
        /// </summary>
        [NotNull]
        private static IImmutableDictionary<string, IImmutableSet<string>> CollectDependenciesInternal(
            [NotNull] Type type, bool withBase)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var lookup = new Dictionary<string, IImmutableSet<string>>();

            // DeclaredOnly limits the search to properties declared on this type; without it,
            // inherited properties are returned too.
            var bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            if (!withBase)
            {
                bindingAttr |= BindingFlags.DeclaredOnly;
            }

            var properties = type.GetProperties(bindingAttr);
            foreach (var property in properties)
            {
                // The inherit flag follows withBase, so attributes on the base declaration of an
                // overridden property count only when base members are wanted.
                var attrs =
                    Attribute.GetCustomAttributes(property, typeof(DataDependencyAttribute), withBase);
                if (!attrs.Any())
                {
                    continue;
                }

                var propertyName = property.Name;
                // Unions with any entry already stored under this name, so a second property of
                // the same name adds to the set instead of replacing it.
                lookup[propertyName] = lookup
                    .GetValueOrDefault(propertyName, ImmutableHashSet<string>.Empty) // Base.
                    .Union(attrs.Select(dd => ((DataDependencyAttribute)dd).PropertyName)); // Extension.
            }

            return lookup.ToImmutableDictionary();
        }

        /// <summary>
        /// Merges two maps key by key: a key present in one map is copied, and a key present in
        /// both gets the union of its sets. Example: {A:{X}} and {A:{Y}, B:{Z}} give {A:{X, Y},
        /// B:{Z}}. Neither input changes, because each step returns a new immutable dictionary.
        /// </summary>
        [NotNull]
        [Pure]
        public static IImmutableDictionary<string, IImmutableSet<string>> MergeDependencies(
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies1,
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies2)
        {
            if (dataDependencies1 == null)
            {
                throw new ArgumentNullException(nameof(dataDependencies1));
            }

            if (dataDependencies2 == null)
            {
                throw new ArgumentNullException(nameof(dataDependencies2));
            }


            // We expect dataDependencies1 to be our "primary" base of dependencies, so if the first provided dependencies
            // has more, we switch both and go down the same path
            if (dataDependencies1.Count > dataDependencies2.Count)
            {
                // After the swap dataDependencies1 has fewer or equal entries; the merged content
                // is the same either way, since set union is symmetric.
                var tmp = dataDependencies2;
                dataDependencies2 = dataDependencies1;
                dataDependencies1 = tmp;
            }

            // result is reassigned after each SetItem or Add, because immutable dictionaries
            // return a new instance instead of changing in place.
            var result = dataDependencies1;

            foreach (var dependentDependency in dataDependencies2)
            {
                // TryGetValue is checked first because Add throws on a key that already exists.
                if (result.TryGetValue(dependentDependency.Key, out var to))
                {
                    result = result.SetItem(dependentDependency.Key,
                        to.Union(dependentDependency.Value)); // Combine the sets.
                }
                else
                {
                    result = result.Add(dependentDependency.Key, dependentDependency.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a handler that calls the target type's RaisePropertyChanged(string) for each
        /// dependent property.
        /// </summary>
        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependenciesForRaisePropertyChangedMethod
            <TTargetType>([NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies) =>
            PropertyChangedFromDependenciesForRaisePropertyChangedMethod(dataDependencies, typeof(TTargetType));

        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependenciesForRaisePropertyChangedMethod(
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies,
            [NotNull] Type targetType) =>
            PropertyChangedFromDependenciesForMethod(dataDependencies, targetType, "RaisePropertyChanged");

        /// <summary>
        /// Builds a handler that calls the target type's OnPropertyChanged(string) for each
        /// dependent property.
        /// </summary>
        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependenciesForOnPropertyChangedMethod
            <TTargetType>([NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies) =>
            PropertyChangedFromDependenciesForOnPropertyChangedMethod(dataDependencies, typeof(TTargetType));

        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependenciesForOnPropertyChangedMethod(
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies,
            Type targetType) =>
            PropertyChangedFromDependenciesForMethod(dataDependencies, targetType, "OnPropertyChanged");

        /// <summary>
        /// Looks up an instance method, public or not, named methodName that takes a single string,
        /// and returns a handler that invokes it by reflection for each dependent property. The
        /// handler calls it on the event's sender, so the sender must be an instance of targetType
        /// or a derived type for the invocation to succeed.
        /// </summary>
        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependenciesForMethod(
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies,
            [NotNull] Type targetType,
            [NotNull] string methodName)
        {
            if (dataDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataDependencies));
            }

            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            if (methodName == null)
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            // A failed lookup throws ArgumentException now, when the handler is built, rather than
            // on the first event.
            var miRaisePropertyChanged = targetType.GetMethod(methodName,
                                             BindingFlags.Instance | BindingFlags.Public |
                                             BindingFlags.NonPublic, null,
                                             new[] { typeof(string) },
                                             new ParameterModifier[1]) ??
                                         throw new ArgumentException(
                                             "No method with the name " + methodName +
                                             " and a single string parameter was found on the provided type.",
                                             nameof(targetType));

            // Adapts the MethodInfo to the raise callback shape; each call allocates a one-element
            // argument array.
            void Raise(INotifyPropertyChanged npc, string propertyName) =>
                miRaisePropertyChanged.Invoke(npc, new object[] { propertyName });

            return PropertyChangedFromDependencies(dataDependencies, Raise);
        }

        /// <summary>
        /// Returns a closure over an inverted copy of the map; the closure keeps that copy, not the
        /// dictionary passed in.
        /// </summary>
        [NotNull]
        public static PropertyChangedEventHandler PropertyChangedFromDependencies(
            [NotNull] IImmutableDictionary<string, IImmutableSet<string>> dataDependencies,
            [NotNull] Action<INotifyPropertyChanged, string> raise)
        {
            if (dataDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataDependencies));
            }

            if (raise == null)
            {
                throw new ArgumentNullException(nameof(raise));
            }

            // Inverts dependent to sources into source to dependents, so each event needs one
            // lookup by the changed name. Example: {FullName: {FirstName, LastName}} becomes
            // {FirstName: {FullName}, LastName: {FullName}}.
            var dataDependents = new Dictionary<string, HashSet<string>>();
            foreach (var dependency in dataDependencies)
            {
                foreach (var dependentDependency in dependency.Value)
                {
                    dataDependents.GetValueOrAddNew(dependentDependency).Add(dependency.Key);
                }
            }

            // Only direct dependents are raised; in a chain where C depends on B and B depends on
            // A, C is reached only if raising B produces another event that comes back through
            // this handler.
            void OnProcessingEventHandler(object sender, PropertyChangedEventArgs e)
            {
                // A null or empty property name is skipped, so such a notification raises no
                // dependents.
                if (string.IsNullOrEmpty(e.PropertyName))
                {
                    return;
                }

                // Senders that don't implement INotifyPropertyChanged are ignored, because the
                // raise callback needs one.
                if (!(sender is INotifyPropertyChanged notifyingObject))
                {
                    return;
                }

                // Looks up the dependents of the changed property; a property absent from the
                // inverted map raises nothing.
                foreach (var property in dataDependents.GetValueOrNew(e.PropertyName))
                {
                    raise(notifyingObject, property);
                }
            }

            return OnProcessingEventHandler;
        }
    }
}
