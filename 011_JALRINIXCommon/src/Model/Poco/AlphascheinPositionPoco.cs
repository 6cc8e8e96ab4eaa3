/*
 * Models one position line of an Alphaschein document as a serializable data object and implements
 * the comparison, change-tracking and copying routines its base class declares. Identity rests on
 * Id: EqualsKey, GetHashCode, CompareKey and the nested KeyEqualityComparer all reduce to Id, and
 * EqualsKey also demands the same runtime type. EqualsFull and GetChangedProperties walk every
 * data member in declaration order. They compare the referenced pocos through those pocos' own
 * EqualsFull and compare the Zuschlaege list element by element by index. CopyIntoInternal and
 * CopyDeepIntoInternal run the base copy first and then assign every data member; they differ only
 * in whether Kopf, FreigegebenDurch and the Zuschlaege elements are shared or deep copied. A few
 * computed members derive display flags from MatchTyp and ErwarteteAlphaPosWepId, check Code for
 * certain letters, and recompute unit prices from a value and a quantity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;
using DateTime = System.DateTime;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// With DataContract, DataContractSerializer writes only members marked DataMember.
    /// Ueberlieferungen and the computed flags and helpers further down therefore never travel with
    /// a serialized instance.
    /// </summary>
    [DataContract]
    public class AlphascheinPositionPoco : BasePoco
    {
        /// <summary>
        /// Id is the only value behind key equality, hashing and CompareKey. The Key attribute
        /// marks it as the key for frameworks that read DataAnnotations.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// Kopf is a reference to another poco. GetChangedProperties and EqualsFull compare it
        /// through its own EqualsFull. CopyIntoInternal shares the same instance, while
        /// CopyDeepIntoInternal gives the copy its own deep copy.
        /// </summary>
        [DataMember]
        public virtual AlphascheinPoco Kopf { get; set; }
        [DataMember]
        public virtual int PosNrSAP { get; set; }
        [DataMember]
        public virtual int PosNr { get; set; }
        [DataMember]
        public virtual string PosNrAnzeige { get; set; }
        [DataMember]
        public virtual decimal PosNrSort { get; set; }
        /// <summary>
        /// Because PZN is nullable, a missing value and any number, zero included, count as
        /// different in both comparison routines.
        /// </summary>
        [DataMember]
        public virtual int? PZN { get; set; }
        [DataMember]
        public virtual string Bezeichnung { get; set; }
        /// <summary>
        /// BestellDatum is not nullable, so a fresh instance holds DateTime.MinValue. When
        /// GetChangedProperties compares against a fresh instance, any real date shows up as a
        /// change from that minimum.
        /// </summary>
        [DataMember]
        public virtual DateTime BestellDatum { get; set; }
        [DataMember]
        public virtual string BestellNummer { get; set; }
        /// <summary>
        /// NettoPreis is the stored unit price. NettoPreisCalculated falls back to it only when
        /// Menge is zero.
        /// </summary>
        [DataMember]
        public virtual decimal NettoPreis { get; set; }
        [DataMember]
        public virtual decimal NettoWert { get; set; }
        [DataMember]
        public virtual MWStEnum MWSt { get; set; }
        /// <summary>
        /// These nullable amounts use lifted comparison, so null and 0 are reported as different
        /// values. Two nulls count as equal.
        /// </summary>
        [DataMember]
        public virtual decimal? UStInland { get; set; }
        [DataMember]
        public virtual decimal? UStAusland { get; set; }
        [DataMember]
        public virtual decimal? AVP { get; set; }
        [DataMember]
        public virtual decimal? AVPAusland { get; set; }
        [DataMember]
        public virtual decimal? ImportService { get; set; }
        /// <summary>
        /// Menge is the divisor in NettoPreisCalculated, which guards against the zero case.
        /// </summary>
        [DataMember]
        public virtual decimal Menge { get; set; }
        [DataMember]
        public virtual decimal MengeApi { get; set; }
        [DataMember]
        public virtual decimal MengeEffektivApi { get; set; }
        [DataMember]
        public virtual string Typ { get; set; }
        [DataMember]
        public virtual string Kiste { get; set; }
        [DataMember]
        public virtual string Charge { get; set; }
        [DataMember]
        public virtual string Code { get; set; }
        /// <summary>
        /// Zuschlaege is compared by position, so the same surcharges in another order count as
        /// changed. GetChangedProperties treats a null list like an empty one, whereas EqualsFull
        /// treats the two as different.
        /// </summary>
        [DataMember]
        public virtual List<AlphascheinPositionZuschlagPoco> Zuschlaege { get; set; }
        [DataMember]
        public virtual bool HatUnerledigteEvidenzen { get; set; }
        [DataMember]
        public virtual bool HatErledigteEvidenzen { get; set; }
        [DataMember]
        public virtual decimal StueckFolgeevidenz { get; set; }
        [DataMember]
        public virtual decimal BetragFolgeevidenz { get; set; }
        [DataMember]
        public virtual bool EvidenzVorschlaegeOffen { get; set; }
        [DataMember]
        public virtual bool EvidenzVorschlaegeBearbeitet { get; set; }
        [DataMember]
        public virtual bool IstManuelleEvidenzPosition { get; set; }
        /// <summary>
        /// FreigegebenDurch follows the same rules as Kopf: compared through its EqualsFull, shared
        /// in the shallow copy and deep copied in the deep copy.
        /// </summary>
        [DataMember]
        public virtual UserPoco FreigegebenDurch { get; set; }
        [DataMember]
        public virtual DateTime? FreigegebenAm { get; set; }
        [DataMember]
        public virtual string FreigabeBemerkung { get; set; }
        /// <summary>
        /// Matches_Wert may be null. Matches_PreisCalculated then uses 0 as the value.
        /// </summary>
        [DataMember]
        public virtual decimal? Matches_Wert { get; set; }
        [DataMember]
        public virtual decimal Matches_Menge { get; set; }
        [DataMember]
        public virtual decimal Matches_Preis { get; set; }
        [DataMember]
        public virtual string Matches_Charge { get; set; }
        [DataMember]
        public virtual bool IstBeigabe { get; set; }
        [DataMember]
        public virtual bool IstDifferenz { get; set; }
        [DataMember]
        public virtual decimal? Ersparnisse { get; set; }
        /// <summary>
        /// A non-zero ErwarteteAlphaPosWepId is required by both NotPersisted flags. Zero makes
        /// both of them false, whatever MatchTyp holds.
        /// </summary>
        [DataMember]
        public virtual int ErwarteteAlphaPosWepId { get; set; }
        [DataMember]
        public virtual bool IstErwarteteAlphaPos { get; set; }
        [DataMember]
        public virtual decimal? Rabatt { get; set; }
        /// <summary>
        /// MatchTyp decides which of the two NotPersisted flags can be true. DisplayBelow selects
        /// the first one, and any other value selects the second.
        /// </summary>
        [DataMember]
        public virtual AlphascheinPositionMatchTyp MatchTyp { get; set; }
        [DataMember]
        public virtual bool ExcludeFromMatching { get; set; }
        [DataMember]
        public virtual bool IstDifferenzBuchungsdaten { get; set; }

        /// <summary>
        /// One shared instance is enough because the comparer keeps no state of its own. Pass it to
        /// hashed collections or LINQ set operations to treat positions with the same Id as
        /// duplicates.
        /// </summary>
        public static AlphascheinPositionPoco.KeyEqualityComparer KeyEqComparer = new AlphascheinPositionPoco.KeyEqualityComparer();

        /// <summary>
        /// Adapts the key rules to IEqualityComparer: Equals delegates to EqualsKey, and
        /// GetHashCode delegates to the Id-based GetHashCode, so the two stay consistent.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<AlphascheinPositionPoco>
        {
            public bool Equals(AlphascheinPositionPoco obj1, AlphascheinPositionPoco obj2)
            {
                // If both arguments are the same instance, or both are null, they are equal. This
                // check runs before any member access.
                if (ReferenceEquals(obj1, obj2))
                    return true;
                // After the reference check, exactly one argument is null, so the pair cannot be
                // equal.
                if (obj1 is null || obj2 is null)
                    return false;

                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Two positions with the same Id always produce the same hash, as Equals requires.
            /// Distinct Ids usually spread into different buckets.
            /// </summary>
            public int GetHashCode(AlphascheinPositionPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Key equality: two instances match when they have the same exact runtime type and the
        /// same Id. No other member is consulted.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            // GetType is compared exactly, so an instance of a class derived from this one never
            // matches a plain instance, even with the same Id.
            if (obj is null || GetType() != obj.GetType())
                return false;


            return (obj as AlphascheinPositionPoco).Id == this.Id;
        }

        /// <summary>
        /// Orders positions ascending by Id and returns a negative, zero or positive value in the
        /// usual comparer convention. Both arguments are dereferenced directly.
        /// </summary>
        public static int CompareKey(AlphascheinPositionPoco x, AlphascheinPositionPoco y)
        {
            int cmpResult = 0;
            // The int Ids are widened to int? only to use that comparer. Neither value can be null
            // here, so the result matches a plain int comparison, e.g. Ids 3 and 7 give a negative
            // result.
            cmpResult = Comparer<int?>.Default.Compare(x.Id, y.Id);
            return cmpResult;
        }

        /// <summary>
        /// The hash depends only on Id. An instance whose Id changes while it sits in a hashed
        /// collection can no longer be found there under its new hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one ChangedPropertyPoco for each data member whose value differs from oldObj, in
        /// declaration order. Each entry records the class name, the property name, the new and old
        /// values and this instance's Id as Key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // The as cast accepts this type or a derived one. Any other non-null type is rejected
            // with an ArgumentException rather than silently reported as changed.
            var old = oldObj as AlphascheinPositionPoco;
            if (old is null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ AlphascheinPositionPoco sein.", "oldObj");

            var changedPropertyPocos = new List<ChangedPropertyPoco>();
            // A null oldObj is replaced by a fresh default instance. For a new position with Id 5,
            // Menge 2 and all else default, the result is an Id entry from 0 to 5 and a Menge
            // entry from 0 to 2, plus any other member that differs from its default.
            if (old is null)
                old = new AlphascheinPositionPoco();



            if (old.Id != this.Id)
            {
                // Key always comes from the current Id, so when Id itself changed, the entry
                // carries the new Id, not the old one.
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Id", NewValue = this.Id, OldValue = old.Id, Key = Id.ToString() });
            }
            // When old.Kopf is null, the null-coalescing fallback counts the pair as unchanged
            // only if the new Kopf is also null. Otherwise the decision rests on
            // AlphascheinPoco.EqualsFull.
            if (!(old.Kopf?.EqualsFull(this.Kopf) ?? old.Kopf == this.Kopf))
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Kopf", NewValue = this.Kopf, OldValue = old.Kopf, Key = Id.ToString() });
            }
            if (old.PosNrSAP != this.PosNrSAP)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "PosNrSAP", NewValue = this.PosNrSAP, OldValue = old.PosNrSAP, Key = Id.ToString() });
            }
            if (old.PosNr != this.PosNr)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "PosNr", NewValue = this.PosNr, OldValue = old.PosNr, Key = Id.ToString() });
            }
            // String members are compared with ==, which is ordinal and case-sensitive, so "10a"
            // and "10A" count as different. Null and an empty string also differ.
            if (old.PosNrAnzeige != this.PosNrAnzeige)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "PosNrAnzeige", NewValue = this.PosNrAnzeige, OldValue = old.PosNrAnzeige, Key = Id.ToString() });
            }
            if (old.PosNrSort != this.PosNrSort)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "PosNrSort", NewValue = this.PosNrSort, OldValue = old.PosNrSort, Key = Id.ToString() });
            } if (old.PZN != this.PZN)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "PZN", NewValue = this.PZN, OldValue = old.PZN, Key = Id.ToString() });
            }
            if (old.Bezeichnung != this.Bezeichnung)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = old.Bezeichnung, Key = Id.ToString() });
            }
            // BestellDatum is compared with DateTime equality, which looks at ticks only. Two
            // values with the same ticks but different Kind count as equal.
            if (old.BestellDatum != this.BestellDatum)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "BestellDatum", NewValue = this.BestellDatum, OldValue = old.BestellDatum, Key = Id.ToString() });
            }
            if (old.BestellNummer != this.BestellNummer)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "BestellNummer", NewValue = this.BestellNummer, OldValue = old.BestellNummer, Key = Id.ToString() });
            }
            // Decimal equality ignores scale, so 1.0m and 1.00m count as equal and produce no
            // entry. A real difference such as 1.00m and 1.01m does.
            if (old.NettoPreis != this.NettoPreis)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "NettoPreis", NewValue = this.NettoPreis, OldValue = old.NettoPreis, Key = Id.ToString() });
            }
            if (old.NettoWert != this.NettoWert)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "NettoWert", NewValue = this.NettoWert, OldValue = old.NettoWert, Key = Id.ToString() });
            }
            // The enum is compared by its underlying value.
            if (old.MWSt != this.MWSt)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "MWSt", NewValue = this.MWSt, OldValue = old.MWSt, Key = Id.ToString() });
            }
            // Lifted comparison on decimal?: null against 0 produces an entry, and null against
            // null does not.
            if (old.UStInland != this.UStInland)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "UStInland", NewValue = this.UStInland, OldValue = old.UStInland, Key = Id.ToString() });
            }
            if (old.UStAusland != this.UStAusland)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "UStAusland", NewValue = this.UStAusland, OldValue = old.UStAusland, Key = Id.ToString() });
            }
            if (old.AVP != this.AVP)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "AVP", NewValue = this.AVP, OldValue = old.AVP, Key = Id.ToString() });
            }
            if (old.AVPAusland != this.AVPAusland)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "AVPAusland", NewValue = this.AVPAusland, OldValue = old.AVPAusland, Key = Id.ToString() });
            }
            if (old.ImportService != this.ImportService)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "ImportService", NewValue = this.ImportService, OldValue = old.ImportService, Key = Id.ToString() });
            }
            if (old.Menge != this.Menge)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Menge", NewValue = this.Menge, OldValue = old.Menge, Key = Id.ToString() });
            }
            if (old.MengeApi != this.MengeApi)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "MengeApi", NewValue = this.MengeApi, OldValue = old.MengeApi, Key = Id.ToString() });
            }
            if (old.MengeEffektivApi != this.MengeEffektivApi)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "MengeEffektivApi", NewValue = this.MengeEffektivApi, OldValue = old.MengeEffektivApi, Key = Id.ToString() });
            }
            if (old.Typ != this.Typ)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Typ", NewValue = this.Typ, OldValue = old.Typ, Key = Id.ToString() });
            }
            if (old.Kiste != this.Kiste)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Kiste", NewValue = this.Kiste, OldValue = old.Kiste, Key = Id.ToString() });
            }
            if (old.Charge != this.Charge)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Charge", NewValue = this.Charge, OldValue = old.Charge, Key = Id.ToString() });
            }
            if (old.Code != this.Code)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Code", NewValue = this.Code, OldValue = old.Code, Key = Id.ToString() });
            }

            // Counts are compared first, with a null list taken as 0 elements. A null old list
            // against an empty new list is therefore not reported, while 2 old elements against 3
            // new ones produce a single entry carrying both whole lists.
            if ((old.Zuschlaege?.Count ?? 0) != (this.Zuschlaege?.Count ?? 0))
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Zuschlaege", NewValue = this.Zuschlaege, OldValue = old.Zuschlaege, Key = Id.ToString() });
            }
            else
            {
                // This branch runs only when the counts are equal, so indexing the current list by
                // the old list's index stays in range. For old [a, b] and new [a, b2], where b2
                // fails EqualsFull against b, one Zuschlaege entry is added. An empty old list
                // yields no elements and adds nothing.
                if (old.Zuschlaege != null && old.Zuschlaege.Where((w1, index) => !w1.EqualsFull(Zuschlaege[index])).Any())
                {
                    changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Zuschlaege", NewValue = this.Zuschlaege, OldValue = old.Zuschlaege, Key = Id.ToString() });
                }
            }

            if (old.HatUnerledigteEvidenzen != this.HatUnerledigteEvidenzen)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "HatUnerledigteEvidenzen", NewValue = this.HatUnerledigteEvidenzen, OldValue = old.HatUnerledigteEvidenzen, Key = Id.ToString() });
            }
            if (old.HatErledigteEvidenzen != this.HatErledigteEvidenzen)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "HatErledigteEvidenzen", NewValue = this.HatErledigteEvidenzen, OldValue = old.HatErledigteEvidenzen, Key = Id.ToString() });
            }
            if (old.StueckFolgeevidenz != this.StueckFolgeevidenz)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "StueckFolgeevidenz", NewValue = this.StueckFolgeevidenz, OldValue = old.StueckFolgeevidenz, Key = Id.ToString() });
            }
            if (old.BetragFolgeevidenz != this.BetragFolgeevidenz)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "BetragFolgeevidenz", NewValue = this.BetragFolgeevidenz, OldValue = old.BetragFolgeevidenz, Key = Id.ToString() });
            }
            if (old.EvidenzVorschlaegeOffen != this.EvidenzVorschlaegeOffen)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "EvidenzVorschlaegeOffen", NewValue = this.EvidenzVorschlaegeOffen, OldValue = old.EvidenzVorschlaegeOffen, Key = Id.ToString() });
            }
            if (old.EvidenzVorschlaegeBearbeitet != this.EvidenzVorschlaegeBearbeitet)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "EvidenzVorschlaegeBearbeitet", NewValue = this.EvidenzVorschlaegeBearbeitet, OldValue = old.EvidenzVorschlaegeBearbeitet, Key = Id.ToString() });
            }
            if (old.IstManuelleEvidenzPosition != this.IstManuelleEvidenzPosition)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "IstManuelleEvidenzPosition", NewValue = this.IstManuelleEvidenzPosition, OldValue = old.IstManuelleEvidenzPosition, Key = Id.ToString() });
            }
            // Same null handling as Kopf: a null old FreigegebenDurch counts as unchanged only
            // when the new one is also null.
            if (!(old.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? old.FreigegebenDurch == this.FreigegebenDurch))
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "FreigegebenDurch", NewValue = this.FreigegebenDurch, OldValue = old.FreigegebenDurch, Key = Id.ToString() });
            }
            // Nullable DateTime comparison: clearing a release date, or setting a first one, both
            // produce an entry.
            if (old.FreigegebenAm != this.FreigegebenAm)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "FreigegebenAm", NewValue = this.FreigegebenAm, OldValue = old.FreigegebenAm, Key = Id.ToString() });
            }
            if (old.FreigabeBemerkung != this.FreigabeBemerkung)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "FreigabeBemerkung", NewValue = this.FreigabeBemerkung, OldValue = old.FreigabeBemerkung, Key = Id.ToString() });
            }
            if (old.Matches_Wert != this.Matches_Wert)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Matches_Wert", NewValue = this.Matches_Wert, OldValue = old.Matches_Wert, Key = Id.ToString() });
            }
            if (old.Matches_Menge != this.Matches_Menge)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Matches_Menge", NewValue = this.Matches_Menge, OldValue = old.Matches_Menge, Key = Id.ToString() });
            }
            if (old.Matches_Preis != this.Matches_Preis)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Matches_Preis", NewValue = this.Matches_Preis, OldValue = old.Matches_Preis, Key = Id.ToString() });
            }
            if (old.Matches_Charge != this.Matches_Charge)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Matches_Charge", NewValue = this.Matches_Charge, OldValue = old.Matches_Charge, Key = Id.ToString() });
            }
            if (old.IstBeigabe != this.IstBeigabe)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "IstBeigabe", NewValue = this.IstBeigabe, OldValue = old.IstBeigabe, Key = Id.ToString() });
            }
            if (old.IstDifferenz != this.IstDifferenz)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "IstDifferenz", NewValue = this.IstDifferenz, OldValue = old.IstDifferenz, Key = Id.ToString() });
            }
            if (old.Ersparnisse != this.Ersparnisse)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Ersparnisse", NewValue = this.Ersparnisse, OldValue = old.Ersparnisse, Key = Id.ToString() });
            }
            if (old.ErwarteteAlphaPosWepId != this.ErwarteteAlphaPosWepId)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "ErwarteteAlphaPosWepId", NewValue = this.ErwarteteAlphaPosWepId, OldValue = old.ErwarteteAlphaPosWepId, Key = Id.ToString() });
            }
            if (old.IstErwarteteAlphaPos != this.IstErwarteteAlphaPos)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "IstErwarteteAlphaPos", NewValue = this.IstErwarteteAlphaPos, OldValue = old.IstErwarteteAlphaPos, Key = Id.ToString() });
            }
            if (old.Rabatt != this.Rabatt)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "Rabatt", NewValue = this.Rabatt, OldValue = old.Rabatt, Key = Id.ToString() });
            }
            if (old.MatchTyp != this.MatchTyp)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "MatchTyp", NewValue = this.MatchTyp, OldValue = old.MatchTyp, Key = Id.ToString() });
            }
            if (old.ExcludeFromMatching != this.ExcludeFromMatching)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "ExcludeFromMatching", NewValue = this.ExcludeFromMatching, OldValue = old.ExcludeFromMatching, Key = Id.ToString() });
            }
            if (old.IstDifferenzBuchungsdaten != this.IstDifferenzBuchungsdaten)
            {
                changedPropertyPocos.Add(new ChangedPropertyPoco() { Class = "AlphascheinPositionPoco", Property = "IstDifferenzBuchungsdaten", NewValue = this.IstDifferenzBuchungsdaten, OldValue = old.IstDifferenzBuchungsdaten, Key = Id.ToString() });
            }
        // The list is empty when nothing differs. Each property appears at most once, even though
        // Zuschlaege has two places where it can be reported.
        return changedPropertyPocos;
        }

        /// <summary>
        /// Member-by-member equality over every data member. It returns false at the first
        /// difference, so the order of the checks affects only speed, not the result.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            AlphascheinPositionPoco other = obj as AlphascheinPositionPoco;
            // A null argument or one of an unrelated type is never equal. Because of the as cast,
            // an instance of a derived type is still compared member by member, unlike in
            // EqualsKey.
            if (other == null)
            {
                return false;
            }
            if (other.Id != this.Id)
            {
                return false;
            }
            // The call runs from other's Kopf to this one's. If other.Kopf is null, the two are
            // equal only when this.Kopf is also null.
            if (!(other.Kopf?.EqualsFull(this.Kopf) ?? other.Kopf == this.Kopf))
            {
                return false;
            }
            if (other.PosNrSAP != this.PosNrSAP)
            {
                return false;
            }
            if (other.PosNr != this.PosNr)
            {
                return false;
            }
            if (other.PosNrAnzeige != this.PosNrAnzeige)
            {
                return false;
            }
            if (other.PosNrSort != this.PosNrSort)
            {
                return false;
            }
            if (other.PZN != this.PZN)
            {
                return false;
            }
            // Strings are compared ordinally and case-sensitively, and null is not equal to an
            // empty string.
            if (other.Bezeichnung != this.Bezeichnung)
            {
                return false;
            }
            if (other.BestellDatum != this.BestellDatum)
            {
                return false;
            }
            if (other.BestellNummer != this.BestellNummer)
            {
                return false;
            }
            // As in GetChangedProperties, decimal equality ignores scale, so 5.0m and 5.00m pass.
            if (other.NettoPreis != this.NettoPreis)
            {
                return false;
            }
            if (other.NettoWert != this.NettoWert)
            {
                return false;
            }
            if (other.MWSt != this.MWSt)
            {
                return false;
            }
            // For decimal?, two nulls are equal, while null and 0 are not.
            if (other.UStInland != this.UStInland)
            {
                return false;
            }
            if (other.UStAusland != this.UStAusland)
            {
                return false;
            }
            if (other.AVP != this.AVP)
            {
                return false;
            }
            if (other.AVPAusland != this.AVPAusland)
            {
                return false;
            }
            if (other.ImportService != this.ImportService)
            {
                return false;
            }
            if (other.Menge != this.Menge)
            {
                return false;
            }
            if (other.MengeApi != this.MengeApi)
            {
                return false;
            }
            if (other.MengeEffektivApi != this.MengeEffektivApi)
            {
                return false;
            }
            if (other.Typ != this.Typ)
            {
                return false;
            }
            if (other.Kiste != this.Kiste)
            {
                return false;
            }
            if (other.Charge != this.Charge)
            {
                return false;
            }
            if (other.Code != this.Code)
            {
                return false;
            }
            // The lifted count comparison treats a null list and an empty list as different,
            // because null is not equal to 0. When the counts match and other's list is non-null,
            // every element must pass EqualsFull against this list's element at the same index, so
            // order matters.
            if (other.Zuschlaege?.Count != this.Zuschlaege?.Count)
            {
                return false;
            }
            else if (other.Zuschlaege != null && other.Zuschlaege.Where((w1, index) => !w1.EqualsFull(this.Zuschlaege[index])).Any())
            {
                return false;
            }
            if (other.HatUnerledigteEvidenzen != this.HatUnerledigteEvidenzen)
            {
                return false;
            }
            if (other.HatErledigteEvidenzen != this.HatErledigteEvidenzen)
            {
                return false;
            }
            if (other.StueckFolgeevidenz != this.StueckFolgeevidenz)
            {
                return false;
            }
            if (other.BetragFolgeevidenz != this.BetragFolgeevidenz)
            {
                return false;
            }
            if (other.EvidenzVorschlaegeOffen != this.EvidenzVorschlaegeOffen)
            {
                return false;
            }
            if (other.EvidenzVorschlaegeBearbeitet != this.EvidenzVorschlaegeBearbeitet)
            {
                return false;
            }
            if (other.IstManuelleEvidenzPosition != this.IstManuelleEvidenzPosition)
            {
                return false;
            }
            // Same rule as for Kopf: a null FreigegebenDurch on other matches only a null on this
            // instance.
            if (!(other.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? other.FreigegebenDurch == this.FreigegebenDurch))
            {
                return false;
            }
            if (other.FreigegebenAm != this.FreigegebenAm)
            {
                return false;
            }
            if (other.FreigabeBemerkung != this.FreigabeBemerkung)
            {
                return false;
            }
            if (other.Matches_Wert != this.Matches_Wert)
            {
                return false;
            }
            if (other.Matches_Menge != this.Matches_Menge)
            {
                return false;
            }
            if (other.Matches_Preis != this.Matches_Preis)
            {
                return false;
            }
            if (other.Matches_Charge != this.Matches_Charge)
            {
                return false;
            }
            if (other.IstBeigabe != this.IstBeigabe)
            {
                return false;
            }
            if (other.IstDifferenz != this.IstDifferenz)
            {
                return false;
            }
            if (other.Ersparnisse != this.Ersparnisse)
            {
                return false;
            }
            if (other.ErwarteteAlphaPosWepId != this.ErwarteteAlphaPosWepId)
            {
                return false;
            }
            if (other.IstErwarteteAlphaPos != this.IstErwarteteAlphaPos)
            {
                return false;
            }
            if (other.Rabatt != this.Rabatt)
            {
                return false;
            }
            if (other.MatchTyp != this.MatchTyp)
            {
                return false;
            }
            if (other.ExcludeFromMatching != this.ExcludeFromMatching)
            {
                return false;
            }
            if (other.IstDifferenzBuchungsdaten != this.IstDifferenzBuchungsdaten)
            {
                return false;
            }

            // This is reached only after every data member has matched. Ueberlieferungen and the
            // computed members play no part.
            return true;
        }

        /// <summary>
        /// Returns a new default instance of this exact type through the ISelfFactory interface.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new AlphascheinPositionPoco();
        }

        /// <summary>
        /// Shallow copy into an existing instance. Values and strings are assigned, referenced
        /// pocos are shared, and Zuschlaege gets a new list holding the same element objects.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            AlphascheinPositionPoco destinationPoco = destination as AlphascheinPositionPoco;
            // A destination of an unrelated type is rejected before anything is written, so a
            // failed call leaves it untouched.
            if (destinationPoco == null)
            {
                throw new ArgumentException($"Argument is not of required type AlphascheinPositionPoco but of type {destination.GetType()}.", nameof(destination));
            }

            // The base copy runs first, and then this class assigns every one of its own data
            // members. Ueberlieferungen is not copied.
            base.CopyIntoInternal(destinationPoco);
            destinationPoco.Id = this.Id;
            // After the copy, source and destination point at the same Kopf object, so changing a
            // member of Kopf is visible through both.
            destinationPoco.Kopf = this.Kopf;
            destinationPoco.PosNrSAP = this.PosNrSAP;
            destinationPoco.PosNr = this.PosNr;
            destinationPoco.PosNrAnzeige = this.PosNrAnzeige;
            destinationPoco.PosNrSort = this.PosNrSort;
            destinationPoco.PZN = this.PZN;
            destinationPoco.Bezeichnung = this.Bezeichnung;
            destinationPoco.BestellDatum = this.BestellDatum;
            destinationPoco.BestellNummer = this.BestellNummer;
            destinationPoco.NettoPreis = this.NettoPreis;
            destinationPoco.NettoWert = this.NettoWert;
            destinationPoco.MWSt = this.MWSt;
            destinationPoco.UStInland = this.UStInland;
            destinationPoco.UStAusland = this.UStAusland;
            destinationPoco.AVP = this.AVP;
            destinationPoco.AVPAusland = this.AVPAusland;
            destinationPoco.ImportService = this.ImportService;
            destinationPoco.Menge = this.Menge;
            destinationPoco.MengeApi = this.MengeApi;
            destinationPoco.MengeEffektivApi = this.MengeEffektivApi;
            destinationPoco.Typ = this.Typ;
            destinationPoco.Kiste = this.Kiste;
            destinationPoco.Charge = this.Charge;
            destinationPoco.Code = this.Code;
            // ToList creates a separate list, so adding to or removing from the copy's Zuschlaege
            // does not affect the source. The surcharge objects themselves are still shared, and a
            // null list stays null.
            destinationPoco.Zuschlaege = Zuschlaege?.ToList();
            destinationPoco.HatUnerledigteEvidenzen = this.HatUnerledigteEvidenzen;
            destinationPoco.HatErledigteEvidenzen = this.HatErledigteEvidenzen;
            destinationPoco.StueckFolgeevidenz = this.StueckFolgeevidenz;
            destinationPoco.BetragFolgeevidenz = this.BetragFolgeevidenz;
            destinationPoco.EvidenzVorschlaegeOffen = this.EvidenzVorschlaegeOffen;
            destinationPoco.EvidenzVorschlaegeBearbeitet = this.EvidenzVorschlaegeBearbeitet;
            destinationPoco.IstManuelleEvidenzPosition = this.IstManuelleEvidenzPosition;
            // The user object is shared between source and copy, the same as Kopf.
            destinationPoco.FreigegebenDurch = this.FreigegebenDurch;
            destinationPoco.FreigegebenAm = this.FreigegebenAm;
            destinationPoco.FreigabeBemerkung = this.FreigabeBemerkung;
            destinationPoco.Matches_Wert = this.Matches_Wert;
            destinationPoco.Matches_Menge = this.Matches_Menge;
            destinationPoco.Matches_Preis = this.Matches_Preis;
            destinationPoco.Matches_Charge = this.Matches_Charge;
            destinationPoco.IstBeigabe = this.IstBeigabe;
            destinationPoco.IstDifferenz = this.IstDifferenz;
            destinationPoco.Ersparnisse = this.Ersparnisse;
            destinationPoco.ErwarteteAlphaPosWepId = this.ErwarteteAlphaPosWepId;
            destinationPoco.IstErwarteteAlphaPos = this.IstErwarteteAlphaPos;
            destinationPoco.Rabatt = this.Rabatt;
            destinationPoco.MatchTyp = this.MatchTyp;
            destinationPoco.ExcludeFromMatching = this.ExcludeFromMatching;
            destinationPoco.IstDifferenzBuchungsdaten = this.IstDifferenzBuchungsdaten;
        }

        /// <summary>
        /// Deep copy into an existing instance. Kopf, FreigegebenDurch and every Zuschlaege element
        /// are copied through CopyableTrait.CopyDeep, and all other members are assigned directly,
        /// as in the shallow copy.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            AlphascheinPositionPoco destinationPoco = destination as AlphascheinPositionPoco;
            if (destinationPoco == null)
            {
                throw new ArgumentException($"Argument is not of required type AlphascheinPositionPoco but of type {destination.GetType()}.", nameof(destination));
            }

            // The base deep copy runs first, before this class's members are assigned.
            base.CopyDeepIntoInternal(destinationPoco);
            destinationPoco.Id = this.Id;
            // A null Kopf stays null instead of being passed to CopyDeep. Otherwise the copy gets
            // its own Kopf, so later edits to it do not reach the source.
            destinationPoco.Kopf = this.Kopf == null ? null : CopyableTrait.CopyDeep(this.Kopf);
            destinationPoco.PosNrSAP = this.PosNrSAP;
            destinationPoco.PosNr = this.PosNr;
            destinationPoco.PosNrAnzeige = this.PosNrAnzeige;
            destinationPoco.PosNrSort = this.PosNrSort;
            destinationPoco.PZN = this.PZN;
            destinationPoco.Bezeichnung = this.Bezeichnung;
            destinationPoco.BestellDatum = this.BestellDatum;
            destinationPoco.BestellNummer = this.BestellNummer;
            destinationPoco.NettoPreis = this.NettoPreis;
            destinationPoco.NettoWert = this.NettoWert;
            destinationPoco.MWSt = this.MWSt;
            destinationPoco.UStInland = this.UStInland;
            destinationPoco.UStAusland = this.UStAusland;
            destinationPoco.AVP = this.AVP;
            destinationPoco.AVPAusland = this.AVPAusland;
            destinationPoco.ImportService = this.ImportService;
            destinationPoco.Menge = this.Menge;
            destinationPoco.MengeApi = this.MengeApi;
            destinationPoco.MengeEffektivApi = this.MengeEffektivApi;
            destinationPoco.Typ = this.Typ;
            destinationPoco.Kiste = this.Kiste;
            destinationPoco.Charge = this.Charge;
            destinationPoco.Code = this.Code;
            // Each surcharge is deep copied into a new list in the same order, which keeps the
            // index-based comparisons lined up. A null list stays null.
            destinationPoco.Zuschlaege = Zuschlaege?.Select(n => CopyableTrait.CopyDeep(n)).ToList();
            destinationPoco.HatUnerledigteEvidenzen = this.HatUnerledigteEvidenzen;
            destinationPoco.HatErledigteEvidenzen = this.HatErledigteEvidenzen;
            destinationPoco.StueckFolgeevidenz = this.StueckFolgeevidenz;
            destinationPoco.BetragFolgeevidenz = this.BetragFolgeevidenz;
            destinationPoco.EvidenzVorschlaegeOffen = this.EvidenzVorschlaegeOffen;
            destinationPoco.EvidenzVorschlaegeBearbeitet = this.EvidenzVorschlaegeBearbeitet;
            destinationPoco.IstManuelleEvidenzPosition = this.IstManuelleEvidenzPosition;
            // A null user stays null, and a non-null one is deep copied just like Kopf.
            destinationPoco.FreigegebenDurch = this.FreigegebenDurch == null ? null : CopyableTrait.CopyDeep(this.FreigegebenDurch);
            destinationPoco.FreigegebenAm = this.FreigegebenAm;
            destinationPoco.FreigabeBemerkung = this.FreigabeBemerkung;
            destinationPoco.Matches_Wert = this.Matches_Wert;
            destinationPoco.Matches_Menge = this.Matches_Menge;
            destinationPoco.Matches_Preis = this.Matches_Preis;
            destinationPoco.Matches_Charge = this.Matches_Charge;
            destinationPoco.IstBeigabe = this.IstBeigabe;
            destinationPoco.IstDifferenz = this.IstDifferenz;
            destinationPoco.Ersparnisse = this.Ersparnisse;
            destinationPoco.ErwarteteAlphaPosWepId = this.ErwarteteAlphaPosWepId;
            destinationPoco.IstErwarteteAlphaPos = this.IstErwarteteAlphaPos;
            destinationPoco.Rabatt = this.Rabatt;
            destinationPoco.MatchTyp = this.MatchTyp;
            destinationPoco.ExcludeFromMatching = this.ExcludeFromMatching;
            destinationPoco.IstDifferenzBuchungsdaten = this.IstDifferenzBuchungsdaten;
        }

        /// <summary>
        /// Ueberlieferungen has no DataMember attribute. It is therefore not serialized, not
        /// compared in EqualsFull or GetChangedProperties, and not copied by either copy routine,
        /// so a copy starts with null here.
        /// </summary>
        public List<AlphascheinPositionPoco> Ueberlieferungen { get; set; }

        /// <summary>
        /// Ist dies eine "gezeichnete" Position, die weiter unten im Dokument abgebildet wird wird
        /// </summary>
        /// <returns>True, wenn Position weiter unten im Dokument gezeichnet werden darf, andernfalls false.</returns>
        public bool NotPersistedBelowPos
        {
            // Example: MatchTyp DisplayBelow, IstErwarteteAlphaPos false and
            // ErwarteteAlphaPosWepId 42 give true. The same position with ErwarteteAlphaPosWepId
            // 0, or with IstErwarteteAlphaPos true, gives false.
            get { return MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow && !IstErwarteteAlphaPos && ErwarteteAlphaPosWepId != 0; }
        }

        /// <summary>
        /// Ist dies eine "gezeichnete" Position, die nicht weiter unten im Dokument abgebildet wird wird
        /// </summary>
        /// <returns>True wenn Position nicht weiter unten im Dokument gezeichnet wird, andernfalls false.</returns>
        public bool NotPersistedNotBelowPos
        {
            // Unlike the flag above, this one ignores IstErwarteteAlphaPos. Since the two flags
            // test MatchTyp in opposite ways, at most one of them can be true for any position.
            get { return MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow && ErwarteteAlphaPosWepId != 0; }
        }

        /// <summary>
        /// Ist dies eine "gezeichnete" Postion oder eine, die weiter unten im Dokument abgebildet wird wird
        /// </summary>
        /// <returns>True wenn "gezeichnet" oder "unterere gezeichnet" false andernfalls.</returns>
        public bool NotPersisted
        {
            // True exactly when ErwarteteAlphaPosWepId is non-zero and either MatchTyp is not
            // DisplayBelow, or it is DisplayBelow and IstErwarteteAlphaPos is false. A position
            // with Id 0 and MatchTyp DisplayBelow that is marked IstErwarteteAlphaPos is therefore
            // not counted.
            get { return NotPersistedBelowPos || NotPersistedNotBelowPos; }
        }

        /// <summary>
        /// Derived from Code alone and recomputed on every read. It is not a data member, so it is
        /// never serialized or compared.
        /// </summary>
        public bool IsSG
        {
            get
            {
                string val = Code;
                // A null Code yields false. An empty Code also yields false, because Any finds no
                // characters.
                if (val is null)
                    return false;

                // True as soon as any character of Code is S, C or P in either case. For example
                // "xs1" gives true and "AB" gives false.
                return val.Any(c => c == 'S' || c == 's' || c == 'C' || c == 'c' || c == 'P' || c == 'p');
            }
        }

        /// <summary>
        /// Berechnet den Nettopreis auf Basis von NettoWert und Menge neu
        /// </summary>
        /// <returns>Berechneter Nettopreis</returns>
        public decimal NettoPreisCalculated()
        {
            // A zero Menge would make the decimal division throw DivideByZeroException, so the
            // stored NettoPreis is returned instead.
            if (this.Menge == 0)
                return this.NettoPreis;
            // Example: NettoWert 25.50 and Menge 3 give 8.50. A negative Menge gives a negative
            // price, and nothing is rounded.
            return this.NettoWert / this.Menge;
        }

        /// <summary>
        /// Berechnet den PZN-Preis auf Basis von PZN-Wert und PZN-Menge neu
        /// </summary>
        /// <returns>Berechneter Preis</returns>
        public decimal Matches_PreisCalculated()
        {
            // A zero Matches_Menge returns the stored Matches_Preis instead of dividing.
            if (this.Matches_Menge == 0)
                return this.Matches_Preis;
            // A null Matches_Wert counts as 0, so it yields 0 for any non-zero quantity. Example:
            // Matches_Wert 10 and Matches_Menge 4 give 2.5.
            return (this.Matches_Wert ?? 0) / this.Matches_Menge;
        }

        /// <summary>
        /// Exact, case-sensitive comparison, so "nl" or "NL " do not match, and a null Typ gives
        /// false.
        /// </summary>
        public bool IsNLPosition => Typ == "NL";

        public override string ToString()
        {
            // The doubled braces produce literal braces. Example: Kopf Id 7, Id 12 and PosNrSAP 10
            // give "{ Kopf-Id: 7, Id: 12, PosNrSAP: 10 }". A null Kopf leaves the Kopf-Id slot
            // empty.
            return $"{{ Kopf-Id: {Kopf?.Id}, Id: {Id}, PosNrSAP: {PosNrSAP} }}";
        }

        public string DataToString()
        {
            // Same three values as ToString, but in parentheses and without colons, e.g. "(Kopf-Id
            // 7 Id 12 PosNrSAP 10)".
            return $"(Kopf-Id {Kopf?.Id} Id {Id} PosNrSAP {PosNrSAP})";
        }

        /// <summary>
        /// Being const, the value is compiled into every assembly that reads it, so changing it
        /// requires recompiling those assemblies too.
        /// </summary>
        public const string SAPDefaultCharge = "0000000001";
    }
}
