/*
 * Mutable struct holding a value of one of two types: the value is stored as object, and Index
 * records its slot, 0 for T0 and 1 for T1. Typed accessors check Index before reading, Set
 * validates the value against the slot type, and Accept dispatches to one of two callbacks. A
 * default instance has Index 0 and a null Value, so it reads as a default T0. Because it is a
 * struct, calling Set on a copy, such as one returned by a property, changes only that copy.
 */
using System;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    /// A variant is a value that can be one of multiple specified value types.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    /// <typeparam name="T1"></typeparam>
    [PublicAPI]
    public struct VariantValue<T0, T1> : IEquatable<VariantValue<T0, T1>>
    {
        // Precondition: T1 is not T0 and everything works correctly.
        // Writing down the types of the constraint for run-time type checks is not required and wasted maintenance since the ones here are checked at compile-type.

        private object Value { get; set; }
        private byte Index { get; set; }

        /// <summary>
        /// Maps a slot number to its declared type; any number above 1 yields null, which Set uses
        /// to reject the slot.
        /// </summary>
        private static Type? TypeOfIdx(byte index) =>
            index switch
            {
                0 => typeof(T0),
                1 => typeof(T1),
                _ => (Type)null
            };

        private Type CurrentType => TypeOfIdx(Index);

        #region Accessors

        /// <summary>
        /// Compares against the declared slot type exactly, not by assignability: on
        /// VariantValue&lt;int, string&gt; holding a string, Is&lt;string&gt;() is true but
        /// Is&lt;object&gt;() is false.
        /// </summary>
        public bool Is<T>() => typeof(T) == CurrentType;
        public bool Is(byte index) => index == Index;

        public bool TryGet(out T0 value)
        {
            if (Index != 0)
            {
                value = default;
                return false;
            }

            // A null Value, as in a default instance, reads as default(T0) instead of failing the
            // pattern match.
            value = Value is T0 v ? v : default;
            return true;
        }

        public bool TryGet(out T1 value)
        {
            if (Index != 1)
            {
                value = default;
                return false;
            }

            value = (T1)Value;
            return true;
        }

        /// <summary>
        /// Uses the same exact-type rule as Is&lt;T&gt;; a null stored value comes back as
        /// default(T).
        /// </summary>
        public T Get<T>() => Is<T>() ? (Value is T v ? v : default(T)) : throw new InvalidOperationException("The variant does currently not store the requested type.");

        public bool TryGet(byte index, out object value)
        {
            // Unlike the typed TryGet overloads, an index beyond the two slots throws instead of
            // returning false.
            if (index > 1) throw new IndexOutOfRangeException("The specified index does not correspond to any of the types, it is out of range.");

            if (Index != index)
            {
                value = null;
                return false;
            }

            value = Value;
            return true;
        }

        public object Get(byte index)
        {
            if (index > 1) throw new IndexOutOfRangeException("The specified index does not correspond to any of the types, it is out of range.");

            if (index != Index)
            {
                throw new InvalidOperationException("The variant does currently not store the requested type.");
            }

            return Value;
        }

        public object Get() => Value;

        /// <summary>
        /// Calls exactly one of the two callbacks, chosen by Index, with the stored value converted
        /// to that slot's type.
        /// </summary>
        public void Accept(Action<T0> t0Visit, Action<T1> t1Visit)
        {
            switch (Index)
            {
                case 0:
                    t0Visit(Value is T0 v0 ? v0 : default(T0));
                    return;
                case 1:
                    t1Visit((T1)Value);
                    return;
                // The constructors and Set only ever store 0 or 1 in Index, so this branch is not
                // reached through them.
                default:
                    // We should never reach this.
                    throw new Exception(
                        "Variant was corrupted, since the current index is out of range, which should not be possible.");
            }
        }

        #endregion Accessors

        #region Mutators

        public void Set(T0 value) => Set(value, 0);

        public void Set(T1 value) => Set(value, 1);

        /// <summary>
        /// Stores value under an explicit slot after checking that its runtime type is assignable
        /// to that slot's type. Example: on VariantValue&lt;int, string&gt;, Set("x", 1) succeeds,
        /// Set("x", 0) throws ArgumentOutOfRangeException and Set(5, 2) throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void Set(object value, byte index)
        {
            var assignType = TypeOfIdx(index);
            if (assignType is null) throw new IndexOutOfRangeException(
                "The specified index does not correspond to any of the types, it is out of range.");

            if (!assignType.IsAssignableFrom(value.GetType()))
                throw new ArgumentOutOfRangeException(nameof(value), $"The provided value cannot be assigned to the provided index.");

            // Index and Value change only after both checks pass, so a failed Set leaves the
            // variant as it was.
            Index = index;
            Value = value;
        }

        #endregion Mutators

        #region Initialisers

        /// <summary>
        /// Performs no type check; the public constructors and factories pass the index that
        /// matches their parameter type.
        /// </summary>
        private VariantValue(object value, byte index)
        {
            Value = value;
            Index = index;
        }

        #region Init0

        public VariantValue(T0 value)
            : this(value, 0)
        {
            // Left intentionally blank.
        }

        /// <summary>
        /// Named factory that states the slot explicitly instead of relying on an implicit
        /// conversion.
        /// </summary>
        [Pure]
        public static VariantValue<T0, T1> Make0(T0 value) => new VariantValue<T0, T1>(value, 0);

        public static implicit operator VariantValue<T0, T1>(T0 value) => new VariantValue<T0, T1>(value);

        /// <summary>
        /// Throws InvalidOperationException when the variant holds a T1.
        /// </summary>
        public static explicit operator T0(VariantValue<T0, T1> variant) => variant.Get<T0>();

        #endregion Init0

        #region Init1

        public VariantValue(T1 value)
            : this(value, 1)
        {
            // Left intentionally blank.
        }

        [Pure]
        public static VariantValue<T0, T1> Make1(T1 value) => new VariantValue<T0, T1>(value, 1);

        public static implicit operator VariantValue<T0, T1>(T1 value) => new VariantValue<T0, T1>(value);

        public static explicit operator T1(VariantValue<T0, T1> variant) => variant.Get<T1>();

        #endregion Init1

        #endregion Initialisers

        public override bool Equals(object? obj) => obj is VariantValue<T0, T1> other ? Equals(other) : false;

        /// <summary>
        /// Adds the value's hash, the slot type's hash and Index times 397; equal variants share
        /// the same Index and equal values, so their hashes match.
        /// </summary>
        public override int GetHashCode() => (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + (Index * 397);

        public bool Equals(VariantValue<T0, T1> other)
        {
            // == on object compares references, so boxed value types fall through to Equals; two
            // null values with the same Index count as equal.
            return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
        }

        public static bool operator ==(VariantValue<T0, T1> lhs, VariantValue<T0, T1> rhs) => lhs.Equals(rhs);

        public static bool operator !=(VariantValue<T0, T1> lhs, VariantValue<T0, T1> rhs) => !lhs.Equals(rhs);
    }
}
