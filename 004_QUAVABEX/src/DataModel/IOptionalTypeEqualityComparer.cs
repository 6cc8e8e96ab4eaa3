/*
 * Compares like IOptionalEqualityComparer but also requires both objects to have the same runtime
 * type, so an Optional<int> and an OptionalValue<int> that both hold 5 are unequal here. The
 * single instance comes from Instance, because the constructor is private.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    public class IOptionalTypeEqualityComparer<T> : IEqualityComparer<IOptional<T>>
    {
        [PublicAPI] public static IOptionalTypeEqualityComparer<T> Instance { get; } = new IOptionalTypeEqualityComparer<T>();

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

            return x.GetType() == y.GetType() &&
                   x.HasValue == y.HasValue &&
                   (!x.HasValue || EqualityComparer<T>.Default.Equals(x.Value, y.Value));
        }

        public int GetHashCode(IOptional<T> obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // The hash ignores the runtime type: objects that are equal here still share a hash,
            // while unequal ones of different types may collide.
            return obj.HasValue ? EqualityComparer<T>.Default.GetHashCode(obj.Value) : -1;
        }

        private IOptionalTypeEqualityComparer()
        {
        }
    }
}
