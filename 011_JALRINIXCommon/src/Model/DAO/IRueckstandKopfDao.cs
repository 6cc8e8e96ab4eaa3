using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckstandKopfDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckstandKopfPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckstandKopfDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckstandKopfDao : IDataAccess<RueckstandKopfPoco>,
        IQueryRangeDataAccess<RueckstandKopfPoco>, IQueryDataAccess<RueckstandKopfPoco>, IReadDataAccess<RueckstandKopfPoco>, IWriteDataAccess<RueckstandKopfPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandKopf_ErledigtVon</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandKopfPoco> FindByFKeyErledigtDurch(UserPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckstandKopf_zuRueckstandSession</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSession(RueckstandSessionPoco foreignKey, bool includeRelations = true);

        /// <summary>
        /// Looks up the Rueckstand heads for a session through the same relation as
        /// FindByFKeyZuRueckstandSession, FK_RueckstandKopf_zuRueckstandSession. Unlike that
        /// method, it takes no includeRelations flag, so the caller cannot choose how much related
        /// data is loaded. The argument is the session whose heads are sought. The result is a
        /// collection, so a caller should expect it to be empty rather than null when the session
        /// has no heads.
        /// </summary>
        ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSessionEager(RueckstandSessionPoco rueckstandSessionPoco);
    }
}
