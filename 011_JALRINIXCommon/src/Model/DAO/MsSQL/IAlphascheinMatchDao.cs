/*
 * Contract for AlphascheinMatch data access: generic query, read and write access, lookups by each
 * foreign key, the unmatched-row searches, the match-error check and the matching summary for an
 * Alphaschein position.
 */
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public partial interface IAlphascheinMatchDao :
        IQueryDataAccess<AlphascheinMatchPoco>,
        IReadDataAccess<AlphascheinMatchPoco>,
        IWriteDataAccess<AlphascheinMatchPoco>
    {
        ICollection<AlphascheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations);
        ICollection<AlphascheinMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey, bool includeRelations);
        ICollection<AlphascheinMatchPoco> FindByFKeyWareneingangPosition(WareneingangPositionPoco foreignKey, bool includeRelations);
        /// <summary>
        /// toExclude defaults to null, which adds no RekoLieferant exclusion in the implementation
        /// shown.
        /// </summary>
        ICollection<AlphascheinMatchPoco> FindUnmatchedAlphascheine(ArchiveNodePoco toExclude = null);
        ICollection<AlphascheinMatchPoco> FindUnmatchedWareneingaenge(ArchiveNodePoco toExclude = null);
        List<(int id, System.DateTime? freigeben)> CheckMatchError();
        List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos, bool ueberlieferung, bool erwarteterAlphaschein);
    }
}
