/*
 * Defines a data-contract record whose identity is its integer Id and which carries scalar order
 * and quantity fields plus references to other record objects. The key-based members (EqualsKey,
 * GetHashCode, CompareKey and the nested KeyEqualityComparer) look only at Id. EqualsFull and
 * GetChangedProperties compare every DataMember property in the same order, and for the nested
 * objects and the Infos elements they call those objects' own EqualsFull. The copy overrides first
 * let the base class copy its part and then assign each property; the deep variant also clones the
 * nested objects and the Infos elements. The RueckstandSAPInfoPocos sequence is left out of
 * serialization, comparison and copying.
 */
namespace JALRINIX.Common.Model.Poco
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;

    using QUAVABEX.DataModel;

    [DataContract]
    public class RueckstandSAPPoco : BasePoco, IRueckstandSapWaWi
    {
        /// <summary>
        /// Shared comparer instance, usable for hash-based collections or Distinct calls that
        /// should treat records with the same Id as one, whatever their other values.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Backing store for RueckstandSAPInfoPocos. No comparison or copy method in this class
        /// reads or writes it, so a copy starts with it null and a change to it is never reported.
        /// </summary>
        private IEnumerable<RueckstandSAPInfoPoco> _rueckstandSAPInfoPocos;
        #region Properties

        /// <summary>
        /// Id is the only value used by the key-based members. [Key] marks it as the entity key for
        /// data-annotation-aware consumers.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual RueckstandSAPTyp Typ { get; set; }

        [DataMember]
        public virtual string BestellnummerSAP { get; set; }

        [DataMember]
        public virtual string BestellPosNrSAP { get; set; }

        [DataMember]
        public virtual DateTime EntstandenAm { get; set; }

        [DataMember]
        public virtual string Bestellnummer { get; set; }

        [DataMember]
        public virtual VertriebswegPoco Vertriebsweg { get; set; }

        [DataMember]
        public virtual string Bezeichnung { get; set; }

        [DataMember]
        public virtual string PZN { get; set; }

        [DataMember]
        public virtual decimal? Menge { get; set; }

        [DataMember]
        public virtual decimal? Matches_Menge { get; set; }

        [DataMember]
        public virtual AlphascheinPoco Alphaschein { get; set; }

        /// <summary>
        /// List rather than sequence, because GetChangedProperties and EqualsFull index into it by
        /// position and read Count.
        /// </summary>
        [DataMember]
        public virtual List<RueckstandSAPInfoPoco> Infos { get; set; }

        #endregion

        [DataMember]
        public virtual string TooltipText { get; set; }

        [DataMember]
        public virtual decimal? MengeBearbeitet { get; set; }

        [DataMember]
        public virtual RueckstandKopfPoco Kopf { get; set; }

        [DataMember]
        public virtual decimal? RueckstandHC { get; set; }

        [DataMember]
        public virtual decimal? RueckstandApo { get; set; }

        /// <summary>
        /// Not transferred through the Wireservice!
        /// </summary>
        public IEnumerable<RueckstandSAPInfoPoco> RueckstandSAPInfoPocos
        {
            get => this._rueckstandSAPInfoPocos;
            set => this._rueckstandSAPInfoPocos = value;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance with an equal Id is not
        /// key-equal. Reference identity short-circuits to true before the Id is read.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (ReferenceEquals(null, obj)) return false;
            if (this.GetType() != obj.GetType()) return false;
            RueckstandSAPPoco compareObj = obj as RueckstandSAPPoco;
            return compareObj.Id == this.Id;
        }

        /// <summary>
        /// The int arguments are lifted to int? for Nullable.Compare, but neither can be null, so
        /// this is an ordinary Id ordering. For example, Id 3 against Id 7 gives a negative result.
        /// A null x or y throws NullReferenceException on the property access.
        /// </summary>
        public static int CompareKey(RueckstandSAPPoco x, RueckstandSAPPoco y)
        {
            int cmp = 0;
            cmp = Nullable.Compare<int>(x.Id, y.Id);
            return cmp;
        }

        /// <summary>
        /// Hashes Id alone, which matches EqualsKey and KeyEqualityComparer, so two records with
        /// the same Id land in the same bucket even when EqualsFull would tell them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Returns one entry per property that differs from oldObj, with NewValue taken from this
        /// object, OldValue from oldObj, and Key set to this object's Id as text.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            RueckstandSAPPoco x = oldObj as RueckstandSAPPoco;
            // A non-null argument of another type is rejected. A null argument is accepted and
            // handled below.
            if (x == null && oldObj != null) { throw new ArgumentException("Das Argument muss vom Typ RueckstandSAPPoco sein.", nameof(oldObj)); }

            List<ChangedPropertyPoco> chgObjs = new List<ChangedPropertyPoco>();

            // A null oldObj is compared against a default instance, so every property that differs
            // from its default is reported. For example, Id 5 yields an Id entry with OldValue 0,
            // and any non-null string yields an entry with OldValue null.
            if (x == null) { x = new RueckstandSAPPoco(); }
            if (x.Id != this.Id)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Id",
                    NewValue = this.Id,
                    OldValue = x.Id,
                    Key = this.Id.ToString()
                });
            }
            if (x.Typ != this.Typ)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Typ",
                    NewValue = this.Typ,
                    OldValue = x.Typ,
                    Key = this.Id.ToString()
                });
            }
            if (x.BestellnummerSAP != this.BestellnummerSAP)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "BestellnummerSAP",
                    NewValue = this.BestellnummerSAP,
                    OldValue = x.BestellnummerSAP,
                    Key = this.Id.ToString()
                });
            }
            if (x.BestellPosNrSAP != this.BestellPosNrSAP)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "BestellPosNrSAP",
                    NewValue = this.BestellPosNrSAP,
                    OldValue = x.BestellPosNrSAP,
                    Key = this.Id.ToString()
                });
            }
            if (x.EntstandenAm != this.EntstandenAm)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "EntstandenAm",
                    NewValue = this.EntstandenAm,
                    OldValue = x.EntstandenAm,
                    Key = this.Id.ToString()
                });
            }
            if (x.Bestellnummer != this.Bestellnummer)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Bestellnummer",
                    NewValue = this.Bestellnummer,
                    OldValue = x.Bestellnummer,
                    Key = this.Id.ToString()
                });
            }
            // When the old value is non-null, its EqualsFull decides. When it is null, the
            // null-conditional yields null, the negation stays null, and ?? falls back to
            // reference inequality. A change is then reported only if the new value is non-null.
            if (!x.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? x.Vertriebsweg != this.Vertriebsweg)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Vertriebsweg",
                    NewValue = this.Vertriebsweg,
                    OldValue = x.Vertriebsweg,
                    Key = this.Id.ToString()
                });
            }
            if (x.Bezeichnung != this.Bezeichnung)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Bezeichnung",
                    NewValue = this.Bezeichnung,
                    OldValue = x.Bezeichnung,
                    Key = this.Id.ToString()
                });
            }
            if (x.PZN != this.PZN)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "PZN",
                    NewValue = this.PZN,
                    OldValue = x.PZN,
                    Key = this.Id.ToString()
                });
            }
            if (x.Menge != this.Menge)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Menge",
                    NewValue = this.Menge,
                    OldValue = x.Menge,
                    Key = this.Id.ToString()
                });
            }
            if (x.Matches_Menge != this.Matches_Menge)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Matches_Menge",
                    NewValue = this.Matches_Menge,
                    OldValue = x.Matches_Menge,
                    Key = this.Id.ToString()
                });
            }
            if (!x.Alphaschein?.EqualsFull(this.Alphaschein) ?? x.Alphaschein != this.Alphaschein)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Alphaschein",
                    NewValue = this.Alphaschein,
                    OldValue = x.Alphaschein,
                    Key = this.Id.ToString()
                });
            }
            // Null and empty lists both count as length 0 here, so switching between them is not
            // reported. When the lengths differ, one entry covers the whole list.
            if ((x.Infos?.Count ?? 0) != (this.Infos?.Count ?? 0))
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Infos",
                    NewValue = this.Infos,
                    OldValue = x.Infos,
                    Key = this.Id.ToString()
                });
            }
            else if (x.Infos != null && x.Infos.Where((w1, index) => w1.EqualsFull(this.Infos[index]) == false).Any())
            {
                // Reached only when the lengths match. The elements are compared pairwise by index
                // with EqualsFull, and the first mismatch is enough for a single Infos entry. If
                // x.Infos is non-null with items, this.Infos has the same non-zero count and can
                // be indexed.
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Infos",
                    NewValue = this.Infos,
                    OldValue = x.Infos,
                    Key = this.Id.ToString()
                });
            }
            if (x.TooltipText != this.TooltipText)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "TooltipText",
                    NewValue = this.TooltipText,
                    OldValue = x.TooltipText,
                    Key = this.Id.ToString()
                });
            }
            if (x.MengeBearbeitet != this.MengeBearbeitet)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "MengeBearbeitet",
                    NewValue = this.MengeBearbeitet,
                    OldValue = x.MengeBearbeitet,
                    Key = this.Id.ToString()
                });
            }
            // Uses the same null handling as Vertriebsweg: EqualsFull when the old Kopf exists,
            // reference inequality when it is null.
            if (!x.Kopf?.EqualsFull(this.Kopf) ?? x.Kopf != this.Kopf)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "Kopf",
                    NewValue = this.Kopf,
                    OldValue = x.Kopf,
                    Key = this.Id.ToString()
                });
            }
            if (x.RueckstandHC != this.RueckstandHC)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "RueckstandHC",
                    NewValue = this.RueckstandHC,
                    OldValue = x.RueckstandHC,
                    Key = this.Id.ToString()
                });
            }
            if (x.RueckstandApo != this.RueckstandApo)
            {
                chgObjs.Add(new ChangedPropertyPoco()
                {
                    Class = "RueckstandSAPPoco",
                    Property = "RueckstandApo",
                    NewValue = this.RueckstandApo,
                    OldValue = x.RueckstandApo,
                    Key = this.Id.ToString()
                });
            }

            // The order of entries follows the order of the checks above, and it is an empty list
            // when nothing differs.
            return chgObjs;
        }

        /// <summary>
        /// Stops at the first differing property. Unlike EqualsKey, it uses an as-cast rather than
        /// an exact type check, so an instance of a subclass can compare equal here. A null obj or
        /// an object of an unrelated type returns false.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            RueckstandSAPPoco x = obj as RueckstandSAPPoco;
            if (x == null)
            {
                return false;
            }
            if (x.Id != this.Id)
            {
                return false;
            }
            if (x.Typ != this.Typ)
            {
                return false;
            }
            if (x.BestellnummerSAP != this.BestellnummerSAP)
            {
                return false;
            }
            if (x.BestellPosNrSAP != this.BestellPosNrSAP)
            {
                return false;
            }
            if (x.EntstandenAm != this.EntstandenAm)
            {
                return false;
            }
            if (x.Bestellnummer != this.Bestellnummer)
            {
                return false;
            }
            if (!x.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? x.Vertriebsweg != this.Vertriebsweg)
            {
                return false;
            }
            if (x.Bezeichnung != this.Bezeichnung)
            {
                return false;
            }
            if (x.PZN != this.PZN)
            {
                return false;
            }
            if (x.Menge != this.Menge)
            {
                return false;
            }
            if (x.Matches_Menge != this.Matches_Menge)
            {
                return false;
            }
            if (!x.Alphaschein?.EqualsFull(this.Alphaschein) ?? x.Alphaschein != this.Alphaschein)
            {
                return false;
            }
            // The lifted comparison of the int? counts treats a null list and an empty list as
            // different (null against 0). This is stricter than the length check in
            // GetChangedProperties.
            if (x.Infos?.Count != this.Infos?.Count)
            {
                return false;
            }
            else if (x.Infos != null && x.Infos.Where((w1, index) => w1.EqualsFull(this.Infos[index]) == false).Any())
            {
                return false;
            }
            if (x.TooltipText != this.TooltipText)
            {
                return false;
            }
            if (x.MengeBearbeitet != this.MengeBearbeitet)
            {
                return false;
            }
            if (!x.Kopf?.EqualsFull(this.Kopf) ?? x.Kopf != this.Kopf)
            {
                return false;
            }
            if (x.RueckstandHC != this.RueckstandHC)
            {
                return false;
            }
            if (x.RueckstandApo != this.RueckstandApo)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Supplies a fresh default instance of this exact type for the copy machinery.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal() => new RueckstandSAPPoco();

        /// <summary>
        /// Shallow copy. Strings and value types are assigned, Vertriebsweg, Alphaschein and Kopf
        /// end up shared between source and destination, and Infos gets its own list holding the
        /// same element objects.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as RueckstandSAPPoco;
            // A destination of another type throws ArgumentException. A null destination also
            // lands here, but then the GetType call inside the message throws
            // NullReferenceException instead.
            if (dest == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandSAPPoco)} but of type {destination.GetType()}.", nameof(destination));
            }
            // The base class copies its own state before this class's properties are assigned.
            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            dest.Typ = this.Typ;
            dest.BestellnummerSAP = this.BestellnummerSAP;
            dest.BestellPosNrSAP = this.BestellPosNrSAP;
            dest.EntstandenAm = this.EntstandenAm;
            dest.Bestellnummer = this.Bestellnummer;
            dest.Vertriebsweg = this.Vertriebsweg;
            dest.Bezeichnung = this.Bezeichnung;
            dest.PZN = this.PZN;
            dest.Menge = this.Menge;
            dest.Matches_Menge = this.Matches_Menge;
            dest.Alphaschein = this.Alphaschein;
            // ToList gives the destination a separate list, so adding or removing items on one
            // side does not affect the other, while edits to a shared element are visible to both.
            dest.Infos = this.Infos?.ToList();
            dest.TooltipText = this.TooltipText;
            dest.MengeBearbeitet = this.MengeBearbeitet;
            dest.Kopf = this.Kopf;
            dest.RueckstandHC = this.RueckstandHC;
            dest.RueckstandApo = this.RueckstandApo;
        }

        /// <summary>
        /// Deep copy. Scalars and strings are assigned as in the shallow copy, and every nested
        /// object and each Infos element is replaced by its own CopyDeep result, so no mutable
        /// reference is shared afterwards.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as RueckstandSAPPoco;
            // Throws the same exceptions as the shallow copy for a destination of the wrong type
            // or a null destination.
            if (dest == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandSAPPoco)} but of type {destination.GetType()}.", nameof(destination));
            }
            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            dest.Typ = this.Typ;
            dest.BestellnummerSAP = this.BestellnummerSAP;
            dest.BestellPosNrSAP = this.BestellPosNrSAP;
            dest.EntstandenAm = this.EntstandenAm;
            dest.Bestellnummer = this.Bestellnummer;
            // A null reference stays null because of the null-conditional operator, and no empty
            // object is created in its place.
            dest.Vertriebsweg = this.Vertriebsweg?.CopyDeep();
            dest.Bezeichnung = this.Bezeichnung;
            dest.PZN = this.PZN;
            dest.Menge = this.Menge;
            dest.Matches_Menge = this.Matches_Menge;
            dest.Alphaschein = this.Alphaschein?.CopyDeep();
            // Each element is cloned separately and collected into a new list, keeping the source
            // order so the index-based comparisons still line up.
            dest.Infos = this.Infos?.Select(n => n.CopyDeep()).ToList();
            dest.TooltipText = this.TooltipText;
            dest.MengeBearbeitet = this.MengeBearbeitet;
            dest.Kopf = this.Kopf?.CopyDeep();
            dest.RueckstandHC = this.RueckstandHC;
            dest.RueckstandApo = this.RueckstandApo;
        }
        /// <summary>
        /// Equality by key for collections. It delegates to EqualsKey, so it inherits the
        /// exact-type rule, and its hash matches GetHashCode on Id.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<RueckstandSAPPoco>
        {
            public bool Equals(RueckstandSAPPoco obj1, RueckstandSAPPoco obj2)
            {
                // Two null arguments are equal through ReferenceEquals. Exactly one null argument
                // is unequal and never reaches EqualsKey.
                if (ReferenceEquals(obj1, obj2)) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RueckstandSAPPoco obj)
            {
                // A null argument throws NullReferenceException, so collections using this
                // comparer cannot hold null records.
                return obj.GetHashCode();
            }
        }
    }
}
