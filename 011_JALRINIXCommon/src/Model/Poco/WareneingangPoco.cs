/*
 * Wareneingang header record for data-contract serialization that fills in BasePoco's protocol of
 * key equality, full equality, change listing and copying. Identity rests on Id alone. EqualsFull
 * and GetChangedProperties walk every stored field in declaration order and hand RekoLieferant and
 * each entry of Positionen to those objects' own EqualsFull. Copying comes in a shallow form that
 * shares referenced objects and a deep form that clones them through CopyDeep, and
 * CreateInstanceInternal supplies the concrete target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	/// <summary>
	/// POCO für ein Wareneingang-Kopf
	/// </summary>
	[DataContract]
	public class WareneingangPoco : BasePoco
	{
		/// <summary>
		/// Primary key and the only value read by EqualsKey, CompareKey, GetHashCode and
		/// KeyEqualityComparer.
		/// </summary>
		[DataMember]
		[Key]
		public virtual int Id { get; set; }

		[DataMember]
		public virtual decimal Menge { get; set; }

		[DataMember]
		public virtual decimal Wert { get; set; }

		[DataMember]
		public virtual string Vorgangsnummer { get; set; }

		[DataMember]
		public virtual DateTime DatumErstellt { get; set; }

		[DataMember]
		public virtual DateTime WawiBearbeitetAm { get; set; }

		[DataMember]
		public virtual string LieferantenName { get; set; }

		[DataMember]
		public virtual string IDF { get; set; }

		[DataMember]
		public virtual string GHKennung { get; set; }

		/// <summary>
		/// Judged by its own EqualsFull in equality and change checks. A shallow copy shares this
		/// object.
		/// </summary>
		[DataMember]
		public virtual ArchiveNodePoco RekoLieferant { get; set; }

		[DataMember]
		public virtual bool IstDirektbestellung { get; set; }

		/// <summary>
		/// Compared entry by entry at matching indexes, so list order counts.
		/// </summary>
		[DataMember]
		public virtual List<WareneingangPositionPoco> Positionen { get; set; }

		[DataMember]
		public virtual string Auftragsnummer { get; set; }

		/// <summary>
		/// True for the same reference, or for an obj of exactly this runtime type with the same
		/// Id. A subclass instance with an equal Id is not key-equal, and no other field matters.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (this == obj)
				return true;

			if (obj == null || GetType() != obj.GetType())
				return false;

			var entity = obj as WareneingangPoco;

			return entity.Id == Id;
		}

		/// <summary>
		/// Orders by Id ascending; a null x or y throws NullReferenceException when its Id is read.
		/// </summary>
		public static int CompareKey(WareneingangPoco x, WareneingangPoco y)
		{
			int res = 0;

			res = Comparer<int?>.Default.Compare(x.Id, y.Id);

			return res;
		}

		/// <summary>
		/// Equality for hash collections: the same reference, including two nulls, is equal, and
		/// exactly one null is unequal; otherwise EqualsKey decides.
		/// </summary>
		public class KeyEqualityComparer : IEqualityComparer<WareneingangPoco>
		{
			public bool Equals(WareneingangPoco obj1, WareneingangPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2))
					return true;

				if (obj1 == null || obj2 == null)
					return false;

				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(WareneingangPoco obj)
			{
				// Uses the Id-based override below, so key-equal items hash alike; a null argument
				// throws.
				return obj.GetHashCode();
			}
		}

		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		/// <summary>
		/// Hash from Id only, matching EqualsKey. Changing Id while the object is a key in a
		/// HashSet or Dictionary makes it unfindable there.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Builds one ChangedPropertyPoco per differing field, holding the class and property name,
		/// the new value from this instance, the old value from oldObj, and this Id as key.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			var obj = oldObj as WareneingangPoco;

			// Only a non-null object of another type is rejected; null passes on.
			if (obj == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ WareneingangPoco sein.", nameof(oldObj));

			var changedProperties = new List<ChangedPropertyPoco>();

			// A null oldObj is compared against a fresh instance. For example, Id 5 against 0
			// reports Id, while a Vorgangsnummer that is null on both sides reports nothing.
			if (obj == null)
				obj = new WareneingangPoco();

			if (obj.Id != Id)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Id", NewValue = Id, OldValue = obj.Id, Key = Id.ToString() });
			}
			if (obj.Menge != Menge)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Menge", NewValue = Menge, OldValue = obj.Menge, Key = Id.ToString() });
			}
			if (obj.Wert != Wert)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Wert", NewValue = Wert, OldValue = obj.Wert, Key = Id.ToString() });
			}
			if (obj.Vorgangsnummer != Vorgangsnummer)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Vorgangsnummer", NewValue = Vorgangsnummer, OldValue = obj.Vorgangsnummer, Key = Id.ToString() });
			}
			if (obj.DatumErstellt != DatumErstellt)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "DatumErstellt", NewValue = DatumErstellt, OldValue = obj.DatumErstellt, Key = Id.ToString() });
			}
			if (obj.WawiBearbeitetAm != WawiBearbeitetAm)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "WawiBearbeitetAm", NewValue = WawiBearbeitetAm, OldValue = obj.WawiBearbeitetAm, Key = Id.ToString() });
			}
			if (obj.LieferantenName != LieferantenName)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "LieferantenName", NewValue = LieferantenName, OldValue = obj.LieferantenName, Key = Id.ToString() });
			}
			if (obj.IDF != IDF)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "IDF", NewValue = IDF, OldValue = obj.IDF, Key = Id.ToString() });
			}
			if (obj.GHKennung != GHKennung)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "GHKennung", NewValue = GHKennung, OldValue = obj.GHKennung, Key = Id.ToString() });
			}
			// When the old RekoLieferant is set, its EqualsFull decides. When it is null, a change
			// is reported only if the new one is non-null.
			if (!(obj.RekoLieferant?.EqualsFull(RekoLieferant) ?? (obj.RekoLieferant == RekoLieferant)))
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "RekoLieferant", NewValue = RekoLieferant, OldValue = obj.RekoLieferant, Key = Id.ToString() });
			}
			if (obj.IstDirektbestellung != IstDirektbestellung)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "IstDirektbestellung", NewValue = IstDirektbestellung, OldValue = obj.IstDirektbestellung, Key = Id.ToString() });
			}
			// Counts are compared first, with null counting as 0, so a null old list against an
			// empty new list is no change. A count difference reports Positionen once.
			if ((obj.Positionen?.Count ?? 0) != (Positionen?.Count ?? 0))
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Positionen", NewValue = Positionen, OldValue = obj.Positionen, Key = Id.ToString() });
			}
			else if (obj.Positionen != null && obj.Positionen.Where((w1, index) => !w1.EqualsFull(Positionen[index])).Any())
			{
				// Reached when counts match but an old position fails EqualsFull against the new
				// one at the same index; the same positions in another order also land here.
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Positionen", NewValue = Positionen, OldValue = obj.Positionen, Key = Id.ToString() });
			}
			if (obj.Auftragsnummer != Auftragsnummer)
			{
				changedProperties.Add(new ChangedPropertyPoco() { Class = "WareneingangPoco", Property = "Auftragsnummer", NewValue = Auftragsnummer, OldValue = obj.Auftragsnummer, Key = Id.ToString() });
			}
			return changedProperties;
		}

		/// <summary>
		/// Checks the same fields as GetChangedProperties and stops at the first difference. Null
		/// or an unrelated type gives false, while a subclass instance passes the cast, unlike in
		/// EqualsKey.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			WareneingangPoco item = obj as WareneingangPoco;

			if (item == null)
				return false;

			if (item.Id != Id)
				return false;

			if (item.Menge != Menge)
				return false;

			if (item.Wert != Wert)
				return false;

			if (item.Vorgangsnummer != Vorgangsnummer)
				return false;

			if (item.DatumErstellt != DatumErstellt)
				return false;

			if (item.WawiBearbeitetAm != WawiBearbeitetAm)
				return false;

			if (item.LieferantenName != LieferantenName)
				return false;

			if (item.IDF != IDF)
				return false;

			if (item.GHKennung != GHKennung)
				return false;

			if (!(item.RekoLieferant?.EqualsFull(RekoLieferant) ?? (item.RekoLieferant == RekoLieferant)))
				return false;

			if (item.IstDirektbestellung != IstDirektbestellung)
				return false;

			// Here a null list and an empty list differ, since null?.Count is null rather than 0,
			// unlike the count check in GetChangedProperties.
			if (item.Positionen?.Count != Positionen?.Count)
				return false;

			// With equal counts, positions are paired by index, so a reordered list is unequal.
			if (item.Positionen != null && item.Positionen.Where((w1, index) => !w1.EqualsFull(Positionen[index])).Any())
				return false;

			if (item.Auftragsnummer != Auftragsnummer)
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
			return new WareneingangPoco();
		}

		/// <summary>
		/// Je Klasse muss hier eine Methode implementiert werden, die alle Properties und Felder in die übergebene Zielinstanz kopiert.
		/// </summary>
		public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			WareneingangPoco target = destination as WareneingangPoco;

			if (target == null)
				throw new ArgumentException(string.Format("Argument is not of required type WareneingangPoco but of type {0}.", destination.GetType()), nameof(destination));

			// BasePoco's part of the copy runs before this class's fields are set.
			base.CopyIntoInternal(target);
			target.Id = Id;
			target.Menge = Menge;
			target.Wert = Wert;
			target.Vorgangsnummer = Vorgangsnummer;
			target.DatumErstellt = DatumErstellt;
			target.WawiBearbeitetAm = WawiBearbeitetAm;
			target.LieferantenName = LieferantenName;
			target.IDF = IDF;
			target.GHKennung = GHKennung;
			// Shallow: source and target share the same RekoLieferant object.
			target.RekoLieferant = RekoLieferant;
			target.IstDirektbestellung = IstDirektbestellung;
			// New list holding the same position objects. Adding or removing entries in one list
			// leaves the other alone, but editing a position shows in both.
			target.Positionen = Positionen?.ToList();
			target.Auftragsnummer = Auftragsnummer;
		}

		/// <summary>
		/// Je Klasse muss hier eine Methode implementiert werden, die alle Properties und Felder in die übergebene Zielinstanz kopiert.
		/// Hier sollten auch alle referenzierten Objekte in die entsprechenden Properties der destination instanziell geclont werden.
		/// </summary>
		public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			WareneingangPoco target = destination as WareneingangPoco;

			if (target == null)
				throw new ArgumentException(string.Format("Argument is not of required type WareneingangPoco but of type {0}.", destination.GetType()), nameof(destination));

			base.CopyDeepIntoInternal(target);
			target.Id = Id;
			target.Menge = Menge;
			target.Wert = Wert;
			target.Vorgangsnummer = Vorgangsnummer;
			target.DatumErstellt = DatumErstellt;
			target.WawiBearbeitetAm = WawiBearbeitetAm;
			target.LieferantenName = LieferantenName;
			target.IDF = IDF;
			target.GHKennung = GHKennung;
			// Null stays null; otherwise the target gets the CopyDeep result instead of the shared
			// object.
			target.RekoLieferant = RekoLieferant?.CopyDeep();
			target.IstDirektbestellung = IstDirektbestellung;
			// Each position is replaced by its own CopyDeep result in a new list, keeping order; a
			// null list stays null.
			target.Positionen = Positionen?.Select(n => n.CopyDeep()).ToList();
			target.Auftragsnummer = Auftragsnummer;
		}

		/// <summary>
		/// Doubled braces print literal braces, e.g. { Id: 7, Vorgangsnummer: "4711" }.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{{ Id: {0}, Vorgangsnummer: \"{1}\" }}",
				Id, Vorgangsnummer);
		}

		/// <summary>
		/// Only the Vorgangsnummer in parentheses; a null value yields (Vorgangsnummer ).
		/// </summary>
		public string DataToString()
		{
			return "(Vorgangsnummer " + Vorgangsnummer
				+ ")";
		}
	}
}
