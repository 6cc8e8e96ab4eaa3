/*
 * Two fixed-size tagged unions, one over seven type parameters and one over eight, each holding
 * one boxed payload plus a byte index naming the type parameter slot it belongs to. Values enter
 * through typed constructors, implicit conversions, MakeN factories or the Set methods, and each
 * of these ends by storing the pair Value and Index. Of these, only the Set path checks the index
 * range and assignability. Reads go either by slot, through the TryGet overloads, Get(byte) and
 * Accept, or by type, through Is<T> and Get<T>, which compare against the type mapped from Index.
 * Equality and hashing are built from the same pair, so two variants are equal only when they
 * share a slot and an equal payload.
 */
using System;

namespace QUAVABEX.DataModel
{
    /// <summary>
    /// A default instance has Index 0 and a null Value, so it reads as slot 0 holding default(T0).
    /// Set mutates the struct in place, so calling it on a copy, such as a value returned from a
    /// property or method, leaves the original unchanged.
    /// </summary>
    public struct VariantValue<T0, T1, T2, T3, T4, T5, T6> : IEquatable<VariantValue<T0, T1, T2, T3, T4, T5, T6>>
    {
        /// <summary>
        /// Payload stored as object, so value-type payloads are boxed and every typed read goes
        /// through an unboxing cast to the slot's type.
        /// </summary>
        private object Value { get; set; }
        /// <summary>
        /// Slot number, held within 0 to 6 by the constructors and by Set; Accept treats anything
        /// else as corruption.
        /// </summary>
        private byte Index { get; set; }

        /// <summary>
        /// Maps a slot number to its type parameter and returns null above 6, which Set(object,
        /// byte) uses as its range check. If two type parameters are the same type, two indices map
        /// to the same Type.
        /// </summary>
        private static Type TypeOfIdx(byte index)
        {
            switch (index)
            {
                case 0: return typeof(T0);
                case 1: return typeof(T1);
                case 2: return typeof(T2);
                case 3: return typeof(T3);
                case 4: return typeof(T4);
                case 5: return typeof(T5);
                case 6: return typeof(T6);
            }

            return null;
        }

        /// <summary>
        /// Recomputed from Index on every access rather than stored, so it cannot drift from the
        /// slot number.
        /// </summary>
        private Type CurrentType => TypeOfIdx(Index);

        /// <summary>
        /// Compares exact Type identity, not assignability: with T2 = Stream holding a
        /// MemoryStream, Is&lt;Stream&gt;() is true but Is&lt;MemoryStream&gt;() is false. When
        /// several parameters share a type, Is&lt;T&gt; is true for any of their slots.
        /// </summary>
        public bool Is<T>()
        {
            return typeof(T) == CurrentType;
        }

        /// <summary>
        /// Plain slot comparison with no range check, so an index above 6 simply returns false.
        /// </summary>
        public bool Is(byte index)
        {
            return index == Index;
        }

        /// <summary>
        /// Among the typed TryGet overloads, only this one turns a null Value into default(T0),
        /// covering a default-constructed variant that sits in slot 0 with nothing boxed; unboxing
        /// null into a value-type T0 would otherwise throw.
        /// </summary>
        public bool TryGet(out T0 value)
        {
            if (Index != 0)
            {
                value = default(T0);
                return false;
            }

            value = Value == null ? default(T0) : (T0) Value;
            return true;
        }

        /// <summary>
        /// On a slot mismatch the out value is default(T1) and false is returned; on a match the
        /// stored object is cast back to T1.
        /// </summary>
        public bool TryGet(out T1 value)
        {
            if (Index != 1)
            {
                value = default(T1);
                return false;
            }

            value = (T1) Value;
            return true;
        }

        public bool TryGet(out T2 value)
        {
            if (Index != 2)
            {
                value = default(T2);
                return false;
            }

            value = (T2) Value;
            return true;
        }

        public bool TryGet(out T3 value)
        {
            if (Index != 3)
            {
                value = default(T3);
                return false;
            }

            value = (T3) Value;
            return true;
        }

