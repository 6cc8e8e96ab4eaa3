#if !AZUREFUNCTION
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using QUAVABEX.DataModel;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{


    [DataContract]
    public class SyncStatePoco : BasePoco
    {

        #region Properties
        public enum SyncTypeEnum
        {
            Obleza_Documents = 100,
            Obleza_Deliveries = 101,
            Obleza_Invoices = 102,
            Obleza_Backorder = 103,
            Obleza_BackorderCancel = 104,
            Obleza_BatchRecall = 105,
            Obleza_Aktionen = 106,
            WaWi_Wareneingaenge = 200,
            WaWi_Retouren = 201,
            WaWi_Rueckstaende = 202,
            WaWi_Aktionen = 203,
            Tech_Matching = 300,
            Tech_Datendienst_HTTPS = 301,
            Tech_Datendienst_LocalDB = 302,
            Tech_Update_HTTPS = 303,
            Tech_Update_LocalDB = 304,
            Tech_ClearOldSessions = 305,
            Tech_Backup = 306,
            Tech_AutoFreigabeReko = 307,
            EPharmGH_HER_Documents = 400,
            EPharmGH_HER_Delivieries = 401,
            EPharmGH_JGM_Documents = 410,
            EPharmGH_JGM_Delivieries = 411,
            EPharmGH_KWI_Documents = 420,
            EPharmGH_KWI_Delivieries = 421,
            EPharmGH_PHA_Documents = 430,
            EPharmGH_PHA_Delivieries = 431,
            EPharmGH_PHO_Documents = 440,
            EPharmGH_PHO_Delivieries = 441,
            EPharmGH_RIC_Documents = 450,
            EPharmGH_RIC_Delivieries = 451,
            SapWsDelivery = Obleza_Deliveries,
            SyncOblezaInvoices = Obleza_Invoices,
            SyncBatchRecalls = Obleza_BatchRecall,
            SyncWareneingaenge = WaWi_Wareneingaenge,
            EvidenzRetouren = WaWi_Retouren,
            SyncRueckstaende = WaWi_Rueckstaende,
            MatchMit_Agenda = Tech_Matching,
            PeriodicCheckDatendienst = Tech_Datendienst_HTTPS,
            LastCheckForDatendienst_InLocalDB = Tech_Datendienst_LocalDB,
            PeriodicCheckVersion = Tech_Update_HTTPS,
            PeriodicCheckUpdateLocalDB = Tech_Update_LocalDB,
            ClearOldSessions = Tech_ClearOldSessions,
            LastCheckForBackup = Tech_Backup,
            AutoFreigabeSonstige = 308,
            OblezaUnit_DocPropsFromECM = 107,
        }

        [DataMember]
        [Key]
        public virtual SyncTypeEnum Typ { get; set; }

        [DataMember]
        public virtual DateTime? DatumErfolgreich { get; set; }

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

            var other = obj as SyncStatePoco;
            return this.Typ == other.Typ;
        }

        public static int CompareKey(SyncStatePoco x, SyncStatePoco y)
        {
            int result = 0;
            result = Nullable.Compare<SyncTypeEnum>(x.Typ, y.Typ);
            return result;
        }

        public override int GetHashCode()
        {
            return Typ.GetHashCode();
        }

        public class KeyEqualityComparer : IEqualityComparer<SyncStatePoco>
        {
            public bool Equals(SyncStatePoco obj1, SyncStatePoco obj2)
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

            public int GetHashCode(SyncStatePoco obj)
            {
                return obj.GetHashCode();
            }
        }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var otherTypeObj = oldObj as SyncStatePoco;
            if (otherTypeObj == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ SyncStatePoco sein.", "oldObj");
            }

            var changedPropertyList = new List<ChangedPropertyPoco>();
            if (otherTypeObj == null)
            {
                otherTypeObj = new SyncStatePoco();
            }
            if (!otherTypeObj.Typ.Equals(this.Typ))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "SyncStatePoco", Property = "Typ", NewValue = this.Typ, OldValue = otherTypeObj.Typ, Key = this.Typ.ToString() });
            }

            if (!Nullable.Equals(otherTypeObj.DatumErfolgreich, this.DatumErfolgreich))
            {
                changedPropertyList.Add(new ChangedPropertyPoco { Class = "SyncStatePoco", Property = "DatumErfolgreich", NewValue = this.DatumErfolgreich, OldValue = otherTypeObj.DatumErfolgreich, Key = this.Typ.ToString() });
            }

            return changedPropertyList;
        }

        public override bool EqualsFull(object obj)
        {
            var other = obj as SyncStatePoco;
            if (other == null)
            {
                return false;
            }

            if (!other.Typ.Equals(this.Typ))
            {
                return false;
            }

            if (!Nullable.Equals(other.DatumErfolgreich, this.DatumErfolgreich))
            {
                return false;
            }

            return true;
        }

        #endregion // Equality Functions

        #region Cloneable
        public override ISelfFactory CreateInstanceInternal()
        {
            return new SyncStatePoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            SyncStatePoco otherTypeObj = destination as SyncStatePoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(SyncStatePoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyIntoInternal(otherTypeObj);

            otherTypeObj.Typ = this.Typ;
            otherTypeObj.DatumErfolgreich = this.DatumErfolgreich;

        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            SyncStatePoco otherTypeObj = destination as SyncStatePoco;
            if (otherTypeObj == null)
            {
                throw new ArgumentException($"Argument is not of required type {nameof(SyncStatePoco)} but of type {destination.GetType()}.", "destination");
            }

            base.CopyDeepIntoInternal(otherTypeObj);

            otherTypeObj.Typ = this.Typ;
            otherTypeObj.DatumErfolgreich = this.DatumErfolgreich;
        }
        #endregion // Cloneable
    }
}
#endif
