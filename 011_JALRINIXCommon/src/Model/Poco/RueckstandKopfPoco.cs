/*
 * Holds one backlog header as a serializable record: an integer Id, a PZN string, nullable
 * quantities, a referenced user and session, and three child lists. Equality works at two levels:
 * EqualsKey, GetHashCode, CompareKey and the nested comparer look only at Id, while EqualsFull
 * compares every property, delegating to EqualsFull of referenced objects and matching list items
 * by position. GetChangedProperties runs the same property checks in the same order but records
 * each difference instead of stopping at the first. Both copy methods call the base copy first and
 * then assign every property, differing only in whether referenced objects and list items are
 * shared or cloned.
 */
using QUAVABEX.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized, and each of the fifteen
    /// properties below carries that mark.
    /// </summary>
    [DataContract]
    public class RueckstandKopfPoco : BasePoco
    {
        #region props

        /// <summary>
        /// Id alone is the identity used by EqualsKey, CompareKey and GetHashCode, and its string
        /// form becomes the Key of every change entry produced below.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual string PZN { get; set; }

        /// <summary>
        /// The comparisons below treat null and 0 as different for this and the other nullable
        /// quantities, so clearing a value counts as a change.
        /// </summary>
        [DataMember]
        public virtual decimal? MengeBearbeitet { get; set; }

        [DataMember]
        public virtual UserPoco ErledigtDurch { get; set; }

        [DataMember]
        public virtual decimal? MengeNachbestellen { get; set; }

        [DataMember]
        public virtual RueckstandSessionPoco ZuRueckstandSession { get; set; }

        /// <summary>
        /// List contents are compared position by position, so the same items in a different order
        /// count as unequal.
        /// </summary>
        [DataMember]
        public virtual List<RueckstandSAPPoco> PositionenSAP { get; set; }

        [DataMember]
        public virtual List<RueckstandWaWiPoco> PositionenWaWi { get; set; }

        [DataMember]
        public virtual decimal? MengeApo { get; set; }

        [DataMember]
        public virtual decimal? MengeHC { get; set; }

        [DataMember]
        public virtual decimal? MengeDiff { get; set; }

        [DataMember]
        public virtual string Artikelinfo { get; set; }

        [DataMember]
        public virtual decimal? RueckstandHC { get; set; }

        [DataMember]
        public virtual decimal? RueckstandApo { get; set; }

        [DataMember]
        public virtual List<ArtikelNachfragePoco> ArtikelNachfragen { get; set; }



        #endregion

        /// <summary>
        /// A different runtime type returns false even for a subclass with the same Id, and that
        /// check makes the later cast safe.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj == null || GetType() != obj.GetType()) return false;
            return (obj as RueckstandKopfPoco).Id == Id;
        }

        /// <summary>
        /// Both arguments must be non-null, because Id is read from each directly. The int values
        /// are lifted to int?, both always have a value, and the result is the usual sign, e.g. Id
        /// 3 against Id 7 gives a negative number.
        /// </summary>
        public static int CompareKey(RueckstandKopfPoco x, RueckstandKopfPoco y)
        {
            int nRet = 0;
            nRet = Nullable.Compare<int>(x.Id, y.Id);
            return nRet;
        }

        /// <summary>
        /// Matches EqualsKey because both depend only on Id; changing Id while the object sits in a
        /// hash-based collection leaves it under the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Compares this instance, the new state, against oldObj and returns one entry per
        /// differing property, each naming the class, the property, both values and Id as key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var poOld = oldObj as RueckstandKopfPoco;
            // A null oldObj is allowed, but a non-null object of another type raises
            // ArgumentException.
            if (poOld == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ RueckstandKopfPoco sein.", nameof(oldObj));

            var lstChangedProperties = new List<ChangedPropertyPoco>();

            // With no old object, a fresh default instance is the baseline, so every property that
            // is set gets reported, e.g. Id 5 with a PZN yields entries for Id and PZN at least.
            if (poOld == null) poOld = new RueckstandKopfPoco();
            if (poOld.Id != Id)
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "Id", NewValue = Id, OldValue = poOld.Id, Key = Id.ToString() });
            if (poOld.PZN != PZN)
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "PZN", NewValue = PZN, OldValue = poOld.PZN, Key = Id.ToString() });
            decimal? oMengeBearbeitet = poOld.MengeBearbeitet;
            decimal? oMengeBearbeitet1 = MengeBearbeitet;
            // Equal only when both are null or both hold the same value; an old null against a new
            // 0 gives equal GetValueOrDefault results but differing HasValue, so a change is
            // recorded.
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "MengeBearbeitet", NewValue = MengeBearbeitet, OldValue = poOld.MengeBearbeitet, Key = Id.ToString() });
            // When the old user exists, its EqualsFull decides; when it is null, the ?? falls back
            // to reference comparison, which is true only if the new user is null too.
            if (!(poOld.ErledigtDurch?.EqualsFull(ErledigtDurch) ?? poOld.ErledigtDurch == ErledigtDurch))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "ErledigtDurch", NewValue = ErledigtDurch, OldValue = poOld.ErledigtDurch, Key = Id.ToString() });
            // The two temporaries are reused with their roles swapped, which does not matter
            // because the test is symmetric.
            oMengeBearbeitet1 = poOld.MengeNachbestellen;
            oMengeBearbeitet = MengeNachbestellen;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "MengeNachbestellen", NewValue = MengeNachbestellen, OldValue = poOld.MengeNachbestellen, Key = Id.ToString() });
            if (!(poOld.ZuRueckstandSession?.EqualsFull(ZuRueckstandSession) ?? poOld.ZuRueckstandSession == ZuRueckstandSession))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "ZuRueckstandSession", NewValue = ZuRueckstandSession, OldValue = poOld.ZuRueckstandSession, Key = Id.ToString() });
            // Here a null list and an empty list both count as 0 and are not reported as a change.
            // At most one entry is added per list: either for a count mismatch or, with equal
            // counts, for the first item whose EqualsFull fails.
            if ((poOld.PositionenSAP?.Count ?? 0) != (PositionenSAP?.Count ?? 0))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "PositionenSAP", NewValue = PositionenSAP, OldValue = poOld.PositionenSAP, Key = Id.ToString() });
            else if (poOld.PositionenSAP != null && poOld.PositionenSAP.Where((w1, index) => !w1.EqualsFull(PositionenSAP[index])).Any())
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "PositionenSAP", NewValue = PositionenSAP, OldValue = poOld.PositionenSAP, Key = Id.ToString() });
            // Same count-then-items rule as for PositionenSAP; equal counts keep the index into
            // the new list in range.
            if ((poOld.PositionenWaWi?.Count ?? 0) != (PositionenWaWi?.Count ?? 0))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "PositionenWaWi", NewValue = PositionenWaWi, OldValue = poOld.PositionenWaWi, Key = Id.ToString() });
            else if (poOld.PositionenWaWi != null && poOld.PositionenWaWi.Where((w1, index) => !w1.EqualsFull(PositionenWaWi[index])).Any())
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "PositionenWaWi", NewValue = PositionenWaWi, OldValue = poOld.PositionenWaWi, Key = Id.ToString() });
            oMengeBearbeitet = poOld.MengeApo;
            oMengeBearbeitet1 = MengeApo;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "MengeApo", NewValue = MengeApo, OldValue = poOld.MengeApo, Key = Id.ToString() });
            oMengeBearbeitet1 = poOld.MengeHC;
            oMengeBearbeitet = MengeHC;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "MengeHC", NewValue = MengeHC, OldValue = poOld.MengeHC, Key = Id.ToString() });
            oMengeBearbeitet = poOld.MengeDiff;
            oMengeBearbeitet1 = MengeDiff;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "MengeDiff", NewValue = MengeDiff, OldValue = poOld.MengeDiff, Key = Id.ToString() });
            // Strings are compared by value with !=, so two separate but equal strings produce no
            // entry.
            if (poOld.Artikelinfo != Artikelinfo)
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "Artikelinfo", NewValue = Artikelinfo, OldValue = poOld.Artikelinfo, Key = Id.ToString() });
            oMengeBearbeitet1 = poOld.RueckstandHC;
            oMengeBearbeitet = RueckstandHC;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "RueckstandHC", NewValue = RueckstandHC, OldValue = poOld.RueckstandHC, Key = Id.ToString() });
            oMengeBearbeitet = poOld.RueckstandApo;
            oMengeBearbeitet1 = RueckstandApo;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "RueckstandApo", NewValue = RueckstandApo, OldValue = poOld.RueckstandApo, Key = Id.ToString() });
            // ArtikelNachfragen follows the same count-then-items rule, including treating null
            // and empty as equal.
            if ((poOld.ArtikelNachfragen?.Count ?? 0) != (ArtikelNachfragen?.Count ?? 0))
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "ArtikelNachfragen", NewValue = ArtikelNachfragen, OldValue = poOld.ArtikelNachfragen, Key = Id.ToString() });
            else if (poOld.ArtikelNachfragen != null && poOld.ArtikelNachfragen.Where((w1, index) => !w1.EqualsFull(ArtikelNachfragen[index])).Any())
                lstChangedProperties.Add(new ChangedPropertyPoco { Class = "RueckstandKopfPoco", Property = "ArtikelNachfragen", NewValue = ArtikelNachfragen, OldValue = poOld.ArtikelNachfragen, Key = Id.ToString() });

            // Entries follow the property order above; the list is empty when nothing differs.
            return lstChangedProperties;
        }

        /// <summary>
        /// Returns false at the first difference. Unlike EqualsKey, the is pattern also accepts a
        /// subclass instance.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            if (!(obj is RueckstandKopfPoco oObj)) return false;
            if (oObj.Id != Id) return false;
            if (oObj.PZN != PZN) return false;
            decimal? oMengeBearbeitet = oObj.MengeBearbeitet;
            decimal? oMengeBearbeitet1 = MengeBearbeitet;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue)) return false;
            if (!(oObj.ErledigtDurch?.EqualsFull(ErledigtDurch) ?? oObj.ErledigtDurch == ErledigtDurch)) return false;
            oMengeBearbeitet1 = oObj.MengeNachbestellen;
            oMengeBearbeitet = MengeNachbestellen;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue)) return false;
            if (!(oObj.ZuRueckstandSession?.EqualsFull(ZuRueckstandSession) ?? oObj.ZuRueckstandSession == ZuRueckstandSession)) return false;
            // Counts are taken as int?, so a null list gives null while an empty list gives 0;
            // unlike GetChangedProperties, EqualsFull therefore treats null and empty lists as
            // unequal.
            int? nCount = oObj.PositionenSAP?.Count;
            int? nCount1 = PositionenSAP?.Count;
            if (!(nCount.GetValueOrDefault() == nCount1.GetValueOrDefault() & nCount.HasValue == nCount1.HasValue)) return false;
            // Runs only after the counts matched, so indexing PositionenSAP at each position of
            // the other list stays in range.
            if (oObj.PositionenSAP != null && oObj.PositionenSAP.Where((w1, index) => !w1.EqualsFull(PositionenSAP[index])).Any()) return false;
            nCount = oObj.PositionenWaWi?.Count;
            nCount1 = PositionenWaWi?.Count;
            if (!(nCount.GetValueOrDefault() == nCount1.GetValueOrDefault() & nCount.HasValue == nCount1.HasValue)) return false;
            // Same position-by-position check for the WaWi list once its counts agreed.
            if (oObj.PositionenWaWi != null && oObj.PositionenWaWi.Where((w1, index) => !w1.EqualsFull(PositionenWaWi[index])).Any()) return false;
            oMengeBearbeitet = oObj.MengeApo;
            oMengeBearbeitet1 = MengeApo;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue)) return false;
            oMengeBearbeitet1 = oObj.MengeHC;
            oMengeBearbeitet = MengeHC;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue)) return false;
            oMengeBearbeitet = oObj.MengeDiff;
            oMengeBearbeitet1 = MengeDiff;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue)) return false;
            if (oObj.Artikelinfo != Artikelinfo) return false;
            oMengeBearbeitet1 = oObj.RueckstandHC;
            oMengeBearbeitet = RueckstandHC;
            if (!(oMengeBearbeitet1.GetValueOrDefault() == oMengeBearbeitet.GetValueOrDefault() & oMengeBearbeitet1.HasValue == oMengeBearbeitet.HasValue)) return false;
            oMengeBearbeitet = oObj.RueckstandApo;
            oMengeBearbeitet1 = RueckstandApo;
            if (!(oMengeBearbeitet.GetValueOrDefault() == oMengeBearbeitet1.GetValueOrDefault() & oMengeBearbeitet.HasValue == oMengeBearbeitet1.HasValue)) return false;
            nCount = oObj.ArtikelNachfragen?.Count;
            nCount1 = ArtikelNachfragen?.Count;
            if (!(nCount.GetValueOrDefault() == nCount1.GetValueOrDefault() & nCount.HasValue == nCount1.HasValue)) return false;
            // Same position-by-position check for ArtikelNachfragen, after its counts agreed.
            if (oObj.ArtikelNachfragen != null && oObj.ArtikelNachfragen.Where((w1, index) => !w1.EqualsFull(ArtikelNachfragen[index])).Any()) return false;

            return true;
        }

        /// <summary>
        /// Returns a new default instance of this type with no properties set.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new RueckstandKopfPoco();
        }

        /// <summary>
        /// Copies values into an existing destination, which must be a RueckstandKopfPoco or
        /// ArgumentException is raised.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var oDest = destination as RueckstandKopfPoco;
            if (oDest == null)
                throw new ArgumentException($"Argument is not of required type RueckstandKopfPoco but of type {destination.GetType()}.", nameof(destination));

            // The base class copies its own state before this class overwrites its properties.
            base.CopyIntoInternal(oDest);

            // Normale Werte
            oDest.Id = Id;
            oDest.PZN = PZN;
            oDest.MengeBearbeitet = MengeBearbeitet;
            // The referenced user and session are shared by reference, so changes made through
            // either object show up in both.
            oDest.ErledigtDurch = ErledigtDurch;
            oDest.MengeNachbestellen = MengeNachbestellen;
            oDest.ZuRueckstandSession = ZuRueckstandSession;
            // ToList gives the destination its own list, so adding or removing items there leaves
            // the source list alone, but the items themselves are still shared; a null list stays
            // null.
            oDest.PositionenSAP = PositionenSAP?.ToList();
            oDest.PositionenWaWi = PositionenWaWi?.ToList();
            oDest.MengeApo = MengeApo;
            oDest.MengeHC = MengeHC;
            oDest.MengeDiff = MengeDiff;
            oDest.Artikelinfo = Artikelinfo;
            oDest.RueckstandHC = RueckstandHC;
            oDest.RueckstandApo = RueckstandApo;
            oDest.ArtikelNachfragen = ArtikelNachfragen?.ToList();
        }

        /// <summary>
        /// Same contract as CopyIntoInternal, but referenced objects and every list item are cloned
        /// with CopyDeep, so the copy shares no child objects with the source.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var oDest = destination as RueckstandKopfPoco;
            if (oDest == null)
                throw new ArgumentException($"Argument is not of required type RueckstandKopfPoco but of type {destination.GetType()}.", nameof(destination));

            base.CopyDeepIntoInternal(oDest);

            // Normale Werte
            oDest.Id = Id;
            oDest.PZN = PZN;
            oDest.MengeBearbeitet = MengeBearbeitet;
            // The null-conditional keeps a missing user as null instead of calling CopyDeep on it.
            oDest.ErledigtDurch = ErledigtDurch?.CopyDeep();
            oDest.MengeNachbestellen = MengeNachbestellen;
            oDest.ZuRueckstandSession = ZuRueckstandSession?.CopyDeep();
            // Each position is cloned separately, keeping list order and count.
            oDest.PositionenSAP = PositionenSAP?.Select(n => n.CopyDeep()).ToList();
            oDest.PositionenWaWi = PositionenWaWi?.Select(n => n.CopyDeep()).ToList();
            oDest.MengeApo = MengeApo;
            oDest.MengeHC = MengeHC;
            oDest.MengeDiff = MengeDiff;
            oDest.Artikelinfo = Artikelinfo;
            oDest.RueckstandHC = RueckstandHC;
            oDest.RueckstandApo = RueckstandApo;
            oDest.ArtikelNachfragen = ArtikelNachfragen?.Select(n => n.CopyDeep()).ToList();
        }

        #region Public Methoden

        /// <summary>
        /// Returns the first Bezeichnung that is not null, empty or whitespace, searching SAP
        /// positions first and then WaWi positions; null lists count as empty. For SAP names "" and
        /// " " and WaWi name "X" the result is "X"; with no match it is null. The sequence is lazy,
        /// so the search stops at the first hit.
        /// </summary>
        public string GetBezeichnungFromPositionen()
        {
            return (PositionenSAP?.Select(x => x.Bezeichnung) ?? Enumerable.Empty<string>()).Concat(PositionenWaWi?.Select(x => x.Bezeichnung) ?? Enumerable.Empty<string>()).FirstOrDefault(b => !string.IsNullOrWhiteSpace(b));
        }

        #endregion

        #region Key Equality Comparer


        /// <summary>
        /// Lets collections and LINQ operators such as Distinct or a dictionary treat headers with
        /// the same Id as one item.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<RueckstandKopfPoco>
        {
            public bool Equals(RueckstandKopfPoco obj1, RueckstandKopfPoco obj2)
            {
                // Two null references, or the same instance, are equal.
                if (ReferenceEquals(obj1, obj2)) return true;
                // Exactly one null argument means unequal, and it keeps EqualsKey from being
                // called on null.
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RueckstandKopfPoco obj)
            {
                // obj must be non-null, since its GetHashCode is called directly; the result
                // depends only on Id, matching Equals.
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// A single shared instance lets callers pass the comparer without creating one; it holds
        /// no state.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        #endregion
    }
}
