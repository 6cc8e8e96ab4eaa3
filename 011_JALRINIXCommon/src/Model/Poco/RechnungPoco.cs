/*
 * Holds one invoice-like document as a serializable data contract and supplies key-based identity,
 * property-by-property change detection, full equality, shallow and deep copying, and static
 * comparers. GetChangedProperties and EqualsFull walk the same properties in the same order. Both
 * compare plain values with != and referenced objects through their own EqualsFull.
 * CopyIntoInternal shares referenced objects with the destination, while CopyDeepIntoInternal
 * calls CopyDeep on each of them. The nested comparers work on IRechnungPoco, so RechnungPoco and
 * TageslieferscheinPoco instances can share one collection, and SortComparerKopf gives them a
 * single ordering.
 */
using System;
using System.Linq;
using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
using QUAVABEX.DataModel;
namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Under DataContract serialization only members marked DataMember are written and read, so a
    /// new property needs the attribute to survive a round trip.
    /// </summary>
    [DataContract]
    public class RechnungPoco : BasePoco, IRechnungPoco, IRekoElement
	{
    /// <summary>
    /// Id alone drives EqualsKey, GetHashCode, CompareKey, both equality comparers and the last
    /// tie-break of SortComparerKopf.
    /// </summary>
    [DataMember]
    [Key]
    public virtual int Id
    {
	    get;  set;
    }
    [DataMember]
    public virtual string Belegnummer
    {
	    get;  set;
    }
    [DataMember]
    public virtual DateTime Belegdatum
    {
	    get;  set;
    }
    /// <summary>
    /// Compared in GetChangedProperties and EqualsFull through Vertriebsweg's own EqualsFull, not
    /// by reference.
    /// </summary>
    [DataMember]
    public virtual VertriebswegPoco Vertriebsweg
    {
	    get;  set;
    }
    [DataMember]
    public virtual RechnungTyp Typ
    {
	    get;  set;
    }
    [DataMember]
    public virtual decimal Wert
    {
	    get;  set;
    }
    [DataMember]
    public virtual decimal? WertMWSt
    {
	    get;  set;
    }
    [DataMember]
    public virtual decimal? WertBrutto
    {
	    get;  set;
    }
    [DataMember]
    public virtual decimal? Matches_Wert
    {
	    get;  set;
    }
    [DataMember]
    public virtual int EigeneDokumente
    {
	    get;  set;
    }
    [DataMember]
    public virtual UserPoco FreigegebenDurch
    {
	    get;  set;
    }
    [DataMember]
    public virtual DateTime? FreigegebenAm
    {
	    get;  set;
    }
    [DataMember]
    public virtual int? FreigegebenNummer
    {
	    get;  set;
    }
    [DataMember]
    public virtual string FreigabeBemerkung
    {
	    get;  set;
    }
    [DataMember]
    public virtual string Systembemerkung
    {
	    get;  set;
    }
    /// <summary>
    /// Positions are compared pairwise by index, so the same items in a different order count as a
    /// change.
    /// </summary>
    [DataMember]
    public virtual List<ISammelRechnungPositionPoco> RechnungsPositionen
    {
	    get;  set;
    }
    [DataMember]
    public virtual bool Matches_HabenDifferenz
    {
	    get;  set;
    }
    [DataMember]
    public virtual bool Matches_Freigegeben
    {
	    get;  set;
    }
    [DataMember]
    public virtual bool MatchedFully
    {
	    get;  set;
    }

    [DataMember]
    public virtual TageslieferscheinPoco TageslieferscheinFreigabeAufgehoben
	{
	    get;  set;
    }

    [DataMember]
    public virtual GutschriftPoco GutschriftFreigabeAufgehoben
	{
	    get;  set;
    }

    [DataMember]
    public virtual DateTime? StorniertAm
    {
	    get;  set;
    }
    [DataMember]
    public virtual bool IsStorno
    {
	    get;  set;
    }
    [DataMember]
    public virtual string StornoVonRechnungBelegnummer
    {
	    get;  set;
    }
    /// <summary>
    /// Refers to another RechnungPoco, so EqualsFull and CopyDeepIntoInternal recurse into it and
    /// follow the chain for as long as it continues.
    /// </summary>
    [DataMember]
    public virtual RechnungPoco StornoVonRechnung
    {
	    get;  set;
    }

	[DataMember]
    public virtual ArchiveNodePoco RekoLieferant
    {
	    get;  set;
    }

	/// <summary>
	/// Identity by key: two instances are equal when their runtime types match exactly and their
	/// Ids are equal, whatever their other properties hold.
	/// </summary>
	public override bool EqualsKey(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			// The exact type check means an instance of a derived type with the same Id is not
			// key-equal to a plain RechnungPoco.
			if (obj is null || GetType() != obj.GetType()) return false;

			RechnungPoco nobj = obj as RechnungPoco;
			// The cast cannot give null here because the type check above has already passed.
			return (nobj.Id == Id);
		}

		/// <summary>
		/// CompareTo for ordering
		/// </summary>
		public static int CompareKey(RechnungPoco x, RechnungPoco y)
		{
			// Both Ids are non-nullable ints converted to int?, so the result is the ordinary sign
			// of the Id comparison; x and y themselves must not be null.
			int i = 0;
			i = Nullable.Compare<int>(x.Id, y.Id);
			return i;
		}


    	/// <summary>
    	/// Hashes only Id, matching EqualsKey; changing Id while the instance sits in a hash-based
    	/// collection makes it unfindable there.
    	/// </summary>
    	public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Retrieves the differences between two POCOs.
		/// </summary>
		/// <param name="oldObj">The instance to compare with.</param>
		/// <param name="propertyInclusion">Describes which properties should be checked.</param>
		/// <returns>A list containing the properties which are different.</returns>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			// Returns every property whose value differs between this instance (new values) and
			// oldObj (old values), each tagged with this instance's Id as Key.
			RechnungPoco nFinder = oldObj as RechnungPoco;

			// Only a non-null argument of another type is rejected; a null oldObj is handled
			// below.
			if (nFinder == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ RechnungPoco sein.", nameof(oldObj));

			List<ChangedPropertyPoco> lChangedProperties = new List<ChangedPropertyPoco>();

			// A null oldObj is compared against a fresh default instance, so every property that
			// differs from its default is reported, e.g. Id 7 appears with OldValue 0.
			if (nFinder == null)
				nFinder = new RechnungPoco();

			if ((nFinder.Id != Id))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Id", NewValue = Id, OldValue = nFinder.Id, Key = Id.ToString() });
			if ((nFinder.Belegnummer != Belegnummer))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Belegnummer", NewValue = Belegnummer, OldValue = nFinder.Belegnummer, Key = Id.ToString() });
			if ((nFinder.Belegdatum != Belegdatum))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Belegdatum", NewValue = Belegdatum, OldValue = nFinder.Belegdatum, Key = Id.ToString() });
			// A reference property counts as unchanged only if both sides are null, or the old
			// value is non-null and EqualsFull the new one; old null with new non-null is always
			// reported.
			if (!((nFinder.Vertriebsweg == null && Vertriebsweg == null) || (nFinder.Vertriebsweg != null && nFinder.Vertriebsweg.EqualsFull(Vertriebsweg))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Vertriebsweg", NewValue = Vertriebsweg, OldValue = nFinder.Vertriebsweg, Key = Id.ToString() });
			if ((nFinder.Typ != Typ))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Typ", NewValue = Typ, OldValue = nFinder.Typ, Key = Id.ToString() });
			if ((nFinder.Wert != Wert))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Wert", NewValue = Wert, OldValue = nFinder.Wert, Key = Id.ToString() });
			// For nullable numbers, both null or equal values count as unchanged; null on one side
			// only is reported.
			if (!((nFinder.WertMWSt == null && WertMWSt == null) || (nFinder.WertMWSt == WertMWSt)))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "WertMWSt", NewValue = WertMWSt, OldValue = nFinder.WertMWSt, Key = Id.ToString() });
			if (!((nFinder.WertBrutto == null && WertBrutto == null) || (nFinder.WertBrutto == WertBrutto)))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "WertBrutto", NewValue = WertBrutto, OldValue = nFinder.WertBrutto, Key = Id.ToString() });
			if (!((nFinder.Matches_Wert == null && Matches_Wert == null) || (nFinder.Matches_Wert == Matches_Wert)))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Matches_Wert", NewValue = Matches_Wert, OldValue = nFinder.Matches_Wert, Key = Id.ToString() });
			if ((nFinder.EigeneDokumente != EigeneDokumente))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "EigeneDokumente", NewValue = EigeneDokumente, OldValue = nFinder.EigeneDokumente, Key = Id.ToString() });
			if (!((nFinder.FreigegebenDurch == null && FreigegebenDurch == null) || (nFinder.FreigegebenDurch != null && nFinder.FreigegebenDurch.EqualsFull(FreigegebenDurch))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "FreigegebenDurch", NewValue = FreigegebenDurch, OldValue = nFinder.FreigegebenDurch, Key = Id.ToString() });
			// Lifted comparison: null against a date, or two different dates, is reported.
			if ((nFinder.FreigegebenAm != FreigegebenAm))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "FreigegebenAm", NewValue = FreigegebenAm, OldValue = nFinder.FreigegebenAm, Key = Id.ToString() });
			if (!((nFinder.FreigegebenNummer == null && FreigegebenNummer == null) || (nFinder.FreigegebenNummer == FreigegebenNummer)))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "FreigegebenNummer", NewValue = FreigegebenNummer, OldValue = nFinder.FreigegebenNummer, Key = Id.ToString() });
			if ((nFinder.FreigabeBemerkung != FreigabeBemerkung))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "FreigabeBemerkung", NewValue = FreigabeBemerkung, OldValue = nFinder.FreigabeBemerkung, Key = Id.ToString() });
			if ((nFinder.Systembemerkung != Systembemerkung))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Systembemerkung", NewValue = Systembemerkung, OldValue = nFinder.Systembemerkung, Key = Id.ToString() });
			// A null list counts as length 0 here, so null against an empty list is not a change.
			// With equal counts the positions are checked index by index, and the list is reported
			// once as a whole, e.g. old [a, b] against new [a, c] gives a single entry.
			if (((nFinder.RechnungsPositionen?.Count ?? 0) != (RechnungsPositionen?.Count ?? 0)))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "RechnungsPositionen", NewValue = RechnungsPositionen, OldValue = nFinder.RechnungsPositionen, Key = Id.ToString() });
			else if (nFinder.RechnungsPositionen != null && nFinder.RechnungsPositionen.Where((w1, index) => !w1.EqualsFull(RechnungsPositionen[index])).Any())
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "RechnungsPositionen", NewValue = RechnungsPositionen, OldValue = nFinder.RechnungsPositionen, Key = Id.ToString() });
			if ((nFinder.Matches_HabenDifferenz != Matches_HabenDifferenz))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Matches_HabenDifferenz", NewValue = Matches_HabenDifferenz, OldValue = nFinder.Matches_HabenDifferenz, Key = Id.ToString() });
			if ((nFinder.Matches_Freigegeben != Matches_Freigegeben))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "Matches_Freigegeben", NewValue = Matches_Freigegeben, OldValue = nFinder.Matches_Freigegeben, Key = Id.ToString() });
			if ((nFinder.MatchedFully != MatchedFully))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "MatchedFully", NewValue = MatchedFully, OldValue = nFinder.MatchedFully, Key = Id.ToString() });
			if (!((nFinder.TageslieferscheinFreigabeAufgehoben == null && TageslieferscheinFreigabeAufgehoben == null) || (nFinder.TageslieferscheinFreigabeAufgehoben != null && nFinder.TageslieferscheinFreigabeAufgehoben.EqualsFull(TageslieferscheinFreigabeAufgehoben))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "TageslieferscheinFreigabeAufgehoben", NewValue = TageslieferscheinFreigabeAufgehoben, OldValue = nFinder.TageslieferscheinFreigabeAufgehoben, Key = Id.ToString() });
			if (!((nFinder.GutschriftFreigabeAufgehoben == null && GutschriftFreigabeAufgehoben == null) || (nFinder.GutschriftFreigabeAufgehoben != null && nFinder.GutschriftFreigabeAufgehoben.EqualsFull(GutschriftFreigabeAufgehoben))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "GutschriftFreigabeAufgehoben", NewValue = GutschriftFreigabeAufgehoben, OldValue = nFinder.GutschriftFreigabeAufgehoben, Key = Id.ToString() });
			if ((nFinder.StorniertAm != StorniertAm))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "StorniertAm", NewValue = StorniertAm, OldValue = nFinder.StorniertAm, Key = Id.ToString() });
			if ((nFinder.IsStorno != IsStorno))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "IsStorno", NewValue = IsStorno, OldValue = nFinder.IsStorno, Key = Id.ToString() });
			if ((nFinder.StornoVonRechnungBelegnummer != StornoVonRechnungBelegnummer))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "StornoVonRechnungBelegnummer", NewValue = StornoVonRechnungBelegnummer, OldValue = nFinder.StornoVonRechnungBelegnummer, Key = Id.ToString() });
			if (!((nFinder.StornoVonRechnung == null && StornoVonRechnung == null) || (nFinder.StornoVonRechnung != null && nFinder.StornoVonRechnung.EqualsFull(StornoVonRechnung))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "StornoVonRechnung", NewValue = StornoVonRechnung, OldValue = nFinder.StornoVonRechnung, Key = Id.ToString() });
			if (!((nFinder.RekoLieferant == null && RekoLieferant == null) || (nFinder.RekoLieferant != null && nFinder.RekoLieferant.EqualsFull(RekoLieferant))))
				lChangedProperties.Add(new ChangedPropertyPoco { Class = "RechnungPoco", Property = "RekoLieferant", NewValue = RekoLieferant, OldValue = nFinder.RekoLieferant, Key = Id.ToString() });
			
			// An empty list means no tracked property differs.
			return lChangedProperties;
		}

		/// <summary>
		/// Prüft, ob alle Eigenschaften der Instanz gleich sind.
		/// </summary>
		/// <param name="obj">Das zu vergleichende Objekt.</param>
		/// <returns>Ein Bool, welches angibt ob alle Eigenschaften gleich sind.</returns>
		public override bool EqualsFull(object obj)
		{
			// Unlike EqualsKey, the as cast lets a derived-type argument through, and every
			// tracked property must match.
			RechnungPoco nobj = obj as RechnungPoco;
			if (nobj == null)
				return false;
			if ((nobj.Id != Id))
				return false;
			if ((nobj.Belegnummer != Belegnummer))
				return false;
			if ((nobj.Belegdatum != Belegdatum))
				return false;
			if (!((nobj.Vertriebsweg == null && Vertriebsweg == null) || (nobj.Vertriebsweg != null && nobj.Vertriebsweg.EqualsFull(Vertriebsweg))))
				return false;
			if ((nobj.Typ != Typ))
				return false;
			if ((nobj.Wert != Wert))
				return false;
			if (!((nobj.WertMWSt == null && WertMWSt == null) || (nobj.WertMWSt == WertMWSt)))
				return false;
			if (!((nobj.WertBrutto == null && WertBrutto == null) || (nobj.WertBrutto == WertBrutto)))
				return false;
			if (!((nobj.Matches_Wert == null && Matches_Wert == null) || (nobj.Matches_Wert == Matches_Wert)))
				return false;
			if ((nobj.EigeneDokumente != EigeneDokumente))
				return false;
			if (!((nobj.FreigegebenDurch == null && FreigegebenDurch == null) || (nobj.FreigegebenDurch != null && nobj.FreigegebenDurch.EqualsFull(FreigegebenDurch))))
				return false;
			if ((nobj.FreigegebenAm != FreigegebenAm))
				return false;
			if (!((nobj.FreigegebenNummer == null && FreigegebenNummer == null) || (nobj.FreigegebenNummer == FreigegebenNummer)))
				return false;
			if ((nobj.FreigabeBemerkung != FreigabeBemerkung))
				return false;
			if ((nobj.Systembemerkung != Systembemerkung))
				return false;
			// Here null and an empty list differ (null != 0), unlike in GetChangedProperties,
			// where both count as length 0.
			if (nobj.RechnungsPositionen?.Count != RechnungsPositionen?.Count)
				return false;
			// Reaching this line means the counts are equal, so a non-null list on nobj implies a
			// list of the same length here and the indexer stays in range.
			if (nobj.RechnungsPositionen != null && nobj.RechnungsPositionen.Where((w1, index) => !w1.EqualsFull(RechnungsPositionen[index])).Any())
				return false;
			if ((nobj.Matches_HabenDifferenz != Matches_HabenDifferenz))
				return false;
			if ((nobj.Matches_Freigegeben != Matches_Freigegeben))
				return false;
			if ((nobj.MatchedFully != MatchedFully))
				return false;
			if (!((nobj.TageslieferscheinFreigabeAufgehoben == null && TageslieferscheinFreigabeAufgehoben == null) || (nobj.TageslieferscheinFreigabeAufgehoben != null && nobj.TageslieferscheinFreigabeAufgehoben.EqualsFull(TageslieferscheinFreigabeAufgehoben))))
				return false;
			if (!((nobj.GutschriftFreigabeAufgehoben == null && GutschriftFreigabeAufgehoben == null) || (nobj.GutschriftFreigabeAufgehoben != null && nobj.GutschriftFreigabeAufgehoben.EqualsFull(GutschriftFreigabeAufgehoben))))
				return false;
			if ((nobj.StorniertAm != StorniertAm))
				return false;
			if ((nobj.IsStorno != IsStorno))
				return false;
			if ((nobj.StornoVonRechnungBelegnummer != StornoVonRechnungBelegnummer))
				return false;
			if (!((nobj.StornoVonRechnung == null && StornoVonRechnung == null) || (nobj.StornoVonRechnung != null && nobj.StornoVonRechnung.EqualsFull(StornoVonRechnung))))
				return false;
			if (!((nobj.RekoLieferant == null && RekoLieferant == null) || (nobj.RekoLieferant != null && nobj.RekoLieferant.EqualsFull(RekoLieferant))))
				return false;
			return true;
		}

		/// <summary>
		/// Supplies a fresh instance with default property values.
		/// </summary>
		public override ISelfFactory CreateInstanceInternal()
		{
			return new RechnungPoco();
		}

		/// <summary>
		/// Kopiert die Eigenschaften der Instanz (flach) in das Ziel.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination)
		{
			// Shallow copy: value properties and strings are assigned, and referenced objects end
			// up shared between source and destination.
			RechnungPoco dest = destination as RechnungPoco;
			if (dest == null) throw new ArgumentException($"Argument is not of required type RechnungPoco but of type {destination.GetType()}.", nameof(destination));

			// The base class copies its own state first, before this class's properties are set.
			base.CopyIntoInternal(dest);

			dest.Id = Id;
			dest.Belegnummer = Belegnummer;
			dest.Belegdatum = Belegdatum;
			// The same Vertriebsweg object is now referenced by both instances, so a change made
			// through one is seen through the other.
			dest.Vertriebsweg = Vertriebsweg;
			dest.Typ = Typ;
			dest.Wert = Wert;
			dest.WertMWSt = WertMWSt;
			dest.WertBrutto = WertBrutto;
			dest.Matches_Wert = Matches_Wert;
			dest.EigeneDokumente = EigeneDokumente;
			dest.FreigegebenDurch = FreigegebenDurch;
			dest.FreigegebenAm = FreigegebenAm;
			dest.FreigegebenNummer = FreigegebenNummer;
			dest.FreigabeBemerkung = FreigabeBemerkung;
			dest.Systembemerkung = Systembemerkung;
			// The list itself is new, so adding or removing positions on the destination leaves
			// the source list alone, but the position objects are still shared.
			dest.RechnungsPositionen = RechnungsPositionen?.ToList();
			dest.Matches_HabenDifferenz = Matches_HabenDifferenz;
			dest.Matches_Freigegeben = Matches_Freigegeben;
			dest.MatchedFully = MatchedFully;
			dest.TageslieferscheinFreigabeAufgehoben = TageslieferscheinFreigabeAufgehoben;
			dest.GutschriftFreigabeAufgehoben = GutschriftFreigabeAufgehoben;
			dest.StorniertAm = StorniertAm;
			dest.IsStorno = IsStorno;
			dest.StornoVonRechnungBelegnummer = StornoVonRechnungBelegnummer;
			dest.StornoVonRechnung = StornoVonRechnung;
			dest.RekoLieferant = RekoLieferant;
		}

		/// <summary>
		/// Kopiert die Instanz einschließlich aller Objekte, die von dieser Instanz aus erreichbar sind, in das Ziel.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			// Deep copy: like CopyIntoInternal, but every referenced object and each list element
			// is replaced by its CopyDeep result, so nothing reachable is shared.
			RechnungPoco dest = destination as RechnungPoco;
			if (dest == null) throw new ArgumentException($"Argument is not of required type RechnungPoco but of type {destination.GetType()}.", nameof(destination));

			// The base class again copies its own state first.
			base.CopyDeepIntoInternal(dest);

			dest.Id = Id;
			dest.Belegnummer = Belegnummer;
			dest.Belegdatum = Belegdatum;
			dest.Vertriebsweg = Vertriebsweg?.CopyDeep();
			dest.Typ = Typ;
			dest.Wert = Wert;
			dest.WertMWSt = WertMWSt;
			dest.WertBrutto = WertBrutto;
			dest.Matches_Wert = Matches_Wert;
			dest.EigeneDokumente = EigeneDokumente;
			dest.FreigegebenDurch = FreigegebenDurch?.CopyDeep();
			dest.FreigegebenAm = FreigegebenAm;
			dest.FreigegebenNummer = FreigegebenNummer;
			dest.FreigabeBemerkung = FreigabeBemerkung;
			dest.Systembemerkung = Systembemerkung;
			// Each position is deep-copied into a new list; a null list stays null.
			dest.RechnungsPositionen = RechnungsPositionen?.Select(n => n.CopyDeep()).ToList();
			dest.Matches_HabenDifferenz = Matches_HabenDifferenz;
			dest.Matches_Freigegeben = Matches_Freigegeben;
			dest.MatchedFully = MatchedFully;
			dest.TageslieferscheinFreigabeAufgehoben = TageslieferscheinFreigabeAufgehoben?.CopyDeep();
			dest.GutschriftFreigabeAufgehoben = GutschriftFreigabeAufgehoben?.CopyDeep();
			dest.StorniertAm = StorniertAm;
			dest.IsStorno = IsStorno;
			dest.StornoVonRechnungBelegnummer = StornoVonRechnungBelegnummer;
			// Recurses into the referenced invoice's own deep copy, which follows
			// StornoVonRechnung further along the chain.
			dest.StornoVonRechnung = StornoVonRechnung?.CopyDeep();
			dest.RekoLieferant = RekoLieferant?.CopyDeep();
		}

		/// <summary>
		/// Shared static instance for comparing RechnungPoco objects by key only.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		/// <summary>
		/// Shared static instance for collections typed as IRechnungPoco.
		/// </summary>
		public static IEqualityComparer<IRechnungPoco> KeyTypeEqComparer = new KeyTypeEqualityComparer();

		public class KeyEqualityComparer : IEqualityComparer<RechnungPoco>
		{
			/// <summary>
			/// Two nulls or the same reference are equal; one null alone is unequal; otherwise the
			/// result is EqualsKey.
			/// </summary>
			public bool Equals(RechnungPoco obj1, RechnungPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2)) return true;
				if (obj1 is null || obj2 is null) return false;

				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(RechnungPoco obj)
			{
				// Delegates to the overridden GetHashCode, which is the hash of Id and so matches
				// EqualsKey.
				return obj.GetHashCode();
			}
		}
		/// <summary>
		/// Equality over IRechnungPoco that first requires the same runtime type and then uses that
		/// type's key comparer.
		/// </summary>
		public class KeyTypeEqualityComparer : IEqualityComparer<IRechnungPoco>
		{
			public bool Equals(IRechnungPoco obj1, IRechnungPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2)) return true;
				if (obj1 is null || obj2 is null) return false;
				// Objects of different types are never equal, even when their Ids match.
				if (obj1.GetType() != obj2.GetType()) return false;

				if(obj1 is RechnungPoco rp1)
					return KeyEqComparer.Equals(rp1, (RechnungPoco)obj2);

				if (obj1 is TageslieferscheinPoco rt1)
					return TageslieferscheinPoco.KeyEqComparer.Equals(rt1, (TageslieferscheinPoco)obj2);
	
				// Any implementing type other than RechnungPoco and TageslieferscheinPoco is
				// rejected rather than compared.
				throw new ArgumentOutOfRangeException(nameof(obj1));
			}

			public int GetHashCode(IRechnungPoco obj)
			{
				// Uses the object's own GetHashCode override, which for RechnungPoco is the Id
				// hash.
				return obj.GetHashCode();
			}
		}

		/// <summary>
		/// Ordering for header lists: nulls first, then by document date, expected documents first,
		/// number, type and Id.
		/// </summary>
		public readonly static IComparer<IRechnungPoco> SortComparerKopf = new SortComparer();
		class SortComparer : IComparer<IRechnungPoco>
		{
			public int Compare(IRechnungPoco x, IRechnungPoco y)
			{
				//Gleiche Objekte
				if (ReferenceEquals(x,y))
					return 0;
				
				//null-Werte zuerst
				if (y is null)
					return +1;

				// Two nulls were already caught by ReferenceEquals above, so exactly one side is
				// null here.
				if (x is null)
					return -1;

				//nach Datum
				int i = x.Belegdatum.Date.CompareTo(y.Belegdatum.Date);
				// Only the calendar date counts, so documents from 09:00 and 17:00 of the same day
				// tie and fall through to the next rule.
				if (i != 0)
					return i;

				//erwartete Belege zuerst
				bool expectedBeleg(IRechnungPoco p)
				{
					// Decides per concrete type whether a document counts as expected; an unknown
					// type or enum value counts as not expected.
					switch (p)
					{
						case RechnungPoco rp:
							switch (rp.Typ)
							{
								// For RechnungPoco only RechnungTyp.Expected counts as expected.
								case RechnungTyp.Expected:
									return true;
								case RechnungTyp.Invoiced:
								case RechnungTyp.Manual:
									return false;
								default:
									return false;
							}
						case TageslieferscheinPoco tp:
							switch (tp.Typ)
							{
								// For TageslieferscheinPoco both Expected and ExpectedInvoice
								// count as expected.
								case TageslieferscheinTyp.Expected:
								case TageslieferscheinTyp.ExpectedInvoice:
									return true;
								default:
									return false;
							}

						default:
							return false;
					}
				};

				// If x is expected and y is not, x sorts first (-1); the reverse gives +1.
				bool b = expectedBeleg(x), b2 = expectedBeleg(y);
				if (b != b2)
					return (!b ? 1 : -1);

				//nach Belegnummer (numerische Belegnummern numerisch sortieren, sonst waere nach stringCompare #10 vor #5)
				bool numeric_x = decimal.TryParse(x.Belegnummer?.Trim(), out decimal val_x);
				// Both numbers are trimmed before parsing, so " 5" still parses as 5. A null
				// Belegnummer counts as not numeric.
				bool numeric_y = decimal.TryParse(y.Belegnummer?.Trim(), out decimal val_y);
				// The parse uses the current culture, so which strings are numeric can depend on
				// it. Numeric numbers sort before non-numeric ones.
				if (numeric_x != numeric_y)
					return !numeric_x ? 1 : -1;
				// Equal numeric values such as "5" and "05" are not settled here and fall through
				// to the string comparison, where "05" sorts first.
				if (numeric_x && val_x != val_y)
					return val_x < val_y ? -1 : 1;

				// Reached for two non-numeric numbers or equal numeric values; an ordinal
				// comparison that ignores case, in which a null number sorts before any string.
				// After it, a RechnungPoco sorts before another type, and the Id difference breaks
				// the last tie.
				int i2 = string.Compare(x.Belegnummer, y.Belegnummer, System.StringComparison.OrdinalIgnoreCase);
				if (i2 != 0)
					return i2;

				//nach Typ
				if (x.GetType() != y.GetType())
					return (x is RechnungPoco ? -1 : +1);

				//nach Id
				return x.Id - y.Id;
			}
		}

		/// <summary>
		/// Parameterless constructor; every property starts at its default, so RechnungsPositionen
		/// is null until assigned.
		/// </summary>
		public RechnungPoco()
		{
		}

    }
}
