using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Order lookups and deletes are keyed by the promotion session.
	/// </summary>
	public interface IAktionenAuftragDao
        : IDataAccess<AktionenAuftragPoco>
    {
        /// <summary>
        /// Liefert alle Aktionsaufträge, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AktionenAuftragPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// All die Aktionsaufträge löschen, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