        public bool TryGet(out T4 value)
        {
            if (Index != 4)
            {
                value = default(T4);
                return false;
            }

            value = (T4) Value;
            return true;
        }

        public bool TryGet(out T5 value)
        {
            if (Index != 5)
            {
                value = default(T5);
                return false;
            }

            value = (T5) Value;
            return true;
        }

        /// <summary>
        /// Same pattern for the last slot; 6 is the highest value Index takes in this struct.
        /// </summary>
        public bool TryGet(out T6 value)
        {
            if (Index != 6)
            {
                value = default(T6);
                return false;
            }

            value = (T6) Value;
            return true;
        }

        /// <summary>
        /// Type-based read that throws InvalidOperationException when Is&lt;T&gt; fails, so T must
        /// name the slot's declared type exactly; a null Value yields default(T). Example: holding
        /// 3 in slot 1 with T1 = int and no other int slot, Get&lt;int&gt;() returns 3 while
        /// Get&lt;long&gt;() throws.
        /// </summary>
        public T Get<T>()
        {
            if (!Is<T>())
            {
                throw new InvalidOperationException("The variant does currently not store the requested type.");
            }

            return Value == null ? default(T) : (T) Value;
        }

        /// <summary>
        /// An index outside 0 to 6 throws IndexOutOfRangeException rather than returning false,
        /// while a valid index for another slot returns false with a null out value. The payload is
        /// handed back boxed, without conversion.
        /// </summary>
        public bool TryGet(byte index, out object value)
        {
            if (index > 6)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }

            if (Index != index)
            {
                value = null;
                return false;
            }

            value = Value;
            return true;
        }

        /// <summary>
        /// Two distinct failures: IndexOutOfRangeException for an index above 6,
        /// InvalidOperationException for a valid index that is not the current slot.
        /// </summary>
        public object Get(byte index)
        {
            if (index > 6)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }

            if (index != Index)
            {
                throw new InvalidOperationException("The variant does currently not store the requested type.");
            }

