/*
 * Implements tagged unions of three to six alternative types. Each union stores one boxed object
 * plus a byte index that names the type parameter it holds. Values enter through the constructors,
 * the MakeN factories, the implicit conversions or Set, and each of these fixes Index to the slot
 * of the chosen type. Reads go through Is, Get, TryGet or Accept, which compare the requested type
 * or index against Index before casting. The four structs repeat the same members and differ only
 * in how many type parameters they have and in the upper bound of their index checks.
 */
using System;

namespace QUAVABEX.DataModel
{
	/// <summary>
	/// Holds exactly one value of T0, T1 or T2, and Index 0, 1 or 2 says which. Because this is a
	/// mutable struct, calling Set on a copy (for example one returned by a property getter) leaves
	/// the original unchanged.
	/// </summary>
	public struct VariantValue<T0, T1, T2> : IEquatable<VariantValue<T0, T1, T2>>
	{
		/// <summary>
		/// The current contents, boxed when the type is a value type. It is null in a
		/// default-constructed instance.
		/// </summary>
		private object Value { get; set; }
		/// <summary>
		/// Slot of the type parameter that Value belongs to. Every member that assigns it keeps it
		/// within 0..2, and a default instance has 0.
		/// </summary>
		private byte Index { get; set; }

		/// <summary>
		/// Maps a slot number to its type parameter. Any other number yields null, which Set uses
		/// as its range check.
		/// </summary>
		private static Type TypeOfIdx(byte index)
		{
			switch (index)
			{
				case 0: { return typeof(T0); }
				case 1: { return typeof(T1); }
				case 2: { return typeof(T2); }
			}

			return null;
		}

		private Type CurrentType => TypeOfIdx(Index);

		/// <summary>
		/// Compares against the declared parameter of the current slot exactly; it is not an
		/// assignability test. With T1 = object holding a string, Is&lt;string&gt;() is false and
		/// Is&lt;object&gt;() is true. If two parameters are the same type, either slot matches.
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
		/// A default instance has Index 0 and Value null, so the null check returns default(T0)
		/// instead of casting null.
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
		/// Returns false with default(T1) while another slot is active; otherwise it casts the
		/// stored object to T1.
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

		/// <summary>
		/// Relies on Is&lt;T&gt;, so T must be exactly one of the declared parameters, and a null
		/// Value yields default(T). Example: with T0 = int holding 7, Get&lt;int&gt;() returns 7,
		/// but Get&lt;long&gt;() throws even though 7 fits in a long.
		/// </summary>
		public T Get<T>()
		{
			if (!Is<T>())
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value == null ? default(T) : (T) Value;
		}

		/// <summary>
		/// Unlike the typed TryGet overloads, an index above 2 throws instead of returning false.
		/// Only a valid but inactive index gives false with null.
		/// </summary>
		public bool TryGet(byte index, out object value)
		{
			if (index > 2)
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
		/// Checks the range before the active slot. So index 5 throws IndexOutOfRangeException,
		/// while a valid inactive index throws InvalidOperationException.
		/// </summary>
		public object Get(byte index)
		{
			if (index > 2)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (index != Index)
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value;
		}

		/// <summary>
		/// Returns the boxed contents with no slot check, or null for a default instance.
		/// </summary>
		public object Get()
		{
			return Value;
		}

		/// <summary>
		/// Invokes exactly one of the three delegates, chosen by Index, with the value cast to that
		/// slot's type. The default branch runs only if Index leaves 0..2, which neither the
		/// constructors nor Set ever store.
		/// </summary>
		public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit)
		{
			switch (Index)
			{
				case 0: { t0Visit(Value == null ? default(T0) : (T0) Value);break; }
				case 1: { t1Visit((T1) Value);break; }
				case 2: { t2Visit((T2) Value);break; }
				default: throw new Exception("Variant was corrupted, since the current index is out of range, which should not be possible.");
			}
		}

		/// <summary>
		/// Each typed Set overload boxes its argument and routes it through Set(object, byte) with
		/// that type's fixed slot number.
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

