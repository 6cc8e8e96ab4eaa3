/*
 * Holds one numbered order entry, with an order number string and a date, under a header
 * AlphascheinPoco, serializable as a data contract. Id alone defines key identity for EqualsKey,
 * CompareKey, GetHashCode and KeyEqualityComparer. EqualsFull and GetChangedProperties compare all
 * properties and check the header deeply through its EqualsFull. The shallow copy shares the
 * header with the destination, and the deep copy clones it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Poco-Klasse für AlphascheinBestellung
    /// </summary>
    [DataContract()]
    public class AlphascheinBestellungPoco : BasePoco
    {
        /// <summary>
        /// This key drives equality, ordering and hashing. Changing it while the entry is stored in
        /// a hashed collection makes that entry unreachable by lookup.
        /// </summary>
        [DataMember()]
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// The header is compared deeply and cloned only by CopyDeepIntoInternal.
        /// </summary>
        [DataMember()]
        public virtual AlphascheinPoco Kopf { get; set; }
        [DataMember()]
        public virtual int PosNr { get; set; }
        [DataMember()]
        public virtual string Bestellnummer { get; set; }
        [DataMember()]
        public virtual DateTime Datum { get; set; }

        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;

            // This requires the exact same runtime type, so a derived-type instance with an equal
            // Id is not key-equal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return ((AlphascheinBestellungPoco)obj).Id == this.Id;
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
        public static new int CompareKey(AlphascheinBestellungPoco x, AlphascheinBestellungPoco y)
        {
            int res = 0;


            // The ints are lifted to int? for Nullable.Compare, which orders them as plain ints,
            // e.g. 2 against 2 gives zero. Neither argument may be null.
            res = Nullable.Compare<int>(x.Id, y.Id);

            return res;
        }

        public override int GetHashCode()
        {
            // The hash uses Id only, matching EqualsKey.
            return this.Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldObject = oldObj as AlphascheinBestellungPoco;

            // A wrong non-null type throws, while null is handled below as an empty baseline.
            if (oldObject == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ AlphascheinBestellungPoco sein.", nameof(oldObj));

            var result = new List<ChangedPropertyPoco>();

            // A missing old object is replaced by a fresh instance, so the result lists every
            // field that differs from its default. For example, Id 12, PosNr 3 and a set Datum
            // give three entries, plus one for Kopf if it is set.
            if (oldObject == null)
            {
                oldObject = new AlphascheinBestellungPoco();
            }

            if (oldObject.Id != this.Id)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AlphascheinBestellungPoco", Property = "Id", NewValue = this.Id, OldValue = oldObject.Id, Key = this.Id.ToString() });
            }
            // The header counts as unchanged only when both are null or the old one fully equals
            // the new one, so a change inside the header is reported here.
            if (!((oldObject.Kopf == null && this.Kopf == null) || oldObject.Kopf?.EqualsFull(this.Kopf) == true))
            {
                result.Add(new ChangedPropertyPoco() { Class = "AlphascheinBestellungPoco", Property = "Kopf", NewValue = this.Kopf, OldValue = oldObject.Kopf, Key = this.Id.ToString() });
            }
            if (oldObject.PosNr != this.PosNr)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AlphascheinBestellungPoco", Property = "PosNr", NewValue = this.PosNr, OldValue = oldObject.PosNr, Key = this.Id.ToString() });
            }
            // This is an ordinal value comparison, in which null and an empty string differ.
            if (oldObject.Bestellnummer != this.Bestellnummer)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AlphascheinBestellungPoco", Property = "Bestellnummer", NewValue = this.Bestellnummer, OldValue = oldObject.Bestellnummer, Key = this.Id.ToString() });
            }
            // DateTime inequality compares ticks only and ignores Kind.
            if (oldObject.Datum != this.Datum)
            {
                result.Add(new ChangedPropertyPoco() { Class = "AlphascheinBestellungPoco", Property = "Datum", NewValue = this.Datum, OldValue = oldObject.Datum, Key = this.Id.ToString() });
            }

            return result;
        }

        public override bool EqualsFull(object obj)
        {
            var otherItem = obj as AlphascheinBestellungPoco;

            if (otherItem == null)
                return false;

            if (otherItem.Id != this.Id)
                return false;

            // The header check recurses into AlphascheinPoco.EqualsFull, so every header field
            // takes part in equality.
            if (!((otherItem.Kopf == null && this.Kopf == null) || otherItem.Kopf?.EqualsFull(this.Kopf) == true))
                return false;

            if (otherItem.PosNr != this.PosNr)
                return false;

            if (otherItem.Bestellnummer != this.Bestellnummer)
                return false;

            if (otherItem.Datum != this.Datum)
                return false;

            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new AlphascheinBestellungPoco();
        }

        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AlphascheinBestellungPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AlphascheinBestellungPoco but of type {0}.", destination.GetType()), nameof(destination));

            // Base-class state is copied first, then the fields below.
            base.CopyIntoInternal(destObj);

            destObj.Id = this.Id;
            // The header object is shared, so the source and the destination point at the same
            // AlphascheinPoco.
            destObj.Kopf = this.Kopf;
            destObj.PosNr = this.PosNr;
            destObj.Bestellnummer = this.Bestellnummer;
            destObj.Datum = this.Datum;
        }

        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destObj = destination as AlphascheinBestellungPoco;

            if (destObj == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type AlphascheinBestellungPoco but of type {0}.", destination.GetType()), nameof(destination));

            base.CopyDeepIntoInternal(destObj);

            destObj.Id = this.Id;
            // The header is cloned via CopyableTrait.CopyDeep, with null preserved, so the copy
            // owns its own header.
            destObj.Kopf = (this.Kopf == null ? null : QUAVABEX.DataModel.CopyableTrait.CopyDeep(this.Kopf));
            destObj.PosNr = this.PosNr;
            destObj.Bestellnummer = this.Bestellnummer;
            destObj.Datum = this.Datum;
        }
        /// <summary>
        /// This shared comparer lets collections treat entries with the same Id as one.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<AlphascheinBestellungPoco>
        {
            public bool Equals(AlphascheinBestellungPoco obj1, AlphascheinBestellungPoco obj2)
            {
                // The same reference, including two nulls, is equal and one null is not. Otherwise
                // EqualsKey decides.
                if (obj1 == obj2)
                    return true;

                if (obj1 == null || obj2 == null)
                    return false;

                return obj1.EqualsKey(obj2);
            }
            public int GetHashCode(AlphascheinBestellungPoco obj)
            {
                // This returns the Id-based hash, and obj must not be null.
                return obj.GetHashCode();
            }
        }
    }
}
