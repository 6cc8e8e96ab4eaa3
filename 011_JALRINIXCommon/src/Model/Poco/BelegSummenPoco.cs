/*
 * Holds one row of sums for a linked Tageslieferschein, Gutschrift or Rechnung: Netto, USt and
 * Brutto for one SummenTyp and Steuersatz. It also supplies the key, equality, change-tracking and
 * copy members that BasePoco requires. Key identity rests on Id alone, and EqualsKey, GetHashCode,
 * CompareKey and KeyEqComparer all agree on it. EqualsFull and GetChangedProperties compare every
 * property and descend into the three linked objects through their own EqualsFull. The shallow
 * copy shares those linked objects with the copy, while the deep copy gives the copy their own
 * deep copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Only members marked DataMember are serialized by the DataContractSerializer, so a new
    /// property needs the attribute or it is dropped from serialized instances.
    /// </summary>
    [DataContract]
    public class BelegSummenPoco : BasePoco
    {
        [DataMember, Key] public virtual int Id { get; set; }
        [DataMember] public virtual TageslieferscheinPoco Tageslieferschein { get; set; }
        [DataMember] public virtual GutschriftPoco Gutschrift { get; set; }
        [DataMember] public virtual RechnungPoco Rechnung { get; set; }
        [DataMember] public virtual SummenTyp SummenTyp { get; set; }
        [DataMember] public virtual MWStEnum Steuersatz { get; set; }
        [DataMember] public virtual decimal Netto { get; set; }
        [DataMember] public virtual decimal USt { get; set; }
        [DataMember] public virtual decimal Brutto { get; set; }

        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;
            // The runtime types must match exactly, so an instance of a type derived from
            // BelegSummenPoco never key-equals a plain one, even with the same Id.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return ((obj as BelegSummenPoco)?.Id == Id);
        }

        /// <summary>
        /// Lets a HashSet, a Dictionary or LINQ Distinct treat instances with the same Id as one:
        /// Equals goes through EqualsKey, and GetHashCode through the Id-based override below.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<BelegSummenPoco> 
        {
            public bool Equals(BelegSummenPoco obj1, BelegSummenPoco obj2)
            {
                if (object.ReferenceEquals(obj1, obj2))
                    return true;
                if ((obj1 == null) || (obj2 == null))
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(BelegSummenPoco obj)
            {
                // The virtual call reaches the override that hashes Id, so key-equal instances get
                // equal hashes.
                return obj.GetHashCode();
            }

        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Orders by Id ascending, so Id 3 against Id 7 yields a negative value. Both arguments
        /// must be non-null, and the ints lifted to int? are never null, so this is a plain integer
        /// comparison.
        /// </summary>
        public static int CompareKey(BelegSummenPoco x, BelegSummenPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        /// <summary>
        /// Must stay in step with EqualsKey, because hashing any property besides Id would put
        /// key-equal instances in different buckets.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns one entry per property that differs from oldObj, each tagged with this class
        /// name, the property name and this Id as Key. A null oldObj is compared against a fresh
        /// default instance, so a row with Id 5, Netto 10 and every other property at its default
        /// yields entries for Id (0 to 5) and Netto (0 to 10).
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldPoco = oldObj as BelegSummenPoco;
            // Only a non-null argument of another type is rejected; null is handled below.
            if (oldPoco == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ BelegSummenPoco sein.", nameof(oldObj));
            var result = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new BelegSummenPoco();
            if (oldPoco.Id != this.Id)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Id", NewValue = Id, OldValue = oldPoco.Id, Key = Id.ToString() });
            }
            // When the old link exists, its EqualsFull decides; when it is null, the ?? falls back
            // to ==, which is true only if the new link is null too. A link going from null to
            // set, from set to null, or changing its content therefore counts as a change.
            if (!((oldPoco.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? oldPoco.Tageslieferschein == this.Tageslieferschein)))
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Tageslieferschein", NewValue = Tageslieferschein, OldValue = oldPoco.Tageslieferschein, Key = Id.ToString() });
            }
            if (!((oldPoco.Gutschrift?.EqualsFull(this.Gutschrift) ?? oldPoco.Gutschrift == this.Gutschrift)))
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Gutschrift", NewValue = Gutschrift, OldValue = oldPoco.Gutschrift, Key = Id.ToString() });
            }
            if (!((oldPoco.Rechnung?.EqualsFull(this.Rechnung) ?? oldPoco.Rechnung == this.Rechnung)))
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Rechnung", NewValue = Rechnung, OldValue = oldPoco.Rechnung, Key = Id.ToString() });
            }
            if (oldPoco.SummenTyp != this.SummenTyp)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "SummenTyp", NewValue = SummenTyp, OldValue = oldPoco.SummenTyp, Key = Id.ToString() });
            }
            if (oldPoco.Steuersatz != this.Steuersatz)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Steuersatz", NewValue = Steuersatz, OldValue = oldPoco.Steuersatz, Key = Id.ToString() });
            }
            // Decimals compare by numeric value, so 1.0m and 1.00m count as unchanged.
            if (oldPoco.Netto != this.Netto)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Netto", NewValue = Netto, OldValue = oldPoco.Netto, Key = Id.ToString() });
            }
            if (oldPoco.USt != this.USt)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "USt", NewValue = USt, OldValue = oldPoco.USt, Key = Id.ToString() });
            }
            if (oldPoco.Brutto != this.Brutto)
            {
                result.Add(new ChangedPropertyPoco() { Class = "BelegSummenPoco", Property = "Brutto", NewValue = Brutto, OldValue = oldPoco.Brutto, Key = Id.ToString() });
            }
            return result;
        }

        /// <summary>
        /// Returns false for null or for an argument that is not a BelegSummenPoco. The linked
        /// objects are compared with the same null handling as in GetChangedProperties.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var newObj = obj as BelegSummenPoco;
            if (newObj == null)
                return false;
            if (newObj.Id != this.Id)
                return false;
            if (!((newObj.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? newObj.Tageslieferschein == this.Tageslieferschein)))
                return false;
            if (!((newObj.Gutschrift?.EqualsFull(this.Gutschrift) ?? newObj.Gutschrift == this.Gutschrift)))
                return false;
            if (!((newObj.Rechnung?.EqualsFull(this.Rechnung) ?? newObj.Rechnung == this.Rechnung)))
                return false;
            if (newObj.SummenTyp != this.SummenTyp)
                return false;
            if (newObj.Steuersatz != this.Steuersatz)
                return false;
            if (newObj.Netto != this.Netto)
                return false;
            if (newObj.USt != this.USt)
                return false;
            if (newObj.Brutto != this.Brutto)
                return false;
            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new BelegSummenPoco();
        }

        /// <summary>
        /// This is a shallow copy: the base part is copied first, then each property is assigned,
        /// so source and destination share the same Tageslieferschein, Gutschrift and Rechnung
        /// objects. A destination of another type raises ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as BelegSummenPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type BelegSummenPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyIntoInternal(destPoco);
            destPoco.Id= Id;
            destPoco.Tageslieferschein= Tageslieferschein;
            destPoco.Gutschrift= Gutschrift;
            destPoco.Rechnung= Rechnung;
            destPoco.SummenTyp= SummenTyp;
            destPoco.Steuersatz= Steuersatz;
            destPoco.Netto= Netto;
            destPoco.USt= USt;
            destPoco.Brutto= Brutto;
        }

        /// <summary>
        /// Works like CopyIntoInternal, except that each linked object is replaced by its own
        /// CopyDeep result, so edits to the copy's linked objects leave the source untouched. Null
        /// links stay null.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as BelegSummenPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type BelegSummenPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyDeepIntoInternal(destPoco);
            destPoco.Id= Id;
            destPoco.Tageslieferschein= Tageslieferschein?.CopyDeep();
            destPoco.Gutschrift= Gutschrift?.CopyDeep();
            destPoco.Rechnung= Rechnung?.CopyDeep();
            destPoco.SummenTyp= SummenTyp;
            destPoco.Steuersatz= Steuersatz;
            destPoco.Netto= Netto;
            destPoco.USt= USt;
            destPoco.Brutto= Brutto;
        }

    }
}
