/*
 * A data-contract record that ties one export (FibuExport) to one accounting document. The
 * document is held in one of three typed slots: Gutschrift, Tageslieferschein or Rechnung. Beleg
 * exposes whichever slot is filled as an IRekoElement, in a fixed priority. Key identity is Id
 * only, as in the other key members. EqualsFull and GetChangedProperties compare the four related
 * objects through their own EqualsFull, so equality reaches into the nested objects. Shallow copy
 * shares those related objects with the source, while deep copy replaces each non-null one with
 * the result of its CopyDeep.
 */
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Windows;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;


namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Model.Poco (DataContract) für FibuExportBeleg.
    /// </summary>
    [DataContract()]
    public class FibuExportBelegPoco : BasePoco
    {
        /// <summary>
        /// Gets the Beleg.
        /// </summary>
        [DataMember()]
        public virtual IRekoElement Beleg
        {
            // Beleg is derived from the three slots and has no setter. It is not compared, diffed
            // or copied anywhere in this type.
            get
            {
                // The priority is Gutschrift, then Tageslieferschein, then Rechnung. If several
                // slots are set, only the first in that order is returned.
                if (Gutschrift != null) return Gutschrift;
                if (Tageslieferschein != null) return Tageslieferschein;
                // When all three slots are null this returns null, because Rechnung is null.
                return Rechnung;
            }
        }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [DataMember()]
        [Key()]
        public virtual int Id { get; set; }

        /// <summary>
        /// Gets or sets the FibuExport.
        /// </summary>
        [DataMember()]
        public virtual FibuExportPoco FibuExport { get; set; }

        /// <summary>
        /// Gets or sets the Tageslieferschein.
        /// </summary>
        [DataMember()]
        public virtual TageslieferscheinPoco Tageslieferschein { get; set; }

        /// <summary>
        /// Gets or sets the Gutschrift.
        /// </summary>
        [DataMember()]
        public virtual GutschriftPoco Gutschrift { get; set; }

        /// <summary>
        /// Gets or sets the Rechnung.
        /// </summary>
        [DataMember()]
        public virtual RechnungPoco Rechnung { get; set; }

        /// <inheritdoc />
        public override bool EqualsKey(object obj)
        {
            // The same reference always counts as key-equal.
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a derived-type instance with the same Id is not
            // key-equal.
            if (ReferenceEquals(obj, null) || GetType() != obj.GetType()) return false;
            return ((FibuExportBelegPoco)obj).Id == Id;
        }

        /// <summary>
        /// Vergleichsfunktion nur nach Key-Property. Vergleicht den Objekte x und y anhand der Key-Properties.
        /// </summary>
        /// <param name="x">Vergleichsobjekt x</param>
        /// <param name="y">Vergleichsobjekt y</param>
        /// <returns>-1 falls x kleiner y, 0 falls gleich, 1 falls x größer y</returns>
        public static int CompareKey(FibuExportBelegPoco x, FibuExportBelegPoco y)
        {
            int ret = 0;
            // Int32
            ret = Nullable.Compare<int>(x.Id, y.Id);
            return ret;
        }

        /// <summary>
        /// Gets hashcode key property values.
        /// </summary>
        /// <returns>Value used for Dictionary.</returns>
        public override int GetHashCode()
        {
            // The hash is built from Id only, matching EqualsKey.
            return Id.GetHashCode();
        }


        /// <inheritdoc />
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CC0091:Use static method", Justification = "Virtual. Overriden method references properties only accesible in non-static context.")] ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and is treated as a default instance below. An object of
            // any other type throws.
            FibuExportBelegPoco oldTyped = oldObj as FibuExportBelegPoco;
            if (oldTyped == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ FibuExportBelegPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> ret = new List<ChangedPropertyPoco>();

            if (oldTyped == null)
            {
                oldTyped = new FibuExportBelegPoco();
            }

            // Key is always this object's current Id as text.
            if (oldTyped.Id != this.Id)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FibuExportBelegPoco", Property = "Id", NewValue = this.Id, OldValue = oldTyped.Id, Key = this.Id.ToString() });
            }
            // A non-null old value is compared through its EqualsFull. When the old value is null,
            // "??" falls back to reference equality, which is true only if the new value is null
            // too. For example, old null and new set gives false from the fallback, and the entry
            // is recorded. The entry holds the whole related objects, not a nested diff.
            if (!(oldTyped.FibuExport?.EqualsFull(this.FibuExport) ?? oldTyped.FibuExport == this.FibuExport))
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FibuExportBelegPoco", Property = "FibuExport", NewValue = this.FibuExport, OldValue = oldTyped.FibuExport, Key = this.Id.ToString() });
            }
            // The same null-aware full comparison, applied to the Tageslieferschein slot.
            if (!(oldTyped.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? oldTyped.Tageslieferschein == this.Tageslieferschein))
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FibuExportBelegPoco", Property = "Tageslieferschein", NewValue = this.Tageslieferschein, OldValue = oldTyped.Tageslieferschein, Key = this.Id.ToString() });
            }
            if (!(oldTyped.Gutschrift?.EqualsFull(this.Gutschrift) ?? oldTyped.Gutschrift == this.Gutschrift))
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FibuExportBelegPoco", Property = "Gutschrift", NewValue = this.Gutschrift, OldValue = oldTyped.Gutschrift, Key = this.Id.ToString() });
            }
            if (!(oldTyped.Rechnung?.EqualsFull(this.Rechnung) ?? oldTyped.Rechnung == this.Rechnung))
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FibuExportBelegPoco", Property = "Rechnung", NewValue = this.Rechnung, OldValue = oldTyped.Rechnung, Key = this.Id.ToString() });
            }
            // Entries follow field order. The list is empty when nothing differs.
            return ret;
        }

        /// <inheritdoc />
        public override bool EqualsFull(object obj)
        {
            
            // A null argument or an unrelated type gives false.
            FibuExportBelegPoco oldTyped = obj as FibuExportBelegPoco;
            if (oldTyped == null) return false;
            if (oldTyped.Id != this.Id) return false;
            // Each related object is compared in full through its own EqualsFull, so the cost
            // grows with the depth of the related data.
            if (!(oldTyped.FibuExport?.EqualsFull(this.FibuExport) ?? oldTyped.FibuExport == this.FibuExport))
            {
                return false;
            }
            if (!(oldTyped.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? oldTyped.Tageslieferschein == this.Tageslieferschein))
            {
                return false;
            }
            if (!(oldTyped.Gutschrift?.EqualsFull(this.Gutschrift) ?? oldTyped.Gutschrift == this.Gutschrift))
            {
                return false;
            }
            if (!(oldTyped.Rechnung?.EqualsFull(this.Rechnung) ?? oldTyped.Rechnung == this.Rechnung))
            {
                return false;
            }
            return true;
        }

        /// <inheritdoc />
        public override ISelfFactory CreateInstanceInternal()
        {
            return new FibuExportBelegPoco();
        }

        /// <inheritdoc />
        public override void CopyIntoInternal(ICopyable destination)
        {
            // The type guard runs before the base copy touches the destination.
            if (!(destination is FibuExportBelegPoco)) throw new ArgumentException($"Argument is not of required type FibuExportBelegPoco but of type {((Object)destination).GetType()}.", nameof(destination));
            base.CopyIntoInternal(destination);
            FibuExportBelegPoco dest = (FibuExportBelegPoco)destination;

            dest.Id = this.Id;
            // These are plain reference assignments. Afterwards, source and destination share the
            // same related objects, so changing one nested object is visible through both.
            dest.FibuExport = this.FibuExport;
            dest.Tageslieferschein = this.Tageslieferschein;
            dest.Gutschrift = this.Gutschrift;
            dest.Rechnung = this.Rechnung;
        }

        /// <inheritdoc />
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            if (!(destination is FibuExportBelegPoco)) throw new ArgumentException($"Argument is not of required type FibuExportBelegPoco but of type {((Object)destination).GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(destination);
            FibuExportBelegPoco dest = (FibuExportBelegPoco)destination;

            // Id is a value and is copied directly.
            dest.Id = this.Id;
            // A null slot stays null. Otherwise the slot receives whatever the related object's
            // CopyDeep returns, so the destination does not hold the source's own reference for
            // this member.
            dest.FibuExport = this.FibuExport != null ? this.FibuExport.CopyDeep() : null;
            dest.Tageslieferschein = this.Tageslieferschein != null ? this.Tageslieferschein.CopyDeep() : null;
            dest.Gutschrift = this.Gutschrift != null ? this.Gutschrift.CopyDeep() : null;
            dest.Rechnung = this.Rechnung != null ? this.Rechnung.CopyDeep() : null;
        }
        /// <summary>
        /// Equality comparer, compares FibuExportBelegPoco key properties only.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Compares compares FibuExportBelegPoco key properties only.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<FibuExportBelegPoco>
        {
            /// <summary>
            /// Compare two FibuExportBelegPoco key properties only.
            /// </summary>
            /// <param name="obj1">FibuExportBelegPoco 1</param>
            /// <param name="obj2">FibuExportBelegPoco 2</param>
            /// <returns>True, if same.</returns>
            public bool Equals(FibuExportBelegPoco obj1, FibuExportBelegPoco obj2)
            {
                // Both null, or the same instance, count as equal.
                if (ReferenceEquals(obj1, obj2)) return true;
                // A single null makes the pair unequal and keeps EqualsKey off a null receiver.
                if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null)) return false;
                return obj1.EqualsKey(obj2);
            }
            /// <summary>
            /// Returns hashcode of FibuExportBelegPoco.
            /// </summary>
            /// <param name="obj">FibuExportBelegPoco</param>
            /// <returns>Hashcode of key properties.</returns>
            public int GetHashCode(FibuExportBelegPoco obj)
            {
                // Delegates to the Id-based override, so hashes agree with Equals. A null argument
                // throws.
                return obj.GetHashCode();
            }
        }

    }
}
