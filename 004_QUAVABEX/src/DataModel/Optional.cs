/*
 * Mutable class holding either no value or a value of T, which may itself be null. Reading Value
 * while HasValue is false throws InvalidOperationException, and assigning Value stores it and
 * marks the optional as filled. Equality and hashing go through IOptionalEqualityComparer, so it
 * compares equal to any IOptional<T> with the same presence and value.
 */
using System;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    ///     An optional datatype.
    ///     Inspired by: https://stackoverflow.com/a/19963661
    /// </summary>
    [PublicAPI]
    public sealed class Optional<T> : IOptional<T>, IEquatable<IOptional<T>>
    {
        #region Creation

        public static implicit operator Optional<T>(T value) => new Optional<T>(value);

        /// <summary>
        /// A null Nullable becomes Empty; a set one goes through the implicit conversion from T.
        /// </summary>
        public static Optional<T> FromNullable<S>(S? value) where S : struct, T =>
            value.HasValue ? value.Value : Empty;

        /// <summary>
        /// Unlike the implicit conversion, which marks even a null T as present, this maps null to
        /// Empty.
        /// </summary>
        public static Optional<T> FromNullableClass<S>(S value) where S : class, T =>
            value == null ? Empty : value;

        #endregion Creation

        /// <summary>
        /// Returns a fresh instance on each call, because a shared empty optional could be filled
        /// through its Value or HasValue setter.
        /// </summary>
        public static Optional<T> Empty => new Optional<T>();

        public bool HasValue { get; set; }

        public T Value
        {
            get => HasValue ? _value : throw new InvalidOperationException("The optional has no value.");
            set
            {
                _value = value;
                HasValue = true;
            }
        }

        private T _value;

        public Optional()
        {
            HasValue = false;
        }

        public Optional(T value)
        {
            HasValue = true;
            _value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return ReferenceEquals(this, obj) || obj is IOptional<T> other && Equals(other);
        }

        public override int GetHashCode() => IOptionalEqualityComparer<T>.Instance.GetHashCode(this);

        public bool Equals(IOptional<T> other) => IOptionalEqualityComparer<T>.Instance.Equals(this, other);

        public static bool operator ==(Optional<T> lhs, Optional<T> rhs) => lhs.Equals(rhs);

        public static bool operator !=(Optional<T> lhs, Optional<T> rhs) => !lhs.Equals(rhs);
    }
}
