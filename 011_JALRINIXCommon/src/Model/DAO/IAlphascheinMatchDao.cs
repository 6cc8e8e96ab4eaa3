using Obleza.DB.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Matches link delivery note positions to goods receipt positions.
	/// </summary>
	public interface IAlphascheinMatchDao
        : IDataAccess<AlphascheinMatchPoco>
    {
        /// <summary>
        /// Liefert alle Matches zu einem Alphaschein.
        /// </summary>
        ICollection<AlphascheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert alle Matches einer AlphascheinPos.
        /// </summary>
        ICollection<AlphascheinMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Liefert alle Matches einer Wareneingangsposition.
        /// </summary>
        ICollection<AlphascheinMatchPoco> FindByFKeyWareneingangPosition(WareneingangPositionPoco foreignKey,
            bool includeRelations = true);

        /// <summary>
        /// Liefert alle unmatchten Alphascheine und die zugeordneten Alphascheinpositionen für einen Reko-Lieferanten,
        /// wobei "Tageslieferscheine herauslösen" berücksichtigt werden
        /// </summary>
        /// <param name="toExclude">Alle Alphascheine dieses DepotKontos, die nicht angezeigt werde sollen</param>
        ICollection<AlphascheinMatchPoco> FindUnmatchedAlphascheine(ArchiveNodePoco toExclude);

        /// <summary>
        /// Liefert alle unmatchten Wareneingange und die zugeordneten zugeordnete Wareneingangspositionen für einen Reko-Lieferanten,
        /// wobei "Tageslieferscheine herauslösen" berücksichtigt werden
        /// </summary>
        /// <param name="toExclude">Alle Wareneingänge dieses DepotKontos, die nicht angezeigt werden sollen</param>
        ICollection<AlphascheinMatchPoco> FindUnmatchedWareneingaenge(ArchiveNodePoco toExclude);

        /// <summary>
        /// Findet alle kompatiblen Wareneingangspositionen sowie alle kompatiblen offenen Nachbildungen
        /// zu einer kommissionierten oder 0-Alphascheinposition
        /// </summary>
        /// <param name="pos">Die Alphascheinposition, zu der gesucht wird</param>
        /// <param name="ueberlieferung">Gibt an, ob Überlieferungen gesucht werden sollen</param>
        /// <param name="erwarteterAlphaschein">Gibt an, ob ein erwarteter Alphaschein nach kompatiblen Positionen durchsucht wird</param>
        List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos, bool ueberlieferung,
            bool erwarteterAlphaschein);

        /// <summary>
        /// Finde alle Fehlerhaften Matches (Matches, bei denen "liefermenge"+"fehlmenge"!=wareneingang.PosPoco.Menge).
        /// </summary>
        /// <returns>Id und Datum der Wareneingänge in fehlerhaften Matches</returns>
        List<(int weId, DateTime? weDatum)> CheckMatchError();
    }
}