            return Value;
        }

        /// <summary>
        /// Returns the boxed payload whatever the slot, which is null for a default instance.
        /// </summary>
        public object Get()
        {
            return Value;
        }

        /// <summary>
        /// Runs exactly one callback, the one matching Index, passing the payload cast to that
        /// slot's type. Example: a variant built from a T4 value invokes only t4Visit.
        /// </summary>
        public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit, Action<T3> t3Visit,
            Action<T4> t4Visit, Action<T5> t5Visit,
            Action<T6> t6Visit)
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
            }

            // Reached only when Index lies outside 0 to 6, which neither the constructors nor Set
            // allow.
            throw new Exception("Variant was corrupted, since the current index is out of range, which should" +
                                " not be possible.");
        }

        /// <summary>
        /// The typed Set overloads fix the slot by overload choice and all delegate to Set(object,
        /// byte), so validation lives in one place.
        /// </summary>
        public void Set(T0 value)
        {
            Set(value, 0);
        }

        public void Set(T1 value)
        {
            Set(value, 1);
        }

        public void Set(T2 value)
        {
            Set(value, 2);
        }

        public void Set(T3 value)
        {
            Set(value, 3);
        }

        public void Set(T4 value)
        {
            Set(value, 4);
        }

        public void Set(T5 value)
        {
            Set(value, 5);
        }

        public void Set(T6 value)
        {
            Set(value, 6);
        }

        /// <summary>
        /// Checks the index first, then that the value's runtime type is assignable to the slot's
        /// type, so subtypes pass: for T3 = Stream, a MemoryStream is accepted at index 3. Index
        /// and Value are written only after both checks, so a rejected call leaves the variant
        /// unchanged.
        /// </summary>
        public void Set(object value, byte index)
        {
            Type idxType = TypeOfIdx(index);
            if (idxType == null)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }
            if (!idxType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "The provided value cannot be assigned to the " +
                                                      "provided index.");
            }

            Index = index;
            Value = value;
        }

        /// <summary>
        /// Stores the pair without checks; every caller passes an argument typed to match the fixed
        /// index it supplies, which keeps Value and Index consistent.
        /// </summary>
        private VariantValue(object value, byte index)
        {
            Value = value;
            Index = index;
        }

        /// <summary>
        /// Overload resolution on the argument's static type picks the slot; when two type
        /// parameters are the same type, such a call is ambiguous at the call site.
        /// </summary>
        public VariantValue(T0 value) : this(value,0) { }

        /// <summary>
        /// Names slot 0 explicitly, so it still works where a constructor or implicit conversion
        /// would be ambiguous because two type parameters coincide.
        /// </summary>
        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make0(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 0);
        }

        /// <summary>
        /// Converts a T0 straight into a variant through the typed constructor, so it skips the
        /// checks in Set.
        /// </summary>
        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        /// <summary>
        /// Unwraps via Get&lt;T0&gt;, so it throws InvalidOperationException unless the current
        /// slot's type is exactly T0.
        /// </summary>
        public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T0>();
        }

        public VariantValue(T1 value) : this(value,1) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make1(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 1);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T1>();
        }

        public VariantValue(T2 value) : this(value,2) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make2(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 2);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T2>();
        }

        public VariantValue(T3 value) : this(value,3) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make3(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 3);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T3>();
        }

        public VariantValue(T4 value) : this(value,4) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make4(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 4);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T4>();
        }

        public VariantValue(T5 value) : this(value,5) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make5(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 5);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T5(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T5>();
        }

        /// <summary>
        /// Slot 6, the last in this struct; its constructor, factory and both conversions follow
        /// the same pattern as slot 0.
        /// </summary>
        public VariantValue(T6 value) : this(value,6) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6> Make6(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value, 6);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6>(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6>(value);
        }

        public static explicit operator T6(VariantValue<T0, T1, T2, T3, T4, T5, T6> variant)
        {
            return variant.Get<T6>();
        }

        /// <summary>
        /// Null, or a variant with different type arguments, is not this exact generic
        /// instantiation and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VariantValue<T0, T1, T2, T3, T4, T5, T6>)) return false;
            var other = (VariantValue<T0, T1, T2, T3, T4, T5, T6>) obj;
            return Equals(other);
        }

        /// <summary>
        /// Adds payload hash, slot type hash and Index * 397, wrapping on overflow in an unchecked
        /// context. Example: a default instance gives 0 + typeof(T0).GetHashCode() + 0. Equal
        /// variants share Index and equal payloads, so they hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
        }

        /// <summary>
        /// Requires the same slot, then accepts the same reference or two nulls before falling back
        /// to Value.Equals. Boxed values are separate objects, so two variants holding the int 5 in
        /// slot 2 fail the reference test and are matched by Equals on the boxed ints.
        /// </summary>
        public bool Equals(VariantValue<T0, T1, T2, T3, T4, T5, T6> other)
        {
            return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
        }
        
        /// <summary>
        /// Both operators defer to the typed Equals, so they follow its slot-then-payload rule.
        /// </summary>
        public static bool operator ==(VariantValue<T0, T1, T2, T3, T4, T5, T6> lhs, VariantValue<T0, T1, T2, T3, T4, T5, T6> rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(VariantValue<T0, T1, T2, T3, T4, T5, T6> lhs, VariantValue<T0, T1, T2, T3, T4, T5, T6> rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
    
    /// <summary>
    /// Same tagged union with one more slot, T7; every range bound moves from 6 to 7 and Accept
    /// takes eight callbacks. It is a distinct type, so a seven-slot variant never equals an
    /// eight-slot one.
    /// </summary>
    public struct VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> : IEquatable<VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>>
    {
        /// <summary>
        /// Boxed payload; null for a default instance, which still reports slot 0.
        /// </summary>
        private object Value { get; set; }
        /// <summary>
        /// Slot number in 0 to 7; being a byte rules out negatives, so only the upper bound is ever
        /// checked.
        /// </summary>
        private byte Index { get; set; }

        /// <summary>
        /// Index 7 now maps to T7; 8 and above give null, which Set(object, byte) turns into
        /// IndexOutOfRangeException.
        /// </summary>
        private static Type TypeOfIdx(byte index)
        {
            switch (index)
            {
                case 0: return typeof(T0);
                case 1: return typeof(T1);
                case 2: return typeof(T2);
                case 3: return typeof(T3);
                case 4: return typeof(T4);
                case 5: return typeof(T5);
                case 6: return typeof(T6);
                case 7: return typeof(T7);
            }

            return null;
        }

        private Type CurrentType => TypeOfIdx(Index);

        /// <summary>
        /// Exact Type match against the current slot's declared type; a stored subtype is found
        /// only under the declared type.
        /// </summary>
        public bool Is<T>()
        {
            return typeof(T) == CurrentType;
        }

        public bool Is(byte index)
        {
            return index == Index;
        }

        /// <summary>
        /// Slot 0 read with the null guard for a default instance; the other slots cast directly.
        /// </summary>
        public bool TryGet(out T0 value)
        {
            if (Index != 0)
            {
                value = default(T0);
                return false;
            }

            value = Value == null ? default(T0) : (T0) Value;
            return true;
        }

        public bool TryGet(out T1 value)
        {
            if (Index != 1)
            {
                value = default(T1);
                return false;
            }

            value = (T1) Value;
            return true;
        }

        public bool TryGet(out T2 value)
        {
            if (Index != 2)
            {
                value = default(T2);
                return false;
            }

            value = (T2) Value;
            return true;
        }

        public bool TryGet(out T3 value)
        {
            if (Index != 3)
            {
                value = default(T3);
                return false;
            }

            value = (T3) Value;
            return true;
        }

        public bool TryGet(out T4 value)
        {
            if (Index != 4)
            {
                value = default(T4);
                return false;
            }

            value = (T4) Value;
            return true;
        }

        public bool TryGet(out T5 value)
        {
            if (Index != 5)
            {
                value = default(T5);
                return false;
            }

            value = (T5) Value;
            return true;
        }

        public bool TryGet(out T6 value)
        {
            if (Index != 6)
            {
                value = default(T6);
                return false;
            }

            value = (T6) Value;
            return true;
        }

        /// <summary>
        /// Added slot: false and default(T7) unless Index is 7.
        /// </summary>
        public bool TryGet(out T7 value)
        {
            if (Index != 7)
            {
                value = default(T7);
                return false;
            }

            value = (T7) Value;
            return true;
        }

        /// <summary>
        /// Throws unless T is exactly the current slot's type. Example: with T7 = string holding
        /// "a" in slot 7 and no slot declared as object, Get&lt;string&gt;() returns "a" but
        /// Get&lt;object&gt;() throws.
        /// </summary>
        public T Get<T>()
        {
            if (!Is<T>())
            {
                throw new InvalidOperationException("The variant does currently not store the requested type.");
            }

            return Value == null ? default(T) : (T) Value;
        }

        /// <summary>
        /// Valid indices are 0 to 7; 8 or more throws before the slot is compared, so a false
        /// result means only that another slot is active.
        /// </summary>
        public bool TryGet(byte index, out object value)
        {
            if (index > 7)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }

            if (Index != index)
            {
                value = null;
                return false;
            }

            value = Value;
            return true;
        }

        /// <summary>
        /// Throws for 8 or more, or for a valid index that is not current; otherwise returns the
        /// payload uncast.
        /// </summary>
        public object Get(byte index)
        {
            if (index > 7)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }

            if (index != Index)
            {
                throw new InvalidOperationException("The variant does currently not store the requested type.");
            }

            return Value;
        }

        public object Get()
        {
            return Value;
        }

        /// <summary>
        /// Dispatches on Index to exactly one of eight callbacks; a default instance runs t0Visit
        /// with default(T0).
        /// </summary>
        public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit, Action<T3> t3Visit,
            Action<T4> t4Visit, Action<T5> t5Visit,
            Action<T6> t6Visit, Action<T7> t7Visit)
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
            }

            // Not reachable through the public members, since Index only takes values 0 to 7.
            throw new Exception("Variant was corrupted, since the current index is out of range, which should" +
                                " not be possible.");
        }

        /// <summary>
        /// Typed setters route through Set(object, byte), so they also run its index and
        /// assignability checks.
        /// </summary>
        public void Set(T0 value)
        {
            Set(value, 0);
        }

        public void Set(T1 value)
        {
            Set(value, 1);
        }

        public void Set(T2 value)
        {
            Set(value, 2);
        }

        public void Set(T3 value)
        {
            Set(value, 3);
        }

        public void Set(T4 value)
        {
            Set(value, 4);
        }

        public void Set(T5 value)
        {
            Set(value, 5);
        }

        public void Set(T6 value)
        {
            Set(value, 6);
        }

        /// <summary>
        /// Writes slot 7 through the same checked path.
        /// </summary>
        public void Set(T7 value)
        {
            Set(value, 7);
        }

        /// <summary>
        /// The range check runs before the assignability check and both run before Index and Value
        /// change, so a failed call keeps the previous slot and payload. Example: with T7 = long, a
        /// boxed int at index 7 is rejected, since IsAssignableFrom does not count numeric
        /// widening.
        /// </summary>
        public void Set(object value, byte index)
        {
            Type idxType = TypeOfIdx(index);
            if (idxType == null)
            {
                throw new IndexOutOfRangeException("The specified index does not correspond to any of the types," +
                                                   " it is out of range.");
            }
            if (!idxType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "The provided value cannot be assigned to the " +
                                                      "provided index.");
            }

            Index = index;
            Value = value;
        }

        /// <summary>
        /// Unchecked store shared by every constructor and MakeN factory.
        /// </summary>
        private VariantValue(object value, byte index)
        {
            Value = value;
            Index = index;
        }

        /// <summary>
        /// Slot chosen by the argument's static type at compile time.
        /// </summary>
        public VariantValue(T0 value) : this(value,0) { }

        /// <summary>
        /// Explicit-slot factory, usable when identical type parameters make the constructor
        /// overloads ambiguous.
        /// </summary>
        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make0(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 0);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T0 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T0>();
        }

        public VariantValue(T1 value) : this(value,1) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make1(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 1);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T1 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T1>();
        }

        public VariantValue(T2 value) : this(value,2) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make2(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 2);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T2 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T2>();
        }

        public VariantValue(T3 value) : this(value,3) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make3(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 3);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T3 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T3>();
        }

        public VariantValue(T4 value) : this(value,4) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make4(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 4);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T4 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T4>();
        }

        public VariantValue(T5 value) : this(value,5) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make5(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 5);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T5 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T5(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T5>();
        }

        public VariantValue(T6 value) : this(value,6) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make6(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 6);
        }

        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T6 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        public static explicit operator T6(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T6>();
        }

        /// <summary>
        /// Constructor for the added slot 7.
        /// </summary>
        public VariantValue(T7 value) : this(value,7) { }

        public static VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> Make7(T7 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value, 7);
        }

        /// <summary>
        /// Implicit conversion into slot 7; like the other conversions it bypasses the checks in
        /// Set.
        /// </summary>
        public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(T7 value)
        {
            return new VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>(value);
        }

        /// <summary>
        /// Unwraps slot 7 through Get&lt;T7&gt;, throwing InvalidOperationException when another
        /// slot is active.
        /// </summary>
        public static explicit operator T7(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> variant)
        {
            return variant.Get<T7>();
        }
        
        /// <summary>
        /// Rejects null and any other type before the unboxing cast, so the cast cannot fail.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>)) return false;
            var other = (VariantValue<T0, T1, T2, T3, T4, T5, T6, T7>) obj;
            return Equals(other);
        }

        /// <summary>
        /// Same additive hash; Index * 397 separates slots, so slot 7 adds 2779 to the payload and
        /// type hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
        }

        /// <summary>
        /// Slot first, then same reference or both null, then Value.Equals; a null payload on this
        /// side equals only a null payload on the other.
        /// </summary>
        public bool Equals(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> other)
        {
            return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
        }
        
        /// <summary>
        /// Compares by value through Equals, not by identity.
        /// </summary>
        public static bool operator ==(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> lhs, VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Exact negation of ==.
        /// </summary>
        public static bool operator !=(VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> lhs, VariantValue<T0, T1, T2, T3, T4, T5, T6, T7> rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
