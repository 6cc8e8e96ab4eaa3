/*
 * Holds one position of an Alphaschein: amounts, match and approval state, evidence flags, and
 * references to related delivery notes, credit notes, users and other Alphascheine, all exposed as
 * data-contract members for serialisation. Identity is the Id alone: EqualsKey, GetHashCode,
 * CompareKey and the nested KeyEqualityComparer all look only at it. EqualsFull and
 * GetChangedProperties compare every data member and hand nested objects on to their own
 * EqualsFull. CopyIntoInternal shares nested references, while CopyDeepIntoInternal clones them
 * through CopyDeep; both first let the base class copy its part. SortComparerKopf orders positions
 * by date, then Expected type, then Belegnummer, then Id.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	/// <summary>
	/// With DataContract, the data-contract serializer writes only members marked DataMember, so
	/// IstZuschlag further down is not part of the serialised form.
	/// </summary>
	[DataContract]
	public class AlphascheinPoco : BasePoco, IRechnungPositionPoco
	{
		/// <summary>
		/// The only value behind identity: EqualsKey, GetHashCode, CompareKey, KeyEqualityComparer
		/// and CopyKeyOnly read nothing else. Every ChangedPropertyPoco entry also takes its Key
		/// from this value.
		/// </summary>
		[DataMember]
		[Key]
		public virtual int Id { get; set; }
		[DataMember]
		public virtual AlphascheinTyp Typ { get; set; }
		[DataMember]
		public virtual string Belegnummer { get; set; }
		[DataMember]
		public virtual DateTime Belegdatum { get; set; }
		[DataMember]
		public virtual VertriebswegPoco Vertriebsweg { get; set; }
		[DataMember]
		public virtual int Pos { get; set; }
		/// <summary>
		/// Nullable amounts are compared with lifted operators in the comparison methods, so null
		/// and 0 count as different; an old Menge of null and a new Menge of 0 records a change.
		/// </summary>
		[DataMember]
		public virtual decimal? Menge { get; set; }
		[DataMember]
		public virtual decimal? Matches_Menge { get; set; }
		[DataMember]
		public virtual decimal Wert { get; set; }
		[DataMember]
		public virtual decimal WertRechnung { get; set; }
		[DataMember]
		public virtual decimal? Matches_Wert { get; set; }
		[DataMember]
		public virtual bool Matches_HabenDifferenz { get; set; }
		[DataMember]
		public virtual bool Match_Freigegeben { get; set; }
		[DataMember]
		public virtual int EigeneDokumente { get; set; }
		[DataMember]
		public virtual AlphascheinAuftragsartEnum Auftragsart { get; set; }
		[DataMember]
		public virtual UserPoco FreigegebenDurch { get; set; }
		[DataMember]
		public virtual DateTime? FreigegebenAm { get; set; }
		[DataMember]
		public virtual int? FreigegebenNummer { get; set; }
		[DataMember]
		public virtual string FreigabeBemerkung { get; set; }
		/// <summary>
		/// Compared element by element in list order, so the same positions in a different order
		/// count as a change and make EqualsFull return false.
		/// </summary>
		[DataMember]
		public virtual List<AlphascheinPositionPoco> AlphascheinPositionen { get; set; }
		[DataMember]
		public virtual decimal? Ersparnisse { get; set; }
		[DataMember]
		public virtual decimal? ErsparnisseNR { get; set; }
		[DataMember]
		public virtual bool ReceivedAlphMatchesWertAlreadyUsed { get; set; }
		[DataMember]
		public virtual bool ReceivedAlphHasMorePositions { get; set; }
		[DataMember]
		public virtual TageslieferscheinPoco Tageslieferschein { get; set; }
		[DataMember]
		public virtual GutschriftPoco Gutschrift { get; set; }
		[DataMember]
		public virtual bool EvidenzVorschlaegeOffen { get; set; }
		[DataMember]
		public virtual bool EvidenzVorschlaegeBearbeitet { get; set; }
		[DataMember]
		public virtual bool EvidenzAngelegt { get; set; }
		[DataMember]
		public virtual bool IstManuelleEvidenzPosition { get; set; }
		[DataMember]
		public virtual decimal? ZuschlaegeTageslieferschein { get; set; }
		[DataMember]
		public virtual bool DidMatchTageslieferschein { get; set; }
		[DataMember]
		public virtual int PosNrSAP { get; set; }
		[DataMember]
		public virtual bool IstDifferenz { get; set; }
		[DataMember]
		public virtual ZuschlagTyp ZuschlagTyp { get; set; }
		/// <summary>
		/// This member and HerausgeloestVon hold another AlphascheinPoco, so full comparison and
		/// deep copy descend into that object's members as well.
		/// </summary>
		[DataMember]
		public virtual AlphascheinPoco AlphascheinFreigabeAufgehoben { get; set; }
		[DataMember]
		public virtual TageslieferscheinPositionZuschlagPoco TageslieferscheinPositionZuschlag { get; set; }
		[DataMember]
		public virtual bool IstDifferenzBuchungsdaten { get; set; }
		[DataMember]
		public virtual TageslieferscheinPoco AlreadyMatchedTageslieferschein { get; set; }
		[DataMember]
		public virtual string Auftragsnummer { get; set; }
		[DataMember]
		public virtual string LieferantenName { get; set; }
		[DataMember]
		public virtual ArchiveNodePoco RekoLieferant { get; set; }
		[DataMember]
		public virtual bool LieferscheinIstRechnung { get; set; }
		[DataMember]
		public virtual AlphascheinPoco HerausgeloestVon { get; set; }
		[DataMember]
		public virtual bool HerausgeloestReduziertAusgangswert { get; set; }
		[DataMember]
		public virtual LieferscheinHerausloesenArt HerausloesenArt { get; set; }
		[DataMember]
		public virtual string ExternalSystemRef { get; set; }

		/// <summary>
		/// Prüft die Identität über Id
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			// The same reference is equal at once, without reading the Id.
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact runtime type, so a derived instance with the same Id is not
			// key-equal to a plain AlphascheinPoco.
			if ((obj == null) || (this.GetType() != obj.GetType())) return false;
			var that = obj as AlphascheinPoco;
			// The type check above guarantees the as-cast yields a non-null object here.
			return that.Id == this.Id;
		}
		/// <summary>
		/// Vergleicht zwei Identitätsobjekte
		/// </summary>
		public static int CompareKey(AlphascheinPoco x, AlphascheinPoco y)
		{
			// Orders by Id only; Id 3 against Id 8 gives a negative result and sorts 3 first.
			var result = 0;
			result = x.Id.CompareTo(y.Id);
			return result;
		}
		public override int GetHashCode()
		{
			// Hashes the same single value that EqualsKey compares, so key-equal objects land in
			// the same hash bucket.
			return Id.GetHashCode();
		}

		/// <summary>
		/// Vergleicht die Objekte und gibt ungleiche Werte aus
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{ // mehrere Fehlerquellen: enthaltene Objekte, Collection von enthaltenen Objekten
			// Null is allowed and means "no previous state"; any non-null object of another type
			// is rejected with an ArgumentException.
			var oldAlphaschein = oldObj as AlphascheinPoco;
			if (oldAlphaschein == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ AlphascheinPoco sein.", "oldObj");

			var result = new List<ChangedPropertyPoco>();
			// Without a previous state a default instance is the baseline, so every member
			// differing from its default is reported; an object with Id 5 yields an Id entry from
			// 0 to 5.
			if (oldAlphaschein == null)
				oldAlphaschein = new AlphascheinPoco();

			// Unlike EqualsFull, this method does not stop at the first difference; it collects
			// one entry per differing member, keyed by the current Id even when the Id itself
			// changed.
			if (oldAlphaschein.Id != Id) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Id", NewValue = Id, OldValue = oldAlphaschein.Id, Key = Id.ToString()
				});
			if (oldAlphaschein.Typ != Typ) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Typ", NewValue = Typ, OldValue = oldAlphaschein.Typ, Key = Id.ToString()
				});
			// Strings are compared by value with ==, which is ordinal and case-sensitive; null and
			// an empty string count as different.
			if (oldAlphaschein.Belegnummer != Belegnummer) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Belegnummer", NewValue = Belegnummer, OldValue = oldAlphaschein.Belegnummer, Key = Id.ToString()
				});
			// The full DateTime is compared, including the time of day, whereas SortComparer looks
			// only at the date part.
			if (oldAlphaschein.Belegdatum != Belegdatum) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Belegdatum", NewValue = Belegdatum, OldValue = oldAlphaschein.Belegdatum, Key = Id.ToString()
				});
			// Nested objects: when the old value is set, its EqualsFull decides; when it is null
			// the ?? falls back to reference equality, which is true only if the new value is null
			// too.
			if (!(oldAlphaschein.Vertriebsweg?.EqualsFull(Vertriebsweg) ?? oldAlphaschein.Vertriebsweg == Vertriebsweg)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Vertriebsweg", NewValue = Vertriebsweg, OldValue = oldAlphaschein.Vertriebsweg, Key = Id.ToString()
				});
			if (oldAlphaschein.Pos != Pos) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Pos", NewValue = Pos, OldValue = oldAlphaschein.Pos, Key = Id.ToString()
				});
			// Lifted comparison of decimal?: two nulls are equal, null against any number is a
			// change.
			if (oldAlphaschein.Menge != Menge) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Menge", NewValue = Menge, OldValue = oldAlphaschein.Menge, Key = Id.ToString()
				});
			if (oldAlphaschein.Matches_Menge != Matches_Menge) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Matches_Menge", NewValue = Matches_Menge, OldValue = oldAlphaschein.Matches_Menge, Key = Id.ToString()
				});
			if (oldAlphaschein.Wert != Wert) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Wert", NewValue = Wert, OldValue = oldAlphaschein.Wert, Key = Id.ToString()
				});
			if (oldAlphaschein.WertRechnung != WertRechnung) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "WertRechnung", NewValue = WertRechnung, OldValue = oldAlphaschein.WertRechnung, Key = Id.ToString()
				});
			if (oldAlphaschein.Matches_Wert != Matches_Wert) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Matches_Wert", NewValue = Matches_Wert, OldValue = oldAlphaschein.Matches_Wert, Key = Id.ToString()
				});
			if (oldAlphaschein.Matches_HabenDifferenz != Matches_HabenDifferenz) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Matches_HabenDifferenz", NewValue = Matches_HabenDifferenz, OldValue = oldAlphaschein.Matches_HabenDifferenz, Key = Id.ToString()
				});
			if (oldAlphaschein.Match_Freigegeben != Match_Freigegeben) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Match_Freigegeben", NewValue = Match_Freigegeben, OldValue = oldAlphaschein.Match_Freigegeben, Key = Id.ToString()
				});
			if (oldAlphaschein.EigeneDokumente != EigeneDokumente) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "EigeneDokumente", NewValue = EigeneDokumente, OldValue = oldAlphaschein.EigeneDokumente, Key = Id.ToString()
				});
			if (oldAlphaschein.Auftragsart != Auftragsart) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Auftragsart", NewValue = Auftragsart, OldValue = oldAlphaschein.Auftragsart, Key = Id.ToString()
				});
			if (!(oldAlphaschein.FreigegebenDurch?.EqualsFull(FreigegebenDurch) ?? oldAlphaschein.FreigegebenDurch == FreigegebenDurch)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "FreigegebenDurch", NewValue = FreigegebenDurch, OldValue = oldAlphaschein.FreigegebenDurch, Key = Id.ToString()
				});
			if (oldAlphaschein.FreigegebenAm != FreigegebenAm) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "FreigegebenAm", NewValue = FreigegebenAm, OldValue = oldAlphaschein.FreigegebenAm, Key = Id.ToString()
				});
			if (oldAlphaschein.FreigegebenNummer != FreigegebenNummer) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "FreigegebenNummer", NewValue = FreigegebenNummer, OldValue = oldAlphaschein.FreigegebenNummer, Key = Id.ToString()
				});
			if (oldAlphaschein.FreigabeBemerkung != FreigabeBemerkung) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "FreigabeBemerkung", NewValue = FreigabeBemerkung, OldValue = oldAlphaschein.FreigabeBemerkung, Key = Id.ToString()
				});
			// Lists are first compared by count, with null treated as 0, so null and an empty list
			// raise no entry. Only with equal counts are elements paired by index through
			// EqualsFull, which keeps the index within the current list's range.
			if ((oldAlphaschein.AlphascheinPositionen?.Count ?? 0) != (AlphascheinPositionen?.Count ?? 0)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "AlphascheinPositionen", NewValue = AlphascheinPositionen, OldValue = oldAlphaschein.AlphascheinPositionen, Key = Id.ToString()
				});
			else if (oldAlphaschein.AlphascheinPositionen != null && oldAlphaschein.AlphascheinPositionen.Where((w1, index) => !w1.EqualsFull(this.AlphascheinPositionen[index])).Any())
				result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "AlphascheinPositionen", NewValue = AlphascheinPositionen, OldValue = oldAlphaschein.AlphascheinPositionen, Key = Id.ToString()
				});
			if (oldAlphaschein.Ersparnisse != Ersparnisse) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Ersparnisse", NewValue = Ersparnisse, OldValue = oldAlphaschein.Ersparnisse, Key = Id.ToString()
				});
			if (oldAlphaschein.ErsparnisseNR != ErsparnisseNR) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ErsparnisseNR", NewValue = ErsparnisseNR, OldValue = oldAlphaschein.ErsparnisseNR, Key = Id.ToString()
				});
			if (oldAlphaschein.ReceivedAlphMatchesWertAlreadyUsed != ReceivedAlphMatchesWertAlreadyUsed) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ReceivedAlphMatchesWertAlreadyUsed", NewValue = ReceivedAlphMatchesWertAlreadyUsed, OldValue = oldAlphaschein.ReceivedAlphMatchesWertAlreadyUsed, Key = Id.ToString()
				});
			if (oldAlphaschein.ReceivedAlphHasMorePositions != ReceivedAlphHasMorePositions) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ReceivedAlphHasMorePositions", NewValue = ReceivedAlphHasMorePositions, OldValue = oldAlphaschein.ReceivedAlphHasMorePositions, Key = Id.ToString()
				});
			// Same null-aware pattern as for Vertriebsweg; whether two delivery notes are equal is
			// decided by the old value's EqualsFull.
			if (!(oldAlphaschein.Tageslieferschein?.EqualsFull(Tageslieferschein) ?? oldAlphaschein.Tageslieferschein == Tageslieferschein)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Tageslieferschein", NewValue = Tageslieferschein, OldValue = oldAlphaschein.Tageslieferschein, Key = Id.ToString()
				});
			if (!(oldAlphaschein.Gutschrift?.EqualsFull(Gutschrift) ?? oldAlphaschein.Gutschrift == Gutschrift)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Gutschrift", NewValue = Gutschrift, OldValue = oldAlphaschein.Gutschrift, Key = Id.ToString()
				});
			if (oldAlphaschein.EvidenzVorschlaegeOffen != EvidenzVorschlaegeOffen) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "EvidenzVorschlaegeOffen", NewValue = EvidenzVorschlaegeOffen, OldValue = oldAlphaschein.EvidenzVorschlaegeOffen, Key = Id.ToString()
				});
			if (oldAlphaschein.EvidenzVorschlaegeBearbeitet != EvidenzVorschlaegeBearbeitet) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "EvidenzVorschlaegeBearbeitet", NewValue = EvidenzVorschlaegeBearbeitet, OldValue = oldAlphaschein.EvidenzVorschlaegeBearbeitet, Key = Id.ToString()
				});
			if (oldAlphaschein.EvidenzAngelegt != EvidenzAngelegt) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "EvidenzAngelegt", NewValue = EvidenzAngelegt, OldValue = oldAlphaschein.EvidenzAngelegt, Key = Id.ToString()
				});
			if (oldAlphaschein.IstManuelleEvidenzPosition != IstManuelleEvidenzPosition) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "IstManuelleEvidenzPosition", NewValue = IstManuelleEvidenzPosition, OldValue = oldAlphaschein.IstManuelleEvidenzPosition, Key = Id.ToString()
				});
			if (oldAlphaschein.ZuschlaegeTageslieferschein != ZuschlaegeTageslieferschein) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ZuschlaegeTageslieferschein", NewValue = ZuschlaegeTageslieferschein, OldValue = oldAlphaschein.ZuschlaegeTageslieferschein, Key = Id.ToString()
				});
			if (oldAlphaschein.DidMatchTageslieferschein != DidMatchTageslieferschein) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "DidMatchTageslieferschein", NewValue = DidMatchTageslieferschein, OldValue = oldAlphaschein.DidMatchTageslieferschein, Key = Id.ToString()
				});
			if (oldAlphaschein.PosNrSAP != PosNrSAP) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "PosNrSAP", NewValue = PosNrSAP, OldValue = oldAlphaschein.PosNrSAP, Key = Id.ToString()
				});
			if (oldAlphaschein.IstDifferenz != IstDifferenz) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "IstDifferenz", NewValue = IstDifferenz, OldValue = oldAlphaschein.IstDifferenz, Key = Id.ToString()
				});
			if (oldAlphaschein.ZuschlagTyp != ZuschlagTyp) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ZuschlagTyp", NewValue = ZuschlagTyp, OldValue = oldAlphaschein.ZuschlagTyp, Key = Id.ToString()
				});
			// Descends into the referenced AlphascheinPoco through its own EqualsFull, which
			// repeats this whole member-by-member check on that object.
			if (!(oldAlphaschein.AlphascheinFreigabeAufgehoben?.EqualsFull(AlphascheinFreigabeAufgehoben) ?? oldAlphaschein.AlphascheinFreigabeAufgehoben == AlphascheinFreigabeAufgehoben)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "AlphascheinFreigabeAufgehoben", NewValue = AlphascheinFreigabeAufgehoben, OldValue = oldAlphaschein.AlphascheinFreigabeAufgehoben, Key = Id.ToString()
				});
			if (!(oldAlphaschein.TageslieferscheinPositionZuschlag?.EqualsFull(TageslieferscheinPositionZuschlag) ?? oldAlphaschein.TageslieferscheinPositionZuschlag == TageslieferscheinPositionZuschlag)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "TageslieferscheinPositionZuschlag", NewValue = TageslieferscheinPositionZuschlag, OldValue = oldAlphaschein.TageslieferscheinPositionZuschlag, Key = Id.ToString()
				});
			if (oldAlphaschein.IstDifferenzBuchungsdaten != IstDifferenzBuchungsdaten) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "IstDifferenzBuchungsdaten", NewValue = IstDifferenzBuchungsdaten, OldValue = oldAlphaschein.IstDifferenzBuchungsdaten, Key = Id.ToString()
				});
			if (!(oldAlphaschein.AlreadyMatchedTageslieferschein?.EqualsFull(AlreadyMatchedTageslieferschein) ?? oldAlphaschein.AlreadyMatchedTageslieferschein == AlreadyMatchedTageslieferschein)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "AlreadyMatchedTageslieferschein", NewValue = AlreadyMatchedTageslieferschein, OldValue = oldAlphaschein.AlreadyMatchedTageslieferschein, Key = Id.ToString()
				});
			if (oldAlphaschein.Auftragsnummer != Auftragsnummer) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "Auftragsnummer", NewValue = Auftragsnummer, OldValue = oldAlphaschein.Auftragsnummer, Key = Id.ToString()
				});
			if (oldAlphaschein.LieferantenName != LieferantenName) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "LieferantenName", NewValue = LieferantenName, OldValue = oldAlphaschein.LieferantenName, Key = Id.ToString()
				});
			if (!(oldAlphaschein.RekoLieferant?.EqualsFull(RekoLieferant) ?? oldAlphaschein.RekoLieferant == RekoLieferant)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "RekoLieferant", NewValue = RekoLieferant, OldValue = oldAlphaschein.RekoLieferant, Key = Id.ToString()
				});
			if (oldAlphaschein.LieferscheinIstRechnung != LieferscheinIstRechnung) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "LieferscheinIstRechnung", NewValue = LieferscheinIstRechnung, OldValue = oldAlphaschein.LieferscheinIstRechnung, Key = Id.ToString()
				});
			if (!(oldAlphaschein.HerausgeloestVon?.EqualsFull(HerausgeloestVon) ?? oldAlphaschein.HerausgeloestVon == HerausgeloestVon)) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "HerausgeloestVon", NewValue = HerausgeloestVon, OldValue = oldAlphaschein.HerausgeloestVon, Key = Id.ToString()
				});
			if (oldAlphaschein.HerausgeloestReduziertAusgangswert != HerausgeloestReduziertAusgangswert) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "HerausgeloestReduziertAusgangswert", NewValue = HerausgeloestReduziertAusgangswert, OldValue = oldAlphaschein.HerausgeloestReduziertAusgangswert, Key = Id.ToString()
				});
			if (oldAlphaschein.HerausloesenArt != HerausloesenArt) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "HerausloesenArt", NewValue = HerausloesenArt, OldValue = oldAlphaschein.HerausloesenArt, Key = Id.ToString()
				});
			if (oldAlphaschein.ExternalSystemRef != ExternalSystemRef) result.Add(new ChangedPropertyPoco()
			{ Class = "AlphascheinPoco", Property = "ExternalSystemRef", NewValue = ExternalSystemRef, OldValue = oldAlphaschein.ExternalSystemRef, Key = Id.ToString()
				});

			// Entries follow member declaration order; an empty list means no member differs.
			return result;
		}
		/// <summary>
		/// Prüft die Gleichheit aller Felder
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			// The as-cast accepts any AlphascheinPoco including derived types; null or another
			// type gives false.
			var other = obj as AlphascheinPoco;
			if (other == null) return false;
			// Checks run in declaration order and return false at the first difference, so later
			// members are not inspected.
			if (other.Id != Id) return false;
			if (other.Typ != Typ) return false;
			if (other.Belegnummer != Belegnummer) return false;
			if (other.Belegdatum != Belegdatum) return false;
			// The other object's EqualsFull is called with this object's value, the reverse
			// direction of GetChangedProperties.
			if (!(other.Vertriebsweg?.EqualsFull(Vertriebsweg) ?? other.Vertriebsweg == Vertriebsweg)) return false;
			if (other.Pos != Pos) return false;
			if (other.Menge != Menge) return false;
			if (other.Matches_Menge != Matches_Menge) return false;
			if (other.Wert != Wert) return false;
			if (other.WertRechnung != WertRechnung) return false;
			if (other.Matches_Wert != Matches_Wert) return false;
			if (other.Matches_HabenDifferenz != Matches_HabenDifferenz) return false;
			if (other.Match_Freigegeben != Match_Freigegeben) return false;
			if (other.EigeneDokumente != EigeneDokumente) return false;
			if (other.Auftragsart != Auftragsart) return false;
			if (!(other.FreigegebenDurch?.EqualsFull(FreigegebenDurch) ?? other.FreigegebenDurch == FreigegebenDurch)) return false;
			if (other.FreigegebenAm != FreigegebenAm) return false;
			if (other.FreigegebenNummer != FreigegebenNummer) return false;
			if (other.FreigabeBemerkung != FreigabeBemerkung) return false;
			// Counts are compared as int?, so a null list and an empty list differ here, unlike in
			// GetChangedProperties where both count as 0. Elements are then paired by index as
			// there.
			if (other.AlphascheinPositionen?.Count != AlphascheinPositionen?.Count) return false;
			else if (other.AlphascheinPositionen != null && other.AlphascheinPositionen.Where((w1, index) => !w1.EqualsFull(this.AlphascheinPositionen[index])).Any())
				return false;
			if (other.Ersparnisse != Ersparnisse) return false;
			if (other.ErsparnisseNR != ErsparnisseNR) return false;
			if (other.ReceivedAlphMatchesWertAlreadyUsed != ReceivedAlphMatchesWertAlreadyUsed) return false;
			if (other.ReceivedAlphHasMorePositions != ReceivedAlphHasMorePositions) return false;
			if (!(other.Tageslieferschein?.EqualsFull(Tageslieferschein) ?? other.Tageslieferschein == Tageslieferschein)) return false;
			if (!(other.Gutschrift?.EqualsFull(Gutschrift) ?? other.Gutschrift == Gutschrift)) return false;
			if (other.EvidenzVorschlaegeOffen != EvidenzVorschlaegeOffen) return false;
			if (other.EvidenzVorschlaegeBearbeitet != EvidenzVorschlaegeBearbeitet) return false;
			if (other.EvidenzAngelegt != EvidenzAngelegt) return false;
			if (other.IstManuelleEvidenzPosition != IstManuelleEvidenzPosition) return false;
			if (other.ZuschlaegeTageslieferschein != ZuschlaegeTageslieferschein) return false;
			if (other.DidMatchTageslieferschein != DidMatchTageslieferschein) return false;
			if (other.PosNrSAP != PosNrSAP) return false;
			if (other.IstDifferenz != IstDifferenz) return false;
			if (other.ZuschlagTyp != ZuschlagTyp) return false;
			if (!(other.AlphascheinFreigabeAufgehoben?.EqualsFull(AlphascheinFreigabeAufgehoben) ?? other.AlphascheinFreigabeAufgehoben == AlphascheinFreigabeAufgehoben)) return false;
			if (!(other.TageslieferscheinPositionZuschlag?.EqualsFull(TageslieferscheinPositionZuschlag) ?? other.TageslieferscheinPositionZuschlag == TageslieferscheinPositionZuschlag)) return false;
			if (other.IstDifferenzBuchungsdaten != IstDifferenzBuchungsdaten) return false;
			if (!(other.AlreadyMatchedTageslieferschein?.EqualsFull(AlreadyMatchedTageslieferschein) ?? other.AlreadyMatchedTageslieferschein == AlreadyMatchedTageslieferschein)) return false;
			if (other.Auftragsnummer != Auftragsnummer) return false;
			if (other.LieferantenName != LieferantenName) return false;
			if (!(other.RekoLieferant?.EqualsFull(RekoLieferant) ?? other.RekoLieferant == RekoLieferant)) return false;
			if (other.LieferscheinIstRechnung != LieferscheinIstRechnung) return false;
			if (!(other.HerausgeloestVon?.EqualsFull(HerausgeloestVon) ?? other.HerausgeloestVon == HerausgeloestVon)) return false;
			if (other.HerausgeloestReduziertAusgangswert != HerausgeloestReduziertAusgangswert) return false;
			if (other.HerausloesenArt != HerausloesenArt) return false;
			if (other.ExternalSystemRef != ExternalSystemRef) return false;
			// Reached only when every data member matched; IstZuschlag and anything from the base
			// class are not compared.
			return true;
		}

		/// <summary>
		/// Supplies a fresh empty instance of the concrete type for the copy routines.
		/// </summary>
		public override ISelfFactory CreateInstanceInternal()
		{
			return new AlphascheinPoco();
		}

		/// <summary>
		/// Shallow copy: value members are assigned, and nested objects are shared by reference
		/// between source and destination.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination)
		{
			// Rejects destinations of any other type with an ArgumentException naming the actual
			// type.
			if (destination as AlphascheinPoco == null)
				throw new ArgumentException($"Argument is not of required type AlphascheinPoco but of type {destination.GetType()}.", nameof(destination));
			var copyDestination = destination as AlphascheinPoco;
			// The base part is copied before this class's members are assigned.
			base.CopyIntoInternal(copyDestination);

			copyDestination.Id = Id;
			copyDestination.Typ = Typ;
			copyDestination.Belegnummer = Belegnummer;
			copyDestination.Belegdatum = Belegdatum;
			copyDestination.Vertriebsweg = Vertriebsweg;
			copyDestination.Pos = Pos;
			copyDestination.Menge = Menge;
			copyDestination.Matches_Menge = Matches_Menge;
			copyDestination.Wert = Wert;
			copyDestination.WertRechnung = WertRechnung;
			copyDestination.Matches_Wert = Matches_Wert;
			copyDestination.Matches_HabenDifferenz = Matches_HabenDifferenz;
			copyDestination.Match_Freigegeben = Match_Freigegeben;
			copyDestination.EigeneDokumente = EigeneDokumente;
			copyDestination.Auftragsart = Auftragsart;
			copyDestination.FreigegebenDurch = FreigegebenDurch;
			copyDestination.FreigegebenAm = FreigegebenAm;
			copyDestination.FreigegebenNummer = FreigegebenNummer;
			copyDestination.FreigabeBemerkung = FreigabeBemerkung;
			// ToList builds a new list holding the same element objects, so adding or removing
			// entries in the copy leaves the source list unchanged, while edits to an element show
			// in both.
			copyDestination.AlphascheinPositionen = AlphascheinPositionen?.ToList();
			copyDestination.Ersparnisse = Ersparnisse;
			copyDestination.ErsparnisseNR = ErsparnisseNR;
			copyDestination.ReceivedAlphMatchesWertAlreadyUsed = ReceivedAlphMatchesWertAlreadyUsed;
			copyDestination.ReceivedAlphHasMorePositions = ReceivedAlphHasMorePositions;
			copyDestination.Tageslieferschein = Tageslieferschein;
			copyDestination.Gutschrift = Gutschrift;
			copyDestination.EvidenzVorschlaegeOffen = EvidenzVorschlaegeOffen;
			copyDestination.EvidenzVorschlaegeBearbeitet = EvidenzVorschlaegeBearbeitet;
			copyDestination.EvidenzAngelegt = EvidenzAngelegt;
			copyDestination.IstManuelleEvidenzPosition = IstManuelleEvidenzPosition;
			copyDestination.ZuschlaegeTageslieferschein = ZuschlaegeTageslieferschein;
			copyDestination.DidMatchTageslieferschein = DidMatchTageslieferschein;
			copyDestination.PosNrSAP = PosNrSAP;
			copyDestination.IstDifferenz = IstDifferenz;
			copyDestination.ZuschlagTyp = ZuschlagTyp;
			copyDestination.AlphascheinFreigabeAufgehoben = AlphascheinFreigabeAufgehoben;
			copyDestination.TageslieferscheinPositionZuschlag = TageslieferscheinPositionZuschlag;
			copyDestination.IstDifferenzBuchungsdaten = IstDifferenzBuchungsdaten;
			copyDestination.AlreadyMatchedTageslieferschein = AlreadyMatchedTageslieferschein;
			copyDestination.Auftragsnummer = Auftragsnummer;
			copyDestination.LieferantenName = LieferantenName;
			copyDestination.RekoLieferant = RekoLieferant;
			copyDestination.LieferscheinIstRechnung = LieferscheinIstRechnung;
			copyDestination.HerausgeloestVon = HerausgeloestVon;
			copyDestination.HerausgeloestReduziertAusgangswert = HerausgeloestReduziertAusgangswert;
			copyDestination.HerausloesenArt = HerausloesenArt;
			copyDestination.ExternalSystemRef = ExternalSystemRef;
		}

		/// <summary>
		/// Deep copy: same member order as the shallow copy, but every nested object and list
		/// element is replaced by its own CopyDeep result.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			if (destination as AlphascheinPoco == null)
				throw new ArgumentException($"Argument is not of required type AlphascheinPoco but of type {destination.GetType()}.", nameof(destination));
			var copyDestination = destination as AlphascheinPoco;
			base.CopyDeepIntoInternal(copyDestination);

			copyDestination.Id = Id;
			copyDestination.Typ = Typ;
			copyDestination.Belegnummer = Belegnummer;
			copyDestination.Belegdatum = Belegdatum;
			// The null-conditional call keeps a null reference null instead of creating an object.
			copyDestination.Vertriebsweg = Vertriebsweg?.CopyDeep();
			copyDestination.Pos = Pos;
			copyDestination.Menge = Menge;
			copyDestination.Matches_Menge = Matches_Menge;
			copyDestination.Wert = Wert;
			copyDestination.WertRechnung = WertRechnung;
			copyDestination.Matches_Wert = Matches_Wert;
			copyDestination.Matches_HabenDifferenz = Matches_HabenDifferenz;
			copyDestination.Match_Freigegeben = Match_Freigegeben;
			copyDestination.EigeneDokumente = EigeneDokumente;
			copyDestination.Auftragsart = Auftragsart;
			copyDestination.FreigegebenDurch = FreigegebenDurch?.CopyDeep();
			copyDestination.FreigegebenAm = FreigegebenAm;
			copyDestination.FreigegebenNummer = FreigegebenNummer;
			copyDestination.FreigabeBemerkung = FreigabeBemerkung;
			// Each position is deep-copied, so the new list shares neither the list nor its
			// elements with the source.
			copyDestination.AlphascheinPositionen = AlphascheinPositionen?.Select((n) => n.CopyDeep()).ToList();
			copyDestination.Ersparnisse = Ersparnisse;
			copyDestination.ErsparnisseNR = ErsparnisseNR;
			copyDestination.ReceivedAlphMatchesWertAlreadyUsed = ReceivedAlphMatchesWertAlreadyUsed;
			copyDestination.ReceivedAlphHasMorePositions = ReceivedAlphHasMorePositions;
			copyDestination.Tageslieferschein = Tageslieferschein?.CopyDeep();
			copyDestination.Gutschrift = Gutschrift?.CopyDeep();
			copyDestination.EvidenzVorschlaegeOffen = EvidenzVorschlaegeOffen;
			copyDestination.EvidenzVorschlaegeBearbeitet = EvidenzVorschlaegeBearbeitet;
			copyDestination.EvidenzAngelegt = EvidenzAngelegt;
			copyDestination.IstManuelleEvidenzPosition = IstManuelleEvidenzPosition;
			copyDestination.ZuschlaegeTageslieferschein = ZuschlaegeTageslieferschein;
			copyDestination.DidMatchTageslieferschein = DidMatchTageslieferschein;
			copyDestination.PosNrSAP = PosNrSAP;
			copyDestination.IstDifferenz = IstDifferenz;
			copyDestination.ZuschlagTyp = ZuschlagTyp;
			// Referenced Alphascheine are deep-copied too, through this same routine on the
			// referenced object.
			copyDestination.AlphascheinFreigabeAufgehoben = AlphascheinFreigabeAufgehoben?.CopyDeep();
			copyDestination.TageslieferscheinPositionZuschlag = TageslieferscheinPositionZuschlag?.CopyDeep();
			copyDestination.IstDifferenzBuchungsdaten = IstDifferenzBuchungsdaten;
			copyDestination.AlreadyMatchedTageslieferschein = AlreadyMatchedTageslieferschein?.CopyDeep();
			copyDestination.Auftragsnummer = Auftragsnummer;
			copyDestination.LieferantenName = LieferantenName;
			copyDestination.RekoLieferant = RekoLieferant?.CopyDeep();
			copyDestination.LieferscheinIstRechnung = LieferscheinIstRechnung;
			copyDestination.HerausgeloestVon = HerausgeloestVon?.CopyDeep();
			copyDestination.HerausgeloestReduziertAusgangswert = HerausgeloestReduziertAusgangswert;
			copyDestination.HerausloesenArt = HerausloesenArt;
			copyDestination.ExternalSystemRef = ExternalSystemRef;
		}
		/// <summary>
		/// Not a DataMember and not handled by GetChangedProperties, EqualsFull or either copy
		/// method, so every copy and every deserialised object starts with false.
		/// </summary>
		public bool IstZuschlag { get; set; } = false;
		/// <summary>
		/// Key-based comparer for hash collections such as Distinct or HashSet, where two instances
		/// with the same Id count as one.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
		/// <summary>
		/// Shared read-only instance of the private SortComparer for sorting positions.
		/// </summary>
		public static readonly IComparer<AlphascheinPoco> SortComparerKopf = new SortComparer();

		/// <summary>
		/// Adapts EqualsKey and GetHashCode to IEqualityComparer so collections can use Id
		/// identity.
		/// </summary>
		public class KeyEqualityComparer : IEqualityComparer<AlphascheinPoco>
		{

			public bool Equals(AlphascheinPoco obj1, AlphascheinPoco obj2)
			{
				// Two nulls or the same reference are equal.
				if (ReferenceEquals(obj1, obj2)) return true;
				// Exactly one null is never equal to an instance.
				if ((obj1 == null) || (obj2 == null)) return false;
				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(AlphascheinPoco obj)
			{
				// Delegates to the Id-based GetHashCode, consistent with Equals above.
				return obj.GetHashCode();
			}

		}
		/// <summary>
		/// Builds a new instance carrying only the Id and flagged IsKeyOnly; every other member
		/// keeps its default.
		/// </summary>
		public AlphascheinPoco CopyKeyOnly()
		{
			return new AlphascheinPoco()
			{
				Id = this.Id,
				IsKeyOnly = true

			};
		}
		/// <summary>
		/// Double braces escape literal braces; Id 7 with Belegnummer A12 gives { Id: 7,
		/// Belegnummer: "A12" }.
		/// </summary>
		public override string ToString()
		{
			return $"{{ Id: {Id}, Belegnummer: \"{Belegnummer}\" }}";
		}

		/// <summary>
		/// String concatenation turns a null Belegnummer into an empty text, giving "(Belegnummer
		/// )".
		/// </summary>
		public string DataToString() => "(Belegnummer " + Belegnummer + ")";

		/// <summary>
		/// Numeric view of Belegnummer, with -1 whenever parsing fails.
		/// </summary>
		public int BelegnummerInt
		{
			get
			{
				// int.TryParse with default integer style accepts surrounding whitespace and a
				// sign, so " 42 " gives 42. "A12", null or a value too large for int give -1, and
				// a Belegnummer of "-1" is indistinguishable from failure.
				if (int.TryParse(Belegnummer, out int piValue))
				{
					return piValue;
				}

				return -1;

			}
		}
		/// <summary>
		/// Sort keys in order: nulls first, date part of Belegdatum, Expected type before others,
		/// numeric Belegnummer before non-numeric, numeric value, case-insensitive ordinal
		/// Belegnummer, and finally Id.
		/// </summary>
		private class SortComparer : IComparer<AlphascheinPoco>
		{
			public int Compare(AlphascheinPoco x, AlphascheinPoco y)
			{
				// Only the Expected type counts; Received, Manual and any other value are treated
				// alike.
				bool expectedBeleg(AlphascheinPoco p)
				{
					switch (p.Typ)
					{
						case AlphascheinTyp.Expected:
							return true;
						case AlphascheinTyp.Received:
						case AlphascheinTyp.Manual:
							return false;
						default:
							return false;
					}
				}
				// The same reference, including two nulls, compares equal.
				if (ReferenceEquals(x, y))
				{
					return 0;
				}
				// A null y puts x after it, and a null x below puts x before y, so nulls sort to
				// the front.
				if (ReferenceEquals(null, y))
				{
					return 1;
				}
				if (null == x)
				{
					return -1;
				}
				// Only the calendar date counts here; two positions on the same day at different
				// times fall through to the later keys.
				var result_date = x.Belegdatum.Date.CompareTo(y.Belegdatum.Date);
				if (result_date != 0) return result_date;
				// Wenn es einen Zwei der Vorauskasse gibt, soll das zuerst angezeigt werden.
				var yZweiIstVorauskasse = expectedBeleg(x);
				var yEinsIstVorauskasse = expectedBeleg(y);
				// When exactly one side is Expected, that side sorts first; x Expected and y
				// Received returns -1.
				if (yZweiIstVorauskasse != yEinsIstVorauskasse)
				{
					if (yZweiIstVorauskasse == false)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				}
				// Versuche zu Zahlen zu parsen. Andernfalls ist es ein Alphanummerischer Wert.
				var yZwei = decimal.TryParse(x.Belegnummer?.Trim(), out decimal ZweiAlsZahl);
				// Both Belegnummern are trimmed before parsing as decimal under the current
				// culture; a null Belegnummer stays null and fails to parse.
				var yEins = decimal.TryParse(y.Belegnummer?.Trim(), out decimal EinsAlsZahl);
				// When only one side is numeric, the numeric one sorts first: x "15" and y "A7"
				// returns -1.
				if (yZwei != yEins)
				{
					// Einer ist eine Zahl, der andere nicht! Der mit der Zahl ist stets der höhere Wert anzusehen.
					if (yZwei == false)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				}
				else
				{
					// Beide Zahlen numerisch oder alphanummerisch.
					if (yZwei)
					{
						// Beides Zahlen, Vergleich stattfindet.
						if (ZweiAlsZahl != EinsAlsZahl)
						{
							// Both numeric and different: ascending by value, so "9" comes before
							// "10", the opposite of a plain string comparison.
							if (ZweiAlsZahl < EinsAlsZahl)
							{
								return -1;
							}
							else
							{
								return 1;
							}
						}
					}
				}

				// Reached when both are non-numeric or both parse to the same number. Equal
				// numbers fall back to the untrimmed text, so " 5" sorts before "5" because a
				// space precedes the digit, and "010" before "10".
				var result_beleg = string.Compare(x.Belegnummer, y.Belegnummer,
					System.StringComparison.OrdinalIgnoreCase);
				// A non-zero text result decides; otherwise the Id difference breaks the tie, e.g.
				// Id 3 against Id 8 gives -5 and puts 3 first.
				if (result_beleg != 0)
				{
					return result_beleg;
				}
				// Prüf-ID
				return x.Id - y.Id;
			}
		}
	}
}
