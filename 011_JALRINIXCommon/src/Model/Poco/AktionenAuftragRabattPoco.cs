/*
 * Holds one discount record that links to a session, an order, a contract and a contract position,
 * plus quantity, value and discount figures, all serialized as data members. Identity rests on Id
 * alone: EqualsKey, GetHashCode, CompareKey and the nested KeyEqComparer all agree on it.
 * EqualsFull and GetChangedProperties instead walk every data-member property in the same order
 * and recurse into the linked objects. CreateInstanceInternal, CopyIntoInternal and
 * CopyDeepIntoInternal override BasePoco members to produce a fresh instance and fill it by
 * shallow or deep copy.
 */
using QUAVABEX.DataModel;
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// DataContract serialization is opt-in, so only the members marked DataMember travel.
    /// RabattFillupAbzug and RabattBisherKorrektur at the end are not among them.
    /// </summary>
    [DataContract]
    public class AktionenAuftragRabattPoco : BasePoco
    {
        /// <summary>
        /// Id is the only key. If it changes while the object sits in a hash set or dictionary
        /// keyed by it, the object can no longer be found there.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        /// <summary>
        /// Each of the four linked objects is compared with EqualsFull in equality and change
        /// tracking. A shallow copy keeps the same reference; a deep copy replaces it with its
        /// CopyDeep result.
        /// </summary>
        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        [DataMember]
        public virtual AktionenAuftragPoco ZuAktionenAuftrag { get; set; }

        [DataMember]
        public virtual KontraktPoco ZuKontrakt { get; set; }

        [DataMember]
        public virtual KontraktPositionPoco ZuKontraktPosition { get; set; }

        [DataMember]
        public virtual decimal RabattBisher { get; set; }

        [DataMember]
        public virtual bool OnlyForSession { get; set; }

        [DataMember]
        public virtual int MengeStaffel { get; set; }

        [DataMember]
        public virtual decimal WertStaffel { get; set; }

        [DataMember]
        public virtual int MengeNaturalRabatt { get; set; }

        [DataMember]
        public virtual int MengeCalc { get; set; }

        [DataMember]
        public virtual decimal WertCalc { get; set; }

        /// <summary>
        /// Lifted == on Nullable&lt;decimal&gt; treats null as equal only to null, so a change from
        /// null to 0 counts as a difference.
        /// </summary>
        [DataMember]
        public virtual System.Nullable<decimal> RabattCalc { get; set; }

        [DataMember]
        public virtual System.Nullable<decimal> RabattGlobal { get; set; }

        [DataMember]
        public virtual decimal RabattBereitsAusbezahlt { get; set; }

        /// <summary>
        /// Takes a reference shortcut first, then requires the exact same runtime type. An instance
        /// of a derived type with the same Id is therefore not key-equal, even though EqualsFull
        /// accepts it.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj) return true;

            if ((obj == null) || (this.GetType() != obj.GetType())) return false;

            return ((AktionenAuftragRabattPoco)obj).Id == this.Id;
        }

        /// <summary>
        /// Orders by Id ascending, so it can serve as a Comparison delegate for List.Sort. For
        /// example, Ids 3 and 7 yield a negative value.
        /// </summary>
        public static int CompareKey(AktionenAuftragRabattPoco x, AktionenAuftragRabattPoco y)
        {
            var compareValue = 0;

            compareValue = Comparer<int>
                .Default
                .Compare(x.Id, y.Id);
            return compareValue;
        }

        /// <summary>
        /// Hashes only Id, which keeps it consistent with EqualsKey. Two records with the same Id
        /// but different amounts get the same hash and count as key-equal.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Returns one ChangedPropertyPoco per differing property. NewValue comes from this,
        /// OldValue from oldObj, and Key is this record's Id as a string.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var obj = oldObj as AktionenAuftragRabattPoco;
            // A null oldObj is accepted. An object of another type is rejected here, before any
            // comparison.
            if (obj == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ AktionenAuftragRabattPoco sein.", nameof(oldObj));
            List<ChangedPropertyPoco> changedProps = new List<ChangedPropertyPoco>();
            // With no old object, the comparison runs against a default instance. For example, a
            // new record with Id 12 and MengeCalc 4 yields entries Id 0→12 and MengeCalc 0→4,
            // while null links and a null RabattCalc stay unreported.
            if (obj == null) obj = new AktionenAuftragRabattPoco();
            if (obj.Id != this.Id) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(Id), NewValue = this.Id, OldValue = obj.Id, Key = Id.ToString() });
            // When the old link is non-null, EqualsFull decides. When it is null, the ?? falls
            // back to reference equality: null versus null is unchanged, and null versus an object
            // is a change.
            if (!(obj.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? obj.ZuAktionenSession == this.ZuAktionenSession)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(ZuAktionenSession), NewValue = this.ZuAktionenSession, OldValue = obj.ZuAktionenSession, Key = Id.ToString() });
            if (!(obj.ZuAktionenAuftrag?.EqualsFull(this.ZuAktionenAuftrag) ?? obj.ZuAktionenAuftrag == this.ZuAktionenAuftrag)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(ZuAktionenAuftrag), NewValue = this.ZuAktionenAuftrag, OldValue = obj.ZuAktionenAuftrag, Key = Id.ToString() });
            if (!(obj.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? obj.ZuKontrakt == this.ZuKontrakt)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(ZuKontrakt), NewValue = this.ZuKontrakt, OldValue = obj.ZuKontrakt, Key = Id.ToString() });
            if (!(obj.ZuKontraktPosition?.EqualsFull(this.ZuKontraktPosition) ?? obj.ZuKontraktPosition == this.ZuKontraktPosition)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(ZuKontraktPosition), NewValue = this.ZuKontraktPosition, OldValue = obj.ZuKontraktPosition, Key = Id.ToString() });
            // Decimal comparison is by numeric value, so 1.0m and 1.00m produce no entry.
            if (obj.RabattBisher != this.RabattBisher) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(RabattBisher), NewValue = this.RabattBisher, OldValue = obj.RabattBisher, Key = Id.ToString() });
            if (obj.OnlyForSession != this.OnlyForSession) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(OnlyForSession), NewValue = this.OnlyForSession, OldValue = obj.OnlyForSession, Key = Id.ToString() });
            if (obj.MengeStaffel != this.MengeStaffel) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(MengeStaffel), NewValue = this.MengeStaffel, OldValue = obj.MengeStaffel, Key = Id.ToString() });
            if (obj.WertStaffel != this.WertStaffel) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(WertStaffel), NewValue = this.WertStaffel, OldValue = obj.WertStaffel, Key = Id.ToString() });
            if (obj.MengeNaturalRabatt != this.MengeNaturalRabatt) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(MengeNaturalRabatt), NewValue = this.MengeNaturalRabatt, OldValue = obj.MengeNaturalRabatt, Key = Id.ToString() });
            if (obj.MengeCalc != this.MengeCalc) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(MengeCalc), NewValue = this.MengeCalc, OldValue = obj.MengeCalc, Key = Id.ToString() });
            if (obj.WertCalc != this.WertCalc) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(WertCalc), NewValue = this.WertCalc, OldValue = obj.WertCalc, Key = Id.ToString() });
            // Uses the same lifted nullable comparison as EqualsFull, so null to a value and a
            // value to null are both reported.
            if (!(obj.RabattCalc == this.RabattCalc)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(RabattCalc), NewValue = this.RabattCalc, OldValue = obj.RabattCalc, Key = Id.ToString() });
            if (!(obj.RabattGlobal == this.RabattGlobal)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(RabattGlobal), NewValue = this.RabattGlobal, OldValue = obj.RabattGlobal, Key = Id.ToString() });
            if (obj.RabattBereitsAusbezahlt != this.RabattBereitsAusbezahlt) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenAuftragRabattPoco), Property = nameof(RabattBereitsAusbezahlt), NewValue = this.RabattBereitsAusbezahlt, OldValue = obj.RabattBereitsAusbezahlt, Key = Id.ToString() });
            return changedProps;
        }

        /// <summary>
        /// Runs the same comparisons as GetChangedProperties but returns false at the first
        /// difference. It returns false for null or a non-matching type, while the as-cast still
        /// admits derived types.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var ent = obj as AktionenAuftragRabattPoco;
            if (ent == null) return false;
            if (ent.Id != this.Id) return false;
            if (!(ent.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? ent.ZuAktionenSession == this.ZuAktionenSession)) return false;
            if (!(ent.ZuAktionenAuftrag?.EqualsFull(this.ZuAktionenAuftrag) ?? ent.ZuAktionenAuftrag == this.ZuAktionenAuftrag)) return false;
            if (!(ent.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? ent.ZuKontrakt == this.ZuKontrakt)) return false;
            if (!(ent.ZuKontraktPosition?.EqualsFull(this.ZuKontraktPosition) ?? ent.ZuKontraktPosition == this.ZuKontraktPosition)) return false;
            if (ent.RabattBisher != this.RabattBisher) return false;
            if (ent.OnlyForSession != this.OnlyForSession) return false;
            if (ent.MengeStaffel != this.MengeStaffel) return false;
            if (ent.WertStaffel != this.WertStaffel) return false;
            if (ent.MengeNaturalRabatt != this.MengeNaturalRabatt) return false;
            if (ent.MengeCalc != this.MengeCalc) return false;
            if (ent.WertCalc != this.WertCalc) return false;
            if (!(ent.RabattCalc == this.RabattCalc)) return false;
            if (!(ent.RabattGlobal == this.RabattGlobal)) return false;
            if (ent.RabattBereitsAusbezahlt != this.RabattBereitsAusbezahlt) return false;
            return true;
        }

        /// <summary>
        /// Returns a default-valued instance of this type. The copy methods are what fill such an
        /// instance.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new AktionenAuftragRabattPoco();
        }

        /// <summary>
        /// Calls the base copy first, then assigns every data-member property. The linked objects
        /// stay shared by reference, so edits made through dst's links also show through this
        /// object. The two non-data-member properties are left as they were on dst.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var dst = destination as AktionenAuftragRabattPoco;
            if (dst == null) throw new ArgumentException($"Argument is not of required type AktionenAuftragRabattPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyIntoInternal(dst);
            dst.Id = this.Id;
            dst.ZuAktionenSession = this.ZuAktionenSession;
            dst.ZuAktionenAuftrag = this.ZuAktionenAuftrag;
            dst.ZuKontrakt = this.ZuKontrakt;
            dst.ZuKontraktPosition = this.ZuKontraktPosition;
            dst.RabattBisher = this.RabattBisher;
            dst.OnlyForSession = this.OnlyForSession;
            dst.MengeStaffel = this.MengeStaffel;
            dst.WertStaffel = this.WertStaffel;
            dst.MengeNaturalRabatt = this.MengeNaturalRabatt;
            dst.MengeCalc = this.MengeCalc;
            dst.WertCalc = this.WertCalc;
            dst.RabattCalc = this.RabattCalc;
            dst.RabattGlobal = this.RabattGlobal;
            dst.RabattBereitsAusbezahlt = this.RabattBereitsAusbezahlt;
        }

        /// <summary>
        /// Same order as the shallow copy, but each linked object is replaced by its own CopyDeep
        /// result, and a null link stays null. Scalar and decimal values are assigned directly.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dst = destination as AktionenAuftragRabattPoco;
            if (dst == null) throw new ArgumentException($"Argument is not of required type AktionenAuftragRabattPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(dst);
            dst.Id = this.Id;
            dst.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
            dst.ZuAktionenAuftrag = this.ZuAktionenAuftrag?.CopyDeep();
            dst.ZuKontrakt = this.ZuKontrakt?.CopyDeep();
            dst.ZuKontraktPosition = this.ZuKontraktPosition?.CopyDeep();
            dst.RabattBisher = this.RabattBisher;
            dst.OnlyForSession = this.OnlyForSession;
            dst.MengeStaffel = this.MengeStaffel;
            dst.WertStaffel = this.WertStaffel;
            dst.MengeNaturalRabatt = this.MengeNaturalRabatt;
            dst.MengeCalc = this.MengeCalc;
            dst.WertCalc = this.WertCalc;
            dst.RabattCalc = this.RabattCalc;
            dst.RabattGlobal = this.RabattGlobal;
            dst.RabattBereitsAusbezahlt = this.RabattBereitsAusbezahlt;
        }

        /// <summary>
        /// Not a data member and not part of equality, change tracking or either copy. Its value
        /// exists only on this instance.
        /// </summary>
        public decimal RabattFillupAbzug { get; set; }

        /// <summary>
        /// Like RabattFillupAbzug, it is neither serialized nor copied nor compared.
        /// </summary>
        public decimal RabattBisherKorrektur { get; set; }

        /// <summary>
        /// A shared comparer for key-based collections such as Dictionary, HashSet or Distinct, so
        /// that records match by Id rather than by reference.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<AktionenAuftragRabattPoco>
        {
            /// <summary>
            /// Two nulls or the same reference are equal, and exactly one null is unequal.
            /// Otherwise the result comes from EqualsKey, which includes its exact-type check.
            /// </summary>
            public bool Equals(AktionenAuftragRabattPoco obj1, AktionenAuftragRabattPoco obj2)
            {
                if (obj1 == obj2) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Uses the Id-based hash, which matches the Id test in Equals.
            /// </summary>
            public int GetHashCode(AktionenAuftragRabattPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
