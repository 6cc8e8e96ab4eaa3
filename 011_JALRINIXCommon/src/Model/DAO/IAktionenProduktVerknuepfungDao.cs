using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Product links are stored per session and are removed together with it.
	/// </summary>
	public interface IAktionenProduktVerknuepfungDao
        : IDataAccess<AktionenProduktVerknuepfungPoco>
    {
        /// <summary>
        /// Liefert alle Produktverknüpfungen, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AktionenProduktVerknuepfungPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// All die Produktverknüpfungen löschen, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
