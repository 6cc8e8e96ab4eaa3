/*
 * Holds one return record: a position with quantity, product number, supplier data, timestamps and
 * a credited flag, plus a nested archive node for the supplier. Identity rests on Id alone:
 * EqualsKey, GetHashCode, CompareKey and KeyEqComparer all agree on it. EqualsFull compares every
 * property, with RekoLieferant compared through its own EqualsFull. GetChangedProperties runs the
 * same property-by-property comparison against an older snapshot and emits one ChangedPropertyPoco
 * per difference. The two copy methods transfer every property, differing only in whether
 * RekoLieferant is shared or cloned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
	[DataContract]
	public class RetourePoco : BasePoco
	{
		/// <summary>
		/// Id is the single key member; every key-based comparison in this class reads nothing
		/// else.
		/// </summary>
		[DataMember, System.ComponentModel.DataAnnotations.Key]
		public virtual int Id {get;set;}
		[DataMember]
		public virtual string Vorgangsnummer {get;set;}
		[DataMember]
		public virtual string ExterneNummer {get;set;}
		[DataMember]
		public virtual int Positionsnummer {get;set;}
		[DataMember]
		public virtual DateTime DatumErstellt {get;set;}
		[DataMember]
		public virtual DateTime WawiBearbeitetAm {get;set;}
		[DataMember]
		public virtual string LieferantenName {get;set;}
		[DataMember]
		public virtual string IDF {get;set;}
		[DataMember]
		public virtual string GHKennung {get;set;}
		/// <summary>
		/// RekoLieferant is the only reference-type member that is not a string, so it alone is
		/// compared by value through EqualsFull and cloned in CopyDeepIntoInternal.
		/// </summary>
		[DataMember]
		public virtual ArchiveNodePoco RekoLieferant {get;set;}
		[DataMember]
		public virtual decimal Menge {get;set;}
		[DataMember]
		public virtual int PZN {get;set;}
		[DataMember]
		public virtual string Bezeichnung {get;set;}
		[DataMember]
		public virtual bool IstGutgeschrieben {get;set;}

		/// <summary>
		/// The exact runtime types must match, so a subclass instance with the same Id is not
		/// key-equal to a RetourePoco; null yields false.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (object.ReferenceEquals(this, obj)) return true;
			if(obj == null || (this.GetType() != obj.GetType())) return false;
			return ((RetourePoco)obj).Id == this.Id;
		}

		/// <summary>
		/// Both ints convert implicitly to int?, so this is a plain numeric ordering: Id 3 vs 7
		/// gives a negative result, equal Ids give 0.
		/// </summary>
		public static int CompareKey(RetourePoco x, RetourePoco y)
		{
			int comp = 0;
			comp = Nullable.Compare<int>(x.Id,y.Id);
			return comp ;
		}

		/// <summary>
		/// Shared stateless comparer for dictionaries or sets that should treat records with the
		/// same Id as one entry.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
		public class KeyEqualityComparer : IEqualityComparer<RetourePoco>
		{
			public bool Equals(RetourePoco obj1, RetourePoco obj2)
			{
				if (object.ReferenceEquals(obj1, obj2)) return true;
				if(obj1 == null || obj2 == null) return false;
				else return obj1.EqualsKey(obj2);
			}
			/// <summary>
			/// Defers to the overridden GetHashCode, which hashes only Id, so hashes agree with
			/// EqualsKey.
			/// </summary>
			public int GetHashCode(RetourePoco obj)
			{
				return obj.GetHashCode();
			}
		}


		/// <summary>
		/// Hashing Id alone keeps this consistent with EqualsKey; objects that differ in other
		/// fields but share an Id land in the same bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		/// <summary>
		/// Returns differences from oldObj to this instance; an empty list means every compared
		/// property matches.
		/// </summary>
		public override System.Collections.Generic.List<JALRINIX.Common.Model.Poco.ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			RetourePoco objOld;
			// A null oldObj is allowed, but an object of any other type is rejected before
			// anything is compared.
			if (oldObj != null && oldObj is RetourePoco == false) throw new ArgumentException("Das Argument muss vom Typ RetourePoco sein.", "oldObj");
			objOld = oldObj as RetourePoco;
			List<ChangedPropertyPoco> changes=new System.Collections.Generic.List<ChangedPropertyPoco>();

			// With no old snapshot, the comparison runs against defaults (0, null,
			// DateTime.MinValue, false). For example, a record with Id 5 and Menge 2 reports Id
			// 0→5 and Menge 0→2, while an unset IstGutgeschrieben (false) is not reported.
			if (objOld == null) objOld = new RetourePoco();

			// Every entry's Key is the current object's Id as text, even when the change is to Id
			// itself.
			if (objOld.Id != Id) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "Id",
				NewValue = Id,
				OldValue = objOld.Id,
				Key = Id.ToString()
			});
			// String != compares contents, so two distinct string instances with equal text
			// produce no change; null versus "" does.
			if (objOld.Vorgangsnummer != Vorgangsnummer) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "Vorgangsnummer",
				NewValue = Vorgangsnummer,
				OldValue = objOld.Vorgangsnummer,
				Key = Id.ToString()
			});
			if (objOld.ExterneNummer != ExterneNummer) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "ExterneNummer",
				NewValue = ExterneNummer,
				OldValue = objOld.ExterneNummer,
				Key = Id.ToString()
			});
			if (objOld.Positionsnummer != Positionsnummer) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "Positionsnummer",
				NewValue = Positionsnummer,
				OldValue = objOld.Positionsnummer,
				Key = Id.ToString()
			});
			if (objOld.DatumErstellt != DatumErstellt) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "DatumErstellt",
				NewValue = DatumErstellt,
				OldValue = objOld.DatumErstellt,
				Key = Id.ToString()
			});
			if (objOld.WawiBearbeitetAm != WawiBearbeitetAm) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "WawiBearbeitetAm",
				NewValue = WawiBearbeitetAm,
				OldValue = objOld.WawiBearbeitetAm,
				Key = Id.ToString()
			});
			if (objOld.LieferantenName != LieferantenName) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "LieferantenName",
				NewValue = LieferantenName,
				OldValue = objOld.LieferantenName,
				Key = Id.ToString()
			});
			if (objOld.IDF != IDF) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "IDF",
				NewValue = IDF,
				OldValue = objOld.IDF,
				Key = Id.ToString()
			});
			if (objOld.GHKennung != GHKennung) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "GHKennung",
				NewValue = GHKennung,
				OldValue = objOld.GHKennung,
				Key = Id.ToString()
			});
			// If the old value is non-null, its EqualsFull decides. If it is null, the ?? falls
			// back to reference equality, which is true only when the new value is null too. So
			// old null and new non-null is recorded as a change.
			if (!(objOld.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? objOld.RekoLieferant == this.RekoLieferant)) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "RekoLieferant",
				NewValue = RekoLieferant,
				OldValue = objOld.RekoLieferant,
				Key = Id.ToString()
			});
			if (objOld.Menge != Menge) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "Menge",
				NewValue = Menge,
				OldValue = objOld.Menge,
				Key = Id.ToString()
			});
			if (objOld.PZN != PZN) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "PZN",
				NewValue = PZN,
				OldValue = objOld.PZN,
				Key = Id.ToString()
			});
			if (objOld.Bezeichnung != Bezeichnung) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "Bezeichnung",
				NewValue = Bezeichnung,
				OldValue = objOld.Bezeichnung,
				Key = Id.ToString()
			});
			if (objOld.IstGutgeschrieben != IstGutgeschrieben) changes.Add(new ChangedPropertyPoco()
			{
				Class = "RetourePoco",
				Property = "IstGutgeschrieben",
				NewValue = IstGutgeschrieben,
				OldValue = objOld.IstGutgeschrieben,
				Key = Id.ToString()
			});


			return changes;
		}

		/// <summary>
		/// Value equality over all properties. The as-cast accepts subclasses, unlike EqualsKey's
		/// exact type check. The first mismatch returns false.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			var objNew = obj as RetourePoco;
			if (objNew == null) return false;
			if (objNew.Id != this.Id) return false;
			if (objNew.Vorgangsnummer != this.Vorgangsnummer) return false;
			if (objNew.ExterneNummer != this.ExterneNummer) return false;
			if (objNew.Positionsnummer != this.Positionsnummer) return false;
			if (objNew.DatumErstellt != this.DatumErstellt) return false;
			if (objNew.WawiBearbeitetAm != this.WawiBearbeitetAm) return false;
			if (objNew.LieferantenName != this.LieferantenName) return false;
			if (objNew.IDF != this.IDF) return false;
			if (objNew.GHKennung != this.GHKennung) return false;
			// Same null handling as in GetChangedProperties, with the roles reversed: the incoming
			// object's RekoLieferant drives the nested EqualsFull.
			if (!(objNew.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? objNew.RekoLieferant == this.RekoLieferant)) return false;
			if (objNew.Menge != this.Menge) return false;
			if (objNew.PZN != this.PZN) return false;
			if (objNew.Bezeichnung != this.Bezeichnung) return false;
			if (objNew.IstGutgeschrieben != this.IstGutgeschrieben) return false;
			return true;
		}

		/// <summary>
		/// Always creates a plain RetourePoco with default values.
		/// </summary>
		public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
		{
			return new RetourePoco();
		}

		/// <summary>
		/// Shallow copy: after this, source and destination share the same RekoLieferant instance,
		/// so changes to that node show through both.
		/// </summary>
		public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			RetourePoco dest = destination as RetourePoco;
			if (dest == null) throw new System.ArgumentException(string.Format("Argument is not of required type RetourePoco but of type {0}.",destination.GetType()),"destination");
			// Base members are copied first; the type's own properties then overwrite on dest.
			base.CopyIntoInternal(dest);
			dest.Id = this.Id;
			dest.Vorgangsnummer = this.Vorgangsnummer;
			dest.ExterneNummer = this.ExterneNummer;
			dest.Positionsnummer = this.Positionsnummer;
			dest.DatumErstellt = this.DatumErstellt;
			dest.WawiBearbeitetAm = this.WawiBearbeitetAm;
			dest.LieferantenName = this.LieferantenName;
			dest.IDF = this.IDF;
			dest.GHKennung = this.GHKennung;
			dest.RekoLieferant = this.RekoLieferant;
			dest.Menge = this.Menge;
			dest.PZN = this.PZN;
			dest.Bezeichnung = this.Bezeichnung;
			dest.IstGutgeschrieben = this.IstGutgeschrieben;
		}

		/// <summary>
		/// Like CopyIntoInternal, except the nested node is cloned; the other members are value
		/// types or immutable strings, so assigning them is enough.
		/// </summary>
		public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			RetourePoco dest = destination as RetourePoco;
			if (dest == null) throw new System.ArgumentException(string.Format("Argument is not of required type RetourePoco but of type {0}.",destination.GetType()),"destination");
			base.CopyDeepIntoInternal(dest);
			dest.Id = this.Id;
			dest.Vorgangsnummer = this.Vorgangsnummer;
			dest.ExterneNummer = this.ExterneNummer;
			dest.Positionsnummer = this.Positionsnummer;
			dest.DatumErstellt = this.DatumErstellt;
			dest.WawiBearbeitetAm = this.WawiBearbeitetAm;
			dest.LieferantenName = this.LieferantenName;
			dest.IDF = this.IDF;
			dest.GHKennung = this.GHKennung;
			// A null RekoLieferant stays null rather than being passed to CopyDeep.
			dest.RekoLieferant = (this.RekoLieferant != null) ? QUAVABEX.DataModel.CopyableTrait.CopyDeep<ArchiveNodePoco>(this.RekoLieferant) : null;
			dest.Menge = this.Menge;
			dest.PZN = this.PZN;
			dest.Bezeichnung = this.Bezeichnung;
			dest.IstGutgeschrieben = this.IstGutgeschrieben;
		}

	}
}
