/*
 * Holds one session record with start and completion timestamps, a status, the creating and
 * completing users, a calculation time, a load window and a load step, serializable as a data
 * contract. Key identity uses only Id, through EqualsKey, CompareKey, GetHashCode and
 * KeyEqualityComparer. EqualsFull and GetChangedProperties walk every property in the same order
 * and compare the two user references deeply through their EqualsFull. CopyIntoInternal shares the
 * user objects with the destination, while CopyDeepIntoInternal clones them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Poco-Klasse für AktionenSession
    /// </summary>
    [DataContract()]
    public class AktionenSessionPoco : BasePoco
    {
        /// <summary>
        /// Every key-based method below uses this key, and the hash derives from it. Changing it
        /// while the object is in a hashed collection leaves it under the wrong bucket.
        /// </summary>
        [DataMember()]
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// Start is not nullable, so an instance created without a value holds DateTime.MinValue.
        /// GetChangedProperties reports that as the old value when it is given no old object. The
        /// same applies to SAPCalculationTime.
        /// </summary>
        [DataMember()]
        public virtual DateTime Start { get; set; }
        /// <summary>
        /// In the lifted comparisons below, two nulls are equal and null against any value is a
        /// difference. The same holds for LadeStart and LadeEnde.
        /// </summary>
        [DataMember()]
        public virtual DateTime? ErledigtAm { get; set; }
        [DataMember()]
        public virtual AktionenSessionStatus Status { get; set; }
        /// <summary>
        /// Both user references are compared through EqualsFull rather than by reference, so a user
        /// with changed fields marks the session as changed.
        /// </summary>
        [DataMember()]
        public virtual UserPoco AngelegtVon { get; set; }
        [DataMember()]
        public virtual UserPoco ErledigtVon { get; set; }
        [DataMember()]
        public virtual DateTime SAPCalculationTime { get; set; }
        [DataMember()]
        public virtual DateTime? LadeStart { get; set; }
        [DataMember()]
        public virtual DateTime? LadeEnde { get; set; }
        [DataMember()]
        public virtual SessionLadeschritt SessionLadeschritt { get; set; }

        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;

            // This is an exact runtime type match, so a derived-type instance with the same Id is
            // not key-equal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return ((AktionenSessionPoco)obj).Id == this.Id;
        }

        /// <summary>
        /// The core comparer method for the key value. 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>
        /// Greater than zero if x is greater than y.
        /// Less than zero if y is greater than x.
        /// Zero if x==y.
        /// </returns>
        public static new int CompareKey(AktionenSessionPoco x, AktionenSessionPoco y)
        {
            int res = 0;


            // The int Ids are lifted to int? for Nullable.Compare, which with no nulls gives the
            // usual ordering, e.g. 10 against 4 gives a positive result. Both arguments must be
            // non-null.
            res = Nullable.Compare<int>(x.Id, y.Id);

            return res;
        }

        public override int GetHashCode()
        {
            // The hash uses Id only, which keeps it consistent with EqualsKey and
            // KeyEqualityComparer.
            return this.Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AktionenSessionPoco;

            // A non-null argument of another type is rejected. Null is allowed and means comparing
            // against defaults.
            if (oldObject == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ AktionenSessionPoco sein.", nameof(oldObj));

            var result = new List<ChangedPropertyPoco>();

            // A fresh instance stands in for a missing old object, so every non-default field is
            // reported. For example, a session with Id 8 and a set Start yields entries with
            // OldValue 0 and DateTime.MinValue.
            if (oldObject == null)
            {
                oldObject = new AktionenSessionPoco();
            }

            if (oldObject.Id != this.Id)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "Id", NewValue = this.Id, OldValue = oldObject.Id, Key = this.Id.ToString() });
            }
            // DateTime inequality compares ticks only, so two values with equal ticks but a
            // different Kind count as unchanged.
            if (oldObject.Start != this.Start)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "Start", NewValue = this.Start, OldValue = oldObject.Start, Key = this.Id.ToString() });
            }
            // This is a lifted comparison: null against null is unchanged, null against a value is
            // a change, and otherwise ticks decide.
            if (oldObject.ErledigtAm != this.ErledigtAm)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "ErledigtAm", NewValue = this.ErledigtAm, OldValue = oldObject.ErledigtAm, Key = this.Id.ToString() });
            }
            // Enum values are compared by their underlying value. The same holds for
            // SessionLadeschritt further down.
            if (oldObject.Status != this.Status)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "Status", NewValue = this.Status, OldValue = oldObject.Status, Key = this.Id.ToString() });
            }
            // A user counts as unchanged only when both are null or the old one is fully equal to
            // the new one. A user set where none was before counts as a change. ErledigtVon
            // follows the same rule.
            if (!((oldObject.AngelegtVon == null && this.AngelegtVon == null) || oldObject.AngelegtVon?.EqualsFull(this.AngelegtVon) == true))
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "AngelegtVon", NewValue = this.AngelegtVon, OldValue = oldObject.AngelegtVon, Key = this.Id.ToString() });
            }
            if (!((oldObject.ErledigtVon == null && this.ErledigtVon == null) || oldObject.ErledigtVon?.EqualsFull(this.ErledigtVon) == true))
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "ErledigtVon", NewValue = this.ErledigtVon, OldValue = oldObject.ErledigtVon, Key = this.Id.ToString() });
            }
            if (oldObject.SAPCalculationTime != this.SAPCalculationTime)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "SAPCalculationTime", NewValue = this.SAPCalculationTime, OldValue = oldObject.SAPCalculationTime, Key = this.Id.ToString() });
            }
            if (oldObject.LadeStart != this.LadeStart)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "LadeStart", NewValue = this.LadeStart, OldValue = oldObject.LadeStart, Key = this.Id.ToString() });
            }
            if (oldObject.LadeEnde != this.LadeEnde)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "LadeEnde", NewValue = this.LadeEnde, OldValue = oldObject.LadeEnde, Key = this.Id.ToString() });
            }
            if (oldObject.SessionLadeschritt != this.SessionLadeschritt)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenSessionPoco", Property = "SessionLadeschritt", NewValue = this.SessionLadeschritt, OldValue = oldObject.SessionLadeschritt, Key = this.Id.ToString() });
            }


            return result;
        }

        public override bool EqualsFull(object obj)
        {
            var otherItem = obj as AktionenSessionPoco;

            if (otherItem == null)
                return false;

            // Checks run in declaration order and return at the first mismatch, so the deep user
            // comparisons only run once the Id, the timestamps and the status already match.
            if (otherItem.Id != this.Id)
                return false;

            if (otherItem.Start != this.Start)
                return false;

            if (otherItem.ErledigtAm != this.ErledigtAm)
                return false;

            if (otherItem.Status != this.Status)
                return false;

            // This applies the same null-or-deep-equal rule used in GetChangedProperties to both
            // user references.
            if (!((otherItem.AngelegtVon == null && this.AngelegtVon == null) || otherItem.AngelegtVon?.EqualsFull(this.AngelegtVon) == true))
                return false;

            if (!((otherItem.ErledigtVon == null && this.ErledigtVon == null) || otherItem.ErledigtVon?.EqualsFull(this.ErledigtVon) == true))
                return false;

            if (otherItem.SAPCalculationTime != this.SAPCalculationTime)
                return false;

            if (otherItem.LadeStart != this.LadeStart)
                return false;

            if (otherItem.LadeEnde != this.LadeEnde)
                return false;

            if (otherItem.SessionLadeschritt != this.SessionLadeschritt)
                return false;

            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new AktionenSessionPoco();
        }

        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AktionenSessionPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AktionenSessionPoco but of type {0}.", destination.GetType()), nameof(destination));

            // Base-class state is copied before this class's properties are assigned.
            base.CopyIntoInternal(destObj);

            destObj.Id = this.Id;
            destObj.Start = this.Start;
            destObj.ErledigtAm = this.ErledigtAm;
            destObj.Status = this.Status;
            // Both user references are shared with the destination, not cloned, so an edit to a
            // user object is visible through both sessions.
            destObj.AngelegtVon = this.AngelegtVon;
            destObj.ErledigtVon = this.ErledigtVon;
            destObj.SAPCalculationTime = this.SAPCalculationTime;
            destObj.LadeStart = this.LadeStart;
            destObj.LadeEnde = this.LadeEnde;
            destObj.SessionLadeschritt = this.SessionLadeschritt;
        }

        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AktionenSessionPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AktionenSessionPoco but of type {0}.", destination.GetType()), nameof(destination));

            base.CopyDeepIntoInternal(destObj);

            destObj.Id = this.Id;
            destObj.Start = this.Start;
            destObj.ErledigtAm = this.ErledigtAm;
            destObj.Status = this.Status;
            // Each user is cloned through CopyableTrait.CopyDeep, with null kept as null, so the
            // copy no longer shares user objects with this session.
            destObj.AngelegtVon = (this.AngelegtVon == null ? null : QUAVABEX.DataModel.CopyableTrait.CopyDeep(this.AngelegtVon));
            destObj.ErledigtVon = (this.ErledigtVon == null ? null : QUAVABEX.DataModel.CopyableTrait.CopyDeep(this.ErledigtVon));
            destObj.SAPCalculationTime = this.SAPCalculationTime;
            destObj.LadeStart = this.LadeStart;
            destObj.LadeEnde = this.LadeEnde;
            destObj.SessionLadeschritt = this.SessionLadeschritt;
        }
        /// <summary>
        /// This shared comparer lets sets and dictionaries treat sessions with the same Id as the
        /// same entry.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<AktionenSessionPoco>
        {
            public bool Equals(AktionenSessionPoco obj1, AktionenSessionPoco obj2)
            {
                // The same reference, including two nulls, is equal and a single null is not.
                // Otherwise EqualsKey compares exact type and Id.
                if (obj1 == obj2)
                    return true;

                if (obj1 == null || obj2 == null)
                    return false;

                return obj1.EqualsKey(obj2);
            }
            public int GetHashCode(AktionenSessionPoco obj)
            {
                // This delegates to the Id-based hash, and obj must not be null.
                return obj.GetHashCode();
            }
        }
    }
}
