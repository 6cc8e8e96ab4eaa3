using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Order infos belong to a session and are cleared with it.
	/// </summary>
	public interface IAktionenBestellInfoDao
        : IDataAccess<AktionenBestellInfoPoco>
    {
        /// <summary>
        /// Liefert alle BestellInfos, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AktionenBestellInfoPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// All die BestellInfo löschen, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
