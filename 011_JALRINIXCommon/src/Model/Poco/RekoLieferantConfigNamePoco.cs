/*
 * An entry in the Names list of RekoLieferantConfigPoco, with the key, equality, change-tracking
 * and copy hooks of BasePoco. Identity is Id alone: EqualsKey, GetHashCode, CompareKey and the
 * nested KeyEqualityComparer all look only at Id, so they agree with each other in hash sets,
 * dictionaries and sorting. EqualsFull and GetChangedProperties compare every property and reach
 * into the referenced config through its own EqualsFull. CopyIntoInternal shares the config
 * reference, while CopyDeepIntoInternal gives the copy its own deep-copied config.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using QUAVABEX.DataModel;

#nullable enable

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class RekoLieferantConfigNamePoco : BasePoco
    {

        /// <summary>
        /// Shared comparer instance for LINQ calls or collections that take an IEqualityComparer of
        /// this type.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Compares by Id through EqualsKey. Two nulls are equal and one null is unequal, and
        /// GetHashCode defers to the Id-based override, so key-equal objects hash alike.
        /// </summary>
        public class KeyEqualityComparer: IEqualityComparer<RekoLieferantConfigNamePoco>
        {

            public bool Equals(RekoLieferantConfigNamePoco? obj1, RekoLieferantConfigNamePoco? obj2)
            {
                // Handles identical objects and the case where both are null.
                if (obj1 == obj2) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RekoLieferantConfigNamePoco obj)
            {
                return obj.GetHashCode();
            }

        }

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual RekoLieferantConfigPoco? RekoLieferantConfig { get; set; }

        [DataMember]
        public virtual int SortIndex { get; set; }

        [DataMember]
        public virtual string? Name { get; set; }

        /// <summary>
        /// Only Id decides, but the runtime types must match exactly, so a subclass instance with
        /// the same Id is not key-equal.
        /// </summary>
        public override bool EqualsKey(object? obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj == null || this.GetType() != obj.GetType()) return false;
            return ((RekoLieferantConfigNamePoco)obj).Id == this.Id;
        }

        /// <summary>
        /// Ascending order by Id, usable as a Comparison delegate such as in List.Sort; Id 3
        /// against Id 5 gives a negative result. Both ints are lifted to int?, and since neither is
        /// null this works like a plain int comparison.
        /// </summary>
        public static int CompareKey(RekoLieferantConfigNamePoco x, RekoLieferantConfigNamePoco y)
        {
            var r = 0;
            r = Nullable.Compare<int>(x.Id, y.Id);
            return r;
        }

        /// <summary>
        /// Hashes only Id to stay consistent with EqualsKey, so changing Id on an object already
        /// stored in a hash set or used as a dictionary key leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns one ChangedPropertyPoco per differing property, each keyed by this Id as a
        /// string. A null oldObj is replaced by a fresh default instance, so every property that
        /// differs from its default is reported; for example, Id 7 is reported against 0.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco? oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldInstance = oldObj as RekoLieferantConfigNamePoco;
            // A value of the wrong type throws, while null is accepted and means there is no
            // previous state.
            if (oldInstance == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ RekoLieferantConfigNamePoco sein.", nameof(oldObj));

            var propList = new List<ChangedPropertyPoco>();
            if (oldInstance == null) oldInstance = new RekoLieferantConfigNamePoco();
            if (oldInstance.Id != this.Id) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigNamePoco", Property = "Id", NewValue = this.Id, OldValue = oldInstance.Id, Key = this.Id.ToString() }); }
            // When the old config is non-null, its EqualsFull decides. When it is null, the ??
            // falls back to a reference check, which holds only if the new config is null as well.
            if (!(oldInstance.RekoLieferantConfig?.EqualsFull(this.RekoLieferantConfig) ?? oldInstance.RekoLieferantConfig == this.RekoLieferantConfig)) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigNamePoco", Property = "RekoLieferantConfig", NewValue = this.RekoLieferantConfig, OldValue = oldInstance.RekoLieferantConfig, Key = this.Id.ToString() }); }
            if (oldInstance.SortIndex != this.SortIndex) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigNamePoco", Property = "SortIndex", NewValue = this.SortIndex, OldValue = oldInstance.SortIndex, Key = this.Id.ToString() }); }
            if (oldInstance.Name != this.Name) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigNamePoco", Property = "Name", NewValue = this.Name, OldValue = oldInstance.Name, Key = this.Id.ToString() }); }
            return propList;
        }

        public override bool EqualsFull(object? obj)
        {
            // Null and values of another type yield false.
            var changedObj = obj as RekoLieferantConfigNamePoco;
            if (changedObj == null) return false;
            if (changedObj.Id != this.Id) return false;
            // Uses the same null-aware pattern as GetChangedProperties: EqualsFull on the other
            // side's config, or a reference check when that config is null.
            if (!(changedObj.RekoLieferantConfig?.EqualsFull(this.RekoLieferantConfig) ?? changedObj.RekoLieferantConfig == this.RekoLieferantConfig)) return false;
            if (changedObj.SortIndex != this.SortIndex) return false;
            if (changedObj.Name != this.Name) return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new RekoLieferantConfigNamePoco();
        }

        /// <summary>
        /// Shallow copy that runs the base copy first; the destination then points at the same
        /// RekoLieferantConfig object as the source.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var obj = destination as RekoLieferantConfigNamePoco;
            if (obj == null) throw new ArgumentException($"Argument is not of required type RekoLieferantConfigNamePoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyIntoInternal(obj);
            obj.Id = this.Id;
            obj.RekoLieferantConfig = this.RekoLieferantConfig;
            obj.SortIndex = this.SortIndex;
            obj.Name = this.Name;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var obj = destination as RekoLieferantConfigNamePoco;
            if (obj == null) throw new ArgumentException($"Argument is not of required type RekoLieferantConfigNamePoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(obj);
            obj.Id = this.Id;
            // The nested config is deep-copied so the two objects share no config object; null
            // stays null.
            obj.RekoLieferantConfig = this.RekoLieferantConfig != null? CopyableTrait.CopyDeep(this.RekoLieferantConfig) : null;
            obj.SortIndex = this.SortIndex;
            obj.Name = this.Name;
        }

    }

}
