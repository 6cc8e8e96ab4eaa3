/*
 * Represents one document record as a data-contract object: a numeric key, optional linked Beleg
 * and OblezaDokument objects, and scalar fields such as name, type, timestamp, page count,
 * rotation and several flags. Identity rests on DokumentNr alone: EqualsKey, GetHashCode,
 * CompareKey and the nested KeyEqualityComparer look only at that number, which suits set
 * operations and sorting on document lists. EqualsFull and GetChangedProperties instead walk every
 * property in one fixed order and compare the two linked objects by their own EqualsFull. Both
 * copy methods let the base class copy its part first and then assign every property; they differ
 * only in whether the linked objects are shared or duplicated.
 */
namespace JALRINIX.Common.Model.Poco
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using QUAVABEX.DataModel;

    /// <summary>
    /// Datenklasse für den Dokumentestapel.
    /// </summary>
    [DataContract]
    public class DokumentPoco : BasePoco
    {
        /// <summary>
        /// Gets or sets dokument nr.
        /// </summary>
        [Key]
        [DataMember]
        public virtual int DokumentNr { get; set; }

        /// <summary>
        /// Gets or sets beleg.
        /// </summary>
        [DataMember]
        public virtual BelegPoco Beleg { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [DataMember]
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets typ.
        /// </summary>
        [DataMember]
        public virtual string Typ { get; set; }

        /// <summary>
        /// Gets or sets zeitpunkt.
        /// </summary>
        [DataMember]
        public virtual DateTime Zeitpunkt { get; set; }

        /// <summary>
        /// Gets or sets seiten.
        /// </summary>
        [DataMember]
        public virtual int Seiten { get; set; }

        /// <summary>
        /// Gets or sets rotation.
        /// </summary>
        [DataMember]
        public virtual int Rotation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ist geloescht.
        /// </summary>
        [DataMember]
        public virtual bool IstGeloescht { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ist demo.
        /// </summary>
        [DataMember]
        public virtual bool IstDemo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether reorg flag.
        /// </summary>
        [DataMember]
        public virtual bool ReorgFlag { get; set; }

        /// <summary>
        /// Gets or sets dokument dbinfo nr.
        /// </summary>
        [DataMember]
        public virtual int? DokumentDBInfoNr { get; set; }

        /// <summary>
        /// Gets or sets dokumentdaten id.
        /// </summary>
        [DataMember]
        public virtual int? DokumentdatenId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ist eigen.
        /// </summary>
        [DataMember]
        public virtual bool IstEigen { get; set; }

        /// <summary>
        /// Gets or sets sort order.
        /// </summary>
        [DataMember]
        public virtual int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets obleza dokument.
        /// </summary>
        [DataMember]
        public virtual OblezaDokumentPoco OblezaDokument { get; set; }

        /// <summary>
        /// Gets or sets ePharm document type.
        /// </summary>
        [DataMember]
        public virtual EPharmGhDocumentTyp? EPharmGhDocumentType { get; set; }

        /// <summary>
        /// Gets or sets ePharm document ref.
        /// </summary>
        [DataMember]
        public virtual string EPharmGhDocumentRef { get; set; }

        /// <summary>
        /// Gets or sets ePharm supplier branch.
        /// </summary>
        [DataMember]
        public virtual string EPharmGhSupplierBranch { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether download fehlerhaft.
        /// </summary>
        [DataMember]
        public virtual bool DownloadFehlerhaft { get; set; }

        // Eine eigene Selection vergleicht Listen von Pococlassen nur nach ihrem Key (da Listenelemente von gleichem Typ sind)
        public static KeyEqualityComparer KeyEqComparer
            = new KeyEqualityComparer();

        /// <summary>
        /// Comparer for collections such as HashSet, or LINQ Distinct and Except, that treats two
        /// documents as equal when their DokumentNr values and runtime types match, whatever their
        /// other properties hold. The shared KeyEqComparer instance holds no state and can be
        /// reused.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<DokumentPoco>
        {
            public bool Equals(DokumentPoco obj1, DokumentPoco obj2)
            {
                // Reference check first: the same instance, or two null arguments, count as equal
                // without reading any property.
                if (obj1 == obj2)
                {
                    return true;
                }
                // Exactly one argument is null at this point, so the pair is unequal; this also
                // keeps EqualsKey from being called on null.
                if ((obj1 == null) || (obj2 == null))
                {
                    return false;
                }
                // Delegates to EqualsKey, which also requires both objects to have the same
                // runtime type.
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Uses the key-only hash from the overridden GetHashCode, so any two documents that
            /// Equals accepts hash alike, as hash-based collections require. A null argument is
            /// dereferenced and throws NullReferenceException.
            /// </summary>
            public int GetHashCode(DokumentPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Gets a value indicating whether equals key.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            // The same reference is trivially the same key.
            if (this == obj) return true;
            // default is null for object here; a null argument, or one of another runtime type
            // including a subclass, never matches, even if its number is equal.
            if (obj == default || GetType() != obj.GetType()) return false;
            // Only DokumentNr decides: two documents numbered 42 with different names are
            // key-equal.
            return ((DokumentPoco)obj).DokumentNr == DokumentNr;
        }

        /// <summary>
        /// Checks if keys match.
        /// </summary>
        public static int CompareKey(DokumentPoco x, DokumentPoco y)
        {
            int result = 0;
            // Both ints are lifted to int? and neither is null, so this is a plain numeric
            // comparison: DokumentNr 3 against 7 is negative, 7 against 3 is positive, and equal
            // numbers give zero. The signature fits Comparison<DokumentPoco> for List.Sort; a null
            // document throws on property access.
            result = Nullable.Compare<int>(x.DokumentNr, y.DokumentNr);
            return result;
        }

        /// <summary>
        /// Get hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash comes from the key alone, matching EqualsKey. Because DokumentNr is
            // settable, changing it while the object sits in a hash set or dictionary leaves it
            // under its old hash.
            return DokumentNr.GetHashCode();
        }

        /// <summary>
        /// Vergleicht jedes Attribut dieser Klasse, auch den möglichen Inhalt von Objektreferenzen wie ArtikelPoco.
        /// Mögliche Orders des Inhalts von Objektreferenzen werden dabei ignoriert!
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // Accepts null or a DokumentPoco; any other type throws ArgumentException, and null is
            // replaced below by a default instance.
            DokumentPoco oldDok = oldObj as DokumentPoco;
            if (oldDok == null && oldObj != null)
                throw new System.ArgumentException("Das Argument muss vom Typ DokumentPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> diffList = new List<ChangedPropertyPoco>();

            // With no old object, every property is compared against defaults (0, null, false,
            // DateTime.MinValue), so each property that holds a non-default value is reported as a
            // change.
            if (oldDok == null)
                oldDok = new DokumentPoco();

            // Each entry records class, property, both values, and Key as the new object's
            // DokumentNr text. For example, old Seiten 2 and new Seiten 3 on document 42 add one
            // entry for Seiten from 2 to 3 with Key "42". Entries follow the property order below.
            if (oldDok.DokumentNr != this.DokumentNr)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "DokumentNr", NewValue = this.DokumentNr, OldValue = oldDok.DokumentNr, Key = this.DokumentNr.ToString() });
            // If the old Beleg is null, the ?? falls back to reference equality: null against null
            // is unchanged, and null against an object is a change. Otherwise BelegPoco.EqualsFull
            // decides by content. The entry carries the object references themselves.
            if (!(oldDok.Beleg?.EqualsFull(this.Beleg) ?? oldDok.Beleg == this.Beleg))
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Beleg", NewValue = this.Beleg, OldValue = oldDok.Beleg, Key = this.DokumentNr.ToString() });
            if (oldDok.Name != this.Name)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Name", NewValue = this.Name, OldValue = oldDok.Name, Key = this.DokumentNr.ToString() });
            if (oldDok.Typ != this.Typ)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Typ", NewValue = this.Typ, OldValue = oldDok.Typ, Key = this.DokumentNr.ToString() });
            // DateTime inequality compares ticks only, so two timestamps that differ only in Kind
            // are not reported.
            if (oldDok.Zeitpunkt != this.Zeitpunkt)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Zeitpunkt", NewValue = this.Zeitpunkt, OldValue = oldDok.Zeitpunkt, Key = this.DokumentNr.ToString() });
            if (oldDok.Seiten != this.Seiten)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Seiten", NewValue = this.Seiten, OldValue = oldDok.Seiten, Key = this.DokumentNr.ToString() });
            if (oldDok.Rotation != this.Rotation)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "Rotation", NewValue = this.Rotation, OldValue = oldDok.Rotation, Key = this.DokumentNr.ToString() });
            if (oldDok.IstGeloescht != this.IstGeloescht)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "IstGeloescht", NewValue = this.IstGeloescht, OldValue = oldDok.IstGeloescht, Key = this.DokumentNr.ToString() });
            if (oldDok.IstDemo != this.IstDemo)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "IstDemo", NewValue = this.IstDemo, OldValue = oldDok.IstDemo, Key = this.DokumentNr.ToString() });
            if (oldDok.ReorgFlag != this.ReorgFlag)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "ReorgFlag", NewValue = this.ReorgFlag, OldValue = oldDok.ReorgFlag, Key = this.DokumentNr.ToString() });
            // Lifted int? comparison: null against null is equal, while null against 0 is a
            // change.
            if (oldDok.DokumentDBInfoNr != this.DokumentDBInfoNr)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "DokumentDBInfoNr", NewValue = this.DokumentDBInfoNr, OldValue = oldDok.DokumentDBInfoNr, Key = this.DokumentNr.ToString() });
            if (oldDok.DokumentdatenId != this.DokumentdatenId)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "DokumentdatenId", NewValue = this.DokumentdatenId, OldValue = oldDok.DokumentdatenId, Key = this.DokumentNr.ToString() });
            if (oldDok.IstEigen != this.IstEigen)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "IstEigen", NewValue = this.IstEigen, OldValue = oldDok.IstEigen, Key = this.DokumentNr.ToString() });
            if (oldDok.SortOrder != this.SortOrder)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "SortOrder", NewValue = this.SortOrder, OldValue = oldDok.SortOrder, Key = this.DokumentNr.ToString() });
            if (!(oldDok.OblezaDokument?.EqualsFull(this.OblezaDokument) ?? oldDok.OblezaDokument == this.OblezaDokument))
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "OblezaDokument", NewValue = this.OblezaDokument, OldValue = oldDok.OblezaDokument, Key = this.DokumentNr.ToString() });
            if (oldDok.EPharmGhDocumentType != this.EPharmGhDocumentType)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "EPharmGhDocumentType", NewValue = this.EPharmGhDocumentType, OldValue = oldDok.EPharmGhDocumentType, Key = this.DokumentNr.ToString() });
            // String != compares content ordinally, so equal text in different instances is no
            // change, while null and an empty string differ.
            if (oldDok.EPharmGhDocumentRef != this.EPharmGhDocumentRef)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "EPharmGhDocumentRef", NewValue = this.EPharmGhDocumentRef, OldValue = oldDok.EPharmGhDocumentRef, Key = this.DokumentNr.ToString() });
            if (oldDok.EPharmGhSupplierBranch != this.EPharmGhSupplierBranch)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "EPharmGhSupplierBranch", NewValue = this.EPharmGhSupplierBranch, OldValue = oldDok.EPharmGhSupplierBranch, Key = this.DokumentNr.ToString() });
            if (oldDok.DownloadFehlerhaft != this.DownloadFehlerhaft)
                diffList.Add(new ChangedPropertyPoco() { Class = "DokumentPoco", Property = "DownloadFehlerhaft", NewValue = this.DownloadFehlerhaft, OldValue = oldDok.DownloadFehlerhaft, Key = this.DokumentNr.ToString() });

            // An empty list means no property differs.
            return diffList;
        }

        /// <summary>
        /// Checks if all members match.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            // The as cast accepts DokumentPoco and its subclasses, unlike the exact type check in
            // EqualsKey; null or another type yields false.
            DokumentPoco other = obj as DokumentPoco;
            if (other == null) return false;

            // The key is checked first, then each property in the same order as
            // GetChangedProperties, returning at the first mismatch.
            if (other.DokumentNr != DokumentNr) return false;
            // Same null handling as in GetChangedProperties with the roles swapped: other's Beleg
            // calls EqualsFull on this one's, and two null references count as equal.
            if (!(other.Beleg?.EqualsFull(Beleg) ?? other.Beleg == Beleg)) return false;
            if (other.Name != Name) return false;
            if (other.Typ != Typ) return false;
            if (other.Zeitpunkt != Zeitpunkt) return false;
            if (other.Seiten != Seiten) return false;
            if (other.Rotation != Rotation) return false;
            if (other.IstGeloescht != IstGeloescht) return false;
            if (other.IstDemo != IstDemo) return false;
            if (other.ReorgFlag != ReorgFlag) return false;
            if (other.DokumentDBInfoNr != DokumentDBInfoNr) return false;
            if (other.DokumentdatenId != DokumentdatenId) return false;
            if (other.IstEigen != IstEigen) return false;
            if (other.SortOrder != SortOrder) return false;
            if (!(other.OblezaDokument?.EqualsFull(OblezaDokument) ?? other.OblezaDokument == OblezaDokument)) return false;
            if (other.EPharmGhDocumentType != EPharmGhDocumentType) return false;
            if (other.EPharmGhDocumentRef != EPharmGhDocumentRef) return false;
            if (other.EPharmGhSupplierBranch != EPharmGhSupplierBranch) return false;
            if (other.DownloadFehlerhaft != DownloadFehlerhaft) return false;

            // Reached only when every property of this class matched; members of the base class
            // are not compared here.
            return true;
        }

        /// <summary>
        /// Create instance internal.
        /// </summary>
        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            // Returns a fresh default instance of this concrete type through the ISelfFactory
            // interface.
            return new DokumentPoco();
        }

        /// <summary>
        /// Copy into internal.
        /// </summary>
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            // A destination of another type throws ArgumentException naming its type. A null
            // destination instead throws NullReferenceException when GetType is called for the
            // message.
            var typedDestination = destination as DokumentPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type DokumentPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            // The base class copies its own members first, so the assignments below set only this
            // class's properties.
            base.CopyIntoInternal(typedDestination);
            typedDestination.DokumentNr = this.DokumentNr;
            // Shallow copy: Beleg and OblezaDokument stay shared with the source, so changing them
            // through either copy affects both.
            typedDestination.Beleg = this.Beleg;
            // Strings are immutable, so sharing them between source and copy is harmless in both
            // copy methods.
            typedDestination.Name = this.Name;
            typedDestination.Typ = this.Typ;
            typedDestination.Zeitpunkt = this.Zeitpunkt;
            typedDestination.Seiten = this.Seiten;
            typedDestination.Rotation = this.Rotation;
            typedDestination.IstGeloescht = this.IstGeloescht;
            typedDestination.IstDemo = this.IstDemo;
            typedDestination.ReorgFlag = this.ReorgFlag;
            typedDestination.DokumentDBInfoNr = this.DokumentDBInfoNr;
            typedDestination.DokumentdatenId = this.DokumentdatenId;
            typedDestination.IstEigen = this.IstEigen;
            typedDestination.SortOrder = this.SortOrder;
            typedDestination.OblezaDokument = this.OblezaDokument;
            typedDestination.EPharmGhDocumentType = this.EPharmGhDocumentType;
            typedDestination.EPharmGhDocumentRef = this.EPharmGhDocumentRef;
            typedDestination.EPharmGhSupplierBranch = this.EPharmGhSupplierBranch;
            typedDestination.DownloadFehlerhaft = this.DownloadFehlerhaft;
        }

        /// <summary>
        /// Copy deep into internal.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            // Same type check and exceptions as in CopyIntoInternal.
            var typedDestination = destination as DokumentPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type DokumentPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            // Base members are copied with the base class's deep-copy logic before this class's
            // properties.
            base.CopyDeepIntoInternal(typedDestination);
            typedDestination.DokumentNr = this.DokumentNr;
            // A deep copy gives the destination its own Beleg and OblezaDokument, and null stays
            // null.
            typedDestination.Beleg = this.Beleg?.CopyDeep();
            // Scalars, nullable values and strings are assigned directly, exactly as in the
            // shallow copy; only the two linked objects are duplicated.
            typedDestination.Name = this.Name;
            typedDestination.Typ = this.Typ;
            typedDestination.Zeitpunkt = this.Zeitpunkt;
            typedDestination.Seiten = this.Seiten;
            typedDestination.Rotation = this.Rotation;
            typedDestination.IstGeloescht = this.IstGeloescht;
            typedDestination.IstDemo = this.IstDemo;
            typedDestination.ReorgFlag = this.ReorgFlag;
            typedDestination.DokumentDBInfoNr = this.DokumentDBInfoNr;
            typedDestination.DokumentdatenId = this.DokumentdatenId;
            typedDestination.IstEigen = this.IstEigen;
            typedDestination.SortOrder = this.SortOrder;
            typedDestination.OblezaDokument = this.OblezaDokument?.CopyDeep();
            typedDestination.EPharmGhDocumentType = this.EPharmGhDocumentType;
            typedDestination.EPharmGhDocumentRef = this.EPharmGhDocumentRef;
            typedDestination.EPharmGhSupplierBranch = this.EPharmGhSupplierBranch;
            typedDestination.DownloadFehlerhaft = this.DownloadFehlerhaft;
        }

    }
}
