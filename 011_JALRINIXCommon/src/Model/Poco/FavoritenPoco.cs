/*
 * A data-contract record that stores one named favorite: a search term, a quick filter and a sort
 * order for each of three lists (Sammelrabatte, Auftragsrabatte, Abrufer), plus a flag and the Id
 * key. Identity rests on Id alone. EqualsKey, CompareKey, GetHashCode and the nested
 * KeyEqualityComparer all reduce to Id, so two favorites with the same Id but different settings
 * count as the same key. EqualsFull and GetChangedProperties walk every stored field in the same
 * order: the first answers whether all fields match, the second records each one that differs.
 * Both copy overrides call the base copy first and then assign every field; all of these fields
 * are value types or strings.
 */
using QUAVABEX.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Windows;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Model.Poco (DataContract) für Favorit.
    /// </summary>
    [DataContract()]
    public class FavoritenPoco : BasePoco
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [DataMember()]
        [Key()]
        public virtual int Id { get; set; }

        /// <summary>
        /// Gets or sets Bezeichnung.
        /// </summary>
        [DataMember()]
        public virtual string Bezeichnung { get; set; }

        /// <summary>
        /// Gets or sets SuchbegriffSammelrabatte.
        /// </summary>
        [DataMember()]
        public virtual string SuchbegriffSammelrabatte { get; set; }

        /// <summary>
        /// Gets or sets SchnellfilterSammelrabatte.
        /// </summary>
        [DataMember()]
        public virtual AktionenSchnellfilterEnum SchnellfilterSammelrabatte { get; set; }

        /// <summary>
        /// Gets or sets SortierungSammelrabatte.
        /// </summary>
        [DataMember()]
        public virtual AktionenSortEnum SortierungSammelrabatte { get; set; }

        /// <summary>
        /// Gets or sets SuchbegriffAuftragsrabatte.
        /// </summary>
        [DataMember()]
        public virtual string SuchbegriffAuftragsrabatte { get; set; }

        /// <summary>
        /// Gets or sets SchnellfilterAuftragsrabatte.
        /// </summary>
        [DataMember()]
        public virtual AktionenSchnellfilterEnum SchnellfilterAuftragsrabatte { get; set; }

        /// <summary>
        /// Gets or sets SortierungAuftragsrabatte.
        /// </summary>
        [DataMember()]
        public virtual AktionenSortEnum SortierungAuftragsrabatte { get; set; }

        /// <summary>
        /// Gets or sets SuchbegriffAbrufer.
        /// </summary>
        [DataMember()]
        public virtual string SuchbegriffAbrufer { get; set; }

        /// <summary>
        /// Gets or sets SchnellfilterAbrufer.
        /// </summary>
        [DataMember()]
        public virtual AktionenSchnellfilterEnum SchnellfilterAbrufer { get; set; }

        /// <summary>
        /// Gets or sets SortierungAbrufer.
        /// </summary>
        [DataMember()]
        public virtual AktionenSortEnum SortierungAbrufer { get; set; }

        /// <summary>
        /// Gets or sets diesen Favorit.
        /// </summary>
        [DataMember()]
        public virtual bool IstSanodatFavorit { get; set; }

        /// <inheritdoc />
        public override bool EqualsKey(object obj)
        {
            // The same reference is trivially equal, including when it is compared with itself
            // during a collection lookup.
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so an instance of a derived type with the
            // same Id is not key-equal here. EqualsFull, by contrast, uses "as" and accepts
            // derived types.
            if (ReferenceEquals(obj, null) || GetType() != obj.GetType()) return false;
            // Only Id decides key equality. Two favorites with Id 4 and different Bezeichnung are
            // key-equal.
            return ((FavoritenPoco)obj).Id == Id;
        }

        /// <summary>
        /// Vergleichsfunktion nur nach Key-Property. Vergleicht den Objekte x und y anhand der Key-Properties.
        /// </summary>
        /// <param name="x">Vergleichsobjekt x</param>
        /// <param name="y">Vergleichsobjekt y</param>
        /// <returns>-1 falls x kleiner y, 0 falls gleich, 1 falls x größer y</returns>
        public static int CompareKey(FavoritenPoco x, FavoritenPoco y)
        {
            // The Id values are lifted to int? and compared. Because neither side can be null,
            // this is a plain integer order. For example, x.Id 3 and y.Id 7 gives a negative
            // result. A null x or y throws on the member access.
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
            // The hash uses the same single field as EqualsKey, so key-equal objects hash alike.
            // Changing Id while the object sits in a hashed collection leaves it under the old
            // bucket.
            return Id.GetHashCode();
        }

        /// <inheritdoc />
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CC0091:Use static method", Justification = "Virtual. Overriden method references properties only accesible in non-static context.")] ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed. Any other object that is not a FavoritenPoco is rejected
            // on the next line.
            FavoritenPoco oldTyped = oldObj as FavoritenPoco;
            if (oldTyped == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ FavoritenPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> ret = new List<ChangedPropertyPoco>();

            // With no old object, the diff runs against a freshly constructed instance. Its values
            // are Id 0, null strings, default enum values and false, so every field that differs
            // from these defaults is reported. For example, a new favorite with Id 5 and
            // Bezeichnung "X" and everything else default yields exactly two entries: Id and
            // Bezeichnung.
            if (oldTyped == null)
            {
                oldTyped = new FavoritenPoco();
            }

            // Key is always this object's current Id as text, even for the Id entry itself. The
            // previous Id survives only in OldValue.
            if (oldTyped.Id != this.Id)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "Id", NewValue = this.Id, OldValue = oldTyped.Id, Key = this.Id.ToString() });
            }
            // String != compares contents, not references, so equal text in two separate string
            // instances is not reported. A null on one side and text on the other is reported.
            if (oldTyped.Bezeichnung != this.Bezeichnung)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = oldTyped.Bezeichnung, Key = this.Id.ToString() });
            }
            if (oldTyped.SuchbegriffSammelrabatte != this.SuchbegriffSammelrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SuchbegriffSammelrabatte", NewValue = this.SuchbegriffSammelrabatte, OldValue = oldTyped.SuchbegriffSammelrabatte, Key = this.Id.ToString() });
            }
            // Enum fields are compared by their underlying value.
            if (oldTyped.SchnellfilterSammelrabatte != this.SchnellfilterSammelrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SchnellfilterSammelrabatte", NewValue = this.SchnellfilterSammelrabatte, OldValue = oldTyped.SchnellfilterSammelrabatte, Key = this.Id.ToString() });
            }
            if (oldTyped.SortierungSammelrabatte != this.SortierungSammelrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SortierungSammelrabatte", NewValue = this.SortierungSammelrabatte, OldValue = oldTyped.SortierungSammelrabatte, Key = this.Id.ToString() });
            }
            if (oldTyped.SuchbegriffAuftragsrabatte != this.SuchbegriffAuftragsrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SuchbegriffAuftragsrabatte", NewValue = this.SuchbegriffAuftragsrabatte, OldValue = oldTyped.SuchbegriffAuftragsrabatte, Key = this.Id.ToString() });
            }
            if (oldTyped.SchnellfilterAuftragsrabatte != this.SchnellfilterAuftragsrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SchnellfilterAuftragsrabatte", NewValue = this.SchnellfilterAuftragsrabatte, OldValue = oldTyped.SchnellfilterAuftragsrabatte, Key = this.Id.ToString() });
            }
            if (oldTyped.SortierungAuftragsrabatte != this.SortierungAuftragsrabatte)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SortierungAuftragsrabatte", NewValue = this.SortierungAuftragsrabatte, OldValue = oldTyped.SortierungAuftragsrabatte, Key = this.Id.ToString() });
            }
            if (oldTyped.SuchbegriffAbrufer != this.SuchbegriffAbrufer)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SuchbegriffAbrufer", NewValue = this.SuchbegriffAbrufer, OldValue = oldTyped.SuchbegriffAbrufer, Key = this.Id.ToString() });
            }
            if (oldTyped.SchnellfilterAbrufer != this.SchnellfilterAbrufer)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SchnellfilterAbrufer", NewValue = this.SchnellfilterAbrufer, OldValue = oldTyped.SchnellfilterAbrufer, Key = this.Id.ToString() });
            }
            if (oldTyped.SortierungAbrufer != this.SortierungAbrufer)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "SortierungAbrufer", NewValue = this.SortierungAbrufer, OldValue = oldTyped.SortierungAbrufer, Key = this.Id.ToString() });
            }
            // The flag is the last field checked, so entries always appear in declaration order.
            if (oldTyped.IstSanodatFavorit != this.IstSanodatFavorit)
            {
                ret.Add(new ChangedPropertyPoco() { Class = "FavoritenPoco", Property = "IstSanodatFavorit", NewValue = this.IstSanodatFavorit, OldValue = oldTyped.IstSanodatFavorit, Key = this.Id.ToString() });
            }
            // The list is empty when every field matches. It never contains more than one entry
            // per field.
            return ret;
        }

        /// <inheritdoc />
        public override bool EqualsFull(object obj)
        {
            
            // A null argument or an object of an unrelated type yields false rather than an
            // exception.
            FavoritenPoco oldTyped = obj as FavoritenPoco;
            if (oldTyped == null) return false;
            // Id is checked first, so objects with different keys exit before any string
            // comparison. The order of the checks does not change the result.
            if (oldTyped.Id != this.Id) return false;
            if (oldTyped.Bezeichnung != this.Bezeichnung)
            {
                return false;
            }
            if (oldTyped.SuchbegriffSammelrabatte != this.SuchbegriffSammelrabatte)
            {
                return false;
            }
            if (oldTyped.SchnellfilterSammelrabatte != this.SchnellfilterSammelrabatte)
            {
                return false;
            }
            if (oldTyped.SortierungSammelrabatte != this.SortierungSammelrabatte)
            {
                return false;
            }
            if (oldTyped.SuchbegriffAuftragsrabatte != this.SuchbegriffAuftragsrabatte)
            {
                return false;
            }
            if (oldTyped.SchnellfilterAuftragsrabatte != this.SchnellfilterAuftragsrabatte)
            {
                return false;
            }
            if (oldTyped.SortierungAuftragsrabatte != this.SortierungAuftragsrabatte)
            {
                return false;
            }
            if (oldTyped.SuchbegriffAbrufer != this.SuchbegriffAbrufer)
            {
                return false;
            }
            if (oldTyped.SchnellfilterAbrufer != this.SchnellfilterAbrufer)
            {
                return false;
            }
            if (oldTyped.SortierungAbrufer != this.SortierungAbrufer)
            {
                return false;
            }
            if (oldTyped.IstSanodatFavorit != this.IstSanodatFavorit)
            {
                return false;
            }
            return true;
        }

        /// <inheritdoc />
        public override ISelfFactory CreateInstanceInternal()
        {
            // Returns a new default instance of this concrete type rather than of the base type.
            return new FavoritenPoco();
        }

        /// <inheritdoc />
        public override void CopyIntoInternal(ICopyable destination)
        {
            // The type guard runs before the base copy, so a wrong destination is rejected before
            // anything is written into it.
            if (!(destination is FavoritenPoco)) throw new ArgumentException($"Argument is not of required type FavoritenPoco but of type {((Object)destination).GetType()}.", nameof(destination));
            // Base-class state is copied first, then this type's fields are assigned.
            base.CopyIntoInternal(destination);
            FavoritenPoco dest = (FavoritenPoco)destination;

            // Every field is assigned, including Id, so the destination takes over this object's
            // key.
            dest.Id = this.Id;
            dest.Bezeichnung = this.Bezeichnung;
            dest.SuchbegriffSammelrabatte = this.SuchbegriffSammelrabatte;
            dest.SchnellfilterSammelrabatte = this.SchnellfilterSammelrabatte;
            dest.SortierungSammelrabatte = this.SortierungSammelrabatte;
            dest.SuchbegriffAuftragsrabatte = this.SuchbegriffAuftragsrabatte;
            dest.SchnellfilterAuftragsrabatte = this.SchnellfilterAuftragsrabatte;
            dest.SortierungAuftragsrabatte = this.SortierungAuftragsrabatte;
            dest.SuchbegriffAbrufer = this.SuchbegriffAbrufer;
            dest.SchnellfilterAbrufer = this.SchnellfilterAbrufer;
            dest.SortierungAbrufer = this.SortierungAbrufer;
            dest.IstSanodatFavorit = this.IstSanodatFavorit;
        }

        /// <inheritdoc />
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            // The same type guard as the shallow copy, applied before the base deep copy runs.
            if (!(destination is FavoritenPoco)) throw new ArgumentException($"Argument is not of required type FavoritenPoco but of type {((Object)destination).GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(destination);
            FavoritenPoco dest = (FavoritenPoco)destination;

            // These assignments match the shallow copy line for line. No field here refers to
            // another object that could be shared, so there is nothing extra to clone.
            dest.Id = this.Id;
            dest.Bezeichnung = this.Bezeichnung;
            dest.SuchbegriffSammelrabatte = this.SuchbegriffSammelrabatte;
            dest.SchnellfilterSammelrabatte = this.SchnellfilterSammelrabatte;
            dest.SortierungSammelrabatte = this.SortierungSammelrabatte;
            dest.SuchbegriffAuftragsrabatte = this.SuchbegriffAuftragsrabatte;
            dest.SchnellfilterAuftragsrabatte = this.SchnellfilterAuftragsrabatte;
            dest.SortierungAuftragsrabatte = this.SortierungAuftragsrabatte;
            dest.SuchbegriffAbrufer = this.SuchbegriffAbrufer;
            dest.SchnellfilterAbrufer = this.SchnellfilterAbrufer;
            dest.SortierungAbrufer = this.SortierungAbrufer;
            dest.IstSanodatFavorit = this.IstSanodatFavorit;
        }
        /// <summary>
        /// Equality comparer, compares FavoritenPoco key properties only.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Compares compares FavoritenPoco key properties only.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<FavoritenPoco>
        {
            /// <summary>
            /// Compare two FavoritenPoco key properties only.
            /// </summary>
            /// <param name="obj1">FavoritenPoco 1</param>
            /// <param name="obj2">FavoritenPoco 2</param>
            /// <returns>True, if same.</returns>
            public bool Equals(FavoritenPoco obj1, FavoritenPoco obj2)
            {
                // Two nulls, or the same instance, are equal.
                if (ReferenceEquals(obj1, obj2)) return true;
                // A single null makes the pair unequal, which keeps EqualsKey from being called on
                // a null receiver.
                if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null)) return false;
                // The call delegates to the instance method, so the exact-type rule and the Id
                // comparison apply here too.
                return obj1.EqualsKey(obj2);
            }
            /// <summary>
            /// Returns hashcode of FavoritenPoco.
            /// </summary>
            /// <param name="obj">FavoritenPoco</param>
            /// <returns>Hashcode of key properties.</returns>
            public int GetHashCode(FavoritenPoco obj)
            {
                // Uses the Id-based override, keeping the hash consistent with Equals above. A
                // null argument throws on the call.
                return obj.GetHashCode();
            }
        }

    }
}
