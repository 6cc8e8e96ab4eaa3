using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IMischgruppeDao</code> definiert Datenzugriffsmethoden für das Pojo <code>MischgruppePoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="MischgruppeDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IMischgruppeDao : IDataAccess<MischgruppePoco>,
        IQueryRangeDataAccess<MischgruppePoco>, IQueryDataAccess<MischgruppePoco>, IReadDataAccess<MischgruppePoco>, IWriteDataAccess<MischgruppePoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Mischgruppe_zuKontrakt</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<MischgruppePoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Mischgruppe_user_zuAktionenSession</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<MischgruppePoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Aktualisiert die EKF-Werte einer Menge von Mischgruppen.
        /// </summary>
        /// <param name="pocos">Mischgruppen.</param>
        /// <returns>Anzahl der aktualisierten Datensätze.</returns>
        int UpdateEkf(IEnumerable<MischgruppePoco> pocos);

        /// <summary>
        /// Löscht alle Datensätze, die in der FK-Relation <code>FK_Mischgruppe_user_zuAktionenSession</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <returns>Anzahl der gelöschten Datensätze.</returns>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
