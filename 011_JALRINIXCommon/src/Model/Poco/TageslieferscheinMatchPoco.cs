/*
 * Holds one serializable match record that ties a TageslieferscheinPoco, a
 * TageslieferscheinPosition, an AlphascheinPoco and a decimal Wert together under an integer Id.
 * Key identity uses only Id: EqualsKey, CompareKey, GetHashCode and the nested KeyEqualityComparer
 * all agree on it, so records can be grouped or looked up by key. EqualsFull and
 * GetChangedProperties instead compare every field and call EqualsFull on the referenced objects.
 * The copy overrides run the BasePoco copy step first and then copy the fields, either by sharing
 * the references or by deep-copying them.
 */
using QUAVABEX.DataModel;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Only members marked DataMember take part in data contract serialization; all five properties
    /// are marked.
    /// </summary>
    [DataContract]
    public class TageslieferscheinMatchPoco : BasePoco
    {
        /// <summary>
        /// Id is the sole key: two records with Id 5 but different Wert count as key-equal and get
        /// the same hash.
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id
        {
            get;
            set;
        }

        [DataMember]
        public virtual TageslieferscheinPoco Tageslieferschein
        {
            get;
            set;
        }

        [DataMember]
        public virtual AlphascheinPoco TageslieferscheinPosition
        {
            get;
            set;
        }

        [DataMember]
        public virtual AlphascheinPoco Alphaschein
        {
            get;
            set;
        }

        [DataMember]
        public virtual Decimal Wert
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false for an object of a different runtime type, even a subclass with the same
        /// Id, because GetType is compared exactly before the cast.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj == null || GetType() != obj.GetType()) return false;
            TageslieferscheinMatchPoco compare = obj as TageslieferscheinMatchPoco;
            return compare.Id == this.Id;
        }

        /// <summary>
        /// Both Ids are non-nullable ints lifted to Nullable, so this orders purely by Id (x.Id 3,
        /// y.Id 7 gives a negative result); a null x or y throws NullReferenceException when Id is
        /// read.
        /// </summary>
        public static int CompareKey(TageslieferscheinMatchPoco x, TageslieferscheinMatchPoco y)
        {
            int cmpRes = 0;
            cmpRes = Nullable.Compare<Int32>(x.Id, y.Id);
            return cmpRes;
        }
        /// <summary>
        /// One shared instance serves as the key comparer for hashed collections such as HashSet or
        /// Dictionary.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
        public class KeyEqualityComparer : IEqualityComparer<TageslieferscheinMatchPoco>
        {
            /// <summary>
            /// Two nulls are equal through ReferenceEquals; exactly one null is unequal; otherwise
            /// only the Ids decide.
            /// </summary>
            public bool Equals(TageslieferscheinMatchPoco obj1, TageslieferscheinMatchPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2)) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Delegates to the Id-based GetHashCode override, which keeps hashing consistent with
            /// EqualsKey; a null obj throws.
            /// </summary>
            public int GetHashCode(TageslieferscheinMatchPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Because the hash comes from Id, changing Id while the record sits in a hashed collection
        /// leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// An oldObj of another type throws. A null oldObj is replaced by a fresh instance, so
        /// every property differing from its default (Id 0, null references, Wert 0) is reported as
        /// changed.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            TageslieferscheinMatchPoco casted = oldObj as TageslieferscheinMatchPoco;
            if (casted == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ TageslieferscheinMatchPoco sein.", nameof(oldObj));
            List<ChangedPropertyPoco> changedProps = new List<ChangedPropertyPoco>();
            if (casted == null)
            {
                casted = new TageslieferscheinMatchPoco(); // Create empty object for comparison to report all properties
            }
            if (casted.Id != this.Id)
            {
                changedProps.Add(new ChangedPropertyPoco() { Class = "TageslieferscheinMatchPoco", Property = "Id", NewValue = this.Id, OldValue = casted.Id, Key = Id.ToString() });
            }
            // If the old reference is non-null, its EqualsFull decides; if it is null, the ??
            // falls back to reference equality, which is true only when the new one is null too.
            if (!(casted.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? casted.Tageslieferschein == this.Tageslieferschein))
            {
                changedProps.Add(new ChangedPropertyPoco() { Class = "TageslieferscheinMatchPoco", Property = "Tageslieferschein", NewValue = this.Tageslieferschein, OldValue = casted.Tageslieferschein, Key = Id.ToString() });
            }
            if (!(casted.TageslieferscheinPosition?.EqualsFull(this.TageslieferscheinPosition) ?? casted.TageslieferscheinPosition == this.TageslieferscheinPosition))
            {
                changedProps.Add(new ChangedPropertyPoco() { Class = "TageslieferscheinMatchPoco", Property = "TageslieferscheinPosition", NewValue = this.TageslieferscheinPosition, OldValue = casted.TageslieferscheinPosition, Key = Id.ToString() });
            }
            if (!(casted.Alphaschein?.EqualsFull(this.Alphaschein) ?? casted.Alphaschein == this.Alphaschein))
            {
                changedProps.Add(new ChangedPropertyPoco() { Class = "TageslieferscheinMatchPoco", Property = "Alphaschein", NewValue = this.Alphaschein, OldValue = casted.Alphaschein, Key = Id.ToString() });
            }
            // Decimal equality compares values, not scale, so a change from 1.0 to 1.00 is not
            // reported.
            if (casted.Wert != this.Wert)
            {
                changedProps.Add(new ChangedPropertyPoco() { Class = "TageslieferscheinMatchPoco", Property = "Wert", NewValue = this.Wert, OldValue = casted.Wert, Key = Id.ToString() });
            }
            return changedProps;
        }

        /// <summary>
        /// The as cast accepts subclass instances, unlike EqualsKey, and any differing field,
        /// including nested EqualsFull results, makes the result false.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            TageslieferscheinMatchPoco comparand = obj as TageslieferscheinMatchPoco;
            if (comparand == null) return false;
            if (comparand.Id != this.Id) return false;
            if (!(comparand.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? comparand.Tageslieferschein == this.Tageslieferschein)) return false;
            if (!(comparand.TageslieferscheinPosition?.EqualsFull(this.TageslieferscheinPosition) ?? comparand.TageslieferscheinPosition == this.TageslieferscheinPosition)) return false;
            if (!(comparand.Alphaschein?.EqualsFull(this.Alphaschein) ?? comparand.Alphaschein == this.Alphaschein)) return false;
            if (comparand.Wert != this.Wert) return false;
            return true;
        }

        #region ICopyable-Implementation

        public override ISelfFactory CreateInstanceInternal()
        {
            return new TageslieferscheinMatchPoco();
        }

        /// <summary>
        /// Shallow copy: the destination ends up sharing the same referenced objects as this
        /// instance.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            TageslieferscheinMatchPoco specializedDestination = destination as TageslieferscheinMatchPoco;
            if (specializedDestination == null) throw new ArgumentException($"Argument is not of required type {nameof(TageslieferscheinMatchPoco)} but of type {destination.GetType()}.", nameof(destination));
            // The BasePoco state is copied before the fields declared here.
            base.CopyIntoInternal(specializedDestination);
            specializedDestination.Id = this.Id;
            specializedDestination.Tageslieferschein = this.Tageslieferschein;
            specializedDestination.TageslieferscheinPosition = this.TageslieferscheinPosition;
            specializedDestination.Alphaschein = this.Alphaschein;
            specializedDestination.Wert = this.Wert;
        }

        /// <summary>
        /// Each non-null reference is copied through CopyableTrait.CopyDeep, so the destination
        /// gets its own copies; null references stay null.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            TageslieferscheinMatchPoco specializedDestination = destination as TageslieferscheinMatchPoco;
            if (specializedDestination == null) throw new ArgumentException($"Argument is not of required type {nameof(TageslieferscheinMatchPoco)} but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(specializedDestination);
            specializedDestination.Id = this.Id;
            specializedDestination.Tageslieferschein = this.Tageslieferschein == null ? null : CopyableTrait.CopyDeep<TageslieferscheinPoco>(this.Tageslieferschein);
            specializedDestination.TageslieferscheinPosition = this.TageslieferscheinPosition == null ? null : CopyableTrait.CopyDeep<AlphascheinPoco>(this.TageslieferscheinPosition);
            specializedDestination.Alphaschein = this.Alphaschein == null ? null : CopyableTrait.CopyDeep<AlphascheinPoco>(this.Alphaschein);
            specializedDestination.Wert = this.Wert;
        }

        #endregion ICopyable-Implementation
        /// <summary>
        /// A null reference prints as empty text, e.g. Id 4 with no Tageslieferschein, position Id
        /// 9, Alphaschein Id 2 and Wert 12.5 gives "Id: 4, TL  Pos 9 mit Alphaschein 2 Wert 12.5",
        /// with the decimal formatted by the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {this.Id}, TL {this.Tageslieferschein?.Id} " +
                $"Pos {this.TageslieferscheinPosition?.Id} mit Alphaschein {this.Alphaschein?.Id} Wert {this.Wert}";
        }
    }
}