		/// <summary>
		/// The value must be non-null, because its runtime type is read. IsAssignableFrom lets a
		/// derived instance fill a base-typed slot. Both checks run before either property changes,
		/// so a rejected call keeps the previous contents.
		/// </summary>
		public void Set(object value, byte index)
		{
			var type = TypeOfIdx(index);
			if (type == null)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (!type.IsAssignableFrom(value.GetType()))
				throw new ArgumentOutOfRangeException(nameof(value),
					"The provided value cannot be assigned to the provided index.");

			Index = index;
			Value = value;
		}

		/// <summary>
		/// Stores without any checks. Callers in this struct pass only the constants 0, 1 or 2.
		/// </summary>
		private VariantValue(object value, byte index)
		{
			Value = value;
			Index = index;
		}

		public VariantValue(T0 value) : this(value, 0) { }

		/// <summary>
		/// Gives the same result as the T0 constructor. Because the slot is in the name, MakeN
		/// stays unambiguous even when two type parameters are the same type.
		/// </summary>
		public static VariantValue<T0, T1, T2> Make0(T0 value) => new VariantValue<T0, T1, T2>(value, 0);

		public static implicit operator VariantValue<T0, T1, T2>(T0 value) => new VariantValue<T0, T1, T2>(value);
		/// <summary>
		/// Goes through Get&lt;T0&gt;, so the conversion throws InvalidOperationException while
		/// another slot is active.
		/// </summary>
		public static explicit operator T0(VariantValue<T0, T1, T2> variant) => variant.Get<T0>();

		public VariantValue(T1 value) : this(value, 1) { }

		public static VariantValue<T0, T1, T2> Make1(T1 value) => new VariantValue<T0, T1, T2>(value, 1);

		public static implicit operator VariantValue<T0, T1, T2>(T1 value) => new VariantValue<T0, T1, T2>(value);
		public static explicit operator T1(VariantValue<T0, T1, T2> variant) => variant.Get<T1>();

		public VariantValue(T2 value) : this(value, 2) { }

		public static VariantValue<T0, T1, T2> Make2(T2 value) => new VariantValue<T0, T1, T2>(value, 2);

		public static implicit operator VariantValue<T0, T1, T2>(T2 value) => new VariantValue<T0, T1, T2>(value);
		public static explicit operator T2(VariantValue<T0, T1, T2> variant) => variant.Get<T2>();

		/// <summary>
		/// A boxed object of any other type, including a variant with different type arguments,
		/// compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is VariantValue<T0, T1, T2> other))
				return false;

			return Equals(other);
		}

		/// <summary>
		/// Sums the contents' hash, the hash of the active parameter type and Index * 397. Equal
		/// variants share Index, and therefore the last two terms, which keeps the hash consistent
		/// with Equals. Example: a null value in slot 2 hashes to 0 + hash of typeof(T2) + 794.
		/// </summary>
		public override int GetHashCode()
		{
			return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
		}

		/// <summary>
		/// Equality requires the same Index and equal contents. Value == other.Value compares the
		/// boxes by reference, so two separate boxes of 5 fail it and fall through to Value.Equals,
		/// which returns true. Two nulls are equal; a null and a non-null are not.
		/// </summary>
		public bool Equals(VariantValue<T0, T1, T2> other) {
			return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
		}

