using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckstandSAPInfoDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckstandSAPInfoPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckstandSAPInfoDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckstandSAPInfoDao : IDataAccess<RueckstandSAPInfoPoco>,
        IQueryRangeDataAccess<RueckstandSAPInfoPoco>, IQueryDataAccess<RueckstandSAPInfoPoco>, IReadDataAccess<RueckstandSAPInfoPoco>, IWriteDataAccess<RueckstandSAPInfoPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSAPInfo_zuSAPPosSID</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSAPInfoPoco> FindByFKeyKopf(RueckstandSAPPoco foreignKey, bool includeRelations);

    }
}
