using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckstandSessionDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckstandSessionPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckstandSessionDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckstandSessionDao : IDataAccess<RueckstandSessionPoco>,
        IQueryRangeDataAccess<RueckstandSessionPoco>, IQueryDataAccess<RueckstandSessionPoco>, IReadDataAccess<RueckstandSessionPoco>, IWriteDataAccess<RueckstandSessionPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSession_Vertriebsw</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSession_angelegtVon</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSession_erledigtVon</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandSession_RekoLieferant</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die noch im Status VorUpload oder BereitsAngemeldet sind und mindestens einen zugeordneten Kopf besitzen.
        /// </summary>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        RueckstandSessionPoco GetActiveSession(ArchiveNodePoco rekoLieferant);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die noch im Status VorUpload oder BereitsAngemeldet sind und mindestens einen zugeordneten Kopf besitzen.
        /// </summary>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> GetPreparedSessions();

        /// <summary>
        /// Sucht nach inaktiven (verbuchten, versendeten, erledigten, gelöschten) Primärschlüsseln in einem Zeitintervall, also von/bis.
        /// </summary>
        /// <param name="from">Von-Datum (angelegt am); <code>null</code> - nicht berücksichtigt.</param>
        /// <param name="to">Bis-Datum (angelegt am); <code>null</code> - nicht berücksichtigt.</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandSessionPoco> GetInactiveSessions(DateTime? from, DateTime? to);
    }
}
