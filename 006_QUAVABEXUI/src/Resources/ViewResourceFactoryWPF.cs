/*
 * Maps string keys to registered factory delegates for WPF brushes and geometries, calling the
 * matching delegate on each lookup. The typed lookups also serve the untyped IViewResourceFactory
 * interface as plain objects.
 */
namespace QUAVABEX.UI.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    public class ViewResourceFactoryWPF : IViewResourceFactoryWPF, IViewResourceFactory
    {
        private readonly IDictionary<string, Func<Brush>> _brushFactories = new Dictionary<string, Func<Brush>>();

        public ViewResourceFactoryWPF AddBrushFactoryMethod(string key, Func<Brush> factoryMethod)
        {
            // Dictionary.Add throws on a null or already registered key, so each key can be
            // registered only once.
            _brushFactories.Add(key, factoryMethod);
            // Returning this lets registrations be chained.
            return this;
        }

        public Brush Brush(string key)
        {
            // An unregistered key yields null instead of throwing.
            return _brushFactories.TryGetValue(key, out Func<Brush> factoryMethod) ? factoryMethod() : null;
        }

        /// <summary>
        /// Callers holding only IViewResourceFactory reach the same typed lookup.
        /// </summary>
        object IViewResourceFactory.Brush(string key)
        {
            return Brush(key);
        }

        /// <summary>
        /// Kept apart from the brush table, so one key may name both a brush and a geometry.
        /// </summary>
        private readonly IDictionary<string, Func<Geometry>> _geometryFactories = new Dictionary<string, Func<Geometry>>();

        public ViewResourceFactoryWPF AddGeometryFactoryMethod(string key, Func<Geometry> factoryMethod)
        {
            _geometryFactories.Add(key, factoryMethod);
            return this;
        }

        public Geometry Geometry(string key)
        {
            return _geometryFactories.TryGetValue(key, out Func<Geometry> factoryMethod) ? factoryMethod() : null;
        }

        object IViewResourceFactory.Geometry(string key)
        {
            return Geometry(key);
        }
    }
}
