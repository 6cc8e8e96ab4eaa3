/*
 * Readonly struct form of the optional, so it cannot be null and needs no heap object of its own.
 * A struct's default value zeroes its fields, so default(OptionalValue<T>) and Empty are both
 * empty, with HasValue false. Equality goes through IOptionalEqualityComparer and therefore
 * matches other IOptional<T> implementations in the same state.
 */
using System;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    /// An immutable readonly struct version of <see cref="Optional{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [PublicAPI]
    public readonly struct OptionalValue<T> : IOptional<T>, IEquatable<IOptional<T>>
    {
        // The majority of this implementation was copied from Optional but modified to be immutable.

        #region Creation

        public static implicit operator OptionalValue<T>(T value) => new OptionalValue<T>(value);

        public static OptionalValue<T> FromNullable<S>(S? value) where S : struct, T =>
            value.HasValue ? value.Value : Empty;

        public static OptionalValue<T> FromNullableClass<S>(S value) where S : class, T =>
            value == null ? Empty : value;

        #endregion Creation

        public static OptionalValue<T> Empty => new OptionalValue<T>();

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("The optional has no value.");

        // This must be readonly.
        private readonly T _value;

        /// <summary>
        /// The only constructor that sets HasValue, so every present value comes through here,
        /// directly or through the implicit conversion.
        /// </summary>
        public OptionalValue(T value)
        {
            HasValue = true;
            _value = value;
        }

        public override bool Equals(object obj) => obj is IOptional<T> other && Equals(other);

        public override int GetHashCode() => IOptionalEqualityComparer<T>.Instance.GetHashCode(this);

        /// <summary>
        /// Passing this as IOptional&lt;T&gt; boxes the struct on each call.
        /// </summary>
        public bool Equals(IOptional<T> other) => IOptionalEqualityComparer<T>.Instance.Equals(this, other);

        public static bool operator ==(OptionalValue<T> lhs, OptionalValue<T> rhs) => lhs.Equals(rhs);

        public static bool operator !=(OptionalValue<T> lhs, OptionalValue<T> rhs) => !lhs.Equals(rhs);
    }
}