		/// <summary>
		/// Both operators delegate to the typed Equals, so they follow its index-then-contents
		/// rule.
		/// </summary>
		public static bool operator ==(VariantValue<T0, T1, T2> lhs, VariantValue<T0, T1, T2> rhs) {
			return lhs.Equals(rhs);
		}
		public static bool operator !=(VariantValue<T0, T1, T2> lhs, VariantValue<T0, T1, T2> rhs) {
			return !lhs.Equals(rhs);
		}
	}

	/// <summary>
	/// Has the same design as the three-parameter variant plus slot 3 for T3. Every range check
	/// here uses 3 as its upper bound.
	/// </summary>
	public struct VariantValue<T0, T1, T2, T3> : IEquatable<VariantValue<T0, T1, T2, T3>>
	{
		private object Value { get; set; }
		/// <summary>
		/// Stays within 0..3, as assigned by the constructors and Set.
		/// </summary>
		private byte Index { get; set; }

		/// <summary>
		/// Returns null for any index above 3, and Set uses that null as its range check.
		/// </summary>
		private static Type TypeOfIdx(byte index)
		{
			switch (index)
			{
				case 0: { return typeof(T0); }
				case 1: { return typeof(T1); }
				case 2: { return typeof(T2); }
				case 3: { return typeof(T3); }
			}

			return null;
		}

		private Type CurrentType => TypeOfIdx(Index);

		/// <summary>
		/// Requires an exact match with the current slot's parameter; a base type or interface of
		/// the stored value does not match.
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
		/// The null check covers the default instance, whose Index is 0 and Value null.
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

		/// <summary>
		/// Returns false with default(T3) unless slot 3 is active.
		/// </summary>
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

		/// <summary>
		/// Throws unless T is exactly the active parameter type; a null Value returns default(T).
		/// </summary>
		public T Get<T>()
		{
			if (!Is<T>())
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value == null ? default(T) : (T) Value;
		}

		/// <summary>
		/// Index 4 or more throws; a valid but inactive index returns false with null.
		/// </summary>
		public bool TryGet(byte index, out object value)
		{
			if (index > 3)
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
		/// Range errors throw IndexOutOfRangeException; a valid but inactive index throws
		/// InvalidOperationException.
		/// </summary>
		public object Get(byte index)
		{
			if (index > 3)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (index != Index)
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value;
		}

		public object Get()
		{
			return Value;
		}

		/// <summary>
		/// Calls only the delegate for the active slot. The default branch needs an Index outside
		/// 0..3, which no member here stores.
		/// </summary>
		public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit, Action<T3> t3Visit)
		{
			switch (Index)
			{
				case 0: { t0Visit(Value == null ? default(T0) : (T0) Value);break; }
				case 1: { t1Visit((T1) Value);break; }
				case 2: { t2Visit((T2) Value);break; }
				case 3: { t3Visit((T3) Value);break; }
				default: throw new Exception("Variant was corrupted, since the current index is out of range, which should not be possible.");
			}
		}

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

		/// <summary>
		/// Rejects a slot above 3 or a value whose runtime type is not assignable to the slot's
		/// type before anything is written.
		/// </summary>
		public void Set(object value, byte index)
		{
			var type = TypeOfIdx(index);
			if (type == null)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (!type.IsAssignableFrom(value.GetType()))
				throw new ArgumentOutOfRangeException(nameof(value),
					"The provided value cannot be assigned to the provided index.");

			Index = index;
			Value = value;
		}

		private VariantValue(object value, byte index)
		{
			Value = value;
			Index = index;
		}

		public VariantValue(T0 value) : this(value, 0) { }

		public static VariantValue<T0, T1, T2, T3> Make0(T0 value) => new VariantValue<T0, T1, T2, T3>(value, 0);

		public static implicit operator VariantValue<T0, T1, T2, T3>(T0 value) => new VariantValue<T0, T1, T2, T3>(value);
		public static explicit operator T0(VariantValue<T0, T1, T2, T3> variant) => variant.Get<T0>();

		public VariantValue(T1 value) : this(value, 1) { }

		public static VariantValue<T0, T1, T2, T3> Make1(T1 value) => new VariantValue<T0, T1, T2, T3>(value, 1);

		public static implicit operator VariantValue<T0, T1, T2, T3>(T1 value) => new VariantValue<T0, T1, T2, T3>(value);
		public static explicit operator T1(VariantValue<T0, T1, T2, T3> variant) => variant.Get<T1>();

		public VariantValue(T2 value) : this(value, 2) { }

		public static VariantValue<T0, T1, T2, T3> Make2(T2 value) => new VariantValue<T0, T1, T2, T3>(value, 2);

		public static implicit operator VariantValue<T0, T1, T2, T3>(T2 value) => new VariantValue<T0, T1, T2, T3>(value);
		public static explicit operator T2(VariantValue<T0, T1, T2, T3> variant) => variant.Get<T2>();

		public VariantValue(T3 value) : this(value, 3) { }

		/// <summary>
		/// Targets slot 3 directly, so it stays unambiguous even when T3 equals another parameter.
		/// </summary>
		public static VariantValue<T0, T1, T2, T3> Make3(T3 value) => new VariantValue<T0, T1, T2, T3>(value, 3);

		public static implicit operator VariantValue<T0, T1, T2, T3>(T3 value) => new VariantValue<T0, T1, T2, T3>(value);
		public static explicit operator T3(VariantValue<T0, T1, T2, T3> variant) => variant.Get<T3>();

		public override bool Equals(object obj)
		{
			if (!(obj is VariantValue<T0, T1, T2, T3> other))
				return false;

			return Equals(other);
		}

		/// <summary>
		/// For contents equal under Equals, every term matches because equality already requires
		/// the same Index.
		/// </summary>
		public override int GetHashCode()
		{
			return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
		}

		/// <summary>
		/// Falls back to Value.Equals when the boxes differ, so separately boxed equal value types
		/// compare equal.
		/// </summary>
		public bool Equals(VariantValue<T0, T1, T2, T3> other) {
			return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
		}

		public static bool operator ==(VariantValue<T0, T1, T2, T3> lhs, VariantValue<T0, T1, T2, T3> rhs) {
			return lhs.Equals(rhs);
		}
		public static bool operator !=(VariantValue<T0, T1, T2, T3> lhs, VariantValue<T0, T1, T2, T3> rhs) {
			return !lhs.Equals(rhs);
		}
	}

	/// <summary>
	/// Has the same design with five slots, 0..4, adding T4. The range checks use 4 as their bound.
	/// </summary>
	public struct VariantValue<T0, T1, T2, T3, T4> : IEquatable<VariantValue<T0, T1, T2, T3, T4>>
	{
		private object Value { get; set; }
		private byte Index { get; set; }

		/// <summary>
		/// Index 5 or more maps to null.
		/// </summary>
		private static Type TypeOfIdx(byte index)
		{
			switch (index)
			{
				case 0: { return typeof(T0); }
				case 1: { return typeof(T1); }
				case 2: { return typeof(T2); }
				case 3: { return typeof(T3); }
				case 4: { return typeof(T4); }
			}

			return null;
		}

		private Type CurrentType => TypeOfIdx(Index);

		/// <summary>
		/// Compares typeof(T) to the parameter at the current slot; it does not test assignability.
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
		/// Reads the default instance (Index 0, Value null) as default(T0).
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

		/// <summary>
		/// Returns false with default(T4) unless slot 4 is active.
		/// </summary>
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

		/// <summary>
		/// T must equal the active parameter type exactly, or an InvalidOperationException follows.
		/// </summary>
		public T Get<T>()
		{
			if (!Is<T>())
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value == null ? default(T) : (T) Value;
		}

		/// <summary>
		/// Throws for an index above 4 and returns false only for a valid inactive slot.
		/// </summary>
		public bool TryGet(byte index, out object value)
		{
			if (index > 4)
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

		public object Get(byte index)
		{
			if (index > 4)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (index != Index)
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value;
		}

		public object Get()
		{
			return Value;
		}

		/// <summary>
		/// Runs only the delegate matching Index and passes the contents cast to that slot's type.
		/// </summary>
		public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit, Action<T3> t3Visit,
			Action<T4> t4Visit)
		{
			switch (Index)
			{
				case 0: { t0Visit(Value == null ? default(T0) : (T0) Value);break; }
				case 1: { t1Visit((T1) Value);break; }
				case 2: { t2Visit((T2) Value);break; }
				case 3: { t3Visit((T3) Value);break; }
				case 4: { t4Visit((T4) Value);break; }
				default: throw new Exception("Variant was corrupted, since the current index is out of range, which should not be possible.");
			}
		}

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

		/// <summary>
		/// Checks both the slot and the value's runtime type before assigning Index and Value
		/// together.
		/// </summary>
		public void Set(object value, byte index)
		{
			var type = TypeOfIdx(index);
			if (type == null)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (!type.IsAssignableFrom(value.GetType()))
				throw new ArgumentOutOfRangeException(nameof(value),
					"The provided value cannot be assigned to the provided index.");

			Index = index;
			Value = value;
		}

		private VariantValue(object value, byte index)
		{
			Value = value;
			Index = index;
		}

		public VariantValue(T0 value) : this(value, 0) { }

		public static VariantValue<T0, T1, T2, T3, T4> Make0(T0 value) => new VariantValue<T0, T1, T2, T3, T4>(value, 0);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4>(T0 value) => new VariantValue<T0, T1, T2, T3, T4>(value);
		public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4> variant) => variant.Get<T0>();

		public VariantValue(T1 value) : this(value, 1) { }

		public static VariantValue<T0, T1, T2, T3, T4> Make1(T1 value) => new VariantValue<T0, T1, T2, T3, T4>(value, 1);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4>(T1 value) => new VariantValue<T0, T1, T2, T3, T4>(value);
		public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4> variant) => variant.Get<T1>();

		public VariantValue(T2 value) : this(value, 2) { }

		public static VariantValue<T0, T1, T2, T3, T4> Make2(T2 value) => new VariantValue<T0, T1, T2, T3, T4>(value, 2);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4>(T2 value) => new VariantValue<T0, T1, T2, T3, T4>(value);
		public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4> variant) => variant.Get<T2>();

		public VariantValue(T3 value) : this(value, 3) { }

		public static VariantValue<T0, T1, T2, T3, T4> Make3(T3 value) => new VariantValue<T0, T1, T2, T3, T4>(value, 3);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4>(T3 value) => new VariantValue<T0, T1, T2, T3, T4>(value);
		public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4> variant) => variant.Get<T3>();

		public VariantValue(T4 value) : this(value, 4) { }

		public static VariantValue<T0, T1, T2, T3, T4> Make4(T4 value) => new VariantValue<T0, T1, T2, T3, T4>(value, 4);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4>(T4 value) => new VariantValue<T0, T1, T2, T3, T4>(value);
		public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4> variant) => variant.Get<T4>();

		public override bool Equals(object obj)
		{
			if (!(obj is VariantValue<T0, T1, T2, T3, T4> other))
				return false;

			return Equals(other);
		}

		/// <summary>
		/// Example: a null value in slot 4 hashes to 0 + hash of typeof(T4) + 1588.
		/// </summary>
		public override int GetHashCode()
		{
			return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
		}

		/// <summary>
		/// Requires the same Index, then either the same box or Value.Equals returning true.
		/// </summary>
		public bool Equals(VariantValue<T0, T1, T2, T3, T4> other) {
			return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
		}

		public static bool operator ==(VariantValue<T0, T1, T2, T3, T4> lhs, VariantValue<T0, T1, T2, T3, T4> rhs) {
			return lhs.Equals(rhs);
		}
		public static bool operator !=(VariantValue<T0, T1, T2, T3, T4> lhs, VariantValue<T0, T1, T2, T3, T4> rhs) {
			return !lhs.Equals(rhs);
		}
	}

	/// <summary>
	/// Has the same design with six slots, 0..5, adding T5. The range checks use 5 as their bound.
	/// </summary>
	public struct VariantValue<T0, T1, T2, T3, T4, T5> : IEquatable<VariantValue<T0, T1, T2, T3, T4, T5>>
	{
		private object Value { get; set; }
		private byte Index { get; set; }

		/// <summary>
		/// Returns null for any index above 5.
		/// </summary>
		private static Type TypeOfIdx(byte index)
		{
			switch (index)
			{
				case 0: { return typeof(T0); }
				case 1: { return typeof(T1); }
				case 2: { return typeof(T2); }
				case 3: { return typeof(T3); }
				case 4: { return typeof(T4); }
				case 5: { return typeof(T5); }
			}

			return null;
		}

		private Type CurrentType => TypeOfIdx(Index);

		/// <summary>
		/// Exact type comparison against the active slot's declared parameter.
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
		/// A default instance yields default(T0) through the null check.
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

		/// <summary>
		/// Returns false with default(T5) unless slot 5 is active.
		/// </summary>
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
		/// Throws InvalidOperationException unless T is exactly the active parameter type.
		/// </summary>
		public T Get<T>()
		{
			if (!Is<T>())
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value == null ? default(T) : (T) Value;
		}

		/// <summary>
		/// Index 6 or more throws; a valid inactive index returns false with null.
		/// </summary>
		public bool TryGet(byte index, out object value)
		{
			if (index > 5)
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

		public object Get(byte index)
		{
			if (index > 5)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (index != Index)
				throw new InvalidOperationException("The variant does currently not store the requested type.");

			return Value;
		}

		public object Get()
		{
			return Value;
		}

		/// <summary>
		/// Dispatches to exactly one of the six delegates by Index; the default branch is
		/// unreachable through this struct's own members.
		/// </summary>
		public void Accept(Action<T0> t0Visit, Action<T1> t1Visit, Action<T2> t2Visit, Action<T3> t3Visit,
			Action<T4> t4Visit, Action<T5> t5Visit)
		{
			switch (Index)
			{
				case 0: { t0Visit(Value == null ? default(T0) : (T0) Value);break; }
				case 1: { t1Visit((T1) Value);break; }
				case 2: { t2Visit((T2) Value);break; }
				case 3: { t3Visit((T3) Value);break; }
				case 4: { t4Visit((T4) Value);break; }
				case 5: { t5Visit((T5) Value);break; }
				default: throw new Exception("Variant was corrupted, since the current index is out of range, which should not be possible.");
			}
		}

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

		/// <summary>
		/// Validates the slot first, then the value's runtime type, so a rejected call keeps the
		/// earlier contents.
		/// </summary>
		public void Set(object value, byte index)
		{
			var type = TypeOfIdx(index);
			if (type == null)
				throw new IndexOutOfRangeException(
					"The specified index does not correspond to any of the types, it is out of range.");

			if (!type.IsAssignableFrom(value.GetType()))
				throw new ArgumentOutOfRangeException(nameof(value),
					"The provided value cannot be assigned to the provided index.");

			Index = index;
			Value = value;
		}

		private VariantValue(object value, byte index)
		{
			Value = value;
			Index = index;
		}

		public VariantValue(T0 value) : this(value, 0) { }

		public static VariantValue<T0, T1, T2, T3, T4, T5> Make0(T0 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 0);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T0 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T0(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T0>();

		public VariantValue(T1 value) : this(value, 1) { }

		public static VariantValue<T0, T1, T2, T3, T4, T5> Make1(T1 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 1);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T1 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T1(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T1>();

		public VariantValue(T2 value) : this(value, 2) { }

		public static VariantValue<T0, T1, T2, T3, T4, T5> Make2(T2 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 2);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T2 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T2(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T2>();

		public VariantValue(T3 value) : this(value, 3) { }

		public static VariantValue<T0, T1, T2, T3, T4, T5> Make3(T3 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 3);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T3 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T3(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T3>();

		public VariantValue(T4 value) : this(value, 4) { }

		public static VariantValue<T0, T1, T2, T3, T4, T5> Make4(T4 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 4);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T4 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T4(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T4>();

		public VariantValue(T5 value) : this(value, 5) { }

		/// <summary>
		/// Selects slot 5 explicitly, which avoids overload ambiguity when T5 repeats another
		/// parameter.
		/// </summary>
		public static VariantValue<T0, T1, T2, T3, T4, T5> Make5(T5 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value, 5);

		public static implicit operator VariantValue<T0, T1, T2, T3, T4, T5>(T5 value) => new VariantValue<T0, T1, T2, T3, T4, T5>(value);
		public static explicit operator T5(VariantValue<T0, T1, T2, T3, T4, T5> variant) => variant.Get<T5>();

		public override bool Equals(object obj)
		{
			if (!(obj is VariantValue<T0, T1, T2, T3, T4, T5> other))
				return false;

			return Equals(other);
		}

		public override int GetHashCode()
		{
			// Example: a null value in slot 5 hashes to 0 + hash of typeof(T5) + 1985.
			return (Value?.GetHashCode() ?? 0) + CurrentType.GetHashCode() + Index * 397;
		}

		/// <summary>
		/// Matches on Index first, so equal contents stored in different slots, possible when
		/// parameters share a type, are unequal.
		/// </summary>
		public bool Equals(VariantValue<T0, T1, T2, T3, T4, T5> other) {
			return Index == other.Index && (Value == other.Value || (Value != null && Value.Equals(other.Value)));
		}

		public static bool operator ==(VariantValue<T0, T1, T2, T3, T4, T5> lhs, VariantValue<T0, T1, T2, T3, T4, T5> rhs) {
			return lhs.Equals(rhs);
		}
		public static bool operator !=(VariantValue<T0, T1, T2, T3, T4, T5> lhs, VariantValue<T0, T1, T2, T3, T4, T5> rhs) {
			return !lhs.Equals(rhs);
		}
	}
}
