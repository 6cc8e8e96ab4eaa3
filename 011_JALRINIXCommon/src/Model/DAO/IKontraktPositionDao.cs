using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IKontraktPositionDao</code> definiert Datenzugriffsmethoden für das Pojo <code>KontraktPositionPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="KontraktPositionDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IKontraktPositionDao : IDataAccess<KontraktPositionPoco>,
        IQueryRangeDataAccess<KontraktPositionPoco>, IQueryDataAccess<KontraktPositionPoco>, IReadDataAccess<KontraktPositionPoco>, IWriteDataAccess<KontraktPositionPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_KontraktPos_zuKontrakt</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<KontraktPositionPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_KontraktPos_TeilMischgr</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<KontraktPositionPoco> FindByFKeyTeilVonMg(MischgruppePoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_KontraktPos_user_freigegebenDurch</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<KontraktPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_KontraktPos_zuAktionenSession</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<KontraktPositionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Aktualisiert die EKF-Werte einer Menge von Kontraktpositionen.
        /// </summary>
        /// <param name="pocos">Kontraktpositionen.</param>
        /// <returns>Anzahl der aktualisierten Datensätze.</returns>
        int UpdateEkf(IEnumerable<KontraktPositionPoco> pocos);

        /// <summary>
        /// Aktualisiert die Lager-Informationen der Kontraktpositionen einer Session für eine PZN.
        /// </summary>
        /// <param name="session">Aktionen-Session.</param>
        /// <param name="pzn">PZN.</param>
        /// <param name="lagerstand">Lagerstand.</param>
        /// <param name="lagerKennzeichen">Lager-Kennzeichen.</param>
        /// <returns>Anzahl der aktualisierten Datensätze.</returns>
        int UpdateLagerInfoForPzn(AktionenSessionPoco session, int pzn, int lagerstand, bool lagerKennzeichen);

        /// <summary>
        /// Löscht alle Datensätze, die in der FK-Relation <code>FK_KontraktPos_zuAktionenSession</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <returns>Anzahl der gelöschten Datensätze.</returns>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
