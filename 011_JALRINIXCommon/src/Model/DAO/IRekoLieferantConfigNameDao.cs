using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRekoLieferantConfigNameDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RekoLieferantConfigNamePoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RekoLieferantConfigNameDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRekoLieferantConfigNameDao : IDataAccess<RekoLieferantConfigNamePoco>,
        IQueryRangeDataAccess<RekoLieferantConfigNamePoco>, IQueryDataAccess<RekoLieferantConfigNamePoco>, IReadDataAccess<RekoLieferantConfigNamePoco>, IWriteDataAccess<RekoLieferantConfigNamePoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RekoLieferantConfigName_zuRekoLieferantConfig</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RekoLieferantConfigNamePoco> FindByFKeyRekoLieferantConfig(RekoLieferantConfigPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Löscht in Balk für alle Datensätze, die in der FK-Relation <code>FK_RekoLieferantConfigName_zuRekoLieferantConfig</code> stehen.
        /// </summary>
        /// <param name="foreignKeys">FK-Sammlung, die gelöscht werden soll.</param>
        /// <returns>Anzahl der gelöschten Datensätze.</returns>
        int DeleteByFKeyRekoLieferantConfig(ICollection<RekoLieferantConfigPoco> foreignKeys);

    }
}
