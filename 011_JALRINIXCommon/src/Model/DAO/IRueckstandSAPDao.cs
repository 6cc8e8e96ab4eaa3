using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckstandSAPDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckstandSAPPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckstandSAPDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckstandSAPDao : IDataAccess<RueckstandSAPPoco>,
        IQueryRangeDataAccess<RueckstandSAPPoco>, IQueryDataAccess<RueckstandSAPPoco>, IReadDataAccess<RueckstandSAPPoco>, IWriteDataAccess<RueckstandSAPPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSAP_Vertriebsw</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSAPPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSAP_Alphaschein</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSAPPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSAP_zuRueckstandKopf</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSAPPoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach SAP-Rückständen, die keinen zugeordneten Alphaschein haben.
        /// </summary>
        /// <returns>Gefundene SAP-Rückstände.</returns>
        ICollection<RueckstandSAPPoco> FindUnmatchedAlphaschein();
    }
}
