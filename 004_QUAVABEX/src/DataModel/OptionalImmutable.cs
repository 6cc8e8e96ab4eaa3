/*
 * Immutable class form of the optional: presence and value are fixed by the constructor and cannot
 * change afterwards. Value throws InvalidOperationException when empty, and the parameterless
 * constructor creates an empty optional. Equality goes through IOptionalEqualityComparer, so it
 * equals Optional or OptionalValue instances with the same presence and value.
 */
using System;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    /// An immutable version of <see cref="Optional{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [PublicAPI]
    public sealed class OptionalImmutable<T> : IOptional<T>, IEquatable<IOptional<T>>
    {
        // The majority of this implementation was copied from Optional but modified to be immutable.

        #region Creation

        public static implicit operator OptionalImmutable<T>(T value) => new OptionalImmutable<T>(value);

        /// <summary>
        /// A null Nullable becomes Empty; a set one is converted through the implicit operator from
        /// T.
        /// </summary>
        public static OptionalImmutable<T> FromNullable<S>(S? value) where S : struct, T =>
            value.HasValue ? value.Value : Empty;

        /// <summary>
        /// Maps null to Empty, whereas the implicit conversion from a null T yields a present
        /// optional that holds null.
        /// </summary>
        public static OptionalImmutable<T> FromNullableClass<S>(S value) where S : class, T =>
            value == null ? Empty : value;

        #endregion Creation

        /// <summary>
        /// Every call allocates a new empty instance; all of them are equal under Equals.
        /// </summary>
        public static OptionalImmutable<T> Empty => new OptionalImmutable<T>();

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("The optional has no value.");

        // This must be readonly.
        private readonly T _value;

        public OptionalImmutable()
        {
            HasValue = false;
        }

        public OptionalImmutable(T value)
        {
            HasValue = true;
            _value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Accepts any IOptional<T>, not only OptionalImmutable, matching the comparer's rule
            // that ignores the concrete type.
            return obj is IOptional<T> other && Equals(other);
        }

        public override int GetHashCode() => IOptionalEqualityComparer<T>.Instance.GetHashCode(this);

        public bool Equals(IOptional<T> other) => IOptionalEqualityComparer<T>.Instance.Equals(this, other);

        public static bool operator ==(OptionalImmutable<T> lhs, OptionalImmutable<T> rhs) => lhs.Equals(rhs);

        public static bool operator !=(OptionalImmutable<T> lhs, OptionalImmutable<T> rhs) => !lhs.Equals(rhs);
    }
}
