/*
 * Holds one export record as a serializable object: counts, a list of FibuExportBelegPoco entries,
 * amounts, two UserPoco references with matching timestamps, and a remark. The class overrides
 * BasePoco hooks for three purposes. Key identity (EqualsKey, GetHashCode, KeyEqualityComparer,
 * CompareKey) looks only at Id. Full value equality (EqualsFull) compares every property, and
 * GetChangedProperties builds a property-by-property diff against an older instance. Instance
 * creation plus shallow and deep copying (CreateInstanceInternal, CopyIntoInternal,
 * CopyDeepIntoInternal) each write the base part first and then every property of this class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// DataContract with a DataMember on each property means exactly these fourteen properties take
    /// part in data-contract serialization, and [Key] marks Id as the key.
    /// </summary>
    [DataContract]
    public class FibuExportPoco : BasePoco
    {
        [DataMember]
        [Key]
        public virtual int Id
        {
            get;
            set;
        }

        [DataMember]
        public virtual int Nummer
        {
            get;
            set;
        }

        [DataMember]
        public virtual FibuExportStatusEnum Status
        {
            get;
            set;
        }

        [DataMember]
        public virtual int BelegMenge
        {
            get;
            set;
        }

        /// <summary>
        /// May be null. GetChangedProperties counts null as zero entries, but EqualsFull compares
        /// the nullable counts, so there a null list and an empty list differ.
        /// </summary>
        [DataMember]
        public virtual List<FibuExportBelegPoco> Belege
        {
            get;
            set;
        }

        [DataMember]
        public virtual decimal Netto
        {
            get;
            set;
        }

        /// <summary>
        /// USt and Brutto are nullable while Netto is not. The lifted != operator treats null and
        /// null as equal, but null and 0 as different.
        /// </summary>
        [DataMember]
        public virtual decimal? USt
        {
            get;
            set;
        }

        [DataMember]
        public virtual decimal? Brutto
        {
            get;
            set;
        }

        [DataMember]
        public virtual UserPoco ExportiertDurch
        {
            get;
            set;
        }

        [DataMember]
        public virtual DateTime? ExportiertAm
        {
            get;
            set;
        }

        [DataMember]
        public virtual UserPoco AufgehobenDurch
        {
            get;
            set;
        }

        [DataMember]
        public virtual DateTime? AufgehobenAm
        {
            get;
            set;
        }

        [DataMember]
        public virtual int EigeneDokumente
        {
            get;
            set;
        }

        [DataMember]
        public virtual string Bemerkung
        {
            get;
            set;
        }

        /// <summary>
        /// Key identity requires the exact same runtime type and the same Id, so a derived-type
        /// instance with an equal Id is not key-equal. No other property is consulted.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            return (obj as FibuExportPoco).Id == Id;
        }

        /// <summary>
        /// Both Ids are plain ints that convert to int?, so this is an ordinary integer ordering.
        /// For example, x.Id 3 and y.Id 7 give a negative result. Null arguments throw when Id is
        /// read.
        /// </summary>
        public static int CompareKey(FibuExportPoco x, FibuExportPoco y)
        {
            var cmp = 0;

            cmp = Nullable.Compare<int>(x.Id, y.Id);

            return cmp;
        }

        /// <summary>
        /// Lets hash-based collections and LINQ set operations treat instances with the same Id as
        /// one item. Equals routes through EqualsKey, and hashing uses the overridden GetHashCode.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<FibuExportPoco>
        {
            public bool Equals(FibuExportPoco obj1, FibuExportPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2)) return true;
                if (obj1 == null || obj2 == null) return false;

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(FibuExportPoco obj)
            {
                return obj.GetHashCode();
            }
        }
        
        /// <summary>
        /// A shared comparer instance, so callers need not allocate one per dictionary or Distinct
        /// call.
        /// </summary>
        public static FibuExportPoco.KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
        /// <summary>
        /// Hashes only Id, which keeps it consistent with EqualsKey. Changing Id while an instance
        /// sits in a hash set or dictionary makes it unfindable there.
        /// </summary>
        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Compares this instance, the new state, against oldObj and returns one entry per
        /// differing property. Every entry is tagged with this instance's Id as Key. An oldObj of
        /// the wrong type throws ArgumentException, while a null oldObj is handled below.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldCasted = oldObj as FibuExportPoco;

            if (oldCasted == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ FibuExportPoco sein.", "oldObj");
            }

            var retVal = new List<ChangedPropertyPoco>();

            // A null old object is replaced by a default instance, so every property that differs
            // from its default is reported. For example, Id 5 and Nummer 12 yield entries 0→5 and
            // 0→12.
            if (oldCasted == null)
            {
                oldCasted = new FibuExportPoco();
            }

            if(oldCasted.Id  != this.Id) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Id", NewValue = this.Id, OldValue = oldCasted.Id, Key = Id.ToString() }); 
            }
            if(oldCasted.Nummer  != this.Nummer) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Nummer", NewValue = this.Nummer, OldValue = oldCasted.Nummer, Key = Id.ToString() }); 
            }
            if(oldCasted.Status  != this.Status) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Status", NewValue = this.Status, OldValue = oldCasted.Status, Key = Id.ToString() }); 
            }
            if(oldCasted.BelegMenge  != this.BelegMenge) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "BelegMenge", NewValue = this.BelegMenge, OldValue = oldCasted.BelegMenge, Key = Id.ToString() }); 
            }

            // Lists are first compared by count, with null counted as 0. If the counts match and
            // the old list exists, entries are compared pairwise by index with EqualsFull. Any
            // difference produces a single entry holding both whole lists, not one per element. An
            // old empty list against a new null list reports nothing.
            if ((oldCasted.Belege?.Count ?? 0) != (this.Belege?.Count ?? 0))
            {
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Belege", NewValue = this.Belege, OldValue = oldCasted.Belege, Key = Id.ToString() });
            }
            else if (oldCasted.Belege != null
                     && oldCasted.Belege.Where((w1, index) => {
                            return !w1.EqualsFull(this.Belege[index]);
                        }).Any())
            {
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Belege", NewValue = this.Belege, OldValue = oldCasted.Belege, Key = Id.ToString() });
            }
            if(oldCasted.Netto  != this.Netto) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Netto", NewValue = this.Netto, OldValue = oldCasted.Netto, Key = Id.ToString() }); 
            }
            if(oldCasted.USt  != this.USt) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "USt", NewValue = this.USt, OldValue = oldCasted.USt, Key = Id.ToString() }); 
            }
            if(oldCasted.Brutto  != this.Brutto) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Brutto", NewValue = this.Brutto, OldValue = oldCasted.Brutto, Key = Id.ToString() }); 
            }
            // When the old user is set, EqualsFull decides. When it is null, the negated
            // null-conditional result is null, and ?? falls back to reference inequality. Null to
            // null is therefore no change, and null to an object is a change.
            if(!oldCasted.ExportiertDurch?.EqualsFull(this.ExportiertDurch) ?? (oldCasted.ExportiertDurch != this.ExportiertDurch)) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "ExportiertDurch", NewValue = this.ExportiertDurch, OldValue = oldCasted.ExportiertDurch, Key = Id.ToString() }); 
            }
            if(oldCasted.ExportiertAm != this.ExportiertAm) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "ExportiertAm", NewValue = this.ExportiertAm, OldValue = oldCasted.ExportiertAm, Key = Id.ToString() }); 
            }
            // Same null-aware comparison as for ExportiertDurch.
            if(!oldCasted.AufgehobenDurch?.EqualsFull(this.AufgehobenDurch) ?? (oldCasted.AufgehobenDurch != this.AufgehobenDurch)) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "AufgehobenDurch", NewValue = this.AufgehobenDurch, OldValue = oldCasted.AufgehobenDurch, Key = Id.ToString() }); 
            }
            if(oldCasted.AufgehobenAm != this.AufgehobenAm) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "AufgehobenAm", NewValue = this.AufgehobenAm, OldValue = oldCasted.AufgehobenAm, Key = Id.ToString() }); 
            }
            if(oldCasted.EigeneDokumente  != this.EigeneDokumente) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "EigeneDokumente", NewValue = this.EigeneDokumente, OldValue = oldCasted.EigeneDokumente, Key = Id.ToString() }); 
            }
            if(oldCasted.Bemerkung  != this.Bemerkung) 
            { 
                retVal.Add(new ChangedPropertyPoco { Class = "FibuExportPoco", Property = "Bemerkung", NewValue = this.Bemerkung, OldValue = oldCasted.Bemerkung, Key = Id.ToString() }); 
            }
            return retVal;
        }

        /// <summary>
        /// Returns false for null or for an object that is not a FibuExportPoco. Otherwise it
        /// checks every property in declaration order and stops at the first mismatch.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var casted = obj as FibuExportPoco;

            if (casted == null) return false;

            if (casted.Id  != this.Id) return false;
            if (casted.Nummer  != this.Nummer) return false;
            if (casted.Status  != this.Status) return false;
            if (casted.BelegMenge  != this.BelegMenge) return false;
            // The counts are int?, so a null list on one side and a list of any size on the other
            // already fail here. The index-based lookup below therefore only runs when both lists
            // exist and have equal length.
            if (casted.Belege?.Count  != this.Belege?.Count) return false;
            if(casted.Belege != null && casted.Belege.Where((w1, index) => {
                                            return !w1.EqualsFull(this.Belege[index]);
                                        }).Any()) {
                return false;
            }

            if (casted.Netto  != this.Netto) return false;
            if (casted.USt  != this.USt) return false;
            if (casted.Brutto  != this.Brutto) return false;
            // A null user on both sides counts as equal. Otherwise the user on the argument's side
            // must be non-null and fully equal.
            if (!casted.ExportiertDurch?.EqualsFull(this.ExportiertDurch) ?? casted.ExportiertDurch != this.ExportiertDurch) return false;
            if (casted.ExportiertAm != this.ExportiertAm) return false;
            if (!casted.AufgehobenDurch?.EqualsFull(this.AufgehobenDurch) ?? casted.AufgehobenDurch != this.AufgehobenDurch) return false;
            if (casted.AufgehobenAm != this.AufgehobenAm) return false;
            if (casted.EigeneDokumente  != this.EigeneDokumente) return false;
            if (casted.Bemerkung  != this.Bemerkung) return false;
            return true;
        }

        #region SelfFactory

        /// <summary>
        /// Supplies an empty instance of the concrete type for the base copy machinery to fill.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal() {
            return new FibuExportPoco();
        }

        /// <summary>
        /// Copies shallowly after the base part has been copied. Users and list entries are shared
        /// with the source, not duplicated. A destination of another type throws ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destinationCasted = destination as FibuExportPoco;

            if (destinationCasted == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type FibuExportPoco but of type {0}.", destination.GetType()), nameof(destination));
            }
            
            base.CopyIntoInternal(destinationCasted);
            destinationCasted.Id = this.Id;
            destinationCasted.Nummer = this.Nummer;
            destinationCasted.Status = this.Status;
            destinationCasted.BelegMenge = this.BelegMenge;
            // Creates a new list, so adding or removing entries on the copy leaves the source list
            // untouched, but the entry objects themselves are shared.
            destinationCasted.Belege = this.Belege?.ToList();
            destinationCasted.Netto = this.Netto;
            destinationCasted.USt = this.USt;
            destinationCasted.Brutto = this.Brutto;
            destinationCasted.ExportiertDurch = this.ExportiertDurch;
            destinationCasted.ExportiertAm = this.ExportiertAm;
            destinationCasted.AufgehobenDurch = this.AufgehobenDurch;
            destinationCasted.AufgehobenAm = this.AufgehobenAm;
            destinationCasted.EigeneDokumente = this.EigeneDokumente;
            destinationCasted.Bemerkung = this.Bemerkung;
        }

        /// <summary>
        /// Like CopyIntoInternal, except that each list entry and both users are deep-copied, so
        /// editing them on the copy does not affect the source. Strings stay shared because they
        /// are immutable.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationCasted = destination as FibuExportPoco;

            if (destinationCasted == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type FibuExportPoco but of type {0}.", destination.GetType()), nameof(destination));
            }
            
            base.CopyDeepIntoInternal(destinationCasted);
            destinationCasted.Id = this.Id;
            destinationCasted.Nummer = this.Nummer;
            destinationCasted.Status = this.Status;
            destinationCasted.BelegMenge = this.BelegMenge;
            // Null stays null. Otherwise each entry's CopyDeep result goes into a new list in the
            // same order, which preserves the index-based comparison in EqualsFull.
            destinationCasted.Belege = this.Belege?.Select(n => n.CopyDeep()).ToList();
            destinationCasted.Netto = this.Netto;
            destinationCasted.USt = this.USt;
            destinationCasted.Brutto = this.Brutto;
            destinationCasted.ExportiertDurch = this.ExportiertDurch?.CopyDeep();
            destinationCasted.ExportiertAm = this.ExportiertAm;
            destinationCasted.AufgehobenDurch = this.AufgehobenDurch?.CopyDeep();
            destinationCasted.AufgehobenAm = this.AufgehobenAm;
            destinationCasted.EigeneDokumente = this.EigeneDokumente;
            destinationCasted.Bemerkung = this.Bemerkung;
        }
        #endregion
    }
}
