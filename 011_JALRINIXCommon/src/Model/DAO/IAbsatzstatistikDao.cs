using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Sales statistics are loaded per session.
	/// </summary>
	public interface IAbsatzstatistikDao
        : IDataAccess<AbsatzstatistikPoco>
    {
        /// <summary>
        /// Liefert alle AbsatzstastistikPocos, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AbsatzstatistikPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Alle AbsatzStatistikPocos einer AIS löschen.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
