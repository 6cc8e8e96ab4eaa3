/*
 * Holds one record that ties a PZN, a record type, a reference PZN and a reference description to
 * an AktionenSessionPoco, and is serializable as a data contract. Identity rests on Id alone:
 * EqualsKey, CompareKey, GetHashCode and the nested KeyEqualityComparer all look only at it.
 * EqualsFull compares every property and goes into the session through the session's own
 * EqualsFull. GetChangedProperties applies the same per-property tests to list differences against
 * an older instance. The two copy methods differ only in whether the session reference is shared
 * or cloned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Poco-Klasse für AktionenProduktVerknuepfung
    /// </summary>
    [DataContract()]
    public class AktionenProduktVerknuepfungPoco : BasePoco
    {
        /// <summary>
        /// Every identity method below uses this key, and GetHashCode derives from it. Changing it
        /// while the object sits in a hash-based collection leaves the object under the wrong
        /// bucket, so lookups stop finding it.
        /// </summary>
        [DataMember()]
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// The owning session is compared deeply in EqualsFull and GetChangedProperties. Only
        /// CopyDeepIntoInternal clones it; the other copy shares it.
        /// </summary>
        [DataMember()]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }
        [DataMember()]
        public virtual int PZN { get; set; }
        [DataMember()]
        public virtual ProduktVerknuepfungSatzartEnum Satzart { get; set; }
        [DataMember()]
        public virtual int RefPZN { get; set; }
        [DataMember()]
        public virtual string RefBezeichnung { get; set; }

        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;

            // This is an exact runtime type match, not an "is" test, so an instance of a derived
            // class with the same Id is not key-equal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return ((AktionenProduktVerknuepfungPoco)obj).Id == this.Id;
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
        public static new int CompareKey(AktionenProduktVerknuepfungPoco x, AktionenProduktVerknuepfungPoco y)
        {
            int res = 0;


            // The int Ids are lifted to int? so Nullable.Compare applies. With no nulls it orders
            // like a plain int comparison, e.g. Id 3 against Id 7 gives a negative result. Both
            // arguments must be non-null because their Id is read directly.
            res = Nullable.Compare<int>(x.Id, y.Id);

            return res;
        }

        public override int GetHashCode()
        {
            // The hash uses Id only, matching EqualsKey, so key-equal objects land in the same
            // bucket.
            return this.Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AktionenProduktVerknuepfungPoco;

            // A non-null argument of another type is rejected, while null is accepted and handled
            // below.
            if (oldObject == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ AktionenProduktVerknuepfungPoco sein.", nameof(oldObj));

            var result = new List<ChangedPropertyPoco>();

            // With no old object, the comparison runs against a fresh instance, so every property
            // that differs from its default is reported. For example, Id 5 and PZN 1234 yield
            // entries with OldValue 0 for both.
            if (oldObject == null)
            {
                oldObject = new AktionenProduktVerknuepfungPoco();
            }

            if (oldObject.Id != this.Id)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "Id", NewValue = this.Id, OldValue = oldObject.Id, Key = this.Id.ToString() });
            }
            // This counts as unchanged only when both sessions are null or the old session is
            // fully equal to the new one. A null old session with a non-null new one, or any
            // differing field inside the session, counts as a change.
            if (!((oldObject.ZuAktionenSession == null && this.ZuAktionenSession == null) || oldObject.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) == true))
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "ZuAktionenSession", NewValue = this.ZuAktionenSession, OldValue = oldObject.ZuAktionenSession, Key = this.Id.ToString() });
            }
            if (oldObject.PZN != this.PZN)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "PZN", NewValue = this.PZN, OldValue = oldObject.PZN, Key = this.Id.ToString() });
            }
            if (oldObject.Satzart != this.Satzart)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "Satzart", NewValue = this.Satzart, OldValue = oldObject.Satzart, Key = this.Id.ToString() });
            }
            if (oldObject.RefPZN != this.RefPZN)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "RefPZN", NewValue = this.RefPZN, OldValue = oldObject.RefPZN, Key = this.Id.ToString() });
            }
            // The string comparison is ordinal by value, so null and an empty string count as
            // different.
            if (oldObject.RefBezeichnung != this.RefBezeichnung)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AktionenProduktVerknuepfungPoco", Property = "RefBezeichnung", NewValue = this.RefBezeichnung, OldValue = oldObject.RefBezeichnung, Key = this.Id.ToString() });
            }

            return result;
        }

        public override bool EqualsFull(object obj)
        {
            var otherItem = obj as AktionenProduktVerknuepfungPoco;

            // Null or an unrelated type is unequal. Unlike EqualsKey, an instance of a derived
            // type passes this cast and is compared field by field.
            if (otherItem == null)
                return false;

            if (otherItem.Id != this.Id)
                return false;

            // This uses the same null-or-deep-equal rule as GetChangedProperties, so a difference
            // inside the session makes the whole object unequal.
            if (!((otherItem.ZuAktionenSession == null && ZuAktionenSession == null) || otherItem.ZuAktionenSession?.EqualsFull(ZuAktionenSession) == true))
                return false;

            if (otherItem.PZN != this.PZN)
                return false;

            if (otherItem.Satzart != this.Satzart)
                return false;

            if (otherItem.RefPZN != this.RefPZN)
                return false;

            if (otherItem.RefBezeichnung != this.RefBezeichnung)
                return false;

            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new AktionenProduktVerknuepfungPoco();
        }

        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AktionenProduktVerknuepfungPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AktionenProduktVerknuepfungPoco but of type {0}.", destination.GetType()), nameof(destination));

            // Base-class state is copied first, then every property of this class is assigned.
            base.CopyIntoInternal(destObj);

            destObj.Id = this.Id;
            // This is a shallow copy: the destination shares the same session object, so edits
            // made to it through either side show up in both.
            destObj.ZuAktionenSession = this.ZuAktionenSession;
            destObj.PZN = this.PZN;
            destObj.Satzart = this.Satzart;
            destObj.RefPZN = this.RefPZN;
            destObj.RefBezeichnung = this.RefBezeichnung;
        }

        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AktionenProduktVerknuepfungPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AktionenProduktVerknuepfungPoco but of type {0}.", destination.GetType()), nameof(destination));

            base.CopyDeepIntoInternal(destObj);

            destObj.Id = this.Id;
            // The session is cloned through CopyableTrait.CopyDeep, and null stays null, so later
            // changes to this instance's session do not reach the copy.
            destObj.ZuAktionenSession = (this.ZuAktionenSession == null ? null : QUAVABEX.DataModel.CopyableTrait.CopyDeep(this.ZuAktionenSession));
            destObj.PZN = this.PZN;
            destObj.Satzart = this.Satzart;
            destObj.RefPZN = this.RefPZN;
            destObj.RefBezeichnung = this.RefBezeichnung;
        }
        /// <summary>
        /// This shared comparer lets collections treat items with the same Id as one entry,
        /// whatever their other fields hold.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<AktionenProduktVerknuepfungPoco>
        {
            public bool Equals(AktionenProduktVerknuepfungPoco obj1, AktionenProduktVerknuepfungPoco obj2)
            {
                // The same reference, including both null, is equal and one null alone is not.
                // Otherwise EqualsKey decides by exact type and Id.
                if (obj1 == obj2)
                    return true;

                if (obj1 == null || obj2 == null)
                    return false;

                return obj1.EqualsKey(obj2);
            }
            public int GetHashCode(AktionenProduktVerknuepfungPoco obj)
            {
                // This delegates to the Id-based hash, and obj must not be null.
                return obj.GetHashCode();
            }
        }
    }
}
