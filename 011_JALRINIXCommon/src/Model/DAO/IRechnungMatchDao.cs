using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRechnungMatchDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RechnungMatchPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RechnungMatchDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRechnungMatchDao : IDataAccess<RechnungMatchPoco>,
        IQueryRangeDataAccess<RechnungMatchPoco>, IQueryDataAccess<RechnungMatchPoco>, IReadDataAccess<RechnungMatchPoco>, IWriteDataAccess<RechnungMatchPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RgMatch_SP_Rg</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungMatchPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RgMatch_TL_Pos</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionTl(TageslieferscheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RgMatch_SP_TL</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RgMatch_Gu_Pos</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionGu(GutschriftPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RgMatch_SP_Gu</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungMatchPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations = true);

    }
}
