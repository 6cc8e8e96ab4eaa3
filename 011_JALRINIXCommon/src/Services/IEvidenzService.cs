using System;
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service für die Verwaltung von Evidenzen.
    /// </summary>
    public interface IEvidenzService
    {
        /// <summary>
        /// Lädt den Datensatz aus der Datenbank, auf den das Poco verweist.
        /// </summary>
        /// <param name="evidenzPoco">
        /// Vom führenden Objekt.
        /// </param>
        /// <returns>
        /// Aktuellen und vollständgien Datensatz aus der Datenbank.
        /// </returns>
        EvidenzPoco FindEvidenz(EvidenzPoco evidenzPoco);

        /// <summary>
        /// Holt alle Evidenzen entsprechend des übergebenen <paramref name="poco"/>.
        /// </summary>
        /// <param name="poco">Webshop-Schnittstelle</param>
        /// <param name="von">Optionale Untergrenze für Evidenz-Datum</param>
        /// <param name="bis">Optionale Obergrenze für Evidenz-Datum</param>
        /// <param name="nurMitDifferenzen">Optionaler Filter: Nur Evidenzen mit Artikelunterschied</param>
        /// <param name="freigegeben">Optionaler Filter: true, wenn bestätigt</param>
        /// <returns>Gefunden</returns>
        IEnumerable<EvidenzPoco> FindEvidenzen(
            ArchiveNodePoco poco,
            bool? freigegeben = false,
            DateTime? von = null,
            DateTime? bis = null,
            bool? nurMitDifferenzen = null);

        /// <summary>
        /// bestimmte Anzahl aller offenen Evidenzen gruppiert nach <see cref="RekkoLieferant"/> abfragen.
        /// </summary>
        /// <param name="rekoLieferant"></param>
        /// <returns></returns>
        ICollection<(ArchiveNodePoco, int)> CountOffene(ArchiveNodePoco rekoLieferant);

        /// <summary>
        /// Prüft ob die gegebene Evidenz ohne fachliche Prüfung gestrichen werden kann.
        /// </summary>
        /// <param name="evidenz"></param>
        /// <returns></returns>
        bool CanEvidenzTurboStreichen(EvidenzPoco evidenz);

        /// <summary>
        /// Kept only for existing callers; new code uses EvidenzPoco.IsZeroEvidenz.
        /// </summary>
        [Obsolete("See EvidenzPoco.IsZeroEvidenz")]
        bool IsEmptyEvidenz(EvidenzPoco evidenz);

        /// <summary>
        /// Erstellt, änders oder entfernt die angegebenen Evidenzen, nimmt Rückprallevidenzen mit auf.
        /// Fügt neue Agenden hinzu falls benötigt.
        /// </summary>
        /// <param name="evidenzen">EvidenzPocos, welche verändert oder erstellt werden sollen.</param>
        /// <returns>Ggf. neu erstellte Agenden für Positionsübersicht oder EvidenzNochOffen</returns>
        List<AgendaPoco> CreateUpdateDeleteEvidenz(EvidenzPoco evidenz);

        /// <summary>
        /// Ergänzt die Evidenzen um verlangte Rückpralle und fasst diese sowie die gelesene 
        /// Evidenz in einem Tupel zurück.
        /// </summary>
        /// <param name="evidenz"></param>
        /// <returns>
        /// (gelesener Datensatz, Folgeevidenzkette)
        /// </returns>
        List<AgendaPoco> UpdateEvidenz(EvidenzPoco evidenz);

        /// <summary>
        /// Writes only the remark, not the rest of the record.
        /// </summary>
        void UpdateBemerkung(EvidenzPoco poco);

        /// <summary>
        /// useEvidenzBemerkung decides whether the record's own remark goes into the summary text.
        /// </summary>
        string GetTextualSummary(AgendaPoco agendaPoco, bool useEvidenzBemerkung);

        /// <summary>
        /// The complaint reasons offered depend on the record type and on whether an article is
        /// present.
        /// </summary>
        List<ReklamationsGrund> ReklamationsgruendeFor(EvidenzArt evidenzArt, bool hatArtikel);

        /// <summary>
        /// Runs matching over all documents; returns whether anything changed.
        /// </summary>
        bool PerformBelegMatching();

        /// <summary>
        /// Loads the document matches for one delivery note line.
        /// </summary>
        IEnumerable<EvidenzMatchPoco> FindEvidenzMatchings(AlphascheinPositionPoco alphascheinPosition);

        /// <summary>
        /// Lädt die Belegmatches auf eine Evidenz.
        /// </summary>
        /// <param name="poco"></param>
        /// <returns></returns>
        IEnumerable<EvidenzMatchPoco> FindEvidenzMatchings(EvidenzPoco poco);

        /// <summary>
        /// Sucht alle als Offen markierte Evidenzen für ein <paramref name="poco"/>.
        /// </summary>
        /// <param name="poco">entweder KundeArchiveNode oder LieferantArchiveNode</param>
        /// <returns>Gefundene Evidenzen</returns>
        IEnumerable<EvidenzPoco> FindOffene(ArchiveNodePoco poco);

        /// <summary>
        /// Sucht anhand der Primary Keys (Filiale, Datum, Artikelnummer und MenageLieferant) nach einer vorhandenen Evidenz.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        EvidenzPoco FindByPkEager(EvidenzPoco position);

        /// <summary>
        /// The void overload works on a delivery note line; the one below works on a record,
        /// returns it, and with streicheOhneBeleg can strike it without a document.
        /// </summary>
        void UpdateEvidenzVorschlaege(
            AlphascheinPositionPoco position,
            IEnumerable<EvidenzMatchPoco> evidenzVorschlaege,
            EvidenzPoco folgeevidenz);

        EvidenzPoco UpdateEvidenzVorschlaege(
            EvidenzPoco evidenz,
            IEnumerable<EvidenzMatchPoco> evidenzVorschlaege,
            EvidenzPoco folgeevidenz,
            bool streicheOhneBeleg = false);

        /// <summary>
        /// Wenn für die gegebene Evidenz bereits eine Folgeevidenz vorhanden ist, werden die gematchten Belege verworfen.
        /// Ansonsten wird der Aufruf auf <see cref="EvidenzRueckprallService"/> geroutet.
        /// </summary>
        /// <param name="poco"></param>
        /// <returns></returns>
        (EvidenzPoco, EvidenzPoco) StreichungAufheben(EvidenzPoco poco);

        /// <summary>
        /// Reports whether the record already has a completed agenda entry.
        /// </summary>
        bool EvidenzHatErledigteAgenda(EvidenzPoco poco);

        /// <summary>
        /// Berechnet die Folgeevidenz zur übergebenen Position mit dem spezifierten Match.
        /// </summary>
        /// <param name="poco"></param>
        /// <param name="matchAkzeptiert"></param>
        /// <returns></returns>
        EvidenzPoco CalculateFolgeevidenz(AlphascheinPositionPoco poco, List<EvidenzMatchPoco> matchesAkzeptiert);

        /// <summary>
        /// Berechnet die Folgeevidenz der übergebenen Evidenz mit den spezifierten Matches.
        /// </summary>
        /// <param name="evidenzPoco"></param>
        /// <param name="evidenzMatchPoco"></param>
        /// <returns></returns>
        EvidenzPoco CalculateFolgeevidenz(EvidenzPoco poco, List<EvidenzMatchPoco> belegMatchesAkzeptiert);

        /// <summary>
        /// Berechnet die Folgeevidenz der gegebenen Evidenz mit dem angegeben Match.
        /// </summary>
        /// <param name="poco"></param>
        /// <param name="matchAkzeptiert"></param>
        /// <returns></returns>
        /// eigentlich private
        EvidenzPoco CalculateFolgeevidenz(EvidenzMatchPoco matchAkzeptiert);

        /// <summary>
        /// Sucht die Folgeevidenz zur übergebenen Position.
        /// </summary>
        /// <param name="poco"></param>
        /// <returns></returns>
        EvidenzPoco FindFolgeevidenz(AlphascheinPositionPoco poco);

        /// <summary>
        /// Sucht die Folgeevidenz zur übergebenen Evidenz.
        /// </summary>
        /// <param name="poco"></param>
        /// <returns></returns>
        EvidenzPoco FindFolgeevidenz(EvidenzPoco poco);

        /// <summary>
        /// Sucht zu einer Evidenz die eine Folgeevidenz die auf den Beleg verweist und liefert diese zurück.
        /// </summary>
        /// <param name="evidenzPoco">Evidenz zu deren Belegvorgänger gesucht werden soll</param>
        /// <returns>Folgeevidenz zu der <paramref name="evidenzPoco"/></returns>
        EvidenzPoco FindFolgeevidenzBeleg(EvidenzPoco evidenzPoco);

        /// <summary>
        /// Returns the delivery note line the record refers to.
        /// </summary>
        AlphascheinPositionPoco FindBelegPosition(EvidenzPoco poco);

        /// <summary>
        /// Findet die Evidenz zum Scheckstart.
        /// Verwendet die Treenodiens zur Zuordnung eines Startbeleges zu einem Rekolieferanten.
        /// </summary>
        /// <param name="alphascheine">CACHE</param>
        /// <param name="tageslieferscheine">CACHE</param>
        /// <param name="gutschriften">CACHE</param>
        /// <param name="rechnungen">CACHE</param>
        /// <returns></returns>
        IEnumerable<EvidenzPoco> FindByBelegkette(
            IEnumerable<AlphascheinPoco> alphascheine,
            IEnumerable<TageslieferscheinPoco> tageslieferscheine,
            IEnumerable<GutschriftPoco> gutschriften,
            IEnumerable<RechnungPoco> rechnungen);

        /// <summary>
        /// Adds the records reachable from startBelege to the shared chain cache.
        /// </summary>
        void FillBelegkette(
            BelegketteCache belegkette, 
            EvidenzPoco[] startBelege);
    }
}
