/*
 * Compares IOptional<T> instances by presence and value while ignoring the concrete class, so an
 * Optional<int> holding 5 equals an OptionalValue<int> holding 5, and any two empties are equal.
 * The single instance comes from Instance, because the constructor is private.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    public class IOptionalEqualityComparer<T> : IEqualityComparer<IOptional<T>>
    {
        [PublicAPI] public static IOptionalEqualityComparer<T> Instance { get; } = new IOptionalEqualityComparer<T>();

        public bool Equals(IOptional<T> x, IOptional<T> y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.HasValue == y.HasValue &&
                   (!x.HasValue || EqualityComparer<T>.Default.Equals(x.Value, y.Value));
        }

        public int GetHashCode(IOptional<T> obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // Every empty optional hashes to -1 and null to 0, which agrees with Equals treating
            // all empties as equal.
            return obj.HasValue ? EqualityComparer<T>.Default.GetHashCode(obj.Value) : -1;
        }

        private IOptionalEqualityComparer()
        {
        }
    }
}
