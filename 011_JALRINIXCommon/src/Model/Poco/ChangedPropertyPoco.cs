/*
 * Records one detected property change: the owning class name, the property name, the old and new
 * value, and the owner's key as text. It is the element type that every GetChangedProperties in
 * these files returns. Because it derives from BasePoco itself, it also offers equality, change
 * detection and copying. Having no key property of its own, it compares all five properties in
 * each of these.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class ChangedPropertyPoco : BasePoco
    {
        [DataMember] public virtual string Class { get; set; }
        [DataMember] public virtual string Property { get; set; }
        [DataMember] public virtual object OldValue { get; set; }
        [DataMember] public virtual object NewValue { get; set; }
        [DataMember] public virtual string Key { get; set; }

        /// <summary>
        /// With no key property, key equality is full equality: the same Class, Property and Key
        /// strings and the same OldValue and NewValue references.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            var other = obj as ChangedPropertyPoco;
            return EqualsFull(other);
        }

        /// <summary>
        /// Entries that describe changes to a change record carry "?" as Key, since there is no key
        /// property to report. A null oldObj is compared against a default instance whose
        /// properties are all null.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldPoco = oldObj as ChangedPropertyPoco;
            if (oldPoco == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ ChangedPropertyPoco sein.", nameof(oldObj));
            var result = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new ChangedPropertyPoco();
            if (oldPoco.Class != this.Class)
            {
                result.Add(new ChangedPropertyPoco() { Class = "ChangedPropertyPoco", Property = "Class", NewValue = Class, OldValue = oldPoco.Class, Key = "?" });
            }
            if (oldPoco.Property != this.Property)
            {
                result.Add(new ChangedPropertyPoco() { Class = "ChangedPropertyPoco", Property = "Property", NewValue = Property, OldValue = oldPoco.Property, Key = "?" });
            }
            // OldValue and NewValue are typed object, so != compares references. Two separately
            // boxed equal numbers, such as 5 and 5, count as different, while the same boxed
            // instance counts as equal.
            if (oldPoco.OldValue != this.OldValue)
            {
                result.Add(new ChangedPropertyPoco() { Class = "ChangedPropertyPoco", Property = "OldValue", NewValue = OldValue, OldValue = oldPoco.OldValue, Key = "?" });
            }
            if (oldPoco.NewValue != this.NewValue)
            {
                result.Add(new ChangedPropertyPoco() { Class = "ChangedPropertyPoco", Property = "NewValue", NewValue = NewValue, OldValue = oldPoco.NewValue, Key = "?" });
            }
            if (oldPoco.Key != this.Key)
            {
                result.Add(new ChangedPropertyPoco() { Class = "ChangedPropertyPoco", Property = "Key", NewValue = Key, OldValue = oldPoco.Key, Key = "?" });
            }
            return result;
        }

        public override bool EqualsFull(object obj)
        {
            var newObj = obj as ChangedPropertyPoco;
            if (newObj == null)
                return false;
            // The string properties use string ==, which compares contents, so null and an empty
            // string differ.
            if (newObj.Class != this.Class)
                return false;
            if (newObj.Property != this.Property)
                return false;
            if (newObj.OldValue != this.OldValue)
                return false;
            if (newObj.NewValue != this.NewValue)
                return false;
            if (newObj.Key != this.Key)
                return false;
            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new ChangedPropertyPoco();
        }

        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as ChangedPropertyPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type ChangedPropertyPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyIntoInternal(destPoco);
            destPoco.Class= Class;
            destPoco.Property= Property;
            destPoco.OldValue= OldValue;
            destPoco.NewValue= NewValue;
            destPoco.Key= Key;
        }

        /// <summary>
        /// Assigns the same references as CopyIntoInternal, so the OldValue and NewValue objects
        /// are shared between source and copy.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as ChangedPropertyPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type ChangedPropertyPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyDeepIntoInternal(destPoco);
            destPoco.Class= Class;
            destPoco.Property= Property;
            destPoco.OldValue= OldValue;
            destPoco.NewValue= NewValue;
            destPoco.Key= Key;
        }

    }
}
