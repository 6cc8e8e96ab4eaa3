/*
 * Holds a serializable data-contract entity that links a RechnungPoco to Tageslieferschein and
 * Gutschrift references, each with a matching position reference, plus a decimal Wert. Key
 * identity uses Id alone: EqualsKey, CompareKey, GetHashCode and the nested KeyEqualityComparer
 * ignore every other property. EqualsFull and GetChangedProperties apply the same per-property
 * tests, and nested objects are compared through their own EqualsFull. The shallow copy shares the
 * referenced objects, while the deep copy clones each non-null reference through
 * CopyableTrait.CopyDeep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Repräsentiert die Entität <see cref="RechnungMatchPoco"/> in der Datenbank.
    /// </summary>
    [DataContract]
    public class RechnungMatchPoco : BasePoco
    {
        /// <summary>
        /// Shared comparer instance for hash-based collections or Distinct calls, so that two
        /// instances with the same Id count as one element.
        /// </summary>
        public static RechnungMatchPoco.KeyEqualityComparer KeyEqComparer = new RechnungMatchPoco.KeyEqualityComparer();
        
        /// <summary>
        /// The key-based members below rely on this property alone, so changing Id while an
        /// instance sits in a hashed collection leaves it under its old hash.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }
        
        [DataMember]
        public virtual RechnungPoco Rechnung { get; set; }
        
        [DataMember]
        public virtual TageslieferscheinPoco RechnungPositionTl { get; set; }
        
        [DataMember]
        public virtual TageslieferscheinPoco Tageslieferschein { get; set; }
        
        [DataMember]
        public virtual GutschriftPoco RechnungPositionGu { get; set; }
        
        [DataMember]
        public virtual GutschriftPoco Gutschrift { get; set; }
        
        [DataMember]
        public virtual decimal Wert { get; set; }
        
        /// <summary>
        /// Matches on Id only, and only if both objects have exactly the same runtime type, so a
        /// subclass instance with an equal Id is not key-equal.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            // The runtime type check above guarantees that this cast succeeds, so c is never null
            // here.
            RechnungMatchPoco c = obj as RechnungMatchPoco;
            return c.Id == Id;
        }
        
        /// <summary>
        /// Orders by Id, returning a negative number, zero or a positive number; for example, Ids 3
        /// and 7 give a negative result. Both arguments must be non-null because Id is read
        /// directly.
        /// </summary>
        public static int CompareKey(RechnungMatchPoco x, RechnungMatchPoco y)
        {
            int r = 0;
            r = Nullable.Compare<int>(x.Id, y.Id);
            return r;
        }
        
        /// <summary>
        /// Uses the same hash input as EqualsKey and KeyEqualityComparer, so key-equal instances
        /// land in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Lists one ChangedPropertyPoco for each property that differs between oldObj and this
        /// instance. A null oldObj is allowed, but an object of another type throws.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            RechnungMatchPoco p = oldObj as RechnungMatchPoco;
            if (p == null && oldObj != null)
            {
                throw new ArgumentException($"Das Argument muss vom Typ RechnungMatchPoco sein.", nameof(oldObj));
            }
            List<ChangedPropertyPoco> results = new List<ChangedPropertyPoco>();
            // With no old object, values are compared against defaults: Id 0, null references and
            // Wert 0. A new instance with Id 5, Wert 20 and a Rechnung set yields entries for Id,
            // Rechnung and Wert.
            if (p == null)
            {
                p = new RechnungMatchPoco();
            }

            
            {
                // Key always records the current Id, even in the entry that reports an Id change.
                if (p.Id != Id)
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "Id",
                        NewValue = Id,
                        OldValue = p.Id,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                // If the old reference is non-null, its EqualsFull against the current value
                // decides. If it is null, the ?? fallback is reference equality, which is true
                // only when the current value is also null.
                if (!(p.Rechnung?.EqualsFull(Rechnung) ?? (p.Rechnung == Rechnung)))
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "Rechnung",
                        NewValue = Rechnung,
                        OldValue = p.Rechnung,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                if (!(p.RechnungPositionTl?.EqualsFull(RechnungPositionTl) ?? (p.RechnungPositionTl == RechnungPositionTl)))
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "RechnungPositionTl",
                        NewValue = RechnungPositionTl,
                        OldValue = p.RechnungPositionTl,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                if (!(p.Tageslieferschein?.EqualsFull(Tageslieferschein) ?? (p.Tageslieferschein == Tageslieferschein)))
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "Tageslieferschein",
                        NewValue = Tageslieferschein,
                        OldValue = p.Tageslieferschein,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                if (!(p.RechnungPositionGu?.EqualsFull(RechnungPositionGu) ?? (p.RechnungPositionGu == RechnungPositionGu)))
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "RechnungPositionGu",
                        NewValue = RechnungPositionGu,
                        OldValue = p.RechnungPositionGu,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                if (!(p.Gutschrift?.EqualsFull(Gutschrift) ?? (p.Gutschrift == Gutschrift)))
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "Gutschrift",
                        NewValue = Gutschrift,
                        OldValue = p.Gutschrift,
                        Key = Id.ToString()
                    });
                }
            }
            
            {
                // Decimal equality ignores scale, so a Wert of 20.0 and 20.00 does not count as a
                // change.
                if (p.Wert != Wert)
                {
                    results.Add(new ChangedPropertyPoco()
                    {
                        Class = "RechnungMatchPoco",
                        Property = "Wert",
                        NewValue = Wert,
                        OldValue = p.Wert,
                        Key = Id.ToString()
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Compares every property in the same way as GetChangedProperties and stops at the first
        /// difference. Unlike EqualsKey, it uses a cast rather than an exact runtime type check, so
        /// a subclass instance can compare equal.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            RechnungMatchPoco p = obj as RechnungMatchPoco;
            if (p == null)
            {
                return false;
            }

            // Id is compared first because it is a cheap value comparison that can skip the nested
            // EqualsFull calls.
            if (p.Id != Id)
            {
                return false;
            }
            
            if (!(p.Rechnung?.EqualsFull(Rechnung) ?? (p.Rechnung == Rechnung)))
            {
                return false;
            }
            
            if (!(p.RechnungPositionTl?.EqualsFull(RechnungPositionTl) ?? (p.RechnungPositionTl == RechnungPositionTl)))
            {
                return false;
            }
            
            if (!(p.Tageslieferschein?.EqualsFull(Tageslieferschein) ?? (p.Tageslieferschein == Tageslieferschein)))
            {
                return false;
            }
            
            if (!(p.RechnungPositionGu?.EqualsFull(RechnungPositionGu) ?? (p.RechnungPositionGu == RechnungPositionGu)))
            {
                return false;
            }
            
            if (!(p.Gutschrift?.EqualsFull(Gutschrift) ?? (p.Gutschrift == Gutschrift)))
            {
                return false;
            }
            
            if (p.Wert != Wert)
            {
                return false;
            }
            
            return true;
        }
        
        /// <inheritdoc />
        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            // Returns a blank instance of this exact type with all properties at their defaults.
            return new RechnungMatchPoco();
        }
        
        /// <inheritdoc />
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            RechnungMatchPoco d = destination as RechnungMatchPoco;
            if (d == null)
            {
                throw new ArgumentException($"Argument is not of required type RechnungMatchPoco but of type {destination.GetType()}.", nameof(destination));
            }

            // Base state is copied first, then each property of this class.
            base.CopyIntoInternal(d);
            d.Id = Id;
            // Referenced objects are assigned directly, so source and destination share them
            // afterwards, and changes made through one are visible through the other.
            d.Rechnung = Rechnung;
            d.RechnungPositionTl = RechnungPositionTl;
            d.Tageslieferschein = Tageslieferschein;
            d.RechnungPositionGu = RechnungPositionGu;
            d.Gutschrift = Gutschrift;
            d.Wert = Wert;
        }

        /// <inheritdoc />
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            RechnungMatchPoco d = destination as RechnungMatchPoco;
            if (d == null)
            {
                throw new ArgumentException($"Argument is not of required type RechnungMatchPoco but of type {destination.GetType()}.", nameof(destination));
            }

            base.CopyDeepIntoInternal(d);
            d.Id = Id;
            // Each non-null reference is replaced by its own deep copy, and null stays null; Id
            // and Wert are value types and are copied as they are.
            d.Rechnung = Rechnung != null ? QUAVABEX.DataModel.CopyableTrait.CopyDeep(Rechnung) : null;
            d.RechnungPositionTl = RechnungPositionTl != null ? QUAVABEX.DataModel.CopyableTrait.CopyDeep(RechnungPositionTl) : null;
            d.Tageslieferschein = Tageslieferschein != null ? QUAVABEX.DataModel.CopyableTrait.CopyDeep(Tageslieferschein) : null;
            d.RechnungPositionGu = RechnungPositionGu != null ? QUAVABEX.DataModel.CopyableTrait.CopyDeep(RechnungPositionGu) : null;
            d.Gutschrift = Gutschrift != null ? QUAVABEX.DataModel.CopyableTrait.CopyDeep(Gutschrift) : null;
            d.Wert = Wert;
        }
        
        public override string ToString()
        {
            // Shows the Gutschrift details when Gutschrift is set and the Tageslieferschein
            // details otherwise. For example, Id 3, Rechnung 10, position 4, Tageslieferschein 8
            // and Wert 20 give "Id: 3, RG 10 Pos-TL 4 mit Tageslieferschein 8 Wert 20". Null Ids
            // print as empty text.
            return $"Id: {Id}, RG {Rechnung?.Id} " + (Gutschrift != null ? $"Pos-GU {RechnungPositionGu?.Id ?? 45} mit Gutschrift {Gutschrift?.Id} Wert {Wert}" : $"Pos-TL {RechnungPositionTl?.Id} mit Tageslieferschein {Tageslieferschein?.Id} Wert {Wert}");
        }

        /// <summary>
        /// Adds null handling around EqualsKey: two nulls compare equal, and exactly one null
        /// compares unequal.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<RechnungMatchPoco>
        {
            public bool Equals(RechnungMatchPoco obj1, RechnungMatchPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if (obj1 == null || obj2 == null)
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RechnungMatchPoco obj)
            {
                // Uses the Id-based hash of the instance, which matches the Id-only equality in
                // Equals above.
                return obj.GetHashCode();
            }
        }
    }
}
