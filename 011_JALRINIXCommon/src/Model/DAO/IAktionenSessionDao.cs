using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Sessions are found by creator, by who finished them, or by state.
	/// </summary>
	public interface IAktionenSessionDao
        : IDataAccess<AktionenSessionPoco>
    {
        /// <summary>
        /// Liefert alle AIS, welche von einem bestimmten User angelegt wurden (Archivnode + Ladeschaltfläche).
        /// </summary>
        ICollection<AktionenSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle AIS, welche von einem bestimmten User erledigt wurden (Ist "Null" falls noch nicht erledigt).
        /// </summary>
        ICollection<AktionenSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die neueste AIS, welche einem bestimmten Status entspricht.
        /// </summary>
        AktionenSessionPoco GetNewestSessionWithState(AktionenSessionStatus state);
        /// <summary>
        /// Liefert alle AIS, welche einem bestimmten Status entspricht.
        /// </summary>
        ICollection<AktionenSessionPoco> GetAllSessionsWithState(AktionenSessionStatus state);

        /// <summary>
        /// Either date may be null, which leaves that end of the range open.
        /// </summary>
        ICollection<AktionenSessionPoco> GetInactiveSessions(DateTime? from, DateTime? to);
    }
}
