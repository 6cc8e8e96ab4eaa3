/*
 * Holds one set of scanner settings as a data-contract object and supplies the equality,
 * change-tracking and copy hooks its base type calls. Identity is formed by the five integer
 * properties marked [Key]. The two scanner strings take no part in key equality, hashing or
 * ordering, but they are included in full equality, change lists and copies. EqualsKey,
 * GetHashCode and CompareKey all walk the same five keys, so KeyEqComparer, hashing and sorting
 * agree on which instances are the same. GetChangedProperties and EqualsFull look at all seven
 * properties, and the copy methods transfer all seven after the base class has copied its own
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Only members marked [DataMember] take part in data-contract serialization. A new property
    /// needs that attribute, and it must also be added by hand to the equality, change and copy
    /// methods below.
    /// </summary>
    [DataContract]
    public class EinstellungenScannerPoco : BasePoco
    {
        #region Properties
        
        [DataMember]
        public virtual string DefaultScanner { get; set; }
        
        [DataMember]
        public virtual string DefaultScannerName { get; set; }
        
        /// <summary>
        /// Rotate through DokumentenEinzug together form the composite key. CompareKey and the key
        /// string in GetChangedProperties both use them in the order declared here.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Rotate { get; set; }
        
        [DataMember]
        [Key]
        public virtual int HelligkeitOffset { get; set; }
        
        [DataMember]
        [Key]
        public virtual int HelligkeitOffsetLight { get; set; }
        
        [DataMember]
        [Key]
        public virtual int HelligkeitOffsetDark { get; set; }
        
        [DataMember]
        [Key]
        public virtual int DokumentenEinzug { get; set; }
        
        #endregion Properties

        #region KeyEquality

        /// <summary>
        /// Shared comparer instance for hashed collections or Distinct calls that should treat
        /// instances with the same five key values as one entry.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<EinstellungenScannerPoco>
        {
            /// <summary>
            /// Two references to the same object, including two nulls, are equal, and one null
            /// against one non-null is not. Any other pair is decided by EqualsKey.
            /// </summary>
            public bool Equals(EinstellungenScannerPoco obj1, EinstellungenScannerPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if (obj1 is null || obj2 is null)
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Delegates to the overridden GetHashCode, which hashes the same five key values that
            /// EqualsKey compares, so equal keys give equal hashes.
            /// </summary>
            public int GetHashCode(EinstellungenScannerPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a subclass instance with identical keys is not
            // key-equal to a base instance.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as EinstellungenScannerPoco;
            // Only the five [Key] integers are compared, so two settings that differ only in
            // DefaultScanner or DefaultScannerName are key-equal.
            return other.Rotate == Rotate && other.HelligkeitOffset == HelligkeitOffset && other.HelligkeitOffsetLight == HelligkeitOffsetLight && other.HelligkeitOffsetDark == HelligkeitOffsetDark && other.DokumentenEinzug == DokumentenEinzug;
        }

        /// <summary>
        /// Orders lexicographically by Rotate, then the three brightness offsets, then
        /// DokumentenEinzug, and returns at the first difference. For example, keys starting
        /// (0,5,…) and (0,3,…) tie on Rotate and give a positive result on HelligkeitOffset. Both
        /// arguments must be non-null, because their properties are read without a check.
        /// </summary>
        public static int CompareKey(EinstellungenScannerPoco x, EinstellungenScannerPoco y)
        {
            int result = 0;

            // The int values convert implicitly to int?, and since neither side is null,
            // Nullable.Compare acts as an ordinary integer comparison returning negative, zero or
            // positive.
            result = Nullable.Compare<int>(x.Rotate, y.Rotate);
            if (result != 0)
            {
                return result;
            }

            result = Nullable.Compare<int>(x.HelligkeitOffset, y.HelligkeitOffset);
            if (result != 0)
            {
                return result;
            }

            result = Nullable.Compare<int>(x.HelligkeitOffsetLight, y.HelligkeitOffsetLight);
            if (result != 0)
            {
                return result;
            } 
            
            result = Nullable.Compare<int>(x.HelligkeitOffsetDark, y.HelligkeitOffsetDark);
            if (result != 0)
            {
                return result;
            } 
            
            result = Nullable.Compare<int>(x.DokumentenEinzug, y.DokumentenEinzug);
            return result;
        }

        /// <summary>
        /// Combines the key hashes with XOR. An int hashes to its own value, so Rotate 1 and
        /// HelligkeitOffset 2 with the rest 0 give 1 ^ 2 = 3.
        /// </summary>
        public override int GetHashCode()
        {
            return Rotate.GetHashCode() 
                   ^ HelligkeitOffset.GetHashCode() 
                   ^ HelligkeitOffsetLight.GetHashCode() 
                   ^ HelligkeitOffsetDark.GetHashCode() 
                   ^ DokumentenEinzug.GetHashCode();
        }

        #endregion KeyEquality

        #region Compare

        /// <summary>
        /// Lists each property whose value differs from oldObj, and each entry carries the old
        /// value, the new value and this instance's key string. A null oldObj is replaced by a
        /// fresh default instance, so every property that is not null or 0 is reported, as for a
        /// newly created object. An object of another type is rejected.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var tmp = oldObj as EinstellungenScannerPoco;
            if (tmp == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ EinstellungenScannerPoco sein.", nameof(oldObj));
            }

            var result = new List<ChangedPropertyPoco>();
            if (tmp == null)
            {
                tmp = new EinstellungenScannerPoco();
            }
            
            if (tmp.DefaultScanner != DefaultScanner)
            {
                // The key string concatenates the five current key values with no separator; for
                // example, 0, 10, 5, 0, 1 gives "010501". String comparison above uses C# ==,
                // which compares content.
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "DefaultScanner", NewValue = DefaultScanner, OldValue = tmp.DefaultScanner, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });           
            }
            
            if (tmp.DefaultScannerName != DefaultScannerName)
            {
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "DefaultScannerName", NewValue = DefaultScannerName, OldValue = tmp.DefaultScannerName, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });           
            }
            
            if (tmp.Rotate != Rotate)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "Rotate", NewValue = Rotate, OldValue = tmp.Rotate, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });   
            }
            
            if (tmp.HelligkeitOffset != HelligkeitOffset)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "HelligkeitOffset", NewValue = HelligkeitOffset, OldValue = tmp.HelligkeitOffset, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });   
            }
            
            if (tmp.HelligkeitOffsetLight != HelligkeitOffsetLight)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "HelligkeitOffsetLight", NewValue = HelligkeitOffsetLight, OldValue = tmp.HelligkeitOffsetLight, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });   
            }
            
            if (tmp.HelligkeitOffsetDark != HelligkeitOffsetDark)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "HelligkeitOffsetDark", NewValue = HelligkeitOffsetDark, OldValue = tmp.HelligkeitOffsetDark, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });   
            }
            
            if (tmp.DokumentenEinzug != DokumentenEinzug)
            {   
                result.Add(new ChangedPropertyPoco { Class = "EinstellungenScannerPoco", Property = "DokumentenEinzug", NewValue = DokumentenEinzug, OldValue = tmp.DokumentenEinzug, Key = $"{Rotate}{HelligkeitOffset}{HelligkeitOffsetLight}{HelligkeitOffsetDark}{DokumentenEinzug}" });   
            }

            return result;
        }

        /// <summary>
        /// Compares all seven properties and stops at the first mismatch. A null argument, or one
        /// that is not an EinstellungenScannerPoco, gives false.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var tmp = obj as EinstellungenScannerPoco;
            if (tmp == null)
            {
                return false;
            }
            
            if (tmp.DefaultScanner != DefaultScanner)
            {
                return false;
            }
            
            if (tmp.DefaultScannerName != DefaultScannerName)
            {
                return false;
            }
            
            if (tmp.Rotate != Rotate)
            {
                return false;
            }
            
            if (tmp.HelligkeitOffset != HelligkeitOffset)
            {
                return false;
            }
            
            if (tmp.HelligkeitOffsetLight != HelligkeitOffsetLight)
            {
                return false;
            }
            
            if (tmp.HelligkeitOffsetDark != HelligkeitOffsetDark)
            {
                return false;
            }
            
            if (tmp.DokumentenEinzug != DokumentenEinzug)
            {
                return false;
            }
            
            return true;
        }

        #endregion Compare

        #region Copy
        
        /// <summary>
        /// Factory hook that lets the base copy logic create an empty instance of this exact type
        /// before copying into it.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new EinstellungenScannerPoco();
        }

        /// <summary>
        /// Copies the base state first, then the seven properties. A destination of another type
        /// raises ArgumentException before anything is written.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var poco = destination as EinstellungenScannerPoco;
            if (poco == null)
            {
                throw new ArgumentException($"Argument is not of required type EinstellungenScannerPoco but of type {destination.GetType()}.", nameof(destination));
            }
            
            base.CopyIntoInternal(poco);
            
            poco.DefaultScanner = DefaultScanner;
            poco.DefaultScannerName = DefaultScannerName;
            poco.Rotate = Rotate;
            poco.HelligkeitOffset = HelligkeitOffset;
            poco.HelligkeitOffsetLight = HelligkeitOffsetLight;
            poco.HelligkeitOffsetDark = HelligkeitOffsetDark;
            poco.DokumentenEinzug = DokumentenEinzug;
        }

        /// <summary>
        /// Uses the same assignments as the shallow copy. The properties are strings and ints, and
        /// strings are immutable, so sharing them creates no aliasing and no further cloning is
        /// needed.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var poco = destination as EinstellungenScannerPoco;
            if (poco == null)
            {
                throw new ArgumentException($"Argument is not of required type EinstellungenScannerPoco but of type {destination.GetType()}.", nameof(destination));
            }
            
            base.CopyDeepIntoInternal(poco);
            
            poco.DefaultScanner = DefaultScanner;
            poco.DefaultScannerName = DefaultScannerName;
            poco.Rotate = Rotate;
            poco.HelligkeitOffset = HelligkeitOffset;
            poco.HelligkeitOffsetLight = HelligkeitOffsetLight;
            poco.HelligkeitOffsetDark = HelligkeitOffsetDark;
            poco.DokumentenEinzug = DokumentenEinzug;
        }

        #endregion Copy
    }
}
