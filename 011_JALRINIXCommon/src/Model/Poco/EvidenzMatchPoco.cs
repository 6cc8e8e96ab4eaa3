/*
 * Represents one matching result for an evidence record as a data-contract object and supplies the
 * equality, change-tracking and copy hooks its base type calls. Identity rests only on Id:
 * EqualsKey, GetHashCode, CompareKey and the change-entry key use nothing else. Full equality and
 * change detection also cover the status values and flags. They compare the three referenced
 * objects (Evidenz, AlphascheinPosition, EvidenzRetoure) through their own EqualsFull, with null
 * matching only null. The shallow copy shares those three references with the source, while the
 * deep copy gives the destination its own copies via CopyDeep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Only members marked [DataMember] are serialized. A new property needs that attribute and
    /// must also be added by hand to the equality, change and copy methods below.
    /// </summary>
    [DataContract]
    public class EvidenzMatchPoco : BasePoco
    {
        #region Properties
        
        /// <summary>
        /// Sole key: instances with the same Id are key-equal even if every other property differs.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }
        
        /// <summary>
        /// Prüfergebnis: Freigegeben, Prüfung oder Hold.
        /// </summary>
        [DataMember]
        public virtual EvidenzMatchStatus Status { get; set; }
        
        /// <summary>
        /// Compared by content through its EqualsFull and deep-copied in CopyDeepIntoInternal, but
        /// shared by reference in the shallow copy; the same holds for AlphascheinPosition and
        /// EvidenzRetoure.
        /// </summary>
        [DataMember]
        public virtual EvidenzPoco Evidenz { get; set; }

        /// <summary>
        /// Ein Prüfergebnis kann einem Alpha-Position zugeordnet sein.
        /// Dies gilt nicht nur für Freigegeben wie früher sondern auch für hold und prüfung.
        /// </summary>
        [DataMember]
        public virtual AlphascheinPositionPoco AlphascheinPosition { get; set; }

        /// <summary>
        /// Kann eine Liefernde der Evidenz sein oder eine NR0
        /// </summary>
        [DataMember]
        public virtual EvidenzPoco EvidenzRetoure { get; set; }


        /// <summary>
        /// Dies ist die Art des Matchings und geht vom Teilmatch für eine Movex-Position nach Vollmatch für einen NB
        /// </summary>
        [DataMember]
        public virtual EvidenzMatchArt Art { get; set; }

        /// <summary>
        /// Bei einer NB-Evidenz ist das ein Flag ob das Matching Ergebnis existiert das gepusht werden kann.
        /// </summary>
        [DataMember]
        public virtual bool IsValidMatch { get; set; }

        /// <summary>
        /// nur bei ganzen NBe relevant: Wenn true hat der Lieferant die Artikel richtig geliefert
        /// </summary>
        [DataMember]
        public virtual bool ArtikelMatches { get; set; }

        /// <summary>
        /// nur bei ganzen NBe relevant: Wenn true, Lieferant hat Sonderpos hinzugefügt
        /// </summary>
        [DataMember]
        public virtual bool ArtMatches { get; set; }
 
        /// <summary>
        /// nur wenn IstNonNB relevant: Der Evidenzmatch gehört zu einer Nicht-NB-Evidenz, User soll Mengen/Betraege im Kundenauftrag aendern
        /// </summary>
        [DataMember]
        public virtual bool IsNonNB { get; set; }

        /// <summary>
        /// Ob die Menge und der Betrag zu dem offenen Posten der Position passt.
        /// </summary>
        [DataMember]
        public virtual bool IsMengeBetragOffenOk { get; set; }
        
        #endregion Properties

        #region KeyEquality

        /// <summary>
        /// Shared comparer for hashed collections or Distinct calls that should treat matches with
        /// the same Id as one entry.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<EvidenzMatchPoco>
        {
            /// <summary>
            /// The same reference, including both null, is equal, and exactly one null is not. Any
            /// other pair is decided by EqualsKey.
            /// </summary>
            public bool Equals(EvidenzMatchPoco obj1, EvidenzMatchPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if (obj1 is null || obj2 is null)
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Hashes through the overridden GetHashCode, which uses Id alone and so agrees with
            /// EqualsKey.
            /// </summary>
            public int GetHashCode(EvidenzMatchPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type is required, so a derived instance never key-equals a plain
            // EvidenzMatchPoco with the same Id.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as EvidenzMatchPoco;
            return other.Id == Id;
        }

        /// <summary>
        /// Orders by Id only; for example, Id 4 against Id 7 gives a negative result. Both
        /// arguments must be non-null, because their Id is read directly.
        /// </summary>
        public static int CompareKey(EvidenzMatchPoco x, EvidenzMatchPoco y)
        {
            int result = 0;

            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        public override int GetHashCode()
        {
            // int.GetHashCode returns the value itself, so Id 42 hashes to 42.
            return Id.GetHashCode();
        }

        #endregion KeyEquality

        #region Compare

        /// <summary>
        /// Builds one entry per differing property with the old and new values, using Id as the
        /// entry key. A null oldObj is compared against a new default instance, so every
        /// non-default value is listed. Any other type throws ArgumentException.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var tmp = oldObj as EvidenzMatchPoco;
            if (tmp == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ EvidenzMatchPoco sein.", nameof(oldObj));
            }

            var result = new List<ChangedPropertyPoco>();
            if (tmp == null)
            {
                tmp = new EvidenzMatchPoco();
            }
            
            if (tmp.Id != Id)
            {
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "Id", NewValue = Id, OldValue = tmp.Id, Key = Id.ToString() });   
            }
            
            if (tmp.Status != Status)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "Status", NewValue = Status, OldValue = tmp.Status, Key = Id.ToString() });   
            }
            
            // If the old reference is null, ?. yields null and ?? falls back to ReferenceEquals,
            // which is true only when the new reference is null as well. Otherwise the old
            // object's EqualsFull decides, so differences inside the nested object also count as a
            // change here.
            if (!(tmp.Evidenz?.EqualsFull(Evidenz) ?? object.ReferenceEquals(tmp.Evidenz, Evidenz)))
            {   
                // NewValue and OldValue hold the nested object references themselves, not copies,
                // so later edits to those objects show through in the entry.
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "Evidenz", NewValue = Evidenz, OldValue = tmp.Evidenz, Key = Id.ToString() });   
            }
            
            if (!(tmp.AlphascheinPosition?.EqualsFull(AlphascheinPosition) ?? object.ReferenceEquals(tmp.AlphascheinPosition, AlphascheinPosition)))
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "AlphascheinPosition", NewValue = AlphascheinPosition, OldValue = tmp.AlphascheinPosition, Key = Id.ToString() });   
            }
            
            if (!(tmp.EvidenzRetoure?.EqualsFull(EvidenzRetoure) ?? object.ReferenceEquals(tmp.EvidenzRetoure, EvidenzRetoure)))
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "EvidenzRetoure", NewValue = EvidenzRetoure, OldValue = tmp.EvidenzRetoure, Key = Id.ToString() });   
            }
            
            // Enum and bool properties are compared by value with !=.
            if (tmp.Art != Art)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "Art", NewValue = Art, OldValue = tmp.Art, Key = Id.ToString() });   
            }
            
            if (tmp.IsValidMatch != IsValidMatch)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "IsValidMatch", NewValue = IsValidMatch, OldValue = tmp.IsValidMatch, Key = Id.ToString() });   
            }
            
            if (tmp.ArtikelMatches != ArtikelMatches)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "ArtikelMatches", NewValue = ArtikelMatches, OldValue = tmp.ArtikelMatches, Key = Id.ToString() });   
            }
            
            if (tmp.ArtMatches != ArtMatches)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "ArtMatches", NewValue = ArtMatches, OldValue = tmp.ArtMatches, Key = Id.ToString() });   
            }
            
            if (tmp.IsNonNB != IsNonNB)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "IsNonNB", NewValue = IsNonNB, OldValue = tmp.IsNonNB, Key = Id.ToString() });   
            }
            
            if (tmp.IsMengeBetragOffenOk != IsMengeBetragOffenOk)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EvidenzMatchPoco", Property = "IsMengeBetragOffenOk", NewValue = IsMengeBetragOffenOk, OldValue = tmp.IsMengeBetragOffenOk, Key = Id.ToString() });   
            }

            return result;
        }

        /// <summary>
        /// Compares every property in declaration order and stops at the first mismatch. A null
        /// argument, or one that is not an EvidenzMatchPoco, gives false.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var tmp = obj as EvidenzMatchPoco;
            if (tmp == null)
            {
                return false;
            }
            
            if (tmp.Id != Id)
            {
                return false;
            }
            
            if (tmp.Status != Status)
            {
                return false;
            }
            
            // Nested objects follow the same rule as in GetChangedProperties: the argument's
            // object decides through its EqualsFull when present, and null equals only null.
            if (!(tmp.Evidenz?.EqualsFull(Evidenz) ?? object.ReferenceEquals(tmp.Evidenz, Evidenz)))
            {
                return false;
            }
            
            if (!(tmp.AlphascheinPosition?.EqualsFull(AlphascheinPosition) ?? object.ReferenceEquals(tmp.AlphascheinPosition, AlphascheinPosition)))
            {
                return false;
            }
            
            if (!(tmp.EvidenzRetoure?.EqualsFull(EvidenzRetoure) ?? object.ReferenceEquals(tmp.EvidenzRetoure, EvidenzRetoure)))
            {
                return false;
            }
            
            if (tmp.Art != Art)
            {
                return false;
            }
            
            if (tmp.IsValidMatch != IsValidMatch)
            {
                return false;
            }
            
            if (tmp.ArtikelMatches != ArtikelMatches)
            {
                return false;
            }
            
            if (tmp.ArtMatches != ArtMatches)
            {
                return false;
            }
            
            if (tmp.IsNonNB != IsNonNB)
            {
                return false;
            }
            
            if (tmp.IsMengeBetragOffenOk != IsMengeBetragOffenOk)
            {
                return false;
            }
            
            return true;
        }

        #endregion Compare

        #region Copy
        
        /// <summary>
        /// Factory hook that lets the base copy logic create an empty instance of this exact type
        /// before copying into it.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new EvidenzMatchPoco();
        }

        /// <summary>
        /// Copies the base state first, then every property. The three referenced objects are
        /// assigned by reference, so source and destination share them and a change made through
        /// one is visible through the other.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var poco = destination as EvidenzMatchPoco;
            if (poco == null)
            {
                throw new ArgumentException($"Argument is not of required type EvidenzMatchPoco but of type {destination.GetType()}.", nameof(destination));
            }
            
            base.CopyIntoInternal(poco);
            
            poco.Id = Id;
            poco.Status = Status;
            poco.Evidenz = Evidenz;
            poco.AlphascheinPosition = AlphascheinPosition;
            poco.EvidenzRetoure = EvidenzRetoure;
            poco.Art = Art;
            poco.IsValidMatch = IsValidMatch;
            poco.ArtikelMatches = ArtikelMatches;
            poco.ArtMatches = ArtMatches;
            poco.IsNonNB = IsNonNB;
            poco.IsMengeBetragOffenOk = IsMengeBetragOffenOk;
        }

        /// <summary>
        /// Works like CopyIntoInternal, except that the three referenced objects are replaced by
        /// their own CopyDeep result. As a result, the destination shares none of those nested
        /// objects with the source.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var poco = destination as EvidenzMatchPoco;
            if (poco == null)
            {
                throw new ArgumentException($"Argument is not of required type EvidenzMatchPoco but of type {destination.GetType()}.", nameof(destination));
            }
            
            base.CopyDeepIntoInternal(poco);
            
            poco.Id = Id;
            poco.Status = Status;
            // The ?. operator keeps a null reference null instead of calling CopyDeep on it.
            poco.Evidenz = Evidenz?.CopyDeep();
            poco.AlphascheinPosition = AlphascheinPosition?.CopyDeep();
            poco.EvidenzRetoure = EvidenzRetoure?.CopyDeep();
            poco.Art = Art;
            poco.IsValidMatch = IsValidMatch;
            poco.ArtikelMatches = ArtikelMatches;
            poco.ArtMatches = ArtMatches;
            poco.IsNonNB = IsNonNB;
            poco.IsMengeBetragOffenOk = IsMengeBetragOffenOk;
        }

        #endregion Copy
    }
}
