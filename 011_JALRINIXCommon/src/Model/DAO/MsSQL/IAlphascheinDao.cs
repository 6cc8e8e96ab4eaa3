using System;
using System.Collections.Generic;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public interface IAlphascheinDao : IDataAccess<AlphascheinPoco>, IQueryRangeDataAccess<AlphascheinPoco>, IQueryDataAccess<AlphascheinPoco>, IReadDataAccess<AlphascheinPoco>, IWriteDataAccess<AlphascheinPoco>, IResetData
    {

        #region Filtered methods

        /// <summary>
        /// Gibt die Alphascheine aus der Datenbank mitsamt den Wareneingangspositionen gematcht auf die Alphaschein zurück.
        /// </summary>
        /// <remarks>Änderungen, die eine neue SQL-Query erzwingen, müssen hier zwangsläufig in ceDatenbank eingepflegt werden!</remarks>
        /// <param name="rekoLieferant"></param>
        /// <param name="typen">Die gewünschten Alphascheintypen</param>
        /// <param name="freigegeben">Soll neben der Freigabeart auch nach fregegeben und noch nicht freigegeben gefiltert werden</param>
        /// <param name="erwartetePosInsertAt">Funktion, um die Position einzufügen, wenn keine Wareneingangsposition vorhanden ist. Gibt den zuvorstehenden Index zurück</param>
        /// <param name="tageslieferschein">Alphascheine zu einem bestimmten Tageslieferschein.</param>
        /// <param name="gutschrift">Alphascheine zu einer bestimmten Gutschrift.</param>
        /// <param name="nurMitDifferenzen">Flag um nur Alphascheine zu erhalten, die Differenzen haben</param>
        /// <returns></returns>
        ICollection<AlphascheinPoco> FindEager(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, bool? freigegeben, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt,
            TageslieferscheinPoco tageslieferschein = null, GutschriftPoco gutschrift = null, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null);
        /// <summary>
        /// Gibt die Alphascheine aus der Datenbank mitsamt den Wareneingangspositionen gematcht auf die Alphascheine zurück.
        /// </summary>
        /// <remarks>Änderungen, die eine neue SQL-Query erzwingen, müssen hier zwangsläufig in ceDatenbank eingepflegt werden!</remarks>
        ICollection<AlphascheinPoco> FindEager(ICollection<AlphascheinPoco> primaryKeys, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt);
        /// <summary>
        /// Gibt den eins Alphascheine aus der Datenbank mitsamt den Wareneingangspositionen gematcht auf wenn vorhanden die Alphaschein zurück.
        /// </summary>
        /// <remarks>Änderungen, die eine neue SQL-Query erzwingen, müssen hier zwangsläufig in ceDatenbank eingepflegt werden!</remarks>
        AlphascheinPoco FindEager(AlphascheinPoco primaryKey, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt);

        /// <summary>
        /// Aktualisiert die Felder für Erwartet / Nicht Erwartet
        /// </summary>
        void UpdateTlPosMatchFields(AlphascheinPoco poco);

        /// <summary>
        /// Findet die Alphascheine die <paramref name="belegnummer"/> zugeordnet sind.
        /// </summary>
        /// <param name="belegnummer"></param>
        /// <param name="typen">Die gewünschten Alphascheintypen</param>
        /// <param name="rekoLieferanten"></param>
        /// <param name="von"></param>
        /// <param name="bis"></param>
        /// <returns></returns>
        ICollection<AlphascheinPoco> FindByBelegnummer(string belegnummer, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis);
        
        /// <summary>
        /// Findet die Alphascheine die <paramref name="externalSystemRef"/> zugeordnet sind.
        /// </summary>
        ICollection<AlphascheinPoco> FindByExternalSystemRef(string externalSystemRef, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis);

        /// <summary>
        /// Findet alle Alphascheine, die der angegeben Wareneingang mit dem aktuellen Auftrag zuordnet.
        /// </summary>
        ICollection<AlphascheinPoco> FindExpectedFor(WareneingangPoco wareneingang, bool? freigegeben);
        
        /// <summary>
        /// Returns key-only objects for the given Alphascheine and for every other Alphaschein that
        /// shares an approval number with them. An empty input gives an empty result.
        /// </summary>
        ICollection<AlphascheinPoco> FindKeysSammelfreigabe(ICollection<AlphascheinPoco> primaryKeys);

        /// <summary>
        /// Findet den ersten Alphaschein zu einer Bestellnummer.
        /// </summary>
        /// <param name="bestelnummer"></param>
        /// <returns></returns>
        AlphascheinPoco FindEarliestByBestellnummer(String bestelnummer);

        /// <summary>
        /// Gibt die nächste Freigegebennummer zurück.
        /// </summary>
        /// <returns></returns>
        Int32 GetNextFreigegebenNummer();

        /// <summary>
        /// Zählt die Alphascheine je Reko-Lieferant und Typ.
        /// </summary>
        /// <param name="rekoLieferant"></param>
        /// <param name="typen">Die gewünschten Alphascheintypen</param>
        /// <param name="freigegeben"></param>
        /// <param name="von"></param>
        /// <param name="bis"></param>
        /// <returns></returns>
        ICollection<(ArchiveNodePoco rekoLieferant, AlphascheinTyp typ, Int32 anzahl)> Count(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, Boolean? freigegeben, DateTime? von, DateTime? bis);

        /// <summary>
        /// Gibt alle current Alphascheine zurück, die vom Quellwert herausgelöst wurden.
        /// </summary>
        /// <param name="quelle"></param>
        ICollection<AlphascheinPoco> FindHerausgeloestVon(AlphascheinPoco quelle);

        #endregion Filtered methods
    }
}
