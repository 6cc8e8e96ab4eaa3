/*
 * Implements tagged unions over nine and ten type arguments. Each struct keeps one boxed value in
 * Value and the position of its type argument in Index, and every read checks Index before it
 * casts. Values enter through typed constructors, MakeN factories, implicit conversions or typed
 * Set overloads. These lead either to the private constructor or to the checked Set(object, byte).
 * Reads go through TryGet, Get, explicit conversions or Accept, and a default instance (Index 0,
 * Value null) is treated as holding default(T0).
 */
using System;
using QUAVABEX.Collections;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    /// Holds one value whose type is one of T0 to T8, with Index from 0 to 8 naming which argument
    /// is active. Because this is a struct, Set changes only the instance it is called on, so
    /// calling it on a copy, such as one returned by a list indexer or a property getter, leaves
    /// the original unchanged.
    /// </summary>
    public struct VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>
        : IEquatable<VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>>
    {
        #region Storage

        /// <summary>
        /// The stored value as object. It is null for a default instance, or when null was stored
        /// under a reference or nullable type argument.
        /// </summary>
        private object Value { get; set; }

        /// <summary>
        /// Position of the active type argument. The constructors and Set only ever write 0 to 8,
        /// and default(VariantValue) leaves it at 0, so a fresh default instance counts as holding
        /// T0.
        /// </summary>
        private byte Index { get; set; }

        #endregion

        #region Helper

        /// <summary>
        /// Maps a position to its type argument, e.g. 3 gives typeof(T3). Any position above 8
        /// yields null, which Set(object, byte) uses as its range check.
        /// </summary>
        private static Type TypeOfIdx(byte index)
        {
            switch (index)
            {
                case 0:
                    return typeof(T0);
                case 1:
                    return typeof(T1);
                case 2:
                    return typeof(T2);
                case 3:
                    return typeof(T3);
                case 4:
                    return typeof(T4);
                case 5:
                    return typeof(T5);
                case 6:
                    return typeof(T6);
                case 7:
                    return typeof(T7);
                case 8:
                    return typeof(T8);
                default:
                    return null;
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Declared type of the active position, shared by Is&lt;T&gt; and GetHashCode. It is
        /// non-null while Index stays within 0 to 8.
        /// </summary>
        private Type CurrentType => TypeOfIdx(Index);

        /// <summary>
        /// Compares with the exact declared type argument, not the runtime type of the value. With
        /// T2 = object holding a string and Index 2, Is&lt;string&gt;() is false and
        /// Is&lt;object&gt;() is true. If two arguments are the same type, this is true when either
        /// of them is active.
        /// </summary>
        public bool Is<T>()
            => typeof(T) == CurrentType;

        /// <summary>
        /// Plain index comparison with no range check: an index above 8 simply returns false
        /// instead of throwing.
        /// </summary>
        public bool Is(byte index)
            => index == Index;

        /// <summary>
        /// Index 0 is the case that maps a null Value to default(T0), because a default instance
        /// has Index 0 and a null Value. Unboxing null into a value-type T0 would throw
        /// NullReferenceException.
        /// </summary>
        public bool TryGet(out T0 value)
        {
            if (Index != 0)
            {
                value = default;
                return false;
            }

            value = Value == null ? default(T0) : (T0) Value;
            return true;
        }

        /// <summary>
        /// On a mismatch the out value is default(T1) and false is returned. On a match the stored
        /// object was put there as a T1 or passed the assignability check in Set, so the cast fits;
        /// a null Value comes out as null.
        /// </summary>
        public bool TryGet(out T1 value)
        {
            if (Index != 1)
            {
                value = default;
                return false;
            }

            value = (T1) Value;
            return true;
        }

        public bool TryGet(out T2 value)
        {
            if (Index != 2)
            {
                value = default;
                return false;
            }

            value = (T2) Value;
            return true;
        }

        public bool TryGet(out T3 value)
        {
            if (Index != 3)
            {
                value = default;
                return false;
            }

            value = (T3) Value;
            return true;
        }

        public bool TryGet(out T4 value)
        {
            if (Index != 4)
            {
                value = default;
                return false;
            }

            value = (T4) Value;
            return true;
        }

        public bool TryGet(out T5 value)
        {
            if (Index != 5)
            {
                value = default;
                return false;
            }

            value = (T5) Value;
            return true;
        }

        public bool TryGet(out T6 value)
        {
            if (Index != 6)
            {
                value = default;
                return false;
            }

            value = (T6) Value;
            return true;
        }

        public bool TryGet(out T7 value)
        {
            if (Index != 7)
            {
                value = default;
                return false;
            }

            value = (T7) Value;
            return true;
        }

        public bool TryGet(out T8 value)
        {
            if (Index != 8)
            {
                value = default;
                return false;
            }

            value = (T8) Value;
            return true;
        }

        /// <summary>
        /// Typed read keyed by type rather than index. Asking for a type that is not exactly the
        /// active argument throws, even when the stored value could be cast to it. The null test
        /// returns default(T) for a default instance read as T0, and null for reference or nullable
        /// arguments.
        /// </summary>
        public T Get<T>()
        {
            if (!Is<T>())
                throw new InvalidOperationException(
                    "The variant does currently not store the requested type.");

            return Value == null ? default(T) : (T) Value;
        }

        /// <summary>
        /// Untyped counterpart of the typed TryGet. An index above 8 throws, while a valid but
        /// inactive index returns false with a null out value. The value comes back boxed, so a
        /// default instance yields null even when T0 is a value type.
        /// </summary>
        public bool TryGet(byte index, out object value)
        {
            if (index > 8)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            if (Index != index)
            {
                value = null;
                return false;
            }

            value = Value;
            return true;
        }

        /// <summary>
        /// Same checks as TryGet(byte, out object), but both failures throw:
        /// IndexOutOfRangeException for an index above 8 and InvalidOperationException for a valid
        /// index that is not active.
        /// </summary>
        public object Get(byte index)
        {
            if (index > 8)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            if (index != Index)
                throw new InvalidOperationException(
                    "The variant does currently not store the requested type.");

            return Value;
        }

        /// <summary>
        /// Returns the boxed value with no type or index check; null for a default instance.
        /// </summary>
        public object Get() => Value;

        /// <summary>
        /// Runs exactly one visitor, the one matching Index, with the value cast to that argument;
        /// e.g. Index 4 calls only t4Visit. Every visitor has to be supplied even though only one
        /// runs.
        /// </summary>
        public void Accept(
            [NotNull] Action<T0> t0Visit, [NotNull] Action<T1> t1Visit, [NotNull] Action<T2> t2Visit,
            [NotNull] Action<T3> t3Visit, [NotNull] Action<T4> t4Visit, [NotNull] Action<T5> t5Visit,
            [NotNull] Action<T6> t6Visit, [NotNull] Action<T7> t7Visit, [NotNull] Action<T8> t8Visit)
        {
            switch (Index)
            {
                case 0:
                    t0Visit(Value == null ? default(T0) : (T0) Value);
                    return;
                case 1:
                    t1Visit((T1) Value);
                    return;
                case 2:
                    t2Visit((T2) Value);
                    return;
                case 3:
                    t3Visit((T3) Value);
                    return;
                case 4:
                    t4Visit((T4) Value);
                    return;
                case 5:
                    t5Visit((T5) Value);
                    return;
                case 6:
                    t6Visit((T6) Value);
                    return;
                case 7:
                    t7Visit((T7) Value);
                    return;
                case 8:
                    t8Visit((T8) Value);
                    // break leaves the switch at the end of the method, so it behaves like the
                    // return used in the other cases.
                    break;
                default:
                    // Reached only if Index is above 8, which neither the constructors nor Set can
                    // produce.
                    throw new Exception(
                        "Variant was corrupted, since the current index is out of range, which should not be possible.");
            }
        }

        #endregion

        #region Mutations

        /// <summary>
        /// Each typed Set boxes its argument and passes its fixed position to Set(object, byte), so
        /// the same assignability check runs for every overload.
        /// </summary>
        public void Set(T0 value)
            => Set(value, 0);

        public void Set(T1 value)
            => Set(value, 1);

        public void Set(T2 value)
            => Set(value, 2);

        public void Set(T3 value)
            => Set(value, 3);

        public void Set(T4 value)
            => Set(value, 4);

        public void Set(T5 value)
            => Set(value, 5);

        public void Set(T6 value)
            => Set(value, 6);

        public void Set(T7 value)
            => Set(value, 7);

        public void Set(T8 value)
            => Set(value, 8);

        /// <summary>
        /// Validates before it mutates: the index must map to a type argument and the value must
        /// fit that argument. Only then are Index and Value overwritten, so a call that throws
        /// leaves the previous contents intact.
        /// </summary>
        public void Set(object value, byte index)
        {
            var type = TypeOfIdx(index);

            if (type == null)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            // A non-null value fits if its runtime type is the argument or derives from or
            // implements it; e.g. with T5 = IDisposable a MemoryStream passes. Null fits only
            // reference types and Nullable<> types, so null for T5 = int throws
            // ArgumentOutOfRangeException, while null for int? is accepted.
            var assignable = value != null
                ? type.IsAssignableFrom(value.GetType())
                : !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

            if (!assignable)
                throw new ArgumentOutOfRangeException(
                    nameof(value), "The provided value cannot be assigned to the provided index.");

            Index = index;
            Value = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Shared target of all typed constructors and MakeN factories. It does no validation, so
        /// each caller passes a value already typed as the argument at the index it names.
        /// </summary>
        private VariantValue(object value, byte index)
        {
            Value = value;
            Index = index;
        }

        #region Quick instantiation

        /// <summary>
        /// Each type argument gets a constructor, a MakeN factory, an implicit conversion in and an
        /// explicit conversion out. If two arguments are the same type, their constructors and
        /// implicit conversions share a signature and calls through them are ambiguous, while the
        /// differently named MakeN factories still pick a position.
        /// </summary>
        public VariantValue(T0 value) : this(value, 0) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make0(T0 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 0);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        /// <summary>
        /// Goes through Get&lt;T0&gt;, so it throws InvalidOperationException when another index is
        /// active and yields default(T0) for a default instance.
        /// </summary>
        public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T0>();
        }

        public VariantValue(T1 value) : this(value, 1) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make1(T1 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 1);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        /// <summary>
        /// Throws unless Index is 1 and T1 is the exact type asked for; the same holds for each
        /// later explicit conversion with its own index.
        /// </summary>
        public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T1>();
        }

        public VariantValue(T2 value) : this(value, 2) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make2(T2 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 2);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T2>();
        }

        public VariantValue(T3 value) : this(value, 3) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make3(T3 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 3);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T3>();
        }

        public VariantValue(T4 value) : this(value, 4) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make4(T4 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 4);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T4>();
        }

        public VariantValue(T5 value) : this(value, 5) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make5(T5 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 5);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T5(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T5>();
        }

        public VariantValue(T6 value) : this(value, 6) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make6(T6 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 6);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T6(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T6>();
        }

        public VariantValue(T7 value) : this(value, 7) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make7(T7 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 7);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T7 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T7(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T7>();
        }

        public VariantValue(T8 value) : this(value, 8) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> Make8(T8 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value, 8);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T8 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8>(value);
        }

        public static explicit operator T8(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> variant)
        {
            return variant.Get<T8>();
        }

        #endregion

        #endregion

        #region Equality

        /// <summary>
        /// Null, and any object that is not this exact constructed variant type, compare unequal. A
        /// variant with different type arguments never matches, even if it holds an equal value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return obj is VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> other && Equals(other);
        }

        /// <summary>
        /// Sums the value's hash, the active argument's hash and Index times 397. Equal variants
        /// share Index and therefore CurrentType, so they hash alike as long as the stored type's
        /// GetHashCode agrees with its Equals. Example: Index 2 holding boxed int 7 gives 7 +
        /// typeof(T2).GetHashCode() + 794; a null Value adds 0.
        /// </summary>
        public override int GetHashCode()
            => (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;

        /// <summary>
        /// Index has to match first, so one value held under two positions is unequal. Value ==
        /// other.Value compares references: it catches both-null and the same object. Separately
        /// boxed value types fall through to Value.Equals, which compares contents, and a null
        /// Value against a non-null one is false.
        /// </summary>
        public bool Equals(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> other)
            => Index == other.Index && (Value == other.Value || Value != null && Value.Equals(other.Value));

        /// <summary>
        /// Uses Equals, so two variants holding equal values in separate boxes compare equal.
        /// </summary>
        public static bool operator ==(
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> lhs,
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Exact negation of the equality operator.
        /// </summary>
        public static bool operator !=(
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> lhs,
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8> rhs)
        {
            return !lhs.Equals(rhs);
        }

        #endregion
    }

    /// <summary>
    /// Ten-argument form of the same tagged union, with Index from 0 to 9 and T9 as the extra case.
    /// Every bound that is 8 in the nine-argument struct is 9 here, and being a struct, Set
    /// likewise changes only the instance it is called on.
    /// </summary>
    public struct VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>
        : IEquatable<VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>>
    {
        #region Storage

        /// <summary>
        /// Boxed value, null for a default instance or for a stored null under a reference or
        /// nullable argument.
        /// </summary>
        private object Value { get; set; }

        /// <summary>
        /// Active position, 0 to 9. A default instance has 0 and so is read as T0.
        /// </summary>
        private byte Index { get; set; }

        #endregion

        #region Helper

        /// <summary>
        /// Position 9 maps to typeof(T9). Only positions above 9 give null, which Set(object, byte)
        /// turns into IndexOutOfRangeException.
        /// </summary>
        private static Type TypeOfIdx(byte index)
        {
            switch (index)
            {
                case 0:
                    return typeof(T0);
                case 1:
                    return typeof(T1);
                case 2:
                    return typeof(T2);
                case 3:
                    return typeof(T3);
                case 4:
                    return typeof(T4);
                case 5:
                    return typeof(T5);
                case 6:
                    return typeof(T6);
                case 7:
                    return typeof(T7);
                case 8:
                    return typeof(T8);
                case 9:
                    return typeof(T9);
                default:
                    return null;
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Never null while Index stays within 0 to 9, which GetHashCode relies on when it calls
        /// GetHashCode on it.
        /// </summary>
        private Type CurrentType => TypeOfIdx(Index);

        /// <summary>
        /// Exact type match against the active argument, so a base type or interface of the stored
        /// value's type is not accepted unless it is itself the declared argument.
        /// </summary>
        public bool Is<T>()
            => typeof(T) == CurrentType;

        /// <summary>
        /// No range check here: 10 or more just returns false.
        /// </summary>
        public bool Is(byte index)
            => index == Index;

        /// <summary>
        /// The null-to-default mapping covers the default instance, whose Index is 0 and whose
        /// Value is null, so a value-type T0 does not fail on unboxing.
        /// </summary>
        public bool TryGet(out T0 value)
        {
            if (Index != 0)
            {
                value = default;
                return false;
            }

            value = Value == null ? default(T0) : (T0) Value;
            return true;
        }

        public bool TryGet(out T1 value)
        {
            if (Index != 1)
            {
                value = default;
                return false;
            }

            value = (T1) Value;
            return true;
        }

        public bool TryGet(out T2 value)
        {
            if (Index != 2)
            {
                value = default;
                return false;
            }

            value = (T2) Value;
            return true;
        }

        public bool TryGet(out T3 value)
        {
            if (Index != 3)
            {
                value = default;
                return false;
            }

            value = (T3) Value;
            return true;
        }

        public bool TryGet(out T4 value)
        {
            if (Index != 4)
            {
                value = default;
                return false;
            }

            value = (T4) Value;
            return true;
        }

        public bool TryGet(out T5 value)
        {
            if (Index != 5)
            {
                value = default;
                return false;
            }

            value = (T5) Value;
            return true;
        }

        public bool TryGet(out T6 value)
        {
            if (Index != 6)
            {
                value = default;
                return false;
            }

            value = (T6) Value;
            return true;
        }

        public bool TryGet(out T7 value)
        {
            if (Index != 7)
            {
                value = default;
                return false;
            }

            value = (T7) Value;
            return true;
        }

        public bool TryGet(out T8 value)
        {
            if (Index != 8)
            {
                value = default;
                return false;
            }

            value = (T8) Value;
            return true;
        }

        /// <summary>
        /// New case for position 9. As with the other non-zero positions, a mismatch returns false
        /// with default(T9).
        /// </summary>
        public bool TryGet(out T9 value)
        {
            if (Index != 9)
            {
                value = default;
                return false;
            }

            value = (T9) Value;
            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException unless T is exactly the active argument. The null
        /// branch serves the default instance and null stored under reference or nullable
        /// arguments.
        /// </summary>
        public T Get<T>()
        {
            if (!Is<T>())
                throw new InvalidOperationException(
                    "The variant does currently not store the requested type.");

            return Value == null ? default(T) : (T) Value;
        }

        /// <summary>
        /// The range limit is now 9: an index of 10 or more throws, and a valid inactive index
        /// returns false with null.
        /// </summary>
        public bool TryGet(byte index, out object value)
        {
            if (index > 9)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            if (Index != index)
            {
                value = null;
                return false;
            }

            value = Value;
            return true;
        }

        /// <summary>
        /// Throws IndexOutOfRangeException above 9 and InvalidOperationException for a valid but
        /// inactive index; otherwise returns the boxed value.
        /// </summary>
        public object Get(byte index)
        {
            if (index > 9)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            if (index != Index)
                throw new InvalidOperationException(
                    "The variant does currently not store the requested type.");

            return Value;
        }

        /// <summary>
        /// Raw boxed value with no check.
        /// </summary>
        public object Get() => Value;

        /// <summary>
        /// Exactly one of the ten visitors runs, chosen by Index; e.g. Index 9 calls only t9Visit,
        /// with Value cast to T9.
        /// </summary>
        public void Accept(
            [NotNull] Action<T0> t0Visit, [NotNull] Action<T1> t1Visit, [NotNull] Action<T2> t2Visit,
            [NotNull] Action<T3> t3Visit, [NotNull] Action<T4> t4Visit, [NotNull] Action<T5> t5Visit,
            [NotNull] Action<T6> t6Visit, [NotNull] Action<T7> t7Visit, [NotNull] Action<T8> t8Visit,
            [NotNull] Action<T9> t9Visit)
        {
            switch (Index)
            {
                case 0:
                    t0Visit(Value == null ? default(T0) : (T0) Value);
                    return;
                case 1:
                    t1Visit((T1) Value);
                    return;
                case 2:
                    t2Visit((T2) Value);
                    return;
                case 3:
                    t3Visit((T3) Value);
                    return;
                case 4:
                    t4Visit((T4) Value);
                    return;
                case 5:
                    t5Visit((T5) Value);
                    return;
                case 6:
                    t6Visit((T6) Value);
                    return;
                case 7:
                    t7Visit((T7) Value);
                    return;
                case 8:
                    t8Visit((T8) Value);
                    return;
                case 9:
                    t9Visit((T9) Value);
                    // Exits the switch, which ends the method just as return does in the earlier
                    // cases.
                    break;
                default:
                    // Reached only for an Index above 9, which no constructor or Set produces.
                    throw new Exception(
                        "Variant was corrupted, since the current index is out of range, which should not be possible.");
            }
        }

        #endregion

        #region Mutations

        public void Set(T0 value)
            => Set(value, 0);

        public void Set(T1 value)
            => Set(value, 1);

        public void Set(T2 value)
            => Set(value, 2);

        public void Set(T3 value)
            => Set(value, 3);

        public void Set(T4 value)
            => Set(value, 4);

        public void Set(T5 value)
            => Set(value, 5);

        public void Set(T6 value)
            => Set(value, 6);

        public void Set(T7 value)
            => Set(value, 7);

        public void Set(T8 value)
            => Set(value, 8);

        /// <summary>
        /// Boxes the T9 value and stores it at position 9 through the checked Set(object, byte).
        /// </summary>
        public void Set(T9 value)
            => Set(value, 9);

        /// <summary>
        /// Same order as in the nine-argument form: range check, then assignability check, and only
        /// then both fields are written. A failing call leaves the variant as it was.
        /// </summary>
        public void Set(object value, byte index)
        {
            var type = TypeOfIdx(index);

            if (type == null)
                throw new IndexOutOfRangeException(
                    "The specified index does not correspond to any of the types, it is out of range.");

            // Runtime type must be assignable to the argument at that index; null is allowed only
            // for reference types and Nullable<> types, e.g. null under T9 = double is rejected.
            var assignable = value != null
                ? type.IsAssignableFrom(value.GetType())
                : !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

            if (!assignable)
                throw new ArgumentOutOfRangeException(
                    nameof(value), "The provided value cannot be assigned to the provided index.");

            Index = index;
            Value = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Unvalidated store used by the typed constructors and MakeN factories, each of which
        /// passes its own fixed index.
        /// </summary>
        private VariantValue(object value, byte index)
        {
            Value = value;
            Index = index;
        }

        #region Quick instantiation

        /// <summary>
        /// Constructors, MakeN factories and both conversions repeat for each of the ten arguments.
        /// When arguments repeat a type, only the MakeN factories pick an unambiguous position.
        /// </summary>
        public VariantValue(T0 value) : this(value, 0) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make0(T0 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 0);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T0>();
        }

        public VariantValue(T1 value) : this(value, 1) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make1(T1 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 1);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T1>();
        }

        public VariantValue(T2 value) : this(value, 2) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make2(T2 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 2);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T2>();
        }

        public VariantValue(T3 value) : this(value, 3) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make3(T3 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 3);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T3>();
        }

        public VariantValue(T4 value) : this(value, 4) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make4(T4 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 4);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T4>();
        }

        public VariantValue(T5 value) : this(value, 5) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make5(T5 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 5);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T5(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T5>();
        }

        public VariantValue(T6 value) : this(value, 6) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make6(T6 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 6);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T6(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T6>();
        }

        public VariantValue(T7 value) : this(value, 7) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make7(T7 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 7);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T7 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T7(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T7>();
        }

        public VariantValue(T8 value) : this(value, 8) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make8(T8 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 8);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T8 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        public static explicit operator T8(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T8>();
        }

        /// <summary>
        /// Added entry point for T9, stored at index 9.
        /// </summary>
        public VariantValue(T9 value) : this(value, 9) {}

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> Make9(T9 value)
            => new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value, 9);

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(T9 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(value);
        }

        /// <summary>
        /// Goes through Get&lt;T9&gt;: throws unless Index is 9, and a null Value under a reference
        /// or nullable T9 yields null.
        /// </summary>
        public static explicit operator T9(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> variant)
        {
            return variant.Get<T9>();
        }

        #endregion

        #endregion

        #region Equality

        /// <summary>
        /// False for null and for anything other than this exact ten-argument constructed type;
        /// otherwise defers to the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return obj is VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> other && Equals(other);
        }

        /// <summary>
        /// Same hash formula as the nine-argument form; at Index 9 the Index term contributes 9 *
        /// 397 = 3573.
        /// </summary>
        public override int GetHashCode()
            => (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;

        /// <summary>
        /// Requires the same Index, then either reference-equal values, which covers both null, or
        /// Value.Equals on a non-null Value.
        /// </summary>
        public bool Equals(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> other)
            => Index == other.Index && (Value == other.Value || Value != null && Value.Equals(other.Value));

        /// <summary>
        /// Value-based comparison through Equals, not box identity.
        /// </summary>
        public static bool operator ==(
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> lhs,
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Always the opposite of the equality operator.
        /// </summary>
        public static bool operator !=(
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> lhs,
            VariantValue<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> rhs)
        {
            return !lhs.Equals(rhs);
        }

        #endregion
    }
}
