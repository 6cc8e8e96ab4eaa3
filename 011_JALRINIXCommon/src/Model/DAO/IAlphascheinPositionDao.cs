using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Positions belong to one header and carry their release state.
	/// </summary>
	public interface IAlphascheinPositionDao
        : IDataAccess<AlphascheinPositionPoco>
    {
        /// <summary>
        /// Liefert alle Positionen eines Alphascheinkopfes.
        /// </summary>
        ICollection<AlphascheinPositionPoco> FindByFKeyKopf(AlphascheinPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert alle Positionen, von welche ein bestimmten Benutzer die Freigabe machte.
        /// </summary>
        ICollection<AlphascheinPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Positionen ohne Freigabedatum.
        /// </summary>
        ICollection<AlphascheinPositionPoco> FindOffene();
        /// <summary>
        /// Diese Operation bestätigt die Alphaschein-Positionen
        /// </summary>
        /// <param name="alphascheinPositionenToUpdate">Die Alphascheinpositionen, die freigegeben werden</param>
        /// <param name="freigabeDatum">Das Freigabedatum</param>
        /// <param name="freigegebenDurch">Der Freigeber</param>
        void UpdateFreigabe(List<AlphascheinPositionPoco> alphascheinPositionenToUpdate, System.DateTime? freigabeDatum, UserPoco freigegebenDurch);

        /// <summary>
        /// liefert Alphascheinpositionen anhand ihrer Schlüssel
        /// </summary>
        /// <param name="primaryKeys">Schlüssel, welche zu suchbedingung verbunden;
        /// Wenn null, nur die Relationen verwenden</param>
        /// <param name="includeRelations">Ob angehängte PocoInstanzen aufgefullt werden sollen</param>
        /// <returns>Ergebnis der Abfrage</returns>
        ICollection<AlphascheinPositionPoco> FindByKeyFast(IEnumerable<AlphascheinPositionPoco> primaryKeys, bool includeRelations);

        /// <summary>
        /// Findet alle kommissionierten Positionen, für die keine Berechnung existiert
        /// und für die es einen Wareneingang oder eine Nachbildung gibt.
        /// </summary>
        /// <returns>berechenbare Alphascheinpositionen</returns>
        ICollection<AlphascheinPositionPoco> FindOffeneNichtBerechnetePositionen();
    }
}
