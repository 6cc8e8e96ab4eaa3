using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IWareneingangPositionDao</code> definiert Datenzugriffsmethoden für das Pojo <code>WareneingangPositionPoco</code>.<br />
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IWareneingangPositionDao : IDataAccess<WareneingangPositionPoco>,
        IQueryRangeDataAccess<WareneingangPositionPoco>, IQueryDataAccess<WareneingangPositionPoco>, IReadDataAccess<WareneingangPositionPoco>, IWriteDataAccess<WareneingangPositionPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Positionen, die zum Wareneingangs-Kopf gehören.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<WareneingangPositionPoco> FindByFKeyKopf(WareneingangPoco foreignKey, bool includeRelations = true);
    }
}
