using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;


namespace JALRINIX.Common.Model.DAO
{
	public interface IAlphascheinDao
        : IDataAccess<AlphascheinPoco>
    {
        /// <summary>
        /// Liefert alle Alphascheine eines Vertriebsweges.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Alphascheine, die ein User freigegeben hat.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Alphascheine eines Tageslieferscheines.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Alphascheine mit einer Gutschrift
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert alle Alphascheine, deren Freigabe durch einen Alphaschein aufgehoben wurde.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Alphascheine eines RekoLieferanten.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Liefert alle Alphascheine, welche aus einem Alphaschein herausgelöst wurden.
        /// </summary>
        ICollection<AlphascheinPoco> FindByFKeyHerausgeloestVon(AlphascheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Null filters are skipped. The erwartetePosInsertAt callback gives the index at which an
        /// expected position is put into the list.
        /// </summary>
        ICollection<AlphascheinPoco> FindEager(
            ArchiveNodePoco rekoLieferant,
            AlphascheinTyp[] typen,
            bool? freigegeben,
            Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt,
            TageslieferscheinPoco tageslieferschein = null,
            GutschriftPoco gutschrift = null,
            DateTime? von = null,
            DateTime? bis = null,
            bool? nurMitDifferenzen = null);

        /// <summary>
        /// This loads the given keys eagerly, placing expected positions with the same callback.
        /// </summary>
        ICollection<AlphascheinPoco> FindEager(
            ICollection<AlphascheinPoco> primaryKeys,
            Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt);

        /// <summary>
        /// This is the single-key form: it loads one delivery note with its positions in place.
        /// </summary>
        AlphascheinPoco FindEager(
            AlphascheinPoco primaryKey,
            Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt);

        /// <summary>
        /// Findet die Alphascheine anhand der Belegnummer
        /// </summary>
        /// <param name="belegnummer">Die Belegnummer</param>
        /// <param name="typen">Typen, welche in die Liste entsprechen</param>
        /// <param name="rekoLieferanten">Die Reko-Lieferanten</param>
        /// <param name="von">Von einem benötigte Datum als Grenze</param>
        /// <param name="bis">Bis einem benötigte Datum als Grenze</param>
        /// <returns>Alle gefundenen Alphascheine, welche der Belegnummer entsprechen.<see cref="AlphascheinPoco"/></returns>
        ICollection<AlphascheinPoco> FindByBelegnummer(
            string belegnummer,
            AlphascheinTyp[] typen,
            ICollection<ArchiveNodePoco> rekoLieferanten = null,
            DateTime? von = null,
            DateTime? bis = null);

        /// <summary>
        /// This works like FindByBelegnummer but matches on the external system reference.
        /// </summary>
        ICollection<AlphascheinPoco> FindByExternalSystemRef(
            string externalSystemRef,
            AlphascheinTyp[] typen,
            ICollection<ArchiveNodePoco> rekoLieferanten = null,
            DateTime? von = null,
            DateTime? bis = null);

        /// <summary>
        /// The freigegeben flag narrows the result; null means no narrowing.
        /// </summary>
        ICollection<AlphascheinPoco> FindExpectedFor(
            WareneingangPoco wareneingang,
            bool? freigegeben = null);

        /// <summary>
        /// Findet den ersten Alphaschein einer Bestellung mit der angegebenen Bestellnummer
        /// </summary>
        /// <param name="bestellnummer">Bestellnummer, nach der gesucht wird</param>
        /// <returns>AlphascheinPoco, falls es einen Alphaschein mit der Bestellnummer gibt, null sonst</returns>
        AlphascheinPoco FindEarliestByBestellnummer(string bestellnummer);

        /// <summary>
        /// Release date and releasing user are set on all the given delivery notes in one call.
        /// </summary>
        void UpdateFreigabe(
            IEnumerable<AlphascheinPoco> alphascheinToUpdate,
            DateTime? freigabeDatum,
            UserPoco freigegebenDurch);
        /// <summary>
        /// Aktualisiert die gebufferten Felder zu den Alphaschein-Positionen.
        /// </summary>
        /// <param name="alphaschein">der zu aktualisierende Alphaschein</param>
        void UpdateTlPosMatchFields(AlphascheinPoco alphaschein);
        /// <summary>
        /// liefert Alphascheine anhand ihrer Schlüssel
        /// </summary>
        /// <param name="primaryKeys">Schlüssel, welche zu suchbedingung verbunden;
        /// Wenn null, nur die Relationen verwenden</param>
        /// <param name="includeRelations">Ob angehängte PocoInstanzen aufgefullt werden sollen</param>
        /// <returns>Ergebnis der Abfrage</returns>
        IEnumerable<AlphascheinPoco> FindByKeyFast(IEnumerable<AlphascheinPoco> primaryKeys, bool includeRelations = true);

        /// <summary>
        /// Findet die durch nur nicht abgerechnete Staffelscheine aufgefüllten Alpahscheine bzw. diese selbst.
        /// </summary>
        /// <param name="primaryKeys">Alphascheine, welche zu suchbedingung verbunden;
        /// Wenn null, nur die Relationen verwenden</param>
        /// <returns>Ergebnis der Abfrage</returns>
        ICollection<AlphascheinPoco> FindKeysSammelfreigabe(ICollection<AlphascheinPoco> primaryKeys);

        /// <summary>
        /// Höchste relevante Nummer in der Spalte CALP_N_NMR_FGEGB finden
        /// </summary>
        /// <returns>Höchste relevante Nummer</returns>
        int GetNextFreigegebenNummer();

        /// <summary>
        /// This returns one count for each supplier and type pair, filtered like FindEager.
        /// </summary>
        ICollection<(ArchiveNodePoco RekoLieferant, AlphascheinTyp Typ, int Anzahl)> Count(
            ArchiveNodePoco rekoLieferant,
            AlphascheinTyp[] typen,
            bool? freigegeben,
            DateTime? von,
            DateTime? bis);

        /// <summary>
        /// This returns the delivery notes taken out of the given source.
        /// </summary>
        ICollection<AlphascheinPoco> FindHerausgeloestVon(AlphascheinPoco quelle);
    }
}
