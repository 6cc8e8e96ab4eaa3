using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Großhandelslieferant, wie ihn das ERP liefert (LieferantDtoV1); keine eigene Tabelle.
    /// </summary>
    [DataContract]
    public class LieferantPoco : BasePoco
    {
        #region Eigenschaften

        /// <summary>
        /// Technischer Key.
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id { get; set; }

        /// <summary>
        /// Geschäftspartnernummer des Lieferanten im ERP.
        /// </summary>
        [DataMember]
        public virtual Int32? GpNr { get; set; }

        /// <summary>
        /// IDF-Nummer des Lieferanten.
        /// </summary>
        [DataMember]
        public virtual String IDF { get; set; }

        /// <summary>
        /// Großhandelskennung.
        /// </summary>
        [DataMember]
        public virtual String GHKennung { get; set; }

        /// <summary>
        /// Name des Lieferanten.
        /// </summary>
        [DataMember]
        public virtual String LieferantName { get; set; }
        #endregion

        #region Überschreibungen

        public override Boolean EqualsKey(Object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            var c = obj as LieferantPoco;
            return (c.Id == this.Id);
        }

        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            LieferantPoco oldPoco = oldObj as LieferantPoco;
            if ((oldPoco == null) && (oldObj != null))
                throw new ArgumentException("Das Argument muss vom Typ LieferantPoco sein.", "oldObj");
            List<ChangedPropertyPoco> changed = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new LieferantPoco();
            if (oldPoco.Id != this.Id)
                changed.Add(new ChangedPropertyPoco { Class = "LieferantPoco", Property = "Id", NewValue = this.Id, OldValue = oldPoco.Id, Key = Id.ToString() });
            if (oldPoco.GpNr != this.GpNr)
                changed.Add(new ChangedPropertyPoco { Class = "LieferantPoco", Property = "GpNr", NewValue = this.GpNr, OldValue = oldPoco.GpNr, Key = Id.ToString() });
            if (oldPoco.IDF != this.IDF)
                changed.Add(new ChangedPropertyPoco { Class = "LieferantPoco", Property = "IDF", NewValue = this.IDF, OldValue = oldPoco.IDF, Key = Id.ToString() });
            if (oldPoco.GHKennung != this.GHKennung)
                changed.Add(new ChangedPropertyPoco { Class = "LieferantPoco", Property = "GHKennung", NewValue = this.GHKennung, OldValue = oldPoco.GHKennung, Key = Id.ToString() });
            if (oldPoco.LieferantName != this.LieferantName)
                changed.Add(new ChangedPropertyPoco { Class = "LieferantPoco", Property = "LieferantName", NewValue = this.LieferantName, OldValue = oldPoco.LieferantName, Key = Id.ToString() });
            return changed;
        }

        public override Boolean EqualsFull(Object obj)
        {
            var rhs = obj as LieferantPoco;
            if (rhs == null)
                return false;
            if (rhs.Id != this.Id)
                return false;
            if (rhs.GpNr != this.GpNr)
                return false;
            if (rhs.IDF != this.IDF)
                return false;
            if (rhs.GHKennung != this.GHKennung)
                return false;
            if (rhs.LieferantName != this.LieferantName)
                return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new LieferantPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as LieferantPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type LieferantPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            dest.GpNr = this.GpNr;
            dest.IDF = this.IDF;
            dest.GHKennung = this.GHKennung;
            dest.LieferantName = this.LieferantName;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as LieferantPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type LieferantPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            dest.GpNr = this.GpNr;
            dest.IDF = this.IDF;
            dest.GHKennung = this.GHKennung;
            dest.LieferantName = this.LieferantName;
        }
        #endregion

        public override String ToString()
        {
            return String.Format("{0}: {1}, {2}: {3}", nameof(Id), this.Id, "GpNr", this.GpNr);
        }

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<LieferantPoco>
        {
            public Boolean Equals(LieferantPoco obj1, LieferantPoco obj2)
            {
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public Int32 GetHashCode(LieferantPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
