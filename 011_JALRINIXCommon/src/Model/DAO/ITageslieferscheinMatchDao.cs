using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>ITageslieferscheinMatchDao</code> definiert Datenzugriffsmethoden für das Pojo <code>TageslieferscheinMatchPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="TageslieferscheinMatchDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface ITageslieferscheinMatchDao : IDataAccess<TageslieferscheinMatchPoco>,
        IQueryRangeDataAccess<TageslieferscheinMatchPoco>, IQueryDataAccess<TageslieferscheinMatchPoco>, IReadDataAccess<TageslieferscheinMatchPoco>, IWriteDataAccess<TageslieferscheinMatchPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_TlMatch_TL</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_TlMatch_TLPos</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferscheinPosition(AlphascheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_TlMatch_zurAS</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations = true);

    }
}
