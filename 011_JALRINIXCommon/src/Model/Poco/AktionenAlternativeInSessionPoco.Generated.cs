/*
 * Holds one alternative article row tied to an action session: an Id key, a link to an
 * AktionenSessionPoco, and plain values such as PZN, Lagerstand, InPlanungVerwenden and a
 * FromMonth/ToMonth range, all marked as data-contract members for serialization. Identity rests
 * on Id alone: EqualsKey, CompareKey, GetHashCode and the nested comparer look only at it.
 * EqualsFull and GetChangedProperties compare every property, and they follow the linked session
 * through its own EqualsFull. Both copy methods run the base copy first and then set each
 * property; they differ only in whether the session object is shared or deep-copied.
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
    public partial class AktionenAlternativeInSessionPoco : BasePoco
    {
        /// <summary>
        /// Shared comparer that lets sets and dictionaries treat two instances with the same Id as
        /// one entry, whatever their other values.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public partial class KeyEqualityComparer : IEqualityComparer<AktionenAlternativeInSessionPoco>
        {
            public bool Equals(AktionenAlternativeInSessionPoco obj1, AktionenAlternativeInSessionPoco obj2)
            {
                // Two references to the same object, including two nulls, count as equal before
                // any null check runs.
                if (object.ReferenceEquals(obj1, obj2)) { return true; }
                // Exactly one null means not equal; otherwise EqualsKey decides, so instances of
                // different runtime types with equal Id still differ.
                if (obj1 == null || obj2 == null) { return false; }
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(AktionenAlternativeInSessionPoco obj)
            {
                // Delegates to the instance hash, which uses only Id, so two items with the same
                // Id land in the same bucket.
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Primary key, marked for serialization and as the data-annotation key; every identity
        /// method in the class reads only this value.
        /// </summary>
        [DataMember()]
        [Key()]
        public virtual int Id { get; set; }

        /// <summary>
        /// Link to the owning session; EqualsFull compares it through the session's own EqualsFull,
        /// and it is either shared or deep-copied depending on which copy method runs.
        /// </summary>
        [DataMember()]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// Nullable here, so the lifted != reports a change from null to a value or back.
        /// </summary>
        [DataMember()]
        public virtual int? Gruppe { get; set; }

        [DataMember()]
        public virtual int PZN { get; set; }

        [DataMember()]
        public virtual string Bezeichnung { get; set; }

        [DataMember()]
        public virtual int Lagerstand { get; set; }

        [DataMember()]
        public virtual bool InPlanungVerwenden { get; set; }

        /// <summary>
        /// FromMonth and ToMonth are nullable; two nulls compare equal, and null against any date
        /// compares unequal.
        /// </summary>
        [DataMember()]
        public virtual DateTime? FromMonth { get; set; }

        [DataMember()]
        public virtual DateTime? ToMonth { get; set; }

        [DataMember()]
        public virtual bool LagerKennzeichen { get; set; }

        /// <summary>
        /// Returns true only for the same reference, or for an object of exactly this runtime type
        /// with the same Id; the GetType check rejects a subclass instance even when its Id
        /// matches.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (object.ReferenceEquals(this, obj)) { return true; }
            if (obj == null) { return false; }
            if (GetType() != obj.GetType()) { return false; }
            var compObj = obj as AktionenAlternativeInSessionPoco;

            return compObj.Id == Id;
        }

        /// <summary>
        /// Orders two instances by Id. The ints are lifted to nullable for Nullable.Compare, which
        /// gives a negative, zero or positive result; for example, Id 3 against Id 7 yields a
        /// negative value.
        /// </summary>
        public static int CompareKey(AktionenAlternativeInSessionPoco x, AktionenAlternativeInSessionPoco y)
        {
            int compInt = 0;
            compInt = Nullable.Compare<int>(x.Id, y.Id);
            return compInt;
        }

        /// <summary>
        /// Hash is built from Id only, matching EqualsKey; changing Id while the object is a key in
        /// a hash set or dictionary leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one ChangedPropertyPoco for each property whose value differs from oldObj, in
        /// declaration order, each tagged with this object's Id as key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AktionenAlternativeInSessionPoco;
            // A non-null argument of another type is an error; a null argument is allowed and
            // handled below.
            if (oldObject == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ AktionenAlternativeInSessionPoco sein.", "oldObj");
            }

            var changedProperties = new List<ChangedPropertyPoco>();

            // With no old object, each property is compared against a freshly constructed default
            // instance. For example, Id 5 is reported as changed from 0, and any non-null
            // Bezeichnung as changed from null.
            if (oldObject == null)
            {
                oldObject = new AktionenAlternativeInSessionPoco();
            }

            if (oldObject.Id != this.Id)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(Id), NewValue = this.Id, OldValue = oldObject.Id, Key = Id.ToString()
                });
            }

            // When the old session is set, its EqualsFull decides. When it is null, the ?? falls
            // back to reference equality: null on both sides means unchanged, and null on only one
            // side means changed.
            if (!(oldObject.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? oldObject.ZuAktionenSession == this.ZuAktionenSession))
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(ZuAktionenSession), NewValue = this.ZuAktionenSession, OldValue = oldObject.ZuAktionenSession, Key = Id.ToString()
                });
            }

            if (oldObject.Gruppe != Gruppe)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(Gruppe), NewValue = this.Gruppe, OldValue = oldObject.Gruppe, Key = Id.ToString()
                });
            }

            if (oldObject.PZN != PZN)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(PZN), NewValue = this.PZN, OldValue = oldObject.PZN, Key = Id.ToString()
                });
            }

            // String != compares contents, so null against an empty string counts as a change.
            if (oldObject.Bezeichnung != Bezeichnung)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(Bezeichnung), NewValue = this.Bezeichnung, OldValue = oldObject.Bezeichnung, Key = Id.ToString()
                });
            }

            if (oldObject.Lagerstand != Lagerstand)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(Lagerstand), NewValue = this.Lagerstand, OldValue = oldObject.Lagerstand, Key = Id.ToString()
                });
            }

            if (oldObject.InPlanungVerwenden != InPlanungVerwenden)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(InPlanungVerwenden), NewValue = this.InPlanungVerwenden, OldValue = oldObject.InPlanungVerwenden, Key = Id.ToString()
                });
            }

            if (oldObject.FromMonth != FromMonth)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(FromMonth), NewValue = this.FromMonth, OldValue = oldObject.FromMonth, Key = Id.ToString()
                });
            }

            if (oldObject.ToMonth != ToMonth)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(ToMonth), NewValue = this.ToMonth, OldValue = oldObject.ToMonth, Key = Id.ToString()
                });
            }

            if (oldObject.LagerKennzeichen != LagerKennzeichen)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAlternativeInSessionPoco), Property = nameof(LagerKennzeichen), NewValue = this.LagerKennzeichen, OldValue = oldObject.LagerKennzeichen, Key = Id.ToString()
                });
            }

            return changedProperties;
        }

        /// <summary>
        /// Compares all properties and stops at the first difference; unlike EqualsKey, the as cast
        /// also accepts a subclass instance.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var other = obj as AktionenAlternativeInSessionPoco;
            if (other == null) { return false; }

            if (other.Id != Id) { return false; }
            if (!(other.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? other.ZuAktionenSession == this.ZuAktionenSession)) { return false; }
            if (other.Gruppe != Gruppe) { return false; }
            if (other.PZN != PZN) { return false; }
            if (other.Bezeichnung != Bezeichnung) { return false; }
            if (other.Lagerstand != Lagerstand) { return false; }
            if (other.InPlanungVerwenden != InPlanungVerwenden) { return false; }
            if (other.FromMonth != FromMonth) { return false; }
            if (other.ToMonth != ToMonth) { return false; }
            if (other.LagerKennzeichen != LagerKennzeichen) { return false; }
            return true;
        }

        public AktionenAlternativeInSessionPoco()
            : base()
        {
        }

        /// <summary>
        /// Returns a new default instance of this concrete type.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new AktionenAlternativeInSessionPoco();
        }

        /// <summary>
        /// Shallow copy: afterwards source and destination share the same session object, so edits
        /// made to it through one are seen through the other.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            // A destination of another type throws an ArgumentException that names the actual
            // type.
            var destinationObject = destination as AktionenAlternativeInSessionPoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAlternativeInSessionPoco but of type {destination.GetType()}.", "destination");
            }

            // Base properties are copied first, and then this class's own properties overwrite the
            // destination's values.
            base.CopyIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            destinationObject.ZuAktionenSession = this.ZuAktionenSession;
            destinationObject.Gruppe = this.Gruppe;
            destinationObject.PZN = this.PZN;
            destinationObject.Bezeichnung = this.Bezeichnung;
            destinationObject.Lagerstand = this.Lagerstand;
            destinationObject.InPlanungVerwenden = this.InPlanungVerwenden;
            destinationObject.FromMonth = this.FromMonth;
            destinationObject.ToMonth = this.ToMonth;
            destinationObject.LagerKennzeichen = this.LagerKennzeichen;
        }

        /// <summary>
        /// Same as CopyIntoInternal except that the session is replaced by the result of its own
        /// CopyDeep.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationObject = destination as AktionenAlternativeInSessionPoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAlternativeInSessionPoco but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            // A null session stays null; otherwise the CopyDeep result is cast back, so the
            // destination gets its own session object.
            destinationObject.ZuAktionenSession = (AktionenSessionPoco) this.ZuAktionenSession?.CopyDeep();
            destinationObject.Gruppe = this.Gruppe;
            destinationObject.PZN = this.PZN;
            destinationObject.Bezeichnung = this.Bezeichnung;
            destinationObject.Lagerstand = this.Lagerstand;
            destinationObject.InPlanungVerwenden = this.InPlanungVerwenden;
            destinationObject.FromMonth = this.FromMonth;
            destinationObject.ToMonth = this.ToMonth;
            destinationObject.LagerKennzeichen = this.LagerKennzeichen;
        }
    }
}
