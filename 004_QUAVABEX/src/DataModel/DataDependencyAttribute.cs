/*
 * Attribute that names a property a method or property depends on; it can be applied several
 * times, is inherited, and rejects a null name.
 */
using System;

namespace QUAVABEX.DataModel
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DataDependencyAttribute : Attribute
    {
        public string PropertyName { get; }
        public DataDependencyAttribute(string propertyName)
        {
            this.PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }
    }
}
