/*
 * Holds one serializable record of quantities, values, price fields, a flag, an optional enum and
 * links to two KonditionPoco objects and an AktionenSessionPoco. Identity rests on Id alone:
 * EqualsKey, GetHashCode, CompareKey and the nested comparer all use only it. EqualsFull compares
 * every data member and recurses into the linked objects through their own EqualsFull.
 * GetChangedProperties runs the same field-by-field comparison against an older instance and
 * returns one change record per differing field. CopyIntoInternal shares the linked objects with
 * the destination, while CopyDeepIntoInternal gives it deep copies of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class KonditionStaffelPoco : BasePoco
    {
        /// <summary>
        /// One shared comparer instance, so hashed collections of these objects can match entries
        /// by Id instead of by reference.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<KonditionStaffelPoco>
        {
            /// <summary>
            /// Same reference (including both null) is equal, and exactly one null is unequal.
            /// Otherwise EqualsKey decides, which needs the same runtime type and the same Id.
            /// </summary>
            public bool Equals(KonditionStaffelPoco obj1, KonditionStaffelPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }
            /// <summary>
            /// Hashes only Id through the override below, which keeps it consistent with EqualsKey.
            /// A null argument is dereferenced here.
            /// </summary>
            public int GetHashCode(KonditionStaffelPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Id is the only field used by key equality, hashing and CompareKey.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual KonditionPoco ZuKPKondition { get; set; }

        /// <summary>
        /// A non-null value here makes IsMgStaffel true.
        /// </summary>
        [DataMember]
        public virtual KonditionPoco ZuMGKondition { get; set; }

        [DataMember]
        public virtual Int32? Staffelmenge { get; set; }

        [DataMember]
        public virtual Decimal? Staffelwert { get; set; }

        [DataMember]
        public virtual Decimal? FaktorRabatt { get; set; }

        [DataMember]
        public virtual Decimal? FixPreis { get; set; }

        [DataMember]
        public virtual Decimal? PreisZuschuss { get; set; }

        [DataMember]
        public virtual Int32? NaturalrabattMenge { get; set; }

        /// <summary>
        /// Together with Staffelmenge and Staffelwert, this is one of the three fields that
        /// EqualsRequirement compares.
        /// </summary>
        [DataMember]
        public virtual Boolean OnlyForSession { get; set; }

        [DataMember]
        public virtual RabattGeplant? SessionRabatt { get; set; }

        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// The exact GetType check means an instance of a subclass is never key-equal to this one,
        /// even when the Id values are the same.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj) return true;
            if (obj == null || GetType() != obj.GetType()) return false;
            return ((KonditionStaffelPoco)obj).Id == Id;
        }

        /// <summary>
        /// Orders by Id ascending, with the int values lifted to nullable for Nullable.Compare. For
        /// example, Ids 3 and 7 give a negative result. A null x or y is dereferenced.
        /// </summary>
        public static int CompareKey(KonditionStaffelPoco x, KonditionStaffelPoco y)
        {
            int ret = 0;
            ret = Nullable.Compare<Int32>(x.Id, y.Id);
            return ret;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// A null oldObj is compared against a fresh default instance, so every field that differs
        /// from its default is reported. For example, Id 5 against 0 yields an Id change.
        /// propertyInclusion is not read in this method. Every record uses this instance's Id as
        /// text for its Key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObjT = oldObj as KonditionStaffelPoco;
            if (oldObjT == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ KonditionStaffelPoco sein.", "oldObj");
            var changes = new List<ChangedPropertyPoco>();
            if (oldObjT == null) oldObjT = new KonditionStaffelPoco();

            if (oldObjT.Id != Id)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "Id", NewValue = Id, OldValue = oldObjT.Id, Key = Id.ToString() });
            // When the old link is non-null, it is compared in depth with EqualsFull. When the old
            // link is null, the ?? falls back to reference equality, which reports a change
            // exactly when the new link is non-null.
            if (!(oldObjT.ZuKPKondition?.EqualsFull(ZuKPKondition) ?? (oldObjT.ZuKPKondition == ZuKPKondition)))
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "ZuKPKondition", NewValue = ZuKPKondition, OldValue = oldObjT.ZuKPKondition, Key = Id.ToString() });
            if (!(oldObjT.ZuMGKondition?.EqualsFull(ZuMGKondition) ?? (oldObjT.ZuMGKondition == ZuMGKondition)))
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "ZuMGKondition", NewValue = ZuMGKondition, OldValue = oldObjT.ZuMGKondition, Key = Id.ToString() });
            if (oldObjT.Staffelmenge != Staffelmenge)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "Staffelmenge", NewValue = Staffelmenge, OldValue = oldObjT.Staffelmenge, Key = Id.ToString() });
            if (oldObjT.Staffelwert != Staffelwert)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "Staffelwert", NewValue = Staffelwert, OldValue = oldObjT.Staffelwert, Key = Id.ToString() });
            if (oldObjT.FaktorRabatt != FaktorRabatt)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "FaktorRabatt", NewValue = FaktorRabatt, OldValue = oldObjT.FaktorRabatt, Key = Id.ToString() });
            if (oldObjT.FixPreis != FixPreis)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "FixPreis", NewValue = FixPreis, OldValue = oldObjT.FixPreis, Key = Id.ToString() });
            if (oldObjT.PreisZuschuss != PreisZuschuss)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "PreisZuschuss", NewValue = PreisZuschuss, OldValue = oldObjT.PreisZuschuss, Key = Id.ToString() });
            if (oldObjT.NaturalrabattMenge != NaturalrabattMenge)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "NaturalrabattMenge", NewValue = NaturalrabattMenge, OldValue = oldObjT.NaturalrabattMenge, Key = Id.ToString() });
            // Value-type and nullable fields use ==. Two nulls count as equal, and null against
            // any value counts as a change.
            if (oldObjT.OnlyForSession != OnlyForSession)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "OnlyForSession", NewValue = OnlyForSession, OldValue = oldObjT.OnlyForSession, Key = Id.ToString() });
            if (oldObjT.SessionRabatt != SessionRabatt)
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "SessionRabatt", NewValue = SessionRabatt, OldValue = oldObjT.SessionRabatt, Key = Id.ToString() });
            if (!(oldObjT.ZuAktionenSession?.EqualsFull(ZuAktionenSession) ?? (oldObjT.ZuAktionenSession == ZuAktionenSession)))
                changes.Add(new ChangedPropertyPoco { Class = "KonditionStaffelPoco", Property = "ZuAktionenSession", NewValue = ZuAktionenSession, OldValue = oldObjT.ZuAktionenSession, Key = Id.ToString() });
            return changes;
        }

        /// <summary>
        /// Returns false at the first mismatch, checking fields in the same order as
        /// GetChangedProperties. Because this uses a plain as-cast, a subclass instance can be
        /// accepted here even though EqualsKey would reject it.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var other = obj as KonditionStaffelPoco;
            if (other == null) return false;
            if (other.Id != Id) return false;
            if (!(other.ZuKPKondition?.EqualsFull(ZuKPKondition) ?? (other.ZuKPKondition == ZuKPKondition))) return false;
            if (!(other.ZuMGKondition?.EqualsFull(ZuMGKondition) ?? (other.ZuMGKondition == ZuMGKondition))) return false;
            if (other.Staffelmenge != Staffelmenge) return false;
            if (other.Staffelwert != Staffelwert) return false;
            if (other.FaktorRabatt != FaktorRabatt) return false;
            if (other.FixPreis != FixPreis) return false;
            if (other.PreisZuschuss != PreisZuschuss) return false;
            if (other.NaturalrabattMenge != NaturalrabattMenge) return false;
            if (other.OnlyForSession != OnlyForSession) return false;
            if (other.SessionRabatt != SessionRabatt) return false;
            if (!(other.ZuAktionenSession?.EqualsFull(ZuAktionenSession) ?? (other.ZuAktionenSession == ZuAktionenSession))) return false;
            return true;
        }

        /// <summary>
        /// Returns a blank instance of this exact type, with all fields at their defaults.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new KonditionStaffelPoco();
        }

        /// <summary>
        /// Runs the base copy first and then assigns each data member. The two KonditionPoco links
        /// and the session link are copied as references, so the source and destination share those
        /// objects afterward.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destinationTyped = destination as KonditionStaffelPoco;
            if (destinationTyped == null) throw new ArgumentException(string.Format("Argument is not of required type KonditionStaffelPoco but of type {0}.", destination.GetType()), "destination");
            base.CopyIntoInternal(destinationTyped);
            destinationTyped.Id = Id;
            destinationTyped.ZuKPKondition = ZuKPKondition;
            destinationTyped.ZuMGKondition = ZuMGKondition;
            destinationTyped.Staffelmenge = Staffelmenge;
            destinationTyped.Staffelwert = Staffelwert;
            destinationTyped.FaktorRabatt = FaktorRabatt;
            destinationTyped.FixPreis = FixPreis;
            destinationTyped.PreisZuschuss = PreisZuschuss;
            destinationTyped.NaturalrabattMenge = NaturalrabattMenge;
            destinationTyped.OnlyForSession = OnlyForSession;
            destinationTyped.SessionRabatt = SessionRabatt;
            destinationTyped.ZuAktionenSession = ZuAktionenSession;
        }

        /// <summary>
        /// Same order as the shallow copy, but each non-null link is replaced by its own CopyDeep
        /// result, so the destination's linked objects can change without affecting the source. A
        /// null link stays null.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationTyped = destination as KonditionStaffelPoco;
            if (destinationTyped == null) throw new ArgumentException(string.Format("Argument is not of required type KonditionStaffelPoco but of type {0}.", destination.GetType()), "destination");
            base.CopyDeepIntoInternal(destinationTyped);
            destinationTyped.Id = Id;
            destinationTyped.ZuKPKondition = ZuKPKondition?.CopyDeep<KonditionPoco>();
            destinationTyped.ZuMGKondition = ZuMGKondition?.CopyDeep<KonditionPoco>();
            destinationTyped.Staffelmenge = Staffelmenge;
            destinationTyped.Staffelwert = Staffelwert;
            destinationTyped.FaktorRabatt = FaktorRabatt;
            destinationTyped.FixPreis = FixPreis;
            destinationTyped.PreisZuschuss = PreisZuschuss;
            destinationTyped.NaturalrabattMenge = NaturalrabattMenge;
            destinationTyped.OnlyForSession = OnlyForSession;
            destinationTyped.SessionRabatt = SessionRabatt;
            destinationTyped.ZuAktionenSession = ZuAktionenSession?.CopyDeep<AktionenSessionPoco>();
        }

        /// <summary>
        /// Derived from ZuMGKondition rather than stored. It carries no DataMember attribute.
        /// </summary>
        public bool IsMgStaffel
        {
            get { return ZuMGKondition != null; }
        }

        /// <summary>
        /// It carries no DataMember attribute, and none of the compare or copy methods here touch
        /// it, so copies and equality checks ignore it.
        /// </summary>
        public bool IsMindestmengeDummyStaffel { get; set; }

        /// <summary>
        /// Compares only the threshold fields and the session flag. Id, price fields and links are
        /// ignored, so two records with different FixPreis but equal Staffelmenge, Staffelwert and
        /// OnlyForSession match. Null-valued pairs compare equal, and a null s is dereferenced.
        /// </summary>
        public bool EqualsRequirement(KonditionStaffelPoco s)
        {
            return Staffelmenge == s.Staffelmenge
                && Staffelwert == s.Staffelwert
                && OnlyForSession == s.OnlyForSession;
        }
    }
}
