/*
 * Describes one document database, keyed by DokumentDBInfoNr, with its creation time, year, GUID,
 * name and version. It serves both as ScanDAL.IDokumentDBInfo and as a BasePoco. Key identity uses
 * DokumentDBInfoNr alone in EqualsKey, GetHashCode, CompareKey and KeyEqComparer. EqualsFull and
 * GetChangedProperties compare all six properties. Every property is a value type or a string, so
 * the shallow and the deep copy assign the same values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class DokumentDBInfoPoco : BasePoco, ScanDAL.IDokumentDBInfo
    {
        /// <summary>
        /// This is the only key property; the key-based members below read nothing else.
        /// </summary>
        [DataMember, Key] public virtual int DokumentDBInfoNr { get; set; }
        [DataMember] public virtual DateTime Created { get; set; }
        [DataMember] public virtual int Jahr { get; set; }
        [DataMember] public virtual Guid DBGuid { get; set; }
        [DataMember] public virtual string Name { get; set; }
        [DataMember] public virtual int DBVersion { get; set; }

        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            // The runtime types must match exactly, and then DokumentDBInfoNr alone decides, so
            // Name or DBVersion may differ.
            return ((obj as DokumentDBInfoPoco)?.DokumentDBInfoNr == DokumentDBInfoNr);
        }

        /// <summary>
        /// Equal numbers give equal hashes through the override below, so a set or dictionary built
        /// with this comparer holds one entry per DokumentDBInfoNr.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<DokumentDBInfoPoco> 
        {
            public bool Equals(DokumentDBInfoPoco obj1, DokumentDBInfoPoco obj2)
            {
                if (object.ReferenceEquals(obj1, obj2))
                    return true;
                if ((obj1 == null) || (obj2 == null))
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(DokumentDBInfoPoco obj)
            {
                return obj.GetHashCode();
            }

        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Orders by number ascending: 2 against 2 gives 0, and 9 against 4 gives a positive value.
        /// Both arguments must be non-null.
        /// </summary>
        public static int CompareKey(DokumentDBInfoPoco x, DokumentDBInfoPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.DokumentDBInfoNr, y.DokumentDBInfoNr);
            return result;
        }

        public override int GetHashCode()
        {
            return DokumentDBInfoNr.GetHashCode();
        }

        /// <summary>
        /// A null oldObj is compared against a default instance (0, DateTime.MinValue and a null
        /// Name), so a filled record reports each property that is not at its default. Every entry
        /// carries this record's number as Key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldPoco = oldObj as DokumentDBInfoPoco;
            if (oldPoco == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ DokumentDBInfoPoco sein.", nameof(oldObj));
            var result = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new DokumentDBInfoPoco();
            if (oldPoco.DokumentDBInfoNr != this.DokumentDBInfoNr)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "DokumentDBInfoNr", NewValue = DokumentDBInfoNr, OldValue = oldPoco.DokumentDBInfoNr, Key = DokumentDBInfoNr.ToString() });
            }
            // DateTime != compares ticks only, so the same clock time with a different
            // DateTimeKind counts as unchanged.
            if (oldPoco.Created != this.Created)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "Created", NewValue = Created, OldValue = oldPoco.Created, Key = DokumentDBInfoNr.ToString() });
            }
            if (oldPoco.Jahr != this.Jahr)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "Jahr", NewValue = Jahr, OldValue = oldPoco.Jahr, Key = DokumentDBInfoNr.ToString() });
            }
            if (oldPoco.DBGuid != this.DBGuid)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "DBGuid", NewValue = DBGuid, OldValue = oldPoco.DBGuid, Key = DokumentDBInfoNr.ToString() });
            }
            if (oldPoco.Name != this.Name)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "Name", NewValue = Name, OldValue = oldPoco.Name, Key = DokumentDBInfoNr.ToString() });
            }
            if (oldPoco.DBVersion != this.DBVersion)
            {
                result.Add(new ChangedPropertyPoco() { Class = "DokumentDBInfoPoco", Property = "DBVersion", NewValue = DBVersion, OldValue = oldPoco.DBVersion, Key = DokumentDBInfoNr.ToString() });
            }
            return result;
        }

        /// <summary>
        /// Checks the key first, then each property in declaration order, and stops at the first
        /// difference. A null argument or one of another type gives false.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var newObj = obj as DokumentDBInfoPoco;
            if (newObj == null)
                return false;
            if (newObj.DokumentDBInfoNr != this.DokumentDBInfoNr)
                return false;
            if (newObj.Created != this.Created)
                return false;
            if (newObj.Jahr != this.Jahr)
                return false;
            if (newObj.DBGuid != this.DBGuid)
                return false;
            if (newObj.Name != this.Name)
                return false;
            if (newObj.DBVersion != this.DBVersion)
                return false;
            return true;
        }

        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new DokumentDBInfoPoco();
        }

        /// <summary>
        /// Copies the base part first, then the six properties. A destination of another type
        /// raises ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as DokumentDBInfoPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type DokumentDBInfoPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyIntoInternal(destPoco);
            destPoco.DokumentDBInfoNr= DokumentDBInfoNr;
            destPoco.Created= Created;
            destPoco.Jahr= Jahr;
            destPoco.DBGuid= DBGuid;
            destPoco.Name= Name;
            destPoco.DBVersion= DBVersion;
        }

        /// <summary>
        /// The assignments match CopyIntoInternal, because apart from the immutable Name string
        /// there is no reference-type member to copy deeper.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var destPoco = (destination as DokumentDBInfoPoco);
            if (destPoco == null)
                throw new ArgumentException(string.Format("Argument is not of required type DokumentDBInfoPoco but of type {0}.", destination.GetType()), nameof(destination));
            base.CopyDeepIntoInternal(destPoco);
            destPoco.DokumentDBInfoNr= DokumentDBInfoNr;
            destPoco.Created= Created;
            destPoco.Jahr= Jahr;
            destPoco.DBGuid= DBGuid;
            destPoco.Name= Name;
            destPoco.DBVersion= DBVersion;
        }

        public void Refresh()
        {
        }
    }
}
