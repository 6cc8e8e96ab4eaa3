using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// Discounts can be looked up by session, order, contract or contract position.
	/// </summary>
	public interface IAktionenAuftragRabattDao
        : IDataAccess<AktionenAuftragRabattPoco>
    {
        /// <summary>
        /// Liefert alle Aktionsauftragsrabatte, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Alle AktionenAuftragRabattPoco einer AIS zu einem AktionenAuftragPoco
        /// </summary>
        ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenAuftrag(AktionenAuftragPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Alle AktionenAuftragRabattPoco einer AIS zu einem KontraktPoco
        /// </summary>
        ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Alle AktionenAuftragRabattPoco der Session zu der zugehörigen KontraktPosition
        /// </summary>
        ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations);
        /// <summary>
        /// All die Aktionsauftragsrabatte löschen, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
