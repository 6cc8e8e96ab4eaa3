/*
 * Holds one record that links an Id to four archive string values, marked for data-contract
 * serialization with Id as its key. Key equality, hashing, ordering and the nested comparer all
 * rest on Id alone, while EqualsFull and GetChangedProperties look at every field.
 * GetChangedProperties compares this instance with an older one field by field and returns one
 * ChangedPropertyPoco per differing field, keyed by this Id. CreateInstanceInternal supplies a
 * blank instance, and each copy method runs the base copy first and then sets the five fields on a
 * destination of this type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
    [DataContract]
    public class OblezaDokumentPoco : BasePoco {
        /// <summary>
        /// Lets hashed collections and LINQ set operations treat records with the same Id as one
        /// item, so a Distinct over records with Ids 4, 4 and 9 keeps two.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<OblezaDokumentPoco> {
            public bool Equals(OblezaDokumentPoco obj1, OblezaDokumentPoco obj2) {
                // The same reference, including two nulls, counts as equal before the null check
                // runs.
                if (Object.ReferenceEquals(obj1, obj2)) {
                    return true;
                }

                if (obj1 == null || obj2 == null) {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(OblezaDokumentPoco obj) {
                // Uses the type's Id-only hash, so it agrees with the Id-only Equals above.
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// The comparer holds no state, so this one shared instance can serve every caller.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual string ArchiveDocumentId { get; set; }

        [DataMember]
        public virtual string ArchiveDocumentTyp { get; set; }

        [DataMember]
        public virtual string ArchiveObjectTyp { get; set; }

        [DataMember]
        public virtual string ArchiveId { get; set; }

        public override bool EqualsKey(object obj) {
            if (this == obj) {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance with the same Id is not
            // key-equal.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            return ((OblezaDokumentPoco)obj).Id == Id;
        }
        /// <summary>
        /// Orders by Id ascending. The int values convert to int? values that are never null, so
        /// this is a plain integer comparison: Ids 3 and 7 give a negative result. The signature
        /// fits Comparison&lt;OblezaDokumentPoco&gt;, so it can be passed to List.Sort.
        /// </summary>
        public static int CompareKey(OblezaDokumentPoco x, OblezaDokumentPoco y) {
            int diff = 0;
            diff = Nullable.Compare<int>(x.Id, y.Id);
            return diff;
        }

        /// <summary>
        /// The hash depends only on Id, matching EqualsKey. Changing Id on an instance that is
        /// already in a hashed set or dictionary leaves it under its old bucket.
        /// </summary>
        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion) {
            OblezaDokumentPoco oldObjConv = oldObj as OblezaDokumentPoco;

            // Only a null or an OblezaDokumentPoco is accepted, so a record of another type fails
            // here and is not reported as all fields changed.
            if (oldObjConv == null && oldObj != null) {
                throw new ArgumentException("Das Argument muss vom Typ OblezaDokumentPoco sein.", "oldObj");
            }

            List<ChangedPropertyPoco> l = new List<ChangedPropertyPoco>();

            // With no old record, a default instance stands in, with Id 0 and all strings null. A
            // new record with Id 5 and only ArchiveId set therefore yields two entries: Id from 0
            // to 5, and ArchiveId from null to its value.
            if (oldObjConv == null) {
                oldObjConv = new OblezaDokumentPoco();
            }

            // Every entry's Key is the new Id as text, so for an Id change it holds the new value,
            // not the old one.
            if (oldObjConv.Id != Id) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaDokumentPoco",
                    Property = "Id",
                    NewValue = Id,
                    OldValue = oldObjConv.Id,
                    Key = Id.ToString()
                });
            }

            // String != compares contents rather than references, and two nulls count as equal.
            if (oldObjConv.ArchiveDocumentId != ArchiveDocumentId) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaDokumentPoco",
                    Property = "ArchiveDocumentId",
                    NewValue = ArchiveDocumentId,
                    OldValue = oldObjConv.ArchiveDocumentId,
                    Key = Id.ToString()
                });
            }

            if (oldObjConv.ArchiveDocumentTyp != ArchiveDocumentTyp) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaDokumentPoco",
                    Property = "ArchiveDocumentTyp",
                    NewValue = ArchiveDocumentTyp,
                    OldValue = oldObjConv.ArchiveDocumentTyp,
                    Key = Id.ToString()
                });
            }

            if (oldObjConv.ArchiveObjectTyp != ArchiveObjectTyp) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaDokumentPoco",
                    Property = "ArchiveObjectTyp",
                    NewValue = ArchiveObjectTyp,
                    OldValue = oldObjConv.ArchiveObjectTyp,
                    Key = Id.ToString()
                });
            }

            if (oldObjConv.ArchiveId != ArchiveId) {
                l.Add(new ChangedPropertyPoco() {
                    Class = "OblezaDokumentPoco",
                    Property = "ArchiveId",
                    NewValue = ArchiveId,
                    OldValue = oldObjConv.ArchiveId,
                    Key = Id.ToString()
                });
            }



            // The list is empty when nothing differs; otherwise its order follows the field checks
            // above.
            return l;
        }

        public override bool EqualsFull(object obj) {
            // The as cast also accepts subclass instances, unlike EqualsKey, which demands the
            // exact type.
            OblezaDokumentPoco obj2 = (obj as OblezaDokumentPoco);

            if (obj2 == null) {
                return false;
            }

            if (obj2.Id != Id) {
                return false;
            }

            if (obj2.ArchiveDocumentId != ArchiveDocumentId) {
                return false;
            }

            if (obj2.ArchiveDocumentTyp != ArchiveDocumentTyp) {
                return false;
            }

            if (obj2.ArchiveObjectTyp != ArchiveObjectTyp) {
                return false;
            }

            if (obj2.ArchiveId != ArchiveId) {
                return false;
            }


            return true;
        }

        #region clone / copy

        /// <summary>
        /// Returns a blank instance of this type, with Id 0 and null strings, for the copy methods
        /// to fill.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal() {
            return new OblezaDokumentPoco();
        }

        public override void CopyIntoInternal(ICopyable destination) {
            OblezaDokumentPoco destinationConv = destination as OblezaDokumentPoco;

            if (destinationConv == null) {
                throw new ArgumentException(string.Format("Argument is not of required type OblezaDokumentPoco but of type {0}.", destination.GetType()), "destination");
            }

            // Base fields are copied first, then the five fields of this type.
            base.CopyIntoInternal(destinationConv);

            destinationConv.Id = Id;
            destinationConv.ArchiveDocumentId = ArchiveDocumentId;
            destinationConv.ArchiveDocumentTyp = ArchiveDocumentTyp;
            destinationConv.ArchiveObjectTyp = ArchiveObjectTyp;
            destinationConv.ArchiveId = ArchiveId;
        }

        /// <summary>
        /// Makes the same assignments as the shallow copy. The fields are ints and immutable
        /// strings, so only the base step can differ between the two.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination) {
            OblezaDokumentPoco destinationConv = destination as OblezaDokumentPoco;

            if (destinationConv == null) {
                throw new ArgumentException(string.Format("Argument is not of required type OblezaDokumentPoco but of type {0}.", destination.GetType()), "destination");
            }

            base.CopyDeepIntoInternal(destinationConv);

            destinationConv.Id = Id;
            destinationConv.ArchiveDocumentId = ArchiveDocumentId;
            destinationConv.ArchiveDocumentTyp = ArchiveDocumentTyp;
            destinationConv.ArchiveObjectTyp = ArchiveObjectTyp;
            destinationConv.ArchiveId = ArchiveId;
        }

        #endregion
    }
}
