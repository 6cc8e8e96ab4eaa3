using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Goods receipt contract: split by supplier, matching to expected Alphascheine and moving
    /// receipts between suppliers.
    /// </summary>
    public interface IWareneingangService
    {
        /// <summary>
        /// Splittet Wareneingaenge, die über mehrere Lieferanten verteilte Positionen haben auf verschiedene Wareneingaenge auf.
        /// Dazu werden neue Wareneingaenge erstellt.
        /// Die abgesplitteten Positionen, die vorher zu diesem Wareneingang gehörten werden dabei als zweite Tupelwerte zurückgegeben.
        /// Sollte es gleiche Lieferantennummern geben, die unterschiedliche Archivnodes haben, und der geprüfte Wareneingang einer dieser Lieferanten angehört,
        /// wird der erste dieser Lieferanten genommen.
        /// </summary>
        IEnumerable<(WareneingangPositionPoco neu, WareneingangPositionPoco neuVerschoben)> SplitPositionenMitMixedNR
            (IEnumerable<WareneingangPoco> wareneingaenge);

        /// <summary>
        ///
        /// Note: 18.07.21: Holte vorher über Beleg-Query mit den Linqs:
        /// where expectedAlph?.Positionen.Any(alphPos => alphPos.Matches.Any(alphMatching => alphMatching.GetType() == typeof(WareneingangPositionPoco)))// && expectedAlph== alphPos.Eingangsbeleg
        ///  where we.Positionen.Any(wePos => wePos.Matches.Any(weMatching => weMatching.GetType() == typeof(AlphascheinPositionPoco)))
        /// Ich vermute, dass die Datenbankabfrage, der ursprüngliche Zweck dieses Guards, der sicherstellen wollten, dass Eingangsbeleg non-null war...
        /// Feststellung: der Eingangsbeleg von alphascheinMatches ist immer non-null, da Matches (mm_Alphaschein_WareneingangPosition) nur über 
        /// Datenbankcall geholt werden und dort schon vorklassifiziert sind in ihr PeekOnly -Propertytypen, also entweder als Paar 
        /// (Matches aus Sicht des AlphascheinPoco) (FremdSkeletonType AlphascheinEingangsbelegPositionsPoco) ODER
        /// (Matches aus Sicht des WareneingangPositionPocos) (FremdSkeletonType Alphaschein)
        /// </summary>
        ICollection<WareneingangPoco>GetWareneingangForExpectedAlphaschein(ICollection<AlphascheinPoco> alphascheine);
        
        /// <remarks>
        /// Merge wareneingaenge, if splitted
        /// Update status, if all wes are fully moved to another beleg (they have a whole new set of posis), set the status to storniert
        /// Otherwise, set the state to 'partiell storniert', if user selected all positions.
        /// Otherwise, keep the status as it is (else all other warenbegleitscheine are set to storniert or in some case are already storniert)
        /// </remarks>
        /// <returns>Touples with Item1=IsMovable and Item2=errorMsg</returns>
        (bool isPrevented, string preventDescription) CheckMoveableWareneingaenge(ICollection<WareneingangPoco> warenEingaenge);

        /// <summary>
        /// doCheckBefore runs CheckMoveableWareneingaenge first; skip it only when the caller
        /// already checked.
        /// </summary>
        void MoveWareneingangLieferant(ICollection<WareneingangPoco> warenEingaenge,
            ArchiveNodePoco newRekoLieferant, bool doCheckBefore);

        /// <summary>
        /// Berechnet WE-Beträge und das Total, wenn:
        /// - Aktion auf "Reklamieren" geändert wurde
        /// - der ausgewählte Lieferant von "Reklamieren" auf anderen Lieferanten als Retourenlieferant geändert wurde
        /// <para>Falls neu berechnet wurde, wird Datenbank gleich persistiert. Die CombinedWarenbegleitscheine (Agenda-Composition) werden geladen.</para>
        /// </summary>
        /// <returns>Die kompletten Totalen des WEs (nach Update), sowie die einzelnen CombinedWarenbegleitscheine mit Aktion "Reklamieren"</returns>
        (bool isValid, ICollection<WareneingangPositionPoco> combinedWarenbegleitschienes) UpdateWertBasedOnLieferant
            // in
            (WareneingangPoco warenEingang, RekoLieferantConfigPoco rekoLieferantConfig);
    }
}
