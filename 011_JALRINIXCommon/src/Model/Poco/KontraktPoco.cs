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
    /// Kontrakt (Rahmenvertrag) aus den Aktionen; Tabelle [Kontrakt].
    /// </summary>
    [DataContract]
    public class KontraktPoco : BasePoco
    {
        #region Eigenschaften

        /// <summary>
        /// Technischer Key.
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende AktionenSession.
        /// </summary>
        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// SAP-ID des Kontrakts.
        /// </summary>
        [DataMember]
        public virtual String SAPId { get; set; }

        /// <summary>
        /// Bezeichnung des Kontrakts.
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
        /// Abrechnungsperiode.
        /// </summary>
        [DataMember]
        public virtual KontraktPeriodeEnum Periode { get; set; }

        /// <summary>
        /// Maximaldauer des Abrufers.
        /// </summary>
        [DataMember]
        public virtual Int32 AbruferMaximaldauer { get; set; }

        /// <summary>
        /// Einschreibung des Abrufers bis.
        /// </summary>
        [DataMember]
        public virtual DateTime? AbruferEinschreibungBis { get; set; }

        /// <summary>
        /// Wiederholungen des Abrufers.
        /// </summary>
        [DataMember]
        public virtual Int32 AbruferWiederholungen { get; set; }

        /// <summary>
        /// Berechnung der Zielmenge des Abrufers.
        /// </summary>
        [DataMember]
        public virtual AbruferZielmengenBerechnungEnum? AbruferZielmengenBerechnung { get; set; }

        /// <summary>
        /// Mindestwert.
        /// </summary>
        [DataMember]
        public virtual Decimal Mindestwert { get; set; }

        /// <summary>
        /// Ueberweiser.
        /// </summary>
        [DataMember]
        public virtual KontraktUeberweiserEnum Ueberweiser { get; set; }

        /// <summary>
        /// Auszahlung.
        /// </summary>
        [DataMember]
        public virtual KontraktAuszahlungEnum Auszahlung { get; set; }

        /// <summary>
        /// Ueberschneidung.
        /// </summary>
        [DataMember]
        public virtual KontraktUeberschneidungEnum Ueberschneidung { get; set; }

        /// <summary>
        /// Text.
        /// </summary>
        [DataMember]
        public virtual String Text { get; set; }

        /// <summary>
        /// Nächste Endabrechnung.
        /// </summary>
        [DataMember]
        public virtual DateTime NaechsteEndabrechnung { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWert { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufRabatt { get; set; }

        /// <summary>
        /// nur Ueberweiser des Einkaufes.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertUeberweiser { get; set; }

        /// <summary>
        /// EinkaufWertOhneUeberweiser.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertOhneUeberweiser { get; set; }
        #endregion

        #region Überschreibungen

        public override Boolean EqualsKey(Object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            var c = obj as KontraktPoco;
            return (c.Id == this.Id);
        }

        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            KontraktPoco oldPoco = oldObj as KontraktPoco;
            if ((oldPoco == null) && (oldObj != null))
                throw new ArgumentException("Das Argument muss vom Typ KontraktPoco sein.", "oldObj");
            List<ChangedPropertyPoco> changed = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new KontraktPoco();
            if (oldPoco.Id != this.Id)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Id", NewValue = this.Id, OldValue = oldPoco.Id, Key = Id.ToString() });
            if (!(oldPoco.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (oldPoco.ZuAktionenSession == this.ZuAktionenSession)))
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "ZuAktionenSession", NewValue = this.ZuAktionenSession, OldValue = oldPoco.ZuAktionenSession, Key = Id.ToString() });
            if (oldPoco.SAPId != this.SAPId)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "SAPId", NewValue = this.SAPId, OldValue = oldPoco.SAPId, Key = Id.ToString() });
            if (oldPoco.Bezeichnung != this.Bezeichnung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = oldPoco.Bezeichnung, Key = Id.ToString() });
            if (oldPoco.GueltigVon != this.GueltigVon)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "GueltigVon", NewValue = this.GueltigVon, OldValue = oldPoco.GueltigVon, Key = Id.ToString() });
            if (oldPoco.GueltigBis != this.GueltigBis)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "GueltigBis", NewValue = this.GueltigBis, OldValue = oldPoco.GueltigBis, Key = Id.ToString() });
            if (oldPoco.Periode != this.Periode)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Periode", NewValue = this.Periode, OldValue = oldPoco.Periode, Key = Id.ToString() });
            if (oldPoco.AbruferMaximaldauer != this.AbruferMaximaldauer)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "AbruferMaximaldauer", NewValue = this.AbruferMaximaldauer, OldValue = oldPoco.AbruferMaximaldauer, Key = Id.ToString() });
            if (oldPoco.AbruferEinschreibungBis != this.AbruferEinschreibungBis)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "AbruferEinschreibungBis", NewValue = this.AbruferEinschreibungBis, OldValue = oldPoco.AbruferEinschreibungBis, Key = Id.ToString() });
            if (oldPoco.AbruferWiederholungen != this.AbruferWiederholungen)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "AbruferWiederholungen", NewValue = this.AbruferWiederholungen, OldValue = oldPoco.AbruferWiederholungen, Key = Id.ToString() });
            if (oldPoco.AbruferZielmengenBerechnung != this.AbruferZielmengenBerechnung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "AbruferZielmengenBerechnung", NewValue = this.AbruferZielmengenBerechnung, OldValue = oldPoco.AbruferZielmengenBerechnung, Key = Id.ToString() });
            if (oldPoco.Mindestwert != this.Mindestwert)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Mindestwert", NewValue = this.Mindestwert, OldValue = oldPoco.Mindestwert, Key = Id.ToString() });
            if (oldPoco.Ueberweiser != this.Ueberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Ueberweiser", NewValue = this.Ueberweiser, OldValue = oldPoco.Ueberweiser, Key = Id.ToString() });
            if (oldPoco.Auszahlung != this.Auszahlung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Auszahlung", NewValue = this.Auszahlung, OldValue = oldPoco.Auszahlung, Key = Id.ToString() });
            if (oldPoco.Ueberschneidung != this.Ueberschneidung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Ueberschneidung", NewValue = this.Ueberschneidung, OldValue = oldPoco.Ueberschneidung, Key = Id.ToString() });
            if (oldPoco.Text != this.Text)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "Text", NewValue = this.Text, OldValue = oldPoco.Text, Key = Id.ToString() });
            if (oldPoco.NaechsteEndabrechnung != this.NaechsteEndabrechnung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "NaechsteEndabrechnung", NewValue = this.NaechsteEndabrechnung, OldValue = oldPoco.NaechsteEndabrechnung, Key = Id.ToString() });
            if (oldPoco.EinkaufWert != this.EinkaufWert)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "EinkaufWert", NewValue = this.EinkaufWert, OldValue = oldPoco.EinkaufWert, Key = Id.ToString() });
            if (oldPoco.EinkaufRabatt != this.EinkaufRabatt)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "EinkaufRabatt", NewValue = this.EinkaufRabatt, OldValue = oldPoco.EinkaufRabatt, Key = Id.ToString() });
            if (oldPoco.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "EinkaufWertUeberweiser", NewValue = this.EinkaufWertUeberweiser, OldValue = oldPoco.EinkaufWertUeberweiser, Key = Id.ToString() });
            if (oldPoco.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPoco", Property = "EinkaufWertOhneUeberweiser", NewValue = this.EinkaufWertOhneUeberweiser, OldValue = oldPoco.EinkaufWertOhneUeberweiser, Key = Id.ToString() });
            return changed;
        }

        public override Boolean EqualsFull(Object obj)
        {
            var rhs = obj as KontraktPoco;
            if (rhs == null)
                return false;
            if (rhs.Id != this.Id)
                return false;
            if (!(rhs.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (rhs.ZuAktionenSession == this.ZuAktionenSession)))
                return false;
            if (rhs.SAPId != this.SAPId)
                return false;
            if (rhs.Bezeichnung != this.Bezeichnung)
                return false;
            if (rhs.GueltigVon != this.GueltigVon)
                return false;
            if (rhs.GueltigBis != this.GueltigBis)
                return false;
            if (rhs.Periode != this.Periode)
                return false;
            if (rhs.AbruferMaximaldauer != this.AbruferMaximaldauer)
                return false;
            if (rhs.AbruferEinschreibungBis != this.AbruferEinschreibungBis)
                return false;
            if (rhs.AbruferWiederholungen != this.AbruferWiederholungen)
                return false;
            if (rhs.AbruferZielmengenBerechnung != this.AbruferZielmengenBerechnung)
                return false;
            if (rhs.Mindestwert != this.Mindestwert)
                return false;
            if (rhs.Ueberweiser != this.Ueberweiser)
                return false;
            if (rhs.Auszahlung != this.Auszahlung)
                return false;
            if (rhs.Ueberschneidung != this.Ueberschneidung)
                return false;
            if (rhs.Text != this.Text)
                return false;
            if (rhs.NaechsteEndabrechnung != this.NaechsteEndabrechnung)
                return false;
            if (rhs.EinkaufWert != this.EinkaufWert)
                return false;
            if (rhs.EinkaufRabatt != this.EinkaufRabatt)
                return false;
            if (rhs.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                return false;
            if (rhs.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new KontraktPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as KontraktPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KontraktPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuAktionenSession = this.ZuAktionenSession;
            dest.SAPId = this.SAPId;
            dest.Bezeichnung = this.Bezeichnung;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Periode = this.Periode;
            dest.AbruferMaximaldauer = this.AbruferMaximaldauer;
            dest.AbruferEinschreibungBis = this.AbruferEinschreibungBis;
            dest.AbruferWiederholungen = this.AbruferWiederholungen;
            dest.AbruferZielmengenBerechnung = this.AbruferZielmengenBerechnung;
            dest.Mindestwert = this.Mindestwert;
            dest.Ueberweiser = this.Ueberweiser;
            dest.Auszahlung = this.Auszahlung;
            dest.Ueberschneidung = this.Ueberschneidung;
            dest.Text = this.Text;
            dest.NaechsteEndabrechnung = this.NaechsteEndabrechnung;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as KontraktPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KontraktPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
            dest.SAPId = this.SAPId;
            dest.Bezeichnung = this.Bezeichnung;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Periode = this.Periode;
            dest.AbruferMaximaldauer = this.AbruferMaximaldauer;
            dest.AbruferEinschreibungBis = this.AbruferEinschreibungBis;
            dest.AbruferWiederholungen = this.AbruferWiederholungen;
            dest.AbruferZielmengenBerechnung = this.AbruferZielmengenBerechnung;
            dest.Mindestwert = this.Mindestwert;
            dest.Ueberweiser = this.Ueberweiser;
            dest.Auszahlung = this.Auszahlung;
            dest.Ueberschneidung = this.Ueberschneidung;
            dest.Text = this.Text;
            dest.NaechsteEndabrechnung = this.NaechsteEndabrechnung;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
        }
        #endregion

        #region Beziehungen der Aktionen-Session (nicht gespeichert)

        /// <summary>
        /// Zeigt an ob GueltigBis nicht gesetzt ist (gültig bis auf Widerruf).
        /// </summary>
        public Boolean GueltigBisWiderruf => !GueltigBis.HasValue;

        /// <summary>
        /// Mischgruppen des Kontrakts; beim Aufbau des Aktionen-Modells gesetzt.
        /// </summary>
        public ImmutableList<MischgruppePoco> Mischgruppen { get; set; } = ImmutableList<MischgruppePoco>.Empty;

        /// <summary>
        /// Positionen des Kontrakts; beim Aufbau des Aktionen-Modells gesetzt.
        /// </summary>
        public ImmutableList<KontraktPositionPoco> KontraktPositionen { get; set; } = ImmutableList<KontraktPositionPoco>.Empty;

        /// <summary>
        /// Wie der Rabatt des Kontrakts berechnet wird; beim Aufbau des Modells aus
        /// <see cref="GetBerechnungTyp"/> gesetzt.
        /// </summary>
        public KontraktBerechnungTyp BerechnungTyp { get; set; }

        /// <summary>
        /// Leitet die Berechnungsart aus Periode und Auszahlung ab: Einschreibung ergibt
        /// Einschreiber; ein Kontrakt je Auftrag ergibt Sofortrabatt, wenn auch je Auftrag
        /// ausgezahlt wird, sonst Auftragsrabatt; ein Gültigkeitszeitraum ergibt Sammelrabatt.
        /// </summary>
        public KontraktBerechnungTyp GetBerechnungTyp()
        {
            switch (Periode)
            {
                case KontraktPeriodeEnum.Einschreibung:
                    return KontraktBerechnungTyp.Einschreiber;
                case KontraktPeriodeEnum.Auftrag:
                    return Auszahlung == KontraktAuszahlungEnum.Auftrag
                        ? KontraktBerechnungTyp.Sofortrabatt
                        : KontraktBerechnungTyp.Auftragsrabatt;
                default:
                    return KontraktBerechnungTyp.Sammelrabatt;
            }
        }

        #endregion

        public override String ToString()
        {
            return String.Format("{0}: {1}, {2}: {3}", nameof(Id), this.Id, "ZuAktionenSession", this.ZuAktionenSession);
        }

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<KontraktPoco>
        {
            public Boolean Equals(KontraktPoco obj1, KontraktPoco obj2)
            {
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public Int32 GetHashCode(KontraktPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
