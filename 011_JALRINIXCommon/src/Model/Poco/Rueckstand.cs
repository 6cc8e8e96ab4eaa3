using QUAVABEX.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
#if !AZUREFUNCTION
using System.Runtime.Serialization;
#endif

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class RueckstandSessionPoco : BasePoco
    {

        #region Properties

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual DateTime? Start { get; set; }

        [DataMember]
        public virtual DateTime? ErledigtAm { get; set; }

        [DataMember]
        public virtual RueckstandSessionStatus? Status { get; set; }

        [DataMember]
        public virtual VertriebswegPoco Vertriebsweg { get; set; }

        [DataMember]
        public virtual UserPoco AngelegtVon { get; set; }

        [DataMember]
        public virtual UserPoco ErledigtVon { get; set; }

        [DataMember]
        public virtual ArchiveNodePoco RekoLieferant { get; set; }

        #endregion // Properties

        #region Equality Functions

        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if ((obj == null) || (this.GetType() != obj.GetType()))
            {
                return false;
            }

            var other = obj as RueckstandSessionPoco;
            return this.Id == other.Id;
        }

        public static int CompareKey(RueckstandSessionPoco x, RueckstandSessionPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public class KeyEqualityComparer : IEqualityComparer<RueckstandSessionPoco>
        {
            public bool Equals(RueckstandSessionPoco obj1, RueckstandSessionPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if ((obj1 == null) || (obj2 == null))
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RueckstandSessionPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var otherTypeObj = oldObj as RueckstandSessionPoco;
            if (otherTypeObj == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ RueckstandSessionPoco sein.", "oldObj");
            }

            var changedPropertyList = new List<ChangedPropertyPoco>();
            if (otherTypeObj == null)
            {
                otherTypeObj = new RueckstandSessionPoco();
            }
            if (!otherTypeObj.Id.Equals(this.Id))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "Id", NewValue = this.Id, OldValue = otherTypeObj.Id, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.Start, this.Start))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "Start", NewValue = this.Start, OldValue = otherTypeObj.Start, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.ErledigtAm, this.ErledigtAm))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "ErledigtAm", NewValue = this.ErledigtAm, OldValue = otherTypeObj.ErledigtAm, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.Status, this.Status))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "Status", NewValue = this.Status, OldValue = otherTypeObj.Status, Key = this.Id.ToString() });
            }

            if (!(otherTypeObj.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? ReferenceEquals(otherTypeObj.Vertriebsweg, this.Vertriebsweg)))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "Vertriebsweg", NewValue = this.Vertriebsweg, OldValue = otherTypeObj.Vertriebsweg, Key = this.Id.ToString() });
            }

            if (!(otherTypeObj.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? ReferenceEquals(otherTypeObj.AngelegtVon, this.AngelegtVon)))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "AngelegtVon", NewValue = this.AngelegtVon, OldValue = otherTypeObj.AngelegtVon, Key = this.Id.ToString() });
            }

            if (!(otherTypeObj.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? ReferenceEquals(otherTypeObj.ErledigtVon, this.ErledigtVon)))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "ErledigtVon", NewValue = this.ErledigtVon, OldValue = otherTypeObj.ErledigtVon, Key = this.Id.ToString() });
            }

            if (!(otherTypeObj.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? ReferenceEquals(otherTypeObj.RekoLieferant, this.RekoLieferant)))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandSessionPoco", Property = "RekoLieferant", NewValue = this.RekoLieferant, OldValue = otherTypeObj.RekoLieferant, Key = this.Id.ToString() });
            }

            return changedPropertyList;
        }

        public override bool EqualsFull(object obj)
        {
            var other = obj as RueckstandSessionPoco;
            if (other == null)
            {
                return false;
            }

            if (!other.Id.Equals(this.Id))
            {
                return false;
            }

            if (!Nullable.Equals(other.Start, this.Start))
            {
                return false;
            }

            if (!Nullable.Equals(other.ErledigtAm, this.ErledigtAm))
            {
                return false;
            }

            if (!Nullable.Equals(other.Status, this.Status))
            {
                return false;
            }

            if (!(other.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? ReferenceEquals(other.Vertriebsweg, this.Vertriebsweg)))
            {
                return false;
            }

            if (!(other.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? ReferenceEquals(other.AngelegtVon, this.AngelegtVon)))
            {
                return false;
            }

            if (!(other.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? ReferenceEquals(other.ErledigtVon, this.ErledigtVon)))
            {
                return false;
            }

            if (!(other.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? ReferenceEquals(other.RekoLieferant, this.RekoLieferant)))
            {
                return false;
            }

            return true;
        }

        #endregion // Equality Functions

        #region Cloneable
        public override ISelfFactory CreateInstanceInternal()
        {
            return new RueckstandSessionPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            RueckstandSessionPoco otherTypeObj = destination as RueckstandSessionPoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandSessionPoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyIntoInternal(otherTypeObj);

            otherTypeObj.Id = this.Id;
            otherTypeObj.Start = this.Start;
            otherTypeObj.ErledigtAm = this.ErledigtAm;
            otherTypeObj.Status = this.Status;
            otherTypeObj.Vertriebsweg = this.Vertriebsweg;
            otherTypeObj.AngelegtVon = this.AngelegtVon;
            otherTypeObj.ErledigtVon = this.ErledigtVon;
            otherTypeObj.RekoLieferant = this.RekoLieferant;

        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            RueckstandSessionPoco otherTypeObj = destination as RueckstandSessionPoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandSessionPoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(otherTypeObj);

            otherTypeObj.Id = this.Id;
            otherTypeObj.Start = this.Start;
            otherTypeObj.ErledigtAm = this.ErledigtAm;
            otherTypeObj.Status = this.Status;
            otherTypeObj.Vertriebsweg = this.Vertriebsweg?.CopyDeep();
            otherTypeObj.AngelegtVon = this.AngelegtVon?.CopyDeep();
            otherTypeObj.ErledigtVon = this.ErledigtVon?.CopyDeep();
            otherTypeObj.RekoLieferant = this.RekoLieferant?.CopyDeep();
        }
        #endregion // Cloneable
    }

    [DataContract]
    public class RueckstandWaWiPoco : BasePoco, IRueckstandSapWaWi
    {

        #region Properties

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual string ErpVorgangsnummer { get; set; }

        [DataMember]
        public virtual int ErpPosNr { get; set; }

        [DataMember]
        public virtual string Bestellnummer { get; set; }

        [DataMember]
        public virtual string Bezeichnung { get; set; }

        [DataMember]
        public virtual decimal? Menge { get; set; }

        [DataMember]
        public virtual string PZN { get; set; }

        [DataMember]
        public virtual DateTime? EntstandenAm { get; set; }

        [DataMember]
        public virtual decimal? MengeBearbeitet { get; set; }

        [DataMember]
        public virtual RueckstandKopfPoco Kopf { get; set; }

        [DataMember]
        public virtual decimal? RueckstandHC { get; set; }

        [DataMember]
        public virtual decimal? RueckstandApo { get; set; }

        #endregion // Properties

        #region Equality Functions

        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if ((obj == null) || (this.GetType() != obj.GetType()))
            {
                return false;
            }

            var other = obj as RueckstandWaWiPoco;
            return this.Id == other.Id;
        }

        public static int CompareKey(RueckstandWaWiPoco x, RueckstandWaWiPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public class KeyEqualityComparer : IEqualityComparer<RueckstandWaWiPoco>
        {
            public bool Equals(RueckstandWaWiPoco obj1, RueckstandWaWiPoco obj2)
            {
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if ((obj1 == null) || (obj2 == null))
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RueckstandWaWiPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var otherTypeObj = oldObj as RueckstandWaWiPoco;
            if (otherTypeObj == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ RueckstandWaWiPoco sein.", "oldObj");
            }

            var changedPropertyList = new List<ChangedPropertyPoco>();
            if (otherTypeObj == null)
            {
                otherTypeObj = new RueckstandWaWiPoco();
            }
            if (!otherTypeObj.Id.Equals(this.Id))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "Id", NewValue = this.Id, OldValue = otherTypeObj.Id, Key = this.Id.ToString() });
            }

            if (otherTypeObj.ErpVorgangsnummer != this.ErpVorgangsnummer)
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "ErpVorgangsnummer", NewValue = this.ErpVorgangsnummer, OldValue = otherTypeObj.ErpVorgangsnummer, Key = this.Id.ToString() });
            }

            if (!otherTypeObj.ErpPosNr.Equals(this.ErpPosNr))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "ErpPosNr", NewValue = this.ErpPosNr, OldValue = otherTypeObj.ErpPosNr, Key = this.Id.ToString() });
            }

            if (otherTypeObj.Bestellnummer != this.Bestellnummer)
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "Bestellnummer", NewValue = this.Bestellnummer, OldValue = otherTypeObj.Bestellnummer, Key = this.Id.ToString() });
            }

            if (otherTypeObj.Bezeichnung != this.Bezeichnung)
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = otherTypeObj.Bezeichnung, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.Menge, this.Menge))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "Menge", NewValue = this.Menge, OldValue = otherTypeObj.Menge, Key = this.Id.ToString() });
            }

            if (otherTypeObj.PZN != this.PZN)
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "PZN", NewValue = this.PZN, OldValue = otherTypeObj.PZN, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.EntstandenAm, this.EntstandenAm))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "EntstandenAm", NewValue = this.EntstandenAm, OldValue = otherTypeObj.EntstandenAm, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.MengeBearbeitet, this.MengeBearbeitet))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "MengeBearbeitet", NewValue = this.MengeBearbeitet, OldValue = otherTypeObj.MengeBearbeitet, Key = this.Id.ToString() });
            }

            if (!(otherTypeObj.Kopf?.EqualsFull(this.Kopf) ?? ReferenceEquals(otherTypeObj.Kopf, this.Kopf)))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "Kopf", NewValue = this.Kopf, OldValue = otherTypeObj.Kopf, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.RueckstandHC, this.RueckstandHC))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "RueckstandHC", NewValue = this.RueckstandHC, OldValue = otherTypeObj.RueckstandHC, Key = this.Id.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.RueckstandApo, this.RueckstandApo))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "RueckstandWaWiPoco", Property = "RueckstandApo", NewValue = this.RueckstandApo, OldValue = otherTypeObj.RueckstandApo, Key = this.Id.ToString() });
            }

            return changedPropertyList;
        }

        public override bool EqualsFull(object obj)
        {
            var other = obj as RueckstandWaWiPoco;
            if (other == null)
            {
                return false;
            }

            if (!other.Id.Equals(this.Id))
            {
                return false;
            }

            if (other.ErpVorgangsnummer != this.ErpVorgangsnummer)
            {
                return false;
            }

            if (!other.ErpPosNr.Equals(this.ErpPosNr))
            {
                return false;
            }

            if (other.Bestellnummer != this.Bestellnummer)
            {
                return false;
            }

            if (other.Bezeichnung != this.Bezeichnung)
            {
                return false;
            }

            if (!Nullable.Equals(other.Menge, this.Menge))
            {
                return false;
            }

            if (other.PZN != this.PZN)
            {
                return false;
            }

            if (!Nullable.Equals(other.EntstandenAm, this.EntstandenAm))
            {
                return false;
            }

            if (!Nullable.Equals(other.MengeBearbeitet, this.MengeBearbeitet))
            {
                return false;
            }

            if (!(other.Kopf?.EqualsFull(this.Kopf) ?? ReferenceEquals(other.Kopf, this.Kopf)))
            {
                return false;
            }

            if (!Nullable.Equals(other.RueckstandHC, this.RueckstandHC))
            {
                return false;
            }

            if (!Nullable.Equals(other.RueckstandApo, this.RueckstandApo))
            {
                return false;
            }

            return true;
        }

        #endregion // Equality Functions

        #region Cloneable
        public override ISelfFactory CreateInstanceInternal()
        {
            return new RueckstandWaWiPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            RueckstandWaWiPoco otherTypeObj = destination as RueckstandWaWiPoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandWaWiPoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyIntoInternal(otherTypeObj);

            otherTypeObj.Id = this.Id;
            otherTypeObj.ErpVorgangsnummer = this.ErpVorgangsnummer;
            otherTypeObj.ErpPosNr = this.ErpPosNr;
            otherTypeObj.Bestellnummer = this.Bestellnummer;
            otherTypeObj.Bezeichnung = this.Bezeichnung;
            otherTypeObj.Menge = this.Menge;
            otherTypeObj.PZN = this.PZN;
            otherTypeObj.EntstandenAm = this.EntstandenAm;
            otherTypeObj.MengeBearbeitet = this.MengeBearbeitet;
            otherTypeObj.Kopf = this.Kopf;
            otherTypeObj.RueckstandHC = this.RueckstandHC;
            otherTypeObj.RueckstandApo = this.RueckstandApo;

        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            RueckstandWaWiPoco otherTypeObj = destination as RueckstandWaWiPoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(RueckstandWaWiPoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(otherTypeObj);

            otherTypeObj.Id = this.Id;
            otherTypeObj.ErpVorgangsnummer = this.ErpVorgangsnummer;
            otherTypeObj.ErpPosNr = this.ErpPosNr;
            otherTypeObj.Bestellnummer = this.Bestellnummer;
            otherTypeObj.Bezeichnung = this.Bezeichnung;
            otherTypeObj.Menge = this.Menge;
            otherTypeObj.PZN = this.PZN;
            otherTypeObj.EntstandenAm = this.EntstandenAm;
            otherTypeObj.MengeBearbeitet = this.MengeBearbeitet;
            otherTypeObj.Kopf = this.Kopf?.CopyDeep();
            otherTypeObj.RueckstandHC = this.RueckstandHC;
            otherTypeObj.RueckstandApo = this.RueckstandApo;
        }
        #endregion // Cloneable
    }
}
