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
    /// Artikelposition eines Kontrakts; Tabelle [KontraktPosition].
    /// </summary>
    [DataContract]
    public class KontraktPositionPoco : BasePoco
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
        /// Pharmazentralnummer.
        /// </summary>
        [DataMember]
        public virtual Int32 PZN { get; set; }

        /// <summary>
        /// Mischgruppe, zu der die Position gehört.
        /// </summary>
        [DataMember]
        public virtual MischgruppePoco TeilVonMg { get; set; }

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
        /// Mindestmenge.
        /// </summary>
        [DataMember]
        public virtual Int32 Mindestmenge { get; set; }

        /// <summary>
        /// Maximalmenge.
        /// </summary>
        [DataMember]
        public virtual Int32? Maximalmenge { get; set; }

        /// <summary>
        /// Text.
        /// </summary>
        [DataMember]
        public virtual String Text { get; set; }

        /// <summary>
        /// Artikelbezeichnung.
        /// </summary>
        [DataMember]
        public virtual String Bezeichnung { get; set; }

        /// <summary>
        /// Hersteller.
        /// </summary>
        [DataMember]
        public virtual String Hersteller { get; set; }

        /// <summary>
        /// Ablaufkennzeichen.
        /// </summary>
        [DataMember]
        public virtual Boolean AblaufKennzeichen { get; set; }

        /// <summary>
        /// Suchtgiftkennzeichen.
        /// </summary>
        [DataMember]
        public virtual SuchtgiftKennzeichenEnum SuchtgiftKennzeichen { get; set; }

        /// <summary>
        /// Lagerhinweis.
        /// </summary>
        [DataMember]
        public virtual ArtikelLagerhinweisEnum? Lagerhinweis { get; set; }

        /// <summary>
        /// Kodex.
        /// </summary>
        [DataMember]
        public virtual ArtikelKodexEnum? Kodex { get; set; }

        /// <summary>
        /// Kodex im Folgemonat.
        /// </summary>
        [DataMember]
        public virtual ArtikelKodexEnum? KodexFolgemonat { get; set; }

        /// <summary>
        /// Apothekeneinkaufspreis.
        /// </summary>
        [DataMember]
        public virtual Decimal AEP { get; set; }

        /// <summary>
        /// Apothekeneinkaufspreis im Folgemonat.
        /// </summary>
        [DataMember]
        public virtual Decimal? AEPFolgemonat { get; set; }

        /// <summary>
        /// Bestellmenge.
        /// </summary>
        [DataMember]
        public virtual Int32 MengeBestellung { get; set; }

        /// <summary>
        /// Einkaufsfaktor.
        /// </summary>
        [DataMember]
        public virtual Decimal? Ekf { get; set; }

        /// <summary>
        /// Benutzer, der die Position freigegeben hat.
        /// </summary>
        [DataMember]
        public virtual UserPoco FreigegebenDurch { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser.
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMenge { get; set; }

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
        /// Lagerstand.
        /// </summary>
        [DataMember]
        public virtual Int32 Lagerstand { get; set; }

        /// <summary>
        /// nur Ueberweiser des Einkaufes.
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMengeUeberweiser { get; set; }

        /// <summary>
        /// nur Ueberweiser des Einkaufes.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertUeberweiser { get; set; }

        /// <summary>
        /// EinkaufMengeOhneUeberweiser.
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMengeOhneUeberweiser { get; set; }

        /// <summary>
        /// EinkaufWertOhneUeberweiser.
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertOhneUeberweiser { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende AktionenSession.
        /// </summary>
        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// Lagerkennzeichen.
        /// </summary>
        [DataMember]
        public virtual Boolean LagerKennzeichen { get; set; }
        #endregion

        #region Überschreibungen

        public override Boolean EqualsKey(Object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            var c = obj as KontraktPositionPoco;
            return (c.Id == this.Id);
        }

        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            KontraktPositionPoco oldPoco = oldObj as KontraktPositionPoco;
            if ((oldPoco == null) && (oldObj != null))
                throw new ArgumentException("Das Argument muss vom Typ KontraktPositionPoco sein.", "oldObj");
            List<ChangedPropertyPoco> changed = new List<ChangedPropertyPoco>();
            if (oldPoco == null)
                oldPoco = new KontraktPositionPoco();
            if (oldPoco.Id != this.Id)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Id", NewValue = this.Id, OldValue = oldPoco.Id, Key = Id.ToString() });
            if (!(oldPoco.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? (oldPoco.ZuKontrakt == this.ZuKontrakt)))
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "ZuKontrakt", NewValue = this.ZuKontrakt, OldValue = oldPoco.ZuKontrakt, Key = Id.ToString() });
            if (oldPoco.PZN != this.PZN)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "PZN", NewValue = this.PZN, OldValue = oldPoco.PZN, Key = Id.ToString() });
            if (!(oldPoco.TeilVonMg?.EqualsFull(this.TeilVonMg) ?? (oldPoco.TeilVonMg == this.TeilVonMg)))
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "TeilVonMg", NewValue = this.TeilVonMg, OldValue = oldPoco.TeilVonMg, Key = Id.ToString() });
            if (oldPoco.GueltigVon != this.GueltigVon)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "GueltigVon", NewValue = this.GueltigVon, OldValue = oldPoco.GueltigVon, Key = Id.ToString() });
            if (oldPoco.GueltigBis != this.GueltigBis)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "GueltigBis", NewValue = this.GueltigBis, OldValue = oldPoco.GueltigBis, Key = Id.ToString() });
            if (oldPoco.Mindestmenge != this.Mindestmenge)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Mindestmenge", NewValue = this.Mindestmenge, OldValue = oldPoco.Mindestmenge, Key = Id.ToString() });
            if (oldPoco.Maximalmenge != this.Maximalmenge)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Maximalmenge", NewValue = this.Maximalmenge, OldValue = oldPoco.Maximalmenge, Key = Id.ToString() });
            if (oldPoco.Text != this.Text)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Text", NewValue = this.Text, OldValue = oldPoco.Text, Key = Id.ToString() });
            if (oldPoco.Bezeichnung != this.Bezeichnung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Bezeichnung", NewValue = this.Bezeichnung, OldValue = oldPoco.Bezeichnung, Key = Id.ToString() });
            if (oldPoco.Hersteller != this.Hersteller)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Hersteller", NewValue = this.Hersteller, OldValue = oldPoco.Hersteller, Key = Id.ToString() });
            if (oldPoco.AblaufKennzeichen != this.AblaufKennzeichen)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "AblaufKennzeichen", NewValue = this.AblaufKennzeichen, OldValue = oldPoco.AblaufKennzeichen, Key = Id.ToString() });
            if (oldPoco.SuchtgiftKennzeichen != this.SuchtgiftKennzeichen)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "SuchtgiftKennzeichen", NewValue = this.SuchtgiftKennzeichen, OldValue = oldPoco.SuchtgiftKennzeichen, Key = Id.ToString() });
            if (oldPoco.Lagerhinweis != this.Lagerhinweis)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Lagerhinweis", NewValue = this.Lagerhinweis, OldValue = oldPoco.Lagerhinweis, Key = Id.ToString() });
            if (oldPoco.Kodex != this.Kodex)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Kodex", NewValue = this.Kodex, OldValue = oldPoco.Kodex, Key = Id.ToString() });
            if (oldPoco.KodexFolgemonat != this.KodexFolgemonat)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "KodexFolgemonat", NewValue = this.KodexFolgemonat, OldValue = oldPoco.KodexFolgemonat, Key = Id.ToString() });
            if (oldPoco.AEP != this.AEP)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "AEP", NewValue = this.AEP, OldValue = oldPoco.AEP, Key = Id.ToString() });
            if (oldPoco.AEPFolgemonat != this.AEPFolgemonat)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "AEPFolgemonat", NewValue = this.AEPFolgemonat, OldValue = oldPoco.AEPFolgemonat, Key = Id.ToString() });
            if (oldPoco.MengeBestellung != this.MengeBestellung)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "MengeBestellung", NewValue = this.MengeBestellung, OldValue = oldPoco.MengeBestellung, Key = Id.ToString() });
            if (oldPoco.Ekf != this.Ekf)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Ekf", NewValue = this.Ekf, OldValue = oldPoco.Ekf, Key = Id.ToString() });
            if (!(oldPoco.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? (oldPoco.FreigegebenDurch == this.FreigegebenDurch)))
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "FreigegebenDurch", NewValue = this.FreigegebenDurch, OldValue = oldPoco.FreigegebenDurch, Key = Id.ToString() });
            if (oldPoco.EinkaufMenge != this.EinkaufMenge)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufMenge", NewValue = this.EinkaufMenge, OldValue = oldPoco.EinkaufMenge, Key = Id.ToString() });
            if (oldPoco.EinkaufWert != this.EinkaufWert)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufWert", NewValue = this.EinkaufWert, OldValue = oldPoco.EinkaufWert, Key = Id.ToString() });
            if (oldPoco.EinkaufRabatt != this.EinkaufRabatt)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufRabatt", NewValue = this.EinkaufRabatt, OldValue = oldPoco.EinkaufRabatt, Key = Id.ToString() });
            if (oldPoco.Lagerstand != this.Lagerstand)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "Lagerstand", NewValue = this.Lagerstand, OldValue = oldPoco.Lagerstand, Key = Id.ToString() });
            if (oldPoco.EinkaufMengeUeberweiser != this.EinkaufMengeUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufMengeUeberweiser", NewValue = this.EinkaufMengeUeberweiser, OldValue = oldPoco.EinkaufMengeUeberweiser, Key = Id.ToString() });
            if (oldPoco.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufWertUeberweiser", NewValue = this.EinkaufWertUeberweiser, OldValue = oldPoco.EinkaufWertUeberweiser, Key = Id.ToString() });
            if (oldPoco.EinkaufMengeOhneUeberweiser != this.EinkaufMengeOhneUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufMengeOhneUeberweiser", NewValue = this.EinkaufMengeOhneUeberweiser, OldValue = oldPoco.EinkaufMengeOhneUeberweiser, Key = Id.ToString() });
            if (oldPoco.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "EinkaufWertOhneUeberweiser", NewValue = this.EinkaufWertOhneUeberweiser, OldValue = oldPoco.EinkaufWertOhneUeberweiser, Key = Id.ToString() });
            if (!(oldPoco.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (oldPoco.ZuAktionenSession == this.ZuAktionenSession)))
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "ZuAktionenSession", NewValue = this.ZuAktionenSession, OldValue = oldPoco.ZuAktionenSession, Key = Id.ToString() });
            if (oldPoco.LagerKennzeichen != this.LagerKennzeichen)
                changed.Add(new ChangedPropertyPoco { Class = "KontraktPositionPoco", Property = "LagerKennzeichen", NewValue = this.LagerKennzeichen, OldValue = oldPoco.LagerKennzeichen, Key = Id.ToString() });
            return changed;
        }

        public override Boolean EqualsFull(Object obj)
        {
            var rhs = obj as KontraktPositionPoco;
            if (rhs == null)
                return false;
            if (rhs.Id != this.Id)
                return false;
            if (!(rhs.ZuKontrakt?.EqualsFull(this.ZuKontrakt) ?? (rhs.ZuKontrakt == this.ZuKontrakt)))
                return false;
            if (rhs.PZN != this.PZN)
                return false;
            if (!(rhs.TeilVonMg?.EqualsFull(this.TeilVonMg) ?? (rhs.TeilVonMg == this.TeilVonMg)))
                return false;
            if (rhs.GueltigVon != this.GueltigVon)
                return false;
            if (rhs.GueltigBis != this.GueltigBis)
                return false;
            if (rhs.Mindestmenge != this.Mindestmenge)
                return false;
            if (rhs.Maximalmenge != this.Maximalmenge)
                return false;
            if (rhs.Text != this.Text)
                return false;
            if (rhs.Bezeichnung != this.Bezeichnung)
                return false;
            if (rhs.Hersteller != this.Hersteller)
                return false;
            if (rhs.AblaufKennzeichen != this.AblaufKennzeichen)
                return false;
            if (rhs.SuchtgiftKennzeichen != this.SuchtgiftKennzeichen)
                return false;
            if (rhs.Lagerhinweis != this.Lagerhinweis)
                return false;
            if (rhs.Kodex != this.Kodex)
                return false;
            if (rhs.KodexFolgemonat != this.KodexFolgemonat)
                return false;
            if (rhs.AEP != this.AEP)
                return false;
            if (rhs.AEPFolgemonat != this.AEPFolgemonat)
                return false;
            if (rhs.MengeBestellung != this.MengeBestellung)
                return false;
            if (rhs.Ekf != this.Ekf)
                return false;
            if (!(rhs.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? (rhs.FreigegebenDurch == this.FreigegebenDurch)))
                return false;
            if (rhs.EinkaufMenge != this.EinkaufMenge)
                return false;
            if (rhs.EinkaufWert != this.EinkaufWert)
                return false;
            if (rhs.EinkaufRabatt != this.EinkaufRabatt)
                return false;
            if (rhs.Lagerstand != this.Lagerstand)
                return false;
            if (rhs.EinkaufMengeUeberweiser != this.EinkaufMengeUeberweiser)
                return false;
            if (rhs.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                return false;
            if (rhs.EinkaufMengeOhneUeberweiser != this.EinkaufMengeOhneUeberweiser)
                return false;
            if (rhs.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                return false;
            if (!(rhs.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (rhs.ZuAktionenSession == this.ZuAktionenSession)))
                return false;
            if (rhs.LagerKennzeichen != this.LagerKennzeichen)
                return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new KontraktPositionPoco();
        }

        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as KontraktPositionPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KontraktPositionPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuKontrakt = this.ZuKontrakt;
            dest.PZN = this.PZN;
            dest.TeilVonMg = this.TeilVonMg;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Mindestmenge = this.Mindestmenge;
            dest.Maximalmenge = this.Maximalmenge;
            dest.Text = this.Text;
            dest.Bezeichnung = this.Bezeichnung;
            dest.Hersteller = this.Hersteller;
            dest.AblaufKennzeichen = this.AblaufKennzeichen;
            dest.SuchtgiftKennzeichen = this.SuchtgiftKennzeichen;
            dest.Lagerhinweis = this.Lagerhinweis;
            dest.Kodex = this.Kodex;
            dest.KodexFolgemonat = this.KodexFolgemonat;
            dest.AEP = this.AEP;
            dest.AEPFolgemonat = this.AEPFolgemonat;
            dest.MengeBestellung = this.MengeBestellung;
            dest.Ekf = this.Ekf;
            dest.FreigegebenDurch = this.FreigegebenDurch;
            dest.EinkaufMenge = this.EinkaufMenge;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.Lagerstand = this.Lagerstand;
            dest.EinkaufMengeUeberweiser = this.EinkaufMengeUeberweiser;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufMengeOhneUeberweiser = this.EinkaufMengeOhneUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
            dest.ZuAktionenSession = this.ZuAktionenSession;
            dest.LagerKennzeichen = this.LagerKennzeichen;
        }

        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as KontraktPositionPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KontraktPositionPoco but of type {0}.", destination.GetType()), "destination");

            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            dest.ZuKontrakt = this.ZuKontrakt?.CopyDeep();
            dest.PZN = this.PZN;
            dest.TeilVonMg = this.TeilVonMg?.CopyDeep();
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Mindestmenge = this.Mindestmenge;
            dest.Maximalmenge = this.Maximalmenge;
            dest.Text = this.Text;
            dest.Bezeichnung = this.Bezeichnung;
            dest.Hersteller = this.Hersteller;
            dest.AblaufKennzeichen = this.AblaufKennzeichen;
            dest.SuchtgiftKennzeichen = this.SuchtgiftKennzeichen;
            dest.Lagerhinweis = this.Lagerhinweis;
            dest.Kodex = this.Kodex;
            dest.KodexFolgemonat = this.KodexFolgemonat;
            dest.AEP = this.AEP;
            dest.AEPFolgemonat = this.AEPFolgemonat;
            dest.MengeBestellung = this.MengeBestellung;
            dest.Ekf = this.Ekf;
            dest.FreigegebenDurch = this.FreigegebenDurch?.CopyDeep();
            dest.EinkaufMenge = this.EinkaufMenge;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.Lagerstand = this.Lagerstand;
            dest.EinkaufMengeUeberweiser = this.EinkaufMengeUeberweiser;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufMengeOhneUeberweiser = this.EinkaufMengeOhneUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
            dest.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
            dest.LagerKennzeichen = this.LagerKennzeichen;
        }
        #endregion

        #region Beziehungen der Aktionen-Session (nicht gespeichert)

        /// <summary>
        /// Zeigt an ob GueltigBis nicht gesetzt ist (gültig bis auf Widerruf).
        /// </summary>
        public Boolean GueltigBisWiderruf => !GueltigBis.HasValue;

        /// <summary>
        /// Staffeln der Position (eigene und von der Mischgruppe übernommene); genau eine davon
        /// ist die Staffel nur für die Session (OnlyForSession).
        /// </summary>
        public ImmutableList<KonditionStaffelPoco> Staffeln { get; set; } = ImmutableList<KonditionStaffelPoco>.Empty;

        /// <summary>
        /// Alle Positionen der Session mit derselben PZN, diese eingeschlossen.
        /// </summary>
        public ImmutableList<KontraktPositionPoco> SameArtikel { get; set; } = ImmutableList<KontraktPositionPoco>.Empty;

        /// <summary>
        /// Wirksamkeit für die Standardsortierung (höher zuerst, vor der Bekanntheit); nicht gespeichert.
        /// </summary>
        public int Wirksamkeit { get; set; }

        /// <summary>
        /// Bekanntheit für die Standardsortierung (höher zuerst); nicht gespeichert.
        /// </summary>
        public int Bekanntheit { get; set; }

        /// <summary>
        /// Rabatte je Auftrag, die dieser Position zugeordnet sind, nach Belegdatum sortiert.
        /// </summary>
        public ImmutableList<AktionenAuftragRabattPoco> AuftragZuordnungen { get; set; } = ImmutableList<AktionenAuftragRabattPoco>.Empty;

        /// <summary>
        /// Vorgänger-Artikel laut Produktverknüpfung; null wenn keine.
        /// </summary>
        public List<AktionenProduktVerknuepfungPoco> Vorgaenger { get; set; }

        /// <summary>
        /// Nachfolger-Artikel laut Produktverknüpfung; null wenn keine.
        /// </summary>
        public List<AktionenProduktVerknuepfungPoco> Nachfolger { get; set; }

        /// <summary>
        /// Die Staffel, an der der geplante Rabatt der Session hängt; null solange keiner geplant ist.
        /// </summary>
        public KonditionStaffelPoco SessionRabattStaffel => Staffeln.FirstOrDefault(s => s.SessionRabatt.HasValue);

        /// <summary>
        /// Der geplante Rabatt der Session; leer (default) solange keiner geplant ist.
        /// </summary>
        public RabattGeplant SessionRabatt => SessionRabattStaffel?.SessionRabatt ?? default(RabattGeplant);

        /// <summary>
        /// Die Kondition der Position, wie sie die Session-Staffel referenziert.
        /// </summary>
        public KonditionPoco CurrentKondition => Staffeln.FirstOrDefault(s => s.OnlyForSession)?.ZuKPKondition
            ?? Staffeln.FirstOrDefault(s => s.ZuKPKondition != null)?.ZuKPKondition;

        /// <summary>
        /// Die erreichte Staffel für Menge und Wert: unter den Staffeln, deren Mindestmenge und
        /// Mindestwert (soweit gesetzt) erreicht sind, die höchste; null wenn keine erreicht ist.
        /// </summary>
        public static KonditionStaffelPoco GetActiveStaffelFor(int menge, decimal wert, IEnumerable<KonditionStaffelPoco> staffeln)
        {
            return staffeln
                .Where(s => (s.Staffelmenge == null || menge >= s.Staffelmenge.Value)
                         && (s.Staffelwert == null || wert >= s.Staffelwert.Value))
                .OrderBy(s => s.Staffelmenge ?? 0)
                .ThenBy(s => s.Staffelwert ?? 0m)
                .LastOrDefault();
        }

        /// <summary>
        /// Wie <see cref="GetActiveStaffelFor(int, decimal, IEnumerable{KonditionStaffelPoco})"/>, für Elemente,
        /// die eine Staffel tragen: liefert das Element, dessen Staffel erreicht ist.
        /// </summary>
        public static T GetActiveStaffelFor<T>(int menge, decimal wert, IEnumerable<T> staffeln, Func<T, KonditionStaffelPoco> staffelSelector)
            where T : class
        {
            var list = staffeln.ToList();
            var active = GetActiveStaffelFor(menge, wert, list.Select(staffelSelector));
            return active == null ? null : list.FirstOrDefault(x => staffelSelector(x) == active);
        }

        /// <summary>
        /// Die erreichte (echte) Staffel der Position für eine Bestellmenge, mit der Menge und dem
        /// Wert (Menge x AEP), nach denen sie bestimmt wurde.
        /// </summary>
        public (KonditionStaffelPoco staffel, int menge, decimal wert) GetActiveKpStaffelFor(int menge)
        {
            decimal wert = menge * AEP;
            var staffel = GetActiveStaffelFor(menge, wert, Staffeln.Where(x => !x.OnlyForSession && x.ZuKPKondition != null));
            return (staffel, menge, wert);
        }

        /// <summary>
        /// Bestellwert der Session: Bestellmenge x AEP.
        /// </summary>
        public decimal BestellWert => MengeBestellung * AEP;

        /// <summary>
        /// True, wenn Bestellmenge und bisheriger Einkauf die Mindestmenge der Position erreichen
        /// (ohne Mindestmenge immer erreicht).
        /// </summary>
        public bool MindestBestellMengeErreicht => Mindestmenge == 0 || MengeBestellung + EinkaufMenge >= Mindestmenge;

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
        public class KeyEqualityComparer : IEqualityComparer<KontraktPositionPoco>
        {
            public Boolean Equals(KontraktPositionPoco obj1, KontraktPositionPoco obj2)
            {
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }

            public Int32 GetHashCode(KontraktPositionPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
