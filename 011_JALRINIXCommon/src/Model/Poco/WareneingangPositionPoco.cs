/*
 * Wareneingang position record on the same BasePoco protocol as its header. Id alone drives key
 * equality, ordering and hashing, while EqualsFull and GetChangedProperties compare every field in
 * declaration order. Kopf links back to the owning WareneingangPoco and is judged by that header's
 * own EqualsFull, which itself compares the header's Positionen. Two equality comparers are
 * offered, and they differ only in how they treat null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	[DataContract]
	public class WareneingangPositionPoco : BasePoco
	{
		/// <summary>
		/// Owning header; a shallow copy keeps this reference.
		/// </summary>
		[DataMember]
		public virtual WareneingangPoco Kopf { get; set; }

		/// <summary>
		/// Primary key and the only value read by EqualsKey, CompareKey, GetHashCode and both
		/// comparers.
		/// </summary>
		[DataMember]
		[Key]
		public virtual int Id { get; set; }

		/// <summary>
		/// Not part of the key: two positions with the same Id but different PosNr are key-equal
		/// and hash alike.
		/// </summary>
		[DataMember]
		public virtual int PosNr { get; set; }

		[DataMember]
		public virtual decimal Menge { get; set; }
		
		[DataMember]
		public virtual decimal NaturalrabattMenge { get; set; }

		[DataMember]
		public virtual decimal Wert { get; set; }
		
		[DataMember]
		public virtual decimal WertAep { get; set; }
		
		[DataMember]
		public virtual decimal WertKonditioniert { get; set; }

		[DataMember]
		public virtual int PZN { get; set; }

		[DataMember]
		public virtual string Bezeichnung { get; set; }

		[DataMember]
		public virtual string Charge { get; set; }

		[DataMember]
		public virtual decimal NettoPreis { get; set; }
		
		[DataMember]
		public virtual MWStEnum MWSt { get; set; }
		
		[DataMember]
		public virtual string FreigabeBemerkung { get; set; }

		/// <summary>
		/// True for the same reference, or for an obj of exactly this runtime type with an equal
		/// Id. A subclass instance with an equal Id is not key-equal.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (this == obj)
				return true;

			if (obj == null || GetType() != obj.GetType())
				return false;

			var entity = obj as WareneingangPositionPoco;

			return entity.Id == Id;
		}

		/// <summary>
		/// Ascending by Id; a null x or y throws NullReferenceException when its Id is read.
		/// </summary>
		public static int CompareKey(WareneingangPositionPoco x, WareneingangPositionPoco y)
		{
			int res = 0;

			res = Comparer<int?>.Default.Compare(x.Id, y.Id);

			return res;
		}

		/// <summary>
		/// Equality for hash collections: the same reference, including two nulls, is equal, and
		/// exactly one null is unequal; otherwise EqualsKey decides.
		/// </summary>
		public class KeyEqualityComparer : IEqualityComparer<WareneingangPositionPoco>
		{
			public bool Equals(WareneingangPositionPoco obj1, WareneingangPositionPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2))
					return true;

				if (obj1 == null || obj2 == null)
					return false;

				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(WareneingangPositionPoco obj)
			{
				// A null argument throws here, unlike in NullKeyEqualityComparer.
				return obj.GetHashCode();
			}
		}

		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		/// <summary>
		/// Null-tolerant variant: hashing maps null to 0, but Equals returns false whenever obj1 is
		/// null, so Equals(null, null) is false and two nulls never match.
		/// </summary>
		public class NullKeyEqualityComparer : IEqualityComparer<WareneingangPositionPoco>
		{
			public bool Equals(WareneingangPositionPoco obj1, WareneingangPositionPoco obj2)
			{
				if (obj1 == null)
					return false;
				// A null or differently typed obj2 makes EqualsKey return false.
				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(WareneingangPositionPoco obj)
			{
				if (obj == null)
					return 0;

				return obj.GetHashCode();
			}
		}

		public static NullKeyEqualityComparer NullKeyEqComparer = new NullKeyEqualityComparer();

		/// <summary>
		/// Hash from Id only, matching EqualsKey. Changing Id while the object is a key in a hash
		/// collection makes it unfindable there.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Builds one ChangedPropertyPoco per differing field, with the new value from this
		/// instance, the old value from oldObj and this Id as key. A non-null oldObj of another
		/// type throws.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			var obj = oldObj as WareneingangPositionPoco;

			if (obj == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ WareneingangPositionPoco sein.", nameof(oldObj));

			var changedProperties = new List<ChangedPropertyPoco>();

			// A null oldObj compares against a fresh instance whose Kopf is null and whose numbers
			// are 0. For example, a position with PosNr 2 and a set Kopf reports Kopf and PosNr
			// among others.
			if (obj == null)
				obj = new WareneingangPositionPoco();

			// With an old Kopf set, the header's EqualsFull decides, covering its fields and its
			// Positionen. With none, a change is reported only if the new Kopf is non-null.
			if (!(obj.Kopf?.EqualsFull(Kopf) ?? (obj.Kopf == Kopf)))
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Kopf", NewValue = Kopf, OldValue = obj.Kopf, Key = Id.ToString() });
			}
			if (obj.Id != Id)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Id", NewValue = Id, OldValue = obj.Id, Key = Id.ToString() });
			}
			if (obj.PosNr != PosNr)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "PosNr", NewValue = PosNr, OldValue = obj.PosNr, Key = Id.ToString() });
			}
			if (obj.Menge != Menge)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Menge", NewValue = Menge, OldValue = obj.Menge, Key = Id.ToString() });
			}
			if (obj.NaturalrabattMenge != NaturalrabattMenge)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "NaturalrabattMenge", NewValue = NaturalrabattMenge, OldValue = obj.NaturalrabattMenge, Key = Id.ToString() });
			}
			if (obj.Wert != Wert)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Wert", NewValue = Wert, OldValue = obj.Wert, Key = Id.ToString() });
			}
			if (obj.WertAep != WertAep)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "WertAep", NewValue = WertAep, OldValue = obj.WertAep, Key = Id.ToString() });
			}
			if (obj.WertKonditioniert != WertKonditioniert)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "WertKonditioniert", NewValue = WertKonditioniert, OldValue = obj.WertKonditioniert, Key = Id.ToString() });
			}
			if (obj.PZN != PZN)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "PZN", NewValue = PZN, OldValue = obj.PZN, Key = Id.ToString() });
			}
			if (obj.Bezeichnung != Bezeichnung)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Bezeichnung", NewValue = Bezeichnung, OldValue = obj.Bezeichnung, Key = Id.ToString() });
			}
			if (obj.Charge != Charge)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "Charge", NewValue = Charge, OldValue = obj.Charge, Key = Id.ToString() });
			}
			if (obj.NettoPreis != NettoPreis)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "NettoPreis", NewValue = NettoPreis, OldValue = obj.NettoPreis, Key = Id.ToString() });
			}
			if (obj.MWSt != MWSt)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "MWSt", NewValue = MWSt, OldValue = obj.MWSt, Key = Id.ToString() });
			}
			if (obj.FreigabeBemerkung != FreigabeBemerkung)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPositionPoco", Property = "FreigabeBemerkung", NewValue = FreigabeBemerkung, OldValue = obj.FreigabeBemerkung, Key = Id.ToString() });
			}
			return changedProperties;
		}

		/// <summary>
		/// Same fields and order as GetChangedProperties, returning false at the first difference.
		/// Null or an unrelated type gives false, while a subclass instance passes the cast, unlike
		/// in EqualsKey.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			WareneingangPositionPoco item = obj as WareneingangPositionPoco;

			if (item == null)
				return false;

			// Same null rule as for Kopf in GetChangedProperties: two null headers count as equal.
			if (!(item.Kopf?.EqualsFull(Kopf) ?? (item.Kopf == Kopf)))
				return false;

			if (item.Id != Id)
				return false;

			if (item.PosNr != PosNr)
				return false;

			if (item.Menge != Menge)
				return false;

			if (item.NaturalrabattMenge != NaturalrabattMenge)
				return false;

			if (item.Wert != Wert)
				return false;

			if (item.WertAep != WertAep)
				return false;

			if (item.WertKonditioniert != WertKonditioniert)
				return false;

			if (item.PZN != PZN)
				return false;

			if (item.Bezeichnung != Bezeichnung)
				return false;

			if (item.Charge != Charge)
				return false;

			if (item.NettoPreis != NettoPreis)
				return false;

			if (item.MWSt != MWSt)
				return false;

			if (item.FreigabeBemerkung != FreigabeBemerkung)
				return false;

			return true;
		}
		/// <summary>
		/// Je Klasse muss hier eine Methode implementiert werden, die eine konkrete Instanz der Klasse liefert.
		/// Dies darf keinesfalls new T() sein, sondern muss dem jeweiligen Objekt mit new entsprechen.
		/// Das heißt, dass in der Klasse z.B. für eine Klasse Lagerort die Methode dann new Lagerort() oder
		/// den "entsprechenden" Konstruktor verwenden muss.
		/// </summary>
		public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
		{
			return new WareneingangPositionPoco();
		}

		/// <summary>
		/// Je Klasse muss hier eine Methode implementiert werden, die alle Properties und Felder in die übergebene Zielinstanz kopiert.
		/// </summary>
		public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			WareneingangPositionPoco target = destination as WareneingangPositionPoco;

			if (target == null)
				throw new ArgumentException(string.Format("Argument is not of required type WareneingangPositionPoco but of type {0}.", destination.GetType()), nameof(destination));

			// BasePoco's part of the copy runs before this class's fields are set.
			base.CopyIntoInternal(target);
			// Shallow: source and target point to the same header object.
			target.Kopf = Kopf;
			target.Id = Id;
			target.PosNr = PosNr;
			target.Menge = Menge;
			target.NaturalrabattMenge = NaturalrabattMenge;
			target.Wert = Wert;
			target.WertAep = WertAep;
			target.WertKonditioniert = WertKonditioniert;
			target.PZN = PZN;
			target.Bezeichnung = Bezeichnung;
			target.Charge = Charge;
			target.NettoPreis = NettoPreis;
			target.MWSt = MWSt;
			target.FreigabeBemerkung = FreigabeBemerkung;
		}

		/// <summary>
		/// Je Klasse muss hier eine Methode implementiert werden, die alle Properties und Felder in die übergebene Zielinstanz kopiert.
		/// Hier sollten auch alle referenzierten Objekte in die entsprechenden Properties der destination instanziell geclont werden.
		/// </summary>
		public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			WareneingangPositionPoco target = destination as WareneingangPositionPoco;

			if (target == null)
				throw new ArgumentException(string.Format("Argument is not of required type WareneingangPositionPoco but of type {0}.", destination.GetType()), nameof(destination));

			base.CopyDeepIntoInternal(target);
			// Null stays null; otherwise the target gets Kopf's CopyDeep result instead of the
			// shared header, while the plain values below are copied as in CopyIntoInternal.
			target.Kopf = Kopf?.CopyDeep();
			target.Id = Id;
			target.PosNr = PosNr;
			target.Menge = Menge;
			target.NaturalrabattMenge = NaturalrabattMenge;
			target.Wert = Wert;
			target.WertAep = WertAep;
			target.WertKonditioniert = WertKonditioniert;
			target.PZN = PZN;
			target.Bezeichnung = Bezeichnung;
			target.Charge = Charge;
			target.NettoPreis = NettoPreis;
			target.MWSt = MWSt;
			target.FreigabeBemerkung = FreigabeBemerkung;
		}
		/// <summary>
		/// Kopf?.Id is null without a header, and string.Format renders it as empty, e.g. {
		/// Kopf-Id: , Id: 3, PosNr: 1 }.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{{ Kopf-Id: {0}, Id: {1}, PosNr: {2} }}",
				Kopf?.Id,
				Id,
				PosNr);
		}

		/// <summary>
		/// Same three values as ToString in parenthesized form, e.g. (Kopf-Id 12 Id 3 PosNr 1).
		/// </summary>
		public string DataToString()
		{
			return string.Format("(Kopf-Id {0} Id {1} PosNr {2})",
				Kopf?.Id,
				Id,
				PosNr);
		}
	}
}
