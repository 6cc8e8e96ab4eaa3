using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service welcher die Freigabe der Belege steuert.
    /// </summary>
    public interface IRechnungskontrolleService
    {
        /// <summary>
        /// Prüft für jeden Beleg vom Typ <see cref="AlphascheinPoco,TageslieferscheinPoco,RechnungPoco"/> ob der Beleg freigegeben werden kann.
        /// </summary>
        void BelegeFreigeben();

        /// <summary>
        /// Löscht Evidenzen die nicht aus einem Import stammen und keine Agendaeinträge haben.
        /// </summary>
        void CleanUpRechnungskontrolle();

        /// <summary>
        /// Open counts per supplier node and document type; with no node, all suppliers are
        /// counted.
        /// </summary>
        Dictionary<ArchiveNodePoco, Dictionary<ArchiveNodeTyp, int>> CountOffene(ArchiveNodePoco rekoLieferant = null);
    }
}
