using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Mischgruppe eines Kontrakts; Tabelle [Mischgruppe].
    /// </summary>
    [DataContract]
    public class MischgruppePoco : BasePoco
    {
        #region Eigenschaften

        /// <summary>
        /// Technischer Key.
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id { get; set; }

        /// <summary>
        /// Bezug auf den zugrunde liegenden Kontrakt.
        /// </summary>
        [DataMember]
        public virtual KontraktPoco ZuKontrakt { get; set; }

        /// <summary>
        /// Bezeichnung der Mischgruppe.
        /// </summary>
        [DataMember]
        public virtual String Bezeichnung { get; set; }

        /// <summary>
        /// Beginn der Gültigkeit.
        /// </summary>
        [DataMember]
        public virtual DateTime GueltigVon { get; set; }

        /// <summary>
        /// Ende der Gültigkeit (leer wenn bis auf Weiteres gültig).
        /// </summary>
        [DataMember]
        public virtual DateTime? GueltigBis { get; set; }

        /// <summary>
        /// Einkaufsfaktor der Mischgruppe.
        /// </summary>
        [DataMember]
        public virtual Decimal? Ekf { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende AktionenSession.
        /// </summary>
        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }
        #endregion

        #region Überschreibungen

        public override Boolean EqualsKey(Object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            var c = obj as MischgruppePoco;
            return (c.Id == this.Id);
        }

        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            MischgruppePoco oldPoco = oldObj as MischgruppePoco;
            if ((oldPoco == null) && (oldObj != null))
                throw new ArgumentException("Das Argument muss vom Typ MischgruppePoco sein.", "oldObj");
            List<ChangedPropertyPoco> changed = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new MischgruppePoco();
            if (oldPoco.Id != this.Id)
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "Id", NewValue = this.Id, OldValue = oldPoco.Id, Key = Id.ToString() });
            if (!(oldPoco.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? (oldPoco.ZuKontrakt == this.ZuKontrakt)))
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "ZuKontrakt", NewValue = this.ZuKontrakt, OldValue = oldPoco.ZuKontrakt, Key = Id.ToString() });
            if (oldPoco.Bezeichnung != this.Bezeichnung)
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = oldPoco.Bezeichnung, Key = Id.ToString() });
            if (oldPoco.GueltigVon != this.GueltigVon)
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "GueltigVon", NewValue = this.GueltigVon, OldValue = oldPoco.GueltigVon, Key = Id.ToString() });
            if (oldPoco.GueltigBis != this.GueltigBis)
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "GueltigBis", NewValue = this.GueltigBis, OldValue = oldPoco.GueltigBis, Key = Id.ToString() });
            if (oldPoco.Ekf != this.Ekf)
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "Ekf", NewValue = this.Ekf, OldValue = oldPoco.Ekf, Key = Id.ToString() });
            if (!(oldPoco.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (oldPoco.ZuAktionenSession == this.ZuAktionenSession)))
                changed.Add(new ChangedPropertyPoco { Class = "MischgruppePoco", Property = "ZuAktionenSession", NewValue = this.ZuAktionenSession, OldValue = oldPoco.ZuAktionenSession, Key = Id.ToString() });
            return changed;
        }

        public override Boolean EqualsFull(Object obj)
        {
            var rhs = obj as MischgruppePoco;
            if (rhs == null)
                return false;
            if (rhs.Id != this.Id)
                return false;
            if (!(rhs.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? (rhs.ZuKontrakt == this.ZuKontrakt)))
                return false;
            if (rhs.Bezeichnung != this.Bezeichnung)
                return false;
            if (rhs.GueltigVon != this.GueltigVon)
                return false;
            if (rhs.GueltigBis != this.GueltigBis)
                return false;
            if (rhs.Ekf != this.Ekf)
                return false;
            if (!(rhs.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (rhs.ZuAktionenSession == this.ZuAktionenSession)))
                return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new MischgruppePoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as MischgruppePoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type MischgruppePoco but of type {0}.", destination.GetType()), "destination");

            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuKontrakt = this.ZuKontrakt;
            dest.Bezeichnung = this.Bezeichnung;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Ekf = this.Ekf;
            dest.ZuAktionenSession = this.ZuAktionenSession;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as MischgruppePoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type MischgruppePoco but of type {0}.", destination.GetType()), "destination");

            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuKontrakt = this.ZuKontrakt?.CopyDeep();
            dest.Bezeichnung = this.Bezeichnung;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Ekf = this.Ekf;
            dest.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
        }
        #endregion

        #region Beziehungen der Aktionen-Session (nicht gespeichert)

        /// <summary>
        /// Zeigt an ob GueltigBis nicht gesetzt ist (gültig bis auf Widerruf).
        /// </summary>
        public Boolean GueltigBisWiderruf => !GueltigBis.HasValue;

        /// <summary>
        /// Kontraktpositionen der Mischgruppe; beim Aufbau des Aktionen-Modells gesetzt.
        /// </summary>
        public ImmutableList<KontraktPositionPoco> Positionen { get; set; } = ImmutableList<KontraktPositionPoco>.Empty;

        /// <summary>
        /// Wirksamkeit für die Standardsortierung (höher zuerst, vor der Bekanntheit); nicht gespeichert.
        /// </summary>
        public int Wirksamkeit { get; set; }

        /// <summary>
        /// Bekanntheit für die Standardsortierung (höher zuerst); nicht gespeichert.
        /// </summary>
        public int Bekanntheit { get; set; }

        /// <summary>
        /// Staffeln der Mischgruppe; genau eine davon ist die Staffel nur für die Session
        /// (OnlyForSession).
        /// </summary>
        public ImmutableList<KonditionStaffelPoco> Staffeln { get; set; } = ImmutableList<KonditionStaffelPoco>.Empty;

        /// <summary>
        /// Die Staffel, an der der geplante Rabatt der Session hängt; null solange keiner geplant ist.
        /// </summary>
        public KonditionStaffelPoco SessionRabattStaffel => Staffeln.FirstOrDefault(s => s.SessionRabatt.HasValue);

        /// <summary>
        /// Der geplante Rabatt der Session; leer (default) solange keiner geplant ist.
        /// </summary>
        public RabattGeplant SessionRabatt => SessionRabattStaffel?.SessionRabatt ?? default(RabattGeplant);

        /// <summary>
        /// Die Kondition der Mischgruppe, wie sie die Session-Staffel referenziert.
        /// </summary>
        public KonditionPoco CurrentKondition => Staffeln.FirstOrDefault(s => s.OnlyForSession)?.ZuMGKondition
            ?? Staffeln.FirstOrDefault(s => s.ZuMGKondition != null)?.ZuMGKondition;

        /// <summary>
        /// Die erreichte Staffel der Mischgruppe; gleiche Regel wie bei der Kontraktposition.
        /// </summary>
        public static KonditionStaffelPoco GetActiveStaffelFor(int menge, decimal wert, IEnumerable<KonditionStaffelPoco> staffeln)
        {
            return KontraktPositionPoco.GetActiveStaffelFor(menge, wert, staffeln);
        }

        /// <summary>
        /// Die erreichte Staffel der Mischgruppe für Elemente, die eine Staffel tragen.
        /// </summary>
        public static T GetActiveStaffelFor<T>(int menge, decimal wert, IEnumerable<T> staffeln, Func<T, KonditionStaffelPoco> staffelSelector)
            where T : class
        {
            return KontraktPositionPoco.GetActiveStaffelFor(menge, wert, staffeln, staffelSelector);
        }


        #endregion

        public override String ToString()
        {
            return String.Format("{0}: {1}, {2}: {3}", nameof(Id), this.Id, "ZuKontrakt", this.ZuKontrakt);
        }

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<MischgruppePoco>
        {
            public Boolean Equals(MischgruppePoco obj1, MischgruppePoco obj2)
            {
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public Int32 GetHashCode(MischgruppePoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
