/*
 * Holds one Gutschrift record, whose Typ marks it as Gutschrift or Lastschrift kind, as a
 * serializable data object with amounts, document number and date, links to an invoice head,
 * positions, an Alphaschein and cancellation partners, and matching flags. Two kinds of equality
 * sit side by side: EqualsKey, GetHashCode and KeyEqualityComparer look only at Id, while
 * EqualsFull and GetChangedProperties compare every data member and call EqualsFull on nested
 * objects. GetChangedProperties reports each differing member as a ChangedPropertyPoco keyed by
 * Id. SortComparerKopf orders records by day, then document number, then Id. The copy overrides
 * fill a destination either by sharing nested references or by deep-copying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using DocumentFormat.OpenXml.Drawing.Charts;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	/// <summary>
	/// Only members marked DataMember are serialized. The computed properties below
	/// (FreigegebenDurch, FreigegebenAm, BelegnummerInt and the type flags) are not sent, so a
	/// receiver derives them again from the transferred data.
	/// </summary>
	[DataContract]
	public class GutschriftPoco : BasePoco, ISammelRechnungPositionPoco, IRechnungPositionPoco, IRekoElement
	{
		/// <summary>
		/// Shared comparer for hash-based collections such as HashSet or Distinct. It treats two
		/// instances as the same when their Id matches, whatever their other values are.
		/// </summary>
		public static GutschriftPoco.KeyEqualityComparer KeyEqComparer = new GutschriftPoco.KeyEqualityComparer();

		/// <summary>
		/// Id is the key used by EqualsKey, GetHashCode, CompareKey and the final tie-break of
		/// SortComparer.
		/// </summary>
		[DataMember, Key]
		public virtual int Id { get; set; }
		[DataMember]
		public virtual GutschriftTyp Typ { get; set; }
		[DataMember]
		public virtual bool Fakturiert { get; set; }
		[DataMember]
		public virtual string Belegnummer { get; set; }
		[DataMember]
		public virtual DateTime Belegdatum { get; set; }
		[DataMember]
		public virtual VertriebswegPoco Vertriebsweg { get; set; }
		[DataMember]
		public virtual decimal Wert { get; set; }
		[DataMember]
		public virtual decimal? WertMWSt { get; set; }
		[DataMember]
		public virtual decimal? WertBrutto { get; set; }
		[DataMember]
		public virtual decimal? Matches_Wert { get; set; }
		[DataMember]
		public virtual int EigeneDokumente { get; set; }
		[DataMember]
		public virtual RechnungAuftragsartEnum Auftragsart { get; set; }
		[DataMember]
		public virtual RechnungPoco Kopf { get; set; }
		/// <summary>
		/// May be null. GetChangedProperties treats a null list and an empty list as unchanged,
		/// while EqualsFull treats them as different.
		/// </summary>
		[DataMember]
		public virtual List<AlphascheinPositionPoco> Positionen { get; set; }
		[DataMember]
		public virtual AlphascheinPoco Alphaschein { get; set; }

		[DataMember]
		public virtual bool Match_Freigegeben { get; set; }
		[DataMember]
		public virtual bool DidMatchRechnung { get; set; }
		[DataMember]
		public virtual bool EvidenzAngelegt { get; set; }
		/// <summary>
		/// Links to another GutschriftPoco. EqualsFull and the deep copy recurse into it, so a
		/// chain of linked records is compared and copied in full.
		/// </summary>
		[DataMember]
		public virtual GutschriftPoco GutschriftFreigabeAufgehoben { get; set; }
		[DataMember]
		public virtual bool IstDifferenzBuchungsdaten { get; set; }
		[DataMember]
		public virtual DateTime? StorniertAm { get; set; }
		[DataMember]
		public virtual bool IsStorno { get; set; }
		[DataMember]
		public virtual string StornoVonGutschriftBelegnummer { get; set; }
		[DataMember]
		public virtual GutschriftPoco StornoVonGutschrift { get; set; }
		[DataMember]
		public virtual bool ReceivedMatchesWertAlreadyUsed { get; set; }
		[DataMember]
		public virtual RechnungPoco AlreadyMatchedSammelrechnung { get; set; }
		[DataMember]
		public virtual ArchiveNodePoco RekoLieferant { get; set; }

		/// <summary>
		/// Both properties read through Alphaschein, so Alphaschein must be set before either is
		/// read; otherwise a NullReferenceException results.
		/// </summary>
		public UserPoco FreigegebenDurch { get => Alphaschein.FreigegebenDurch; }
		public DateTime? FreigegebenAm { get => Alphaschein.FreigegebenAm; }

		/// <summary>
		/// Whole-number parse of Belegnummer that returns -1 for anything else. For example, "0042"
		/// gives 42, while "A12", "12.5" and null all give -1, so a stored "-1" looks the same as a
		/// failed parse.
		/// </summary>
		public int BelegnummerInt { 
			get
			{
				int number;
				if (Int32.TryParse(Belegnummer, out number))
				{
					return number;
				}

				return -1;
			}  
		}
		public bool IsGutschriftTyp 
		{ 
			get 
			{ 
				// Exactly three Typ values count as Gutschrift kind. IsLastschriftTyp below is
				// true for every other enum value.
				return Typ == GutschriftTyp.GutschriftReceived || Typ == GutschriftTyp.GutschriftInvoicePosition || Typ == GutschriftTyp.GutschriftManual; 
			} 
		}
		public bool IsLastschriftTyp 
		{ 
			get 
			{
				return !IsGutschriftTyp; 
			} 
		}
		/// <summary>
		/// Always false for a GutschriftPoco, whatever its state.
		/// </summary>
		public bool IstManuelleEvidenzPosition { get => false; }

		/// <summary>
		/// A reference match returns true at once. Otherwise obj must have exactly the same runtime
		/// type, so a derived-class instance with the same Id is not equal. After that, only Id is
		/// compared.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if ((obj == null) || (GetType() != obj.GetType()))
			{
				return false;
			}
			GutschriftPoco other = obj as GutschriftPoco;

			return other.Id == Id;
		}

		/// <summary>
		/// Orders two records by Id alone and returns negative, zero or positive as for a plain int
		/// comparison. Both arguments must be non-null.
		/// </summary>
		public static int CompareKey(GutschriftPoco x, GutschriftPoco y)
		{
			var result = 0;

			result = Nullable.Compare<int>(x.Id, y.Id);

			return result;
		}

		/// <summary>
		/// Hash from Id only, matching EqualsKey. If Id changes while the object is in a hash set
		/// or used as a dictionary key, lookups no longer find it.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}
		/// <summary>
		/// Builds an audit list of differences between oldObj and this instance, with one entry per
		/// differing member. Each entry carries the class name, member name, new and old value, and
		/// this Id as Key. Members are checked in declaration order, so the order of the list is
		/// fixed.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			var oldGut = oldObj as GutschriftPoco;
			// A non-null argument of another type is rejected. A null argument is replaced by a
			// blank instance, so every member that differs from its default is reported; for
			// example, Id 5 against 0 yields an Id entry with OldValue 0.
			if (oldGut == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ GutschriftPoco sein.", "oldObj");

			var result = new List<ChangedPropertyPoco>();

			if (oldGut == null)
				oldGut = new GutschriftPoco();
			if (oldGut.Id != this.Id)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Id", NewValue = this.Id, OldValue = oldGut.Id, Key = this.Id.ToString() });
			if (oldGut.Typ != this.Typ)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Typ", NewValue = this.Typ, OldValue = oldGut.Typ, Key = this.Id.ToString() });
			if (oldGut.Fakturiert != this.Fakturiert)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Fakturiert", NewValue = this.Fakturiert, OldValue = oldGut.Fakturiert, Key = this.Id.ToString() });
			if (oldGut.Belegnummer != this.Belegnummer)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Belegnummer", NewValue = this.Belegnummer, OldValue = oldGut.Belegnummer, Key = this.Id.ToString() });
			if (oldGut.Belegdatum != this.Belegdatum)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Belegdatum", NewValue = this.Belegdatum, OldValue = oldGut.Belegdatum, Key = this.Id.ToString() });
			// For nested objects, the old value's EqualsFull decides when the old value exists.
			// When it is null, ?? falls back to reference comparison, so null to null counts as
			// unchanged and null to a value counts as a change.
			if (!(oldGut.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? oldGut.Vertriebsweg == this.Vertriebsweg))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Vertriebsweg", NewValue = this.Vertriebsweg, OldValue = oldGut.Vertriebsweg, Key = this.Id.ToString() });
			if (oldGut.Wert != this.Wert)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Wert", NewValue = this.Wert, OldValue = oldGut.Wert, Key = this.Id.ToString() });
			// Nullable.Equals treats two nulls as equal and null against a number as different, so
			// null and 0m count as a change.
			if (!Nullable.Equals(oldGut.WertMWSt, this.WertMWSt))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "WertMWSt", NewValue = this.WertMWSt, OldValue = oldGut.WertMWSt, Key = this.Id.ToString() });
			if (!Nullable.Equals(oldGut.WertBrutto, this.WertBrutto))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "WertBrutto", NewValue = this.WertBrutto, OldValue = oldGut.WertBrutto, Key = this.Id.ToString() });
			if (!Nullable.Equals(oldGut.Matches_Wert, this.Matches_Wert))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Matches_Wert", NewValue = this.Matches_Wert, OldValue = oldGut.Matches_Wert, Key = this.Id.ToString() });
			if (oldGut.EigeneDokumente != this.EigeneDokumente)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "EigeneDokumente", NewValue = this.EigeneDokumente, OldValue = oldGut.EigeneDokumente, Key = this.Id.ToString() });
			if (oldGut.Auftragsart != this.Auftragsart)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Auftragsart", NewValue = this.Auftragsart, OldValue = oldGut.Auftragsart, Key = this.Id.ToString() });
			if (!(oldGut.Kopf?.EqualsFull(this.Kopf) ?? oldGut.Kopf == this.Kopf))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Kopf", NewValue = this.Kopf, OldValue = oldGut.Kopf, Key = this.Id.ToString() });
			// Counts are compared with null taken as 0, so null and an empty list count as
			// unchanged. Only when the counts are equal are positions compared pairwise by index
			// with EqualsFull, and any differing pair reports the whole list once.
			if ((oldGut.Positionen?.Count ?? 0) != (this.Positionen?.Count ?? 0))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Positionen", NewValue = this.Positionen, OldValue = oldGut.Positionen, Key = this.Id.ToString() });
			else if (oldGut.Positionen != null && oldGut.Positionen.Where((w1, index) => (!w1.EqualsFull(this.Positionen[index]))).Any())
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Positionen", NewValue = this.Positionen, OldValue = oldGut.Positionen, Key = this.Id.ToString() });
			if (!(oldGut.Alphaschein?.EqualsFull(this.Alphaschein) ?? oldGut.Alphaschein == this.Alphaschein))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Alphaschein", NewValue = this.Alphaschein, OldValue = oldGut.Alphaschein, Key = this.Id.ToString() });
			if (oldGut.Match_Freigegeben != this.Match_Freigegeben)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "Match_Freigegeben", NewValue = this.Match_Freigegeben, OldValue = oldGut.Match_Freigegeben, Key = this.Id.ToString() });
			if (oldGut.DidMatchRechnung != this.DidMatchRechnung)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "DidMatchRechnung", NewValue = this.DidMatchRechnung, OldValue = oldGut.DidMatchRechnung, Key = this.Id.ToString() });
			if (oldGut.EvidenzAngelegt != this.EvidenzAngelegt)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "EvidenzAngelegt", NewValue = this.EvidenzAngelegt, OldValue = oldGut.EvidenzAngelegt, Key = this.Id.ToString() });
			if (!(oldGut.GutschriftFreigabeAufgehoben?.EqualsFull(this.GutschriftFreigabeAufgehoben) ?? oldGut.GutschriftFreigabeAufgehoben == this.GutschriftFreigabeAufgehoben))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "GutschriftFreigabeAufgehoben", NewValue = this.GutschriftFreigabeAufgehoben, OldValue = oldGut.GutschriftFreigabeAufgehoben, Key = this.Id.ToString() });
			if (oldGut.IstDifferenzBuchungsdaten != this.IstDifferenzBuchungsdaten)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "IstDifferenzBuchungsdaten", NewValue = this.IstDifferenzBuchungsdaten, OldValue = oldGut.IstDifferenzBuchungsdaten, Key = this.Id.ToString() });
			if (oldGut.StorniertAm != this.StorniertAm)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "StorniertAm", NewValue = this.StorniertAm, OldValue = oldGut.StorniertAm, Key = this.Id.ToString() });
			if (oldGut.IsStorno != this.IsStorno)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "IsStorno", NewValue = this.IsStorno, OldValue = oldGut.IsStorno, Key = this.Id.ToString() });
			if (oldGut.StornoVonGutschriftBelegnummer != this.StornoVonGutschriftBelegnummer)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "StornoVonGutschriftBelegnummer", NewValue = this.StornoVonGutschriftBelegnummer, OldValue = oldGut.StornoVonGutschriftBelegnummer, Key = this.Id.ToString() });
			if (!(oldGut.StornoVonGutschrift?.EqualsFull(this.StornoVonGutschrift) ?? oldGut.StornoVonGutschrift == this.StornoVonGutschrift))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "StornoVonGutschrift", NewValue = this.StornoVonGutschrift, OldValue = oldGut.StornoVonGutschrift, Key = this.Id.ToString() });
			if (oldGut.ReceivedMatchesWertAlreadyUsed != this.ReceivedMatchesWertAlreadyUsed)
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "ReceivedMatchesWertAlreadyUsed", NewValue = this.ReceivedMatchesWertAlreadyUsed, OldValue = oldGut.ReceivedMatchesWertAlreadyUsed, Key = this.Id.ToString() });
			if (!(oldGut.AlreadyMatchedSammelrechnung?.EqualsFull(this.AlreadyMatchedSammelrechnung) ?? oldGut.AlreadyMatchedSammelrechnung == this.AlreadyMatchedSammelrechnung))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "AlreadyMatchedSammelrechnung", NewValue = this.AlreadyMatchedSammelrechnung, OldValue = oldGut.AlreadyMatchedSammelrechnung, Key = this.Id.ToString() });
			if (!(oldGut.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? oldGut.RekoLieferant == this.RekoLieferant))
				result.Add(new ChangedPropertyPoco() { Class = "GutschriftPoco", Property = "RekoLieferant", NewValue = this.RekoLieferant, OldValue = oldGut.RekoLieferant, Key = this.Id.ToString() });
			return result;
		}


		/// <summary>
		/// Deep value equality over every data member, returning false at the first difference.
		/// Nested objects use their own EqualsFull, so the cost grows with the linked graph. Unlike
		/// EqualsKey, the runtime type is not checked: any object that the as cast turns into a
		/// GutschriftPoco is accepted.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			GutschriftPoco other = obj as GutschriftPoco;

			if (other == null)
				return false;
			if (other.Id != this.Id)
				return false;
			if (other.Typ != this.Typ)
				return false;
			if (other.Fakturiert != this.Fakturiert)
				return false;
			if (other.Belegnummer != this.Belegnummer)
				return false;
			if (other.Belegdatum != this.Belegdatum)
				return false;
			if (!(other.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? other.Vertriebsweg == this.Vertriebsweg))
				return false;
			if (other.Wert != this.Wert)
				return false;
			if (!(other.WertMWSt == this.WertMWSt))
				return false;
			if (!(other.WertBrutto == this.WertBrutto))
				return false;
			if (!(other.Matches_Wert == this.Matches_Wert))
				return false;
			if (other.EigeneDokumente != this.EigeneDokumente)
				return false;
			if (other.Auftragsart != this.Auftragsart)
				return false;
			if (!(other.Kopf?.EqualsFull(this.Kopf) ?? other.Kopf == this.Kopf))
				return false;
			// Count is lifted to int? here, so null and an empty list differ (null versus 0),
			// unlike in GetChangedProperties. The indexed check below runs only when both lists
			// are null or have equal length, so this.Positionen[index] stays in range.
			if (!(other.Positionen?.Count == this.Positionen?.Count))
				return false;
			if (other.Positionen != null && other.Positionen.Where((w1, index) => (!w1.EqualsFull(this.Positionen[index]))).Any())
				return false;
			if (!(other.Alphaschein?.EqualsFull(this.Alphaschein) ?? other.Alphaschein == this.Alphaschein))
				return false;
			if (other.Match_Freigegeben != this.Match_Freigegeben)
				return false;
			if (other.DidMatchRechnung != this.DidMatchRechnung)
				return false;
			if (other.EvidenzAngelegt != this.EvidenzAngelegt)
				return false;
			if (!(other.GutschriftFreigabeAufgehoben?.EqualsFull(this.GutschriftFreigabeAufgehoben) ?? other.GutschriftFreigabeAufgehoben == this.GutschriftFreigabeAufgehoben))
				return false;
			if (other.IstDifferenzBuchungsdaten != this.IstDifferenzBuchungsdaten)
				return false;
			if (other.StorniertAm != this.StorniertAm)
				return false;
			if (other.IsStorno != this.IsStorno)
				return false;
			if (other.StornoVonGutschriftBelegnummer != this.StornoVonGutschriftBelegnummer)
				return false;
			if (!(other.StornoVonGutschrift?.EqualsFull(this.StornoVonGutschrift) ?? other.StornoVonGutschrift == this.StornoVonGutschrift))
				return false;
			if (other.ReceivedMatchesWertAlreadyUsed != this.ReceivedMatchesWertAlreadyUsed)
				return false;
			if (!(other.AlreadyMatchedSammelrechnung?.EqualsFull(this.AlreadyMatchedSammelrechnung) ?? other.AlreadyMatchedSammelrechnung == this.AlreadyMatchedSammelrechnung))
				return false;
			if (!(other.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? other.RekoLieferant == this.RekoLieferant))
				return false;
			return true;
		}

		/// <summary>
		/// Null-aware wrapper around EqualsKey: two nulls are equal, exactly one null is not, and
		/// otherwise Id decides.
		/// </summary>
		public class KeyEqualityComparer : System.Collections.Generic.IEqualityComparer<GutschriftPoco>
		{
			public bool Equals(GutschriftPoco obj1, GutschriftPoco obj2)
			{
				if (obj1 == obj2)
					return true;
				if (obj1 == null || obj2 == null)
					return false;

				return obj1.EqualsKey(obj2);
			}

			/// <summary>
			/// Delegates to the Id-based GetHashCode, so equal keys land in the same bucket. obj
			/// must not be null.
			/// </summary>
			public int GetHashCode(GutschriftPoco obj)
			{
				return obj.GetHashCode();
			}
		}
		/// <summary>
		/// Total order: null first, then Belegdatum by calendar day, then document number, then Id.
		/// The Id tie-break gives distinct records with the same day and number a fixed order.
		/// </summary>
		private class SortComparer : IComparer<GutschriftPoco>
		{
			public int Compare(GutschriftPoco x, GutschriftPoco y)
			{
				if (x == y)
				{
					return 0;
				}

				if (y == null)
				{
					return 1;
				}

				if (x == null)
				{
					return -1;
				}

				int resultBelegdatum = 0;
				// date is matched only by day to ignore times as rdrs won't know it.
				resultBelegdatum = x.Belegdatum.Date.CompareTo(y.Belegdatum.Date);
				if (resultBelegdatum != 0)
				{
					return resultBelegdatum;
				}

				// A Belegnummer that parses as a decimal sorts by numeric value, so "9" comes
				// before "10". A null Belegnummer counts as not numeric.
				bool xIsNumber = Decimal.TryParse(x.Belegnummer?.Trim(), out var xDecimal);
				bool yIsNumber = Decimal.TryParse(y.Belegnummer?.Trim(), out var yDecimal);

				// Numeric document numbers sort before non-numeric ones. For example, with "15"
				// against "R7", x parses and y does not, so -1 is returned.
				if (xIsNumber != yIsNumber)
				{
					return (!xIsNumber) ? 1 : -1;
				}

				// Equal numeric values fall through to the string comparison.
				if (xIsNumber && xDecimal != yDecimal)
				{
					return xDecimal < yDecimal ? -1 : 1;
				}

				// Reached when both numbers are numeric with equal value, or both are non-numeric.
				// "10" and "010" are both 10, so ordinal comparison puts "010" first because '0'
				// precedes '1'. "ab" and "AB" compare equal, and Id decides.
				var resultBelegnummer = String.Compare(x.Belegnummer, y.Belegnummer, StringComparison.OrdinalIgnoreCase);
				if (resultBelegnummer != 0)
				{
					return resultBelegnummer;
				}

				// Last tie-break, ascending by Id.
				return x.Id - y.Id;
			}
		}

		/// <summary>
		/// Public handle to the private comparer, for example for List.Sort(SortComparerKopf).
		/// </summary>
		public static readonly IComparer<GutschriftPoco> SortComparerKopf = new SortComparer();

		/// <summary>
		/// Returns a fresh GutschriftPoco with every member at its default.
		/// </summary>
		public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
		{
			return new GutschriftPoco();
		}

		/// <summary>
		/// Shallow copy: base members first, then each member of this class. Nested objects are
		/// shared by reference, so editing Kopf through the copy also changes the source's Kopf.
		/// Only Positionen gets a new list, holding the same position objects, so adding or
		/// removing positions on the copy leaves the source list alone.
		/// </summary>
		public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			// The destination must be a GutschriftPoco or a derived type; any other type throws
			// ArgumentException naming its actual type.
			if (!(destination is GutschriftPoco))
			{
				var copyDestinationType = destination.GetType();
				throw new ArgumentException($"Argument is not of required type {nameof(GutschriftPoco)} but of type {copyDestinationType}.", nameof(destination));
			}

			var copyDestination = (destination as GutschriftPoco);
			base.CopyIntoInternal(copyDestination);
			

			copyDestination.Id = this.Id;
			copyDestination.Typ = this.Typ;
			copyDestination.Fakturiert = this.Fakturiert;
			copyDestination.Belegnummer = this.Belegnummer;
			copyDestination.Belegdatum = this.Belegdatum;
			copyDestination.Vertriebsweg = this.Vertriebsweg;
			copyDestination.Wert = this.Wert;
			copyDestination.WertMWSt = this.WertMWSt;
			copyDestination.WertBrutto = this.WertBrutto;
			copyDestination.Matches_Wert = this.Matches_Wert;
			copyDestination.EigeneDokumente = this.EigeneDokumente;
			copyDestination.Auftragsart = this.Auftragsart;
			copyDestination.Kopf = this.Kopf;
			copyDestination.Positionen = Positionen?.ToList();
			copyDestination.Alphaschein = this.Alphaschein;

			copyDestination.Match_Freigegeben = this.Match_Freigegeben;
			copyDestination.DidMatchRechnung = this.DidMatchRechnung;
			copyDestination.EvidenzAngelegt = this.EvidenzAngelegt;
			copyDestination.GutschriftFreigabeAufgehoben = this.GutschriftFreigabeAufgehoben;
			copyDestination.IstDifferenzBuchungsdaten = this.IstDifferenzBuchungsdaten;
			copyDestination.StorniertAm = this.StorniertAm;
			copyDestination.IsStorno = this.IsStorno;
			copyDestination.StornoVonGutschriftBelegnummer = this.StornoVonGutschriftBelegnummer;
			copyDestination.StornoVonGutschrift = this.StornoVonGutschrift;
			copyDestination.ReceivedMatchesWertAlreadyUsed = this.ReceivedMatchesWertAlreadyUsed;
			copyDestination.AlreadyMatchedSammelrechnung = this.AlreadyMatchedSammelrechnung;
			copyDestination.RekoLieferant = this.RekoLieferant;

		}

		/// <summary>
		/// Deep copy with the same type check and member order as CopyIntoInternal, but each nested
		/// object is replaced by its CopyDeep result and null references stay null. Strings,
		/// numbers, dates and enums are assigned as values. GutschriftFreigabeAufgehoben and
		/// StornoVonGutschrift are deep-copied too, so a linked chain is duplicated in full.
		/// </summary>
		public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
		{
			if (!(destination is GutschriftPoco))
			{
				var copyDestinationType = destination.GetType();
				throw new ArgumentException($"Argument is not of required type {nameof(GutschriftPoco)} but of type {copyDestinationType}.", nameof(destination));
			}

			var copyDestination = (destination as GutschriftPoco);
			base.CopyDeepIntoInternal(copyDestination);


			copyDestination.Id = this.Id;
			copyDestination.Typ = this.Typ;
			copyDestination.Fakturiert = this.Fakturiert;
			copyDestination.Belegnummer = this.Belegnummer;
			copyDestination.Belegdatum = this.Belegdatum;
			copyDestination.Vertriebsweg = this.Vertriebsweg?.CopyDeep();
			copyDestination.Wert = this.Wert;
			copyDestination.WertMWSt = this.WertMWSt;
			copyDestination.WertBrutto = this.WertBrutto;
			copyDestination.Matches_Wert = this.Matches_Wert;
			copyDestination.EigeneDokumente = this.EigeneDokumente;
			copyDestination.Auftragsart = this.Auftragsart;
			copyDestination.Kopf = this.Kopf?.CopyDeep();
			// Builds a new list whose elements are new copies, unlike the shared elements in the
			// shallow copy.
			copyDestination.Positionen = Positionen?.Select(n => n.CopyDeep()).ToList();
			copyDestination.Alphaschein = this.Alphaschein?.CopyDeep();

			copyDestination.Match_Freigegeben = this.Match_Freigegeben;
			copyDestination.DidMatchRechnung = this.DidMatchRechnung;
			copyDestination.EvidenzAngelegt = this.EvidenzAngelegt;
			copyDestination.GutschriftFreigabeAufgehoben = this.GutschriftFreigabeAufgehoben?.CopyDeep();
			copyDestination.IstDifferenzBuchungsdaten = this.IstDifferenzBuchungsdaten;
			copyDestination.StorniertAm = this.StorniertAm;
			copyDestination.IsStorno = this.IsStorno;
			copyDestination.StornoVonGutschriftBelegnummer = this.StornoVonGutschriftBelegnummer;
			copyDestination.StornoVonGutschrift = this.StornoVonGutschrift?.CopyDeep();
			copyDestination.ReceivedMatchesWertAlreadyUsed = this.ReceivedMatchesWertAlreadyUsed;
			copyDestination.AlreadyMatchedSammelrechnung = this.AlreadyMatchedSammelrechnung?.CopyDeep();
			copyDestination.RekoLieferant = this.RekoLieferant?.CopyDeep();

		}
	}
}
