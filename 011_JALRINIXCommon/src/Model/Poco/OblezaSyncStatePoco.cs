/*
 * Holds one record that pairs an Id with a sync type value and a timestamp, marked for
 * data-contract serialization with Id as its key. Key equality, hashing, ordering and the nested
 * comparer use Id only, while EqualsFull and GetChangedProperties compare all three fields.
 * GetChangedProperties lists each differing field as a ChangedPropertyPoco keyed by this Id. The
 * copy methods run the base copy before setting the three fields on a destination of this type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
    [DataContract]
    public class OblezaSyncStatePoco : BasePoco {
        /// <summary>
        /// Treats records with equal Id as the same item in hashed collections and set operations.
        /// Its hash agrees with this because GetHashCode uses Id only.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<OblezaSyncStatePoco> {
            public bool Equals(OblezaSyncStatePoco obj1, OblezaSyncStatePoco obj2) {
                if (Object.ReferenceEquals(obj1, obj2)) {
                    return true;
                }

                if (obj1 == null || obj2 == null) {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(OblezaSyncStatePoco obj) {
                return obj.GetHashCode();
            }
        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual OblezaSyncTypeEnum Typ { get; set; }

        [DataMember]
        public virtual DateTime Datum { get; set; }

        public override bool EqualsKey(object obj) {
            if (this == obj) {
                return true;
            }

            // Requires the exact runtime type, so a subclass instance with the same Id is not
            // key-equal.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            return ((OblezaSyncStatePoco)obj).Id == Id;
        }
        /// <summary>
        /// Sorts ascending by Id. The ints convert to never-null int? values, so Ids 10 and 2 give
        /// a positive result.
        /// </summary>
        public static int CompareKey(OblezaSyncStatePoco x, OblezaSyncStatePoco y) {
            int diff = 0;
            diff = Nullable.Compare<int>(x.Id, y.Id);
            return diff;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion) {
            OblezaSyncStatePoco oldObjConv = oldObj as OblezaSyncStatePoco;

            // A non-null argument of another type is rejected here rather than diffed against a
            // blank record.
            if (oldObjConv == null && oldObj != null) {
                throw new ArgumentException("Das Argument muss vom Typ OblezaSyncStatePoco sein.", "oldObj");
            }

            List<ChangedPropertyPoco> l = new List<ChangedPropertyPoco>();

            // A missing old record becomes a default instance with Id 0, Typ at its zero value and
            // Datum at DateTime.MinValue. A new record therefore reports Typ only when its value
            // is not zero, and Datum unless it equals MinValue.
            if (oldObjConv == null) {
                oldObjConv = new OblezaSyncStatePoco();
            }

            if (oldObjConv.Id != Id) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaSyncStatePoco",
                    Property = "Id",
                    NewValue = Id,
                    OldValue = oldObjConv.Id,
                    Key = Id.ToString()
                });
            }

            if (oldObjConv.Typ != Typ) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaSyncStatePoco",
                    Property = "Typ",
                    NewValue = Typ,
                    OldValue = oldObjConv.Typ,
                    Key = Id.ToString()
                });
            }

            // DateTime != compares ticks only and ignores Kind, so the same clock reading marked
            // Utc and marked Local counts as unchanged.
            if (oldObjConv.Datum != Datum) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaSyncStatePoco",
                    Property = "Datum",
                    NewValue = Datum,
                    OldValue = oldObjConv.Datum,
                    Key = Id.ToString()
                });
            }



            return l;
        }

        public override bool EqualsFull(object obj) {
            // The as cast lets a subclass instance pass, unlike EqualsKey.
            OblezaSyncStatePoco obj2 = (obj as OblezaSyncStatePoco);

            if (obj2 == null) {
                return false;
            }

            if (obj2.Id != Id) {
                return false;
            }

            if (obj2.Typ != Typ) {
                return false;
            }

            if (obj2.Datum != Datum) {
                return false;
            }


            return true;
        }

        #region clone / copy

        public override ISelfFactory CreateInstanceInternal() {
            return new OblezaSyncStatePoco();
        }

        public override void CopyIntoInternal(ICopyable destination) {
            OblezaSyncStatePoco destinationConv = destination as OblezaSyncStatePoco;

            if (destinationConv == null) {
                throw new ArgumentException(string.Format("Argument is not of required type OblezaSyncStatePoco but of type {0}.", destination.GetType()), "destination");
            }

            base.CopyIntoInternal(destinationConv);

            destinationConv.Id = Id;
            destinationConv.Typ = Typ;
            destinationConv.Datum = Datum;
        }

        /// <summary>
        /// Identical to the shallow copy, since the fields are an int, an enum and a DateTime, all
        /// value types; only the base step can differ.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination) {
            OblezaSyncStatePoco destinationConv = destination as OblezaSyncStatePoco;

            if (destinationConv == null) {
                throw new ArgumentException(string.Format("Argument is not of required type OblezaSyncStatePoco but of type {0}.", destination.GetType()), "destination");
            }

            base.CopyDeepIntoInternal(destinationConv);

            destinationConv.Id = Id;
            destinationConv.Typ = Typ;
            destinationConv.Datum = Datum;
        }

        #endregion
    }
}
