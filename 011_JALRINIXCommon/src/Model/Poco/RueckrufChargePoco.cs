/*
 * Holds one batch line of a recall, linked to its recall header through Kopf, with expiry date,
 * optional last-receipt and last-movement dates, optional stock level and an optional query
 * timestamp. Identity is Id alone, shared by EqualsKey, GetHashCode, CompareKey and KeyEqComparer.
 * EqualsFull and GetChangedProperties compare every property, delegating Kopf to RueckrufPoco's
 * own EqualsFull. The copy methods differ only in whether Kopf is shared or cloned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
	[DataContract]
	public class RueckrufChargePoco : BasePoco
	{
		[DataMember, System.ComponentModel.DataAnnotations.Key]
		public virtual int Id {get;set;}
		/// <summary>
		/// Kopf is the nested header object; it alone gets EqualsFull comparison and deep cloning.
		/// </summary>
		[DataMember]
		public virtual RueckrufPoco Kopf {get;set;}
		[DataMember]
		public virtual string Bezeichnung {get;set;}
		[DataMember]
		public virtual string Grund {get;set;}
		[DataMember]
		public virtual DateTime Verfalldatum {get;set;}
		/// <summary>
		/// The nullable dates, Lagerstand and WaWiQueryTime can be absent, unlike Verfalldatum,
		/// whose default is DateTime.MinValue.
		/// </summary>
		[DataMember]
		public virtual DateTime? LetzterBezug {get;set;}
		[DataMember]
		public virtual DateTime? LetzteBewegung {get;set;}
		[DataMember]
		public virtual int? Lagerstand {get;set;}
		[DataMember]
		public virtual DateTime? WaWiQueryTime {get;set;}

		/// <summary>
		/// Requires identical runtime types and equal Id; null gives false.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (object.ReferenceEquals(this, obj)) return true;
			if(obj == null || (this.GetType() != obj.GetType())) return false;
			return ((RueckrufChargePoco)obj).Id == this.Id;
		}

		/// <summary>
		/// Compares Ids numerically via the int? overload; both values are always present.
		/// </summary>
		public static int CompareKey(RueckrufChargePoco x, RueckrufChargePoco y)
		{
			int comp = 0;
			comp = Nullable.Compare<int>(x.Id,y.Id);
			return comp ;
		}

		/// <summary>
		/// Stateless comparer treating batch lines with the same Id as equal, consistent with the
		/// Id-only hash.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
		public class KeyEqualityComparer : IEqualityComparer<RueckrufChargePoco>
		{
			public bool Equals(RueckrufChargePoco obj1, RueckrufChargePoco obj2)
			{
				if (object.ReferenceEquals(obj1, obj2)) return true;
				if(obj1 == null || obj2 == null) return false;
				else return obj1.EqualsKey(obj2);
			}
			public int GetHashCode(RueckrufChargePoco obj)
			{
				return obj.GetHashCode();
			}
		}


		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		/// <summary>
		/// Lists per-property differences from oldObj to this instance, keyed by this Id; a
		/// wrong-typed oldObj throws.
		/// </summary>
		public override System.Collections.Generic.List<JALRINIX.Common.Model.Poco.ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			RueckrufChargePoco objOld;
			if (oldObj != null && oldObj is RueckrufChargePoco == false) throw new ArgumentException("Das Argument muss vom Typ RueckrufChargePoco sein.", "oldObj");
			objOld = oldObj as RueckrufChargePoco;
			List<ChangedPropertyPoco> changes=new System.Collections.Generic.List<ChangedPropertyPoco>();

			// A missing old snapshot becomes a default instance, so every non-default property
			// (for example a set Kopf or any non-null Lagerstand) appears as a change.
			if (objOld == null) objOld = new RueckrufChargePoco();

			if (objOld.Id != Id) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Id",
				NewValue = Id,
				OldValue = objOld.Id,
				Key = Id.ToString()
			});
			// A non-null old Kopf decides through its EqualsFull. A null old Kopf counts as
			// unchanged only if the new Kopf is also null.
			if (!(objOld.Kopf?.EqualsFull(this.Kopf) ?? objOld.Kopf == this.Kopf)) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Kopf",
				NewValue = Kopf,
				OldValue = objOld.Kopf,
				Key = Id.ToString()
			});
			if (objOld.Bezeichnung != Bezeichnung) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Bezeichnung",
				NewValue = Bezeichnung,
				OldValue = objOld.Bezeichnung,
				Key = Id.ToString()
			});
			if (objOld.Grund != Grund) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Grund",
				NewValue = Grund,
				OldValue = objOld.Grund,
				Key = Id.ToString()
			});
			if (objOld.Verfalldatum != Verfalldatum) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Verfalldatum",
				NewValue = Verfalldatum,
				OldValue = objOld.Verfalldatum,
				Key = Id.ToString()
			});
			// Lifted != on nullable types: null vs null is equal, null vs a value differs.
			if (objOld.LetzterBezug != LetzterBezug) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "LetzterBezug",
				NewValue = LetzterBezug,
				OldValue = objOld.LetzterBezug,
				Key = Id.ToString()
			});
			if (objOld.LetzteBewegung != LetzteBewegung) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "LetzteBewegung",
				NewValue = LetzteBewegung,
				OldValue = objOld.LetzteBewegung,
				Key = Id.ToString()
			});
			// Lagerstand null vs 0 is a change, since absence and zero stock are distinct.
			if (objOld.Lagerstand != Lagerstand) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "Lagerstand",
				NewValue = Lagerstand,
				OldValue = objOld.Lagerstand,
				Key = Id.ToString()
			});
			if (objOld.WaWiQueryTime != WaWiQueryTime) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RueckrufChargePoco",
				Property = "WaWiQueryTime",
				NewValue = WaWiQueryTime,
				OldValue = objOld.WaWiQueryTime,
				Key = Id.ToString()
			});


			return changes;
		}

		/// <summary>
		/// The first differing property returns false; a subclass argument passes the as-cast.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			var objNew = obj as RueckrufChargePoco;
			if (objNew == null) return false;
			if (objNew.Id != this.Id) return false;
			// The incoming object's Kopf drives the nested comparison; both null counts as equal.
			if (!(objNew.Kopf?.EqualsFull(this.Kopf) ?? objNew.Kopf == this.Kopf)) return false;
			if (objNew.Bezeichnung != this.Bezeichnung) return false;
			if (objNew.Grund != this.Grund) return false;
			if (objNew.Verfalldatum != this.Verfalldatum) return false;
			if (objNew.LetzterBezug != this.LetzterBezug) return false;
			if (objNew.LetzteBewegung != this.LetzteBewegung) return false;
			if (objNew.Lagerstand != this.Lagerstand) return false;
			if (objNew.WaWiQueryTime != this.WaWiQueryTime) return false;
			return true;
		}

		/// <summary>
		/// Returns a new default RueckrufChargePoco.
		/// </summary>
		public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
		{
			return new RueckrufChargePoco();
		}

		/// <summary>
		/// Throws if destination is not a RueckrufChargePoco; base members are copied before the
		/// type's own.
		/// </summary>
		public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			RueckrufChargePoco dest = destination as RueckrufChargePoco;
			if (dest == null) throw new System.ArgumentException(string.Format("Argument is not of required type RueckrufChargePoco but of type {0}.",destination.GetType()),"destination");
			base.CopyIntoInternal(dest);
			dest.Id = this.Id;
			// Shallow: destination and source then share one Kopf instance.
			dest.Kopf = this.Kopf;
			dest.Bezeichnung = this.Bezeichnung;
			dest.Grund = this.Grund;
			dest.Verfalldatum = this.Verfalldatum;
			dest.LetzterBezug = this.LetzterBezug;
			dest.LetzteBewegung = this.LetzteBewegung;
			dest.Lagerstand = this.Lagerstand;
			dest.WaWiQueryTime = this.WaWiQueryTime;
		}

		/// <summary>
		/// Same as CopyIntoInternal except Kopf, which is cloned; nullable value types and strings
		/// copy safely by assignment.
		/// </summary>
		public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			RueckrufChargePoco dest = destination as RueckrufChargePoco;
			if (dest == null) throw new System.ArgumentException(string.Format("Argument is not of required type RueckrufChargePoco but of type {0}.",destination.GetType()),"destination");
			base.CopyDeepIntoInternal(dest);
			dest.Id = this.Id;
			// Null Kopf is kept null rather than passed to CopyDeep.
			dest.Kopf = (this.Kopf != null) ? QUAVABEX.DataModel.CopyableTrait.CopyDeep<RueckrufPoco>(this.Kopf) : null;
			dest.Bezeichnung = this.Bezeichnung;
			dest.Grund = this.Grund;
			dest.Verfalldatum = this.Verfalldatum;
			dest.LetzterBezug = this.LetzterBezug;
			dest.LetzteBewegung = this.LetzteBewegung;
			dest.Lagerstand = this.Lagerstand;
			dest.WaWiQueryTime = this.WaWiQueryTime;
		}

	}
}
