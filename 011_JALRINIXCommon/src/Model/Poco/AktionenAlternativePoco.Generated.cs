/*
 * Holds one alternative article entry with an Id key, a Typ value, a Gruppe number, a PZN and a
 * Bezeichnung, all exposed as data-contract members. The key-based methods (EqualsKey, CompareKey,
 * GetHashCode and the nested comparer) use Id only. EqualsFull and GetChangedProperties compare
 * all five properties. None of the properties references another poco, so the shallow and deep
 * copy methods set the same values for this class's own properties.
 */
using QUAVABEX.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract()]
    public partial class AktionenAlternativePoco : BasePoco
    {
        /// <summary>
        /// Shared comparer that makes hash-based collections match instances by Id alone.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public partial class KeyEqualityComparer : IEqualityComparer<AktionenAlternativePoco>
        {
            public bool Equals(AktionenAlternativePoco obj1, AktionenAlternativePoco obj2)
            {
                // The same reference, or two nulls, counts as equal; a single null does not;
                // otherwise EqualsKey decides.
                if (object.ReferenceEquals(obj1, obj2)) { return true; }
                if (obj1 == null || obj2 == null) { return false; }
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(AktionenAlternativePoco obj)
            {
                // Uses the Id-based instance hash, which stays consistent with EqualsKey.
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Key read by every identity method here; the other properties never affect key equality.
        /// </summary>
        [DataMember()]
        [Key()]
        public virtual int Id { get; set; }

        /// <summary>
        /// Typ is compared with != both in the change list and in EqualsFull, so any difference in
        /// value counts.
        /// </summary>
        [DataMember()]
        public virtual AktionenAlternativeTyp Typ { get; set; }

        /// <summary>
        /// Gruppe is a plain int in this class, so a fresh default instance holds 0 here.
        /// </summary>
        [DataMember()]
        public virtual int Gruppe { get; set; }

        [DataMember()]
        public virtual int PZN { get; set; }

        [DataMember()]
        public virtual string Bezeichnung { get; set; }

        /// <summary>
        /// Accepts only the same reference, or an object of exactly this runtime type with an equal
        /// Id.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (object.ReferenceEquals(this, obj)) { return true; }
            if (obj == null) { return false; }
            if (GetType() != obj.GetType()) { return false; }
            var compObj = obj as AktionenAlternativePoco;

            return compObj.Id == Id;
        }

        /// <summary>
        /// Returns the sign of x.Id compared with y.Id; for example, 10 against 4 gives a positive
        /// value. Both ints are lifted to nullable for the comparison.
        /// </summary>
        public static int CompareKey(AktionenAlternativePoco x, AktionenAlternativePoco y)
        {
            int compInt = 0;
            compInt = Nullable.Compare<int>(x.Id, y.Id);
            return compInt;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Lists each property that differs from oldObj, keyed by this object's Id. A null oldObj
        /// is replaced by a default instance, so every non-default value shows up; for example,
        /// Gruppe 2 is reported as changed from 0.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AktionenAlternativePoco;
            // Throws only when an argument is present but of a different type.
            if (oldObject == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ AktionenAlternativePoco sein.", "oldObj");
            }

            var changedProperties = new List<ChangedPropertyPoco>();

            if (oldObject == null)
            {
                oldObject = new AktionenAlternativePoco();
            }

            if (oldObject.Id != this.Id)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativePoco), Property = nameof(Id), NewValue = this.Id, OldValue = oldObject.Id, Key = Id.ToString()
                });
            }

            if (oldObject.Typ != Typ)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativePoco), Property = nameof(Typ), NewValue = this.Typ, OldValue = oldObject.Typ, Key = Id.ToString()
                });
            }

            if (oldObject.Gruppe != Gruppe)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativePoco), Property = nameof(Gruppe), NewValue = this.Gruppe, OldValue = oldObject.Gruppe, Key = Id.ToString()
                });
            }

            if (oldObject.PZN != PZN)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativePoco), Property = nameof(PZN), NewValue = this.PZN, OldValue = oldObject.PZN, Key = Id.ToString()
                });
            }

            if (oldObject.Bezeichnung != Bezeichnung)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativePoco), Property = nameof(Bezeichnung), NewValue = this.Bezeichnung, OldValue = oldObject.Bezeichnung, Key = Id.ToString()
                });
            }

            return changedProperties;
        }

        /// <summary>
        /// Compares all five properties and stops at the first difference; unlike EqualsKey, the as
        /// cast lets subclass instances through.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var other = obj as AktionenAlternativePoco;
            if (other == null) { return false; }

            if (other.Id != Id) { return false; }
            if (other.Typ != Typ) { return false; }
            if (other.Gruppe != Gruppe) { return false; }
            if (other.PZN != PZN) { return false; }
            if (other.Bezeichnung != Bezeichnung) { return false; }
            return true;
        }

        public AktionenAlternativePoco()
            : base()
        {
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new AktionenAlternativePoco();
        }

        /// <summary>
        /// Base members are copied first, and then all five properties of this class overwrite the
        /// destination.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destinationObject = destination as AktionenAlternativePoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAlternativePoco but of type {destination.GetType()}.", "destination");
            }

            base.CopyIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            destinationObject.Typ = this.Typ;
            destinationObject.Gruppe = this.Gruppe;
            destinationObject.PZN = this.PZN;
            destinationObject.Bezeichnung = this.Bezeichnung;
        }

        /// <summary>
        /// For this class's own properties the result matches CopyIntoInternal: every value is a
        /// value type or a string, and strings are immutable.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationObject = destination as AktionenAlternativePoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAlternativePoco but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            destinationObject.Typ = this.Typ;
            destinationObject.Gruppe = this.Gruppe;
            destinationObject.PZN = this.PZN;
            destinationObject.Bezeichnung = this.Bezeichnung;
        }
    }
}
