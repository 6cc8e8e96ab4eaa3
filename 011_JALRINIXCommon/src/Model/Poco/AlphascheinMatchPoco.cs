/*
 * Links an Alphaschein header or position to a Wareneingang position, with a quantity and a match
 * kind. Identity rests on the integer Id alone: EqualsKey, CompareKey, GetHashCode and the nested
 * KeyEqualityComparer look at nothing else. EqualsFull and GetChangedProperties compare every
 * property and call EqualsFull on the referenced objects. CopyIntoInternal hands over the same
 * references, while CopyDeepIntoInternal puts CopyDeep results in the destination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class AlphascheinMatchPoco : BasePoco
    {
        #region Properties

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual AlphascheinPoco Alphaschein { get; set; }

        [DataMember]
        public virtual AlphascheinPositionPoco AlphascheinPosition { get; set; }

        [DataMember]
        public virtual WareneingangPositionPoco WareneingangPosition { get; set; }

        [DataMember]
        public virtual decimal Menge { get; set; }

        [DataMember]
        public virtual AlphascheinMatchArt Art { get; set; }

        #endregion Properties

        #region Interface Overrides

        public override bool EqualsKey(object obj)
        {
            // Reference equality ends the check early, before any type or Id comparison.
            if (this == obj)
            {
                return true;
            }

            // The runtime types must match exactly, so an instance of a derived type with the same
            // Id is not key-equal.
            if ((obj == null) || (GetType() != obj.GetType()))
            {
                return false;
            }

            var o = obj as AlphascheinMatchPoco;
            return o.Id == this.Id;
        }

        public static int CompareKey(AlphascheinMatchPoco x, AlphascheinMatchPoco y)
        {
            int result = 0;
            // Both ints are lifted to int?, which are never null here, so this orders by Id
            // ascending: Id 3 against Id 7 gives a negative result.
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        public override int GetHashCode()
        {
            // The hash comes only from Id, matching EqualsKey; changing Id while the object sits
            // in a hash-based collection leaves it under the wrong bucket.
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var o = oldObj as AlphascheinMatchPoco;
            // A null oldObj is allowed, but any non-null object of another type is rejected.
            if ((o == null) && (oldObj != null))
            {
                throw new ArgumentException("Das Argument muss vom Typ AlphascheinMatchPoco sein.", "oldObj");
            }

            var changedProperties = new List<ChangedPropertyPoco>();
            if (o == null)
            {
                // With no old object, each property is compared against a new instance's defaults:
                // an object with Id 5 and Menge 2.5 reports Id 0→5 and Menge 0→2.5, plus every
                // non-null reference and any non-default Art.
                o = new AlphascheinMatchPoco();
            }

            if (o.Id != this.Id)
            {
                // Every entry uses the current Id as its Key, even when the Id itself is the
                // changed property.
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "Id", NewValue = this.Id, OldValue = o.Id, Key = this.Id.ToString() });
            }

            // When the old side is non-null, its EqualsFull decides; when it is null, the ?? falls
            // back to reference comparison, which holds only if the new side is null too.
            if (!((o.Alphaschein?.EqualsFull(this.Alphaschein) ?? o.Alphaschein == this.Alphaschein)))
            {
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "Alphaschein", NewValue = this.Alphaschein, OldValue = o.Alphaschein, Key = this.Id.ToString() });
            }

            if (!((o.AlphascheinPosition?.EqualsFull(this.AlphascheinPosition) ?? o.AlphascheinPosition == this.AlphascheinPosition)))
            {
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "AlphascheinPosition", NewValue = this.AlphascheinPosition, OldValue = o.AlphascheinPosition, Key = this.Id.ToString() });
            }

            if (!((o.WareneingangPosition?.EqualsFull(this.WareneingangPosition) ?? o.WareneingangPosition == this.WareneingangPosition)))
            {
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "WareneingangPosition", NewValue = this.WareneingangPosition, OldValue = o.WareneingangPosition, Key = this.Id.ToString() });
            }

            if (o.Menge != this.Menge)
            {
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "Menge", NewValue = this.Menge, OldValue = o.Menge, Key = this.Id.ToString() });
            }

            if (o.Art != this.Art)
            {
                changedProperties.Add(new ChangedPropertyPoco { Class = "AlphascheinMatchPoco", Property = "Art", NewValue = this.Art, OldValue = o.Art, Key = this.Id.ToString() });
            }

            return changedProperties;
        }

        public override bool EqualsFull(object obj)
        {
            // Unlike EqualsKey there is no exact type check, so a derived instance passes this
            // cast and is compared field by field.
            var o = obj as AlphascheinMatchPoco;
            if (o == null)
            {
                return false;
            }

            if (o.Id != this.Id)
            {
                return false;
            }

            // Referenced objects count as equal through their own EqualsFull, so two matches
            // pointing at distinct but equal Alphaschein objects are still equal.
            if (!((o.Alphaschein?.EqualsFull(this.Alphaschein) ?? o.Alphaschein == this.Alphaschein)))
            {
                return false;
            }

            if (!((o.AlphascheinPosition?.EqualsFull(this.AlphascheinPosition) ?? o.AlphascheinPosition == this.AlphascheinPosition)))
            {
                return false;
            }

            if (!((o.WareneingangPosition?.EqualsFull(this.WareneingangPosition) ?? o.WareneingangPosition == this.WareneingangPosition)))
            {
                return false;
            }

            if (o.Menge != this.Menge)
            {
                return false;
            }

            if (o.Art != this.Art)
            {
                return false;
            }

            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new AlphascheinMatchPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            var o = destination as AlphascheinMatchPoco;
            if (o == null)
            {
                throw new ArgumentException($"Argument is not of required type AlphascheinMatchPoco but of type {destination.GetType()}.", "destination");
            }

            // The base class copies its own state first; then this type's properties are set.
            base.CopyIntoInternal(o);

            o.Id = this.Id;
            // The references are shared, so a change made to the Alphaschein through the copy also
            // shows through the source.
            o.Alphaschein = this.Alphaschein;
            o.AlphascheinPosition = this.AlphascheinPosition;
            o.WareneingangPosition = this.WareneingangPosition;
            o.Menge = this.Menge;
            o.Art = this.Art;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var o = destination as AlphascheinMatchPoco;
            if (o == null)
            {
                throw new ArgumentException($"Argument is not of required type AlphascheinMatchPoco but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(o);

            o.Id = this.Id;
            // A null reference stays null; otherwise the destination gets the object returned by
            // CopyDeep rather than the source's reference.
            o.Alphaschein = this.Alphaschein == null ? null : this.Alphaschein.CopyDeep();
            o.AlphascheinPosition = this.AlphascheinPosition == null ? null : this.AlphascheinPosition.CopyDeep();
            o.WareneingangPosition = this.WareneingangPosition == null ? null : this.WareneingangPosition.CopyDeep();
            o.Menge = this.Menge;
            o.Art = this.Art;
        }

        public string DataToString()
        {
            // The receipt number comes from the position's Kopf when there is one and otherwise
            // from the Alphaschein header; missing parts render as empty text.
            return $"(Id {Id} Menge {Menge} WE {WareneingangPosition?.Kopf?.Vorgangsnummer}:{WareneingangPosition?.PosNr} Alpha {AlphascheinPosition?.Kopf?.Belegnummer ?? Alphaschein?.Belegnummer}:{AlphascheinPosition?.PosNrSAP}";
        }

        public string DebugToString()
        {
            // Adds the database Ids of both positions to the readable form, for tracing which
            // records are linked.
            return $"(Id {Id} Id_AlphaPos {AlphascheinPosition?.Id} Id_WE {WareneingangPosition?.Id} Menge {Menge} Alpha {AlphascheinPosition?.Kopf?.Belegnummer ?? Alphaschein?.Belegnummer}:{AlphascheinPosition?.PosNrSAP} WE {WareneingangPosition?.Kopf?.Vorgangsnummer}:{WareneingangPosition?.PosNr} ";
        }
        #endregion Interface Overrides

        /// <summary>
        /// One shared instance serves every caller that needs Id-only comparison, such as Distinct
        /// or dictionary keys.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// This class helps us by providing a Key-Only-Equality comparison (see EqualsKey differences to Equals)
        /// between two objects through the IEqualityComparer-Interface.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<AlphascheinMatchPoco>
        {
            public bool Equals(AlphascheinMatchPoco obj1, AlphascheinMatchPoco obj2)
            {
                // Two nulls, or the same reference, count as equal.
                if (obj1 == obj2)
                {
                    return true;
                }

                // Exactly one null means unequal; this also keeps EqualsKey from being called on a
                // null receiver.
                if ((obj1 == null) || (obj2 == null))
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(AlphascheinMatchPoco obj)
            {
                // Uses the Id-based hash so that it agrees with the Id-only Equals above.
                return obj.GetHashCode();
            }
        }
    }
}
