/*
 * Holds one order line tied to an action session: an Id key, a link to an AktionenSessionPoco,
 * BelegNummer, BelegPositionNummer and BelegDatum, plus PZN, Menge, a decimal Wert and the flags
 * Ueberweiser and OnlyForSession. All of these are exposed as data-contract members. The key-based
 * methods use Id only, whereas EqualsFull and GetChangedProperties check every property and follow
 * the session through its own EqualsFull. Copying runs the base copy first and then sets each
 * property; the shallow copy shares the session object, and the deep copy clones it.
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
    public partial class AktionenAuftragPoco : BasePoco
    {
        /// <summary>
        /// Shared comparer that lets hash-based collections treat instances with the same Id as one
        /// entry.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public partial class KeyEqualityComparer : IEqualityComparer<AktionenAuftragPoco>
        {
            public bool Equals(AktionenAuftragPoco obj1, AktionenAuftragPoco obj2)
            {
                // The same reference, or two nulls, is equal; a single null is not; otherwise
                // EqualsKey decides.
                if (object.ReferenceEquals(obj1, obj2)) { return true; }
                if (obj1 == null || obj2 == null) { return false; }
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(AktionenAuftragPoco obj)
            {
                // Uses the Id-only instance hash, so items with equal keys share a bucket.
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Key read by EqualsKey, CompareKey and GetHashCode; it also becomes the Key text of every
        /// change entry.
        /// </summary>
        [DataMember()]
        [Key()]
        public virtual int Id { get; set; }

        /// <summary>
        /// Link to the owning session; shared by CopyIntoInternal and cloned by
        /// CopyDeepIntoInternal.
        /// </summary>
        [DataMember()]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// BelegNummer and BelegPositionNummer are strings compared by content with !=, so null and
        /// an empty string differ.
        /// </summary>
        [DataMember()]
        public virtual string BelegNummer { get; set; }

        [DataMember()]
        public virtual string BelegPositionNummer { get; set; }

        /// <summary>
        /// Non-nullable, so a default instance holds DateTime.MinValue. DateTime equality compares
        /// ticks only, so the same tick value with a different Kind counts as unchanged.
        /// </summary>
        [DataMember()]
        public virtual DateTime BelegDatum { get; set; }

        [DataMember()]
        public virtual int PZN { get; set; }

        [DataMember()]
        public virtual int Menge { get; set; }

        /// <summary>
        /// Decimal equality is numeric, so 1.0m and 1.00m are equal, and no change is reported when
        /// only the scale differs.
        /// </summary>
        [DataMember()]
        public virtual decimal Wert { get; set; }

        [DataMember()]
        public virtual bool Ueberweiser { get; set; }

        [DataMember()]
        public virtual bool OnlyForSession { get; set; }

        /// <summary>
        /// True only for the same reference, or for an object of exactly this runtime type with an
        /// equal Id; the GetType check rejects subclass instances.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (object.ReferenceEquals(this, obj)) { return true; }
            if (obj == null) { return false; }
            if (GetType() != obj.GetType()) { return false; }
            var compObj = obj as AktionenAuftragPoco;

            return compObj.Id == Id;
        }

        /// <summary>
        /// Sign of the Id comparison after lifting both ints to nullable; for example, Id 8 against
        /// Id 8 gives 0.
        /// </summary>
        public static int CompareKey(AktionenAuftragPoco x, AktionenAuftragPoco y)
        {
            int compInt = 0;
            compInt = Nullable.Compare<int>(x.Id, y.Id);
            return compInt;
        }

        /// <summary>
        /// Hash depends only on Id, so changing Id while the object is a key in a hash set or
        /// dictionary leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one change entry for each differing property, in declaration order, each keyed by
        /// this object's Id; an oldObj of another type throws.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AktionenAuftragPoco;
            if (oldObject == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ AktionenAuftragPoco sein.", "oldObj");
            }

            var changedProperties = new List<ChangedPropertyPoco>();

            // A null oldObj becomes a default instance; for example, Menge 4 is then reported as
            // changed from 0, and BelegDatum as changed from DateTime.MinValue.
            if (oldObject == null)
            {
                oldObject = new AktionenAuftragPoco();
            }

            if (oldObject.Id != this.Id)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(Id), NewValue = this.Id, OldValue = oldObject.Id, Key = Id.ToString()
                });
            }

            // A set old session decides through its EqualsFull. A null old session falls back to
            // reference equality, so the entry is added only when the new session is non-null.
            if (!(oldObject.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? oldObject.ZuAktionenSession == this.ZuAktionenSession))
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(ZuAktionenSession), NewValue = this.ZuAktionenSession, OldValue = oldObject.ZuAktionenSession, Key = Id.ToString()
                });
            }

            if (oldObject.BelegNummer != BelegNummer)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(BelegNummer), NewValue = this.BelegNummer, OldValue = oldObject.BelegNummer, Key = Id.ToString()
                });
            }

            if (oldObject.BelegPositionNummer != BelegPositionNummer)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(BelegPositionNummer), NewValue = this.BelegPositionNummer, OldValue = oldObject.BelegPositionNummer, Key = Id.ToString()
                });
            }

            if (oldObject.BelegDatum != BelegDatum)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(BelegDatum), NewValue = this.BelegDatum, OldValue = oldObject.BelegDatum, Key = Id.ToString()
                });
            }

            if (oldObject.PZN != PZN)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(PZN), NewValue = this.PZN, OldValue = oldObject.PZN, Key = Id.ToString()
                });
            }

            if (oldObject.Menge != Menge)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(Menge), NewValue = this.Menge, OldValue = oldObject.Menge, Key = Id.ToString()
                });
            }

            if (oldObject.Wert != Wert)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(Wert), NewValue = this.Wert, OldValue = oldObject.Wert, Key = Id.ToString()
                });
            }

            if (oldObject.Ueberweiser != Ueberweiser)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(Ueberweiser), NewValue = this.Ueberweiser, OldValue = oldObject.Ueberweiser, Key = Id.ToString()
                });
            }

            if (oldObject.OnlyForSession != OnlyForSession)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = nameof(AktionenAuftragPoco), Property = nameof(OnlyForSession), NewValue = this.OnlyForSession, OldValue = oldObject.OnlyForSession, Key = Id.ToString()
                });
            }

            return changedProperties;
        }

        /// <summary>
        /// Compares every property and stops at the first difference; the as cast admits subclass
        /// instances, unlike EqualsKey.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var other = obj as AktionenAuftragPoco;
            if (other == null) { return false; }

            if (other.Id != Id) { return false; }
            if (!(other.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? other.ZuAktionenSession == this.ZuAktionenSession)) { return false; }
            if (other.BelegNummer != BelegNummer) { return false; }
            if (other.BelegPositionNummer != BelegPositionNummer) { return false; }
            if (other.BelegDatum != BelegDatum) { return false; }
            if (other.PZN != PZN) { return false; }
            if (other.Menge != Menge) { return false; }
            if (other.Wert != Wert) { return false; }
            if (other.Ueberweiser != Ueberweiser) { return false; }
            if (other.OnlyForSession != OnlyForSession) { return false; }
            return true;
        }

        public AktionenAuftragPoco()
            : base()
        {
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new AktionenAuftragPoco();
        }

        /// <summary>
        /// Shallow copy: the destination ends up referencing the same session object as the source.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destinationObject = destination as AktionenAuftragPoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAuftragPoco but of type {destination.GetType()}.", "destination");
            }

            // Base members are copied before this class's properties overwrite the destination.
            base.CopyIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            destinationObject.ZuAktionenSession = this.ZuAktionenSession;
            destinationObject.BelegNummer = this.BelegNummer;
            destinationObject.BelegPositionNummer = this.BelegPositionNummer;
            destinationObject.BelegDatum = this.BelegDatum;
            destinationObject.PZN = this.PZN;
            destinationObject.Menge = this.Menge;
            destinationObject.Wert = this.Wert;
            destinationObject.Ueberweiser = this.Ueberweiser;
            destinationObject.OnlyForSession = this.OnlyForSession;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationObject = destination as AktionenAuftragPoco;
            if (destinationObject == null)
            {
                throw new ArgumentException($"Argument is not of required type AktionenAuftragPoco but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(destinationObject);

            destinationObject.Id = this.Id;
            // A null session stays null; otherwise the CopyDeep result is cast back, so the two
            // objects no longer share a session.
            destinationObject.ZuAktionenSession = (AktionenSessionPoco) this.ZuAktionenSession?.CopyDeep();
            destinationObject.BelegNummer = this.BelegNummer;
            destinationObject.BelegPositionNummer = this.BelegPositionNummer;
            destinationObject.BelegDatum = this.BelegDatum;
            destinationObject.PZN = this.PZN;
            destinationObject.Menge = this.Menge;
            destinationObject.Wert = this.Wert;
            destinationObject.Ueberweiser = this.Ueberweiser;
            destinationObject.OnlyForSession = this.OnlyForSession;
        }
    }
}
