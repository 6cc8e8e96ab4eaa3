using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckrufDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckrufPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckrufDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckrufDao : IDataAccess<RueckrufPoco>,
        IQueryRangeDataAccess<RueckrufPoco>, IQueryDataAccess<RueckrufPoco>, IReadDataAccess<RueckrufPoco>, IWriteDataAccess<RueckrufPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckrufKopf_ErledigtVon</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckrufPoco> FindByFKeyErledigtDurch(UserPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Findet aktuelle Rückrufe, d.h. solche, die aktuell sind bzw. aktuelle freizugebende Rückrufe. 
        /// </summary>
        /// <param name="freigegeben">
        /// Freigabe-Status: <c>true</c> - freigegeben, <c>false</c> - freizugeben; 
        /// <c>null</c> - noch nicht veröffentlicht (wenn <paramref name="daysPast"/> nicht Null ist, dann finden auch wenige Tage vergangene Rückrufe).</param>
        /// <param name="daysPast">Nur bereits als ungültig erkannte Rückrufe werden einbezogen, falls sie noch nicht länger als die Anzahl der Tage vergangen sind.</param>
        /// <returns>Gefundene Rückrufe.</returns>
        List<RueckrufPoco> FindAktuelle(bool? freigegeben = false, int daysPast = 0);

        /// <summary>
        /// Sucht nach Rückrufen im Zeitfenster (optional).
        /// </summary>
        /// <param name="freigegeben">Freigabe-Status: <c>true</c> - freigegeben, <c>false</c> - freizugeben; <c>null</c> - alle.</param>
        /// <param name="from">Start-Datum (Beginn des Tages); <c>null</c> - nicht berücksichtigt.</param>
        /// <param name="to">Stop-Datum (Ende des Tages); <c>null</c> - nicht berücksichtigt.</param>
        /// <returns>Liste der gefundenen Rückrufe.</returns>
        List<RueckrufPoco> FindFiltered(bool? freigegeben, DateTime? from, DateTime? to);

        /// <summary>
        /// Sucht nach Rückrufen von Anfang bis zum Endzeitpunkt.
        /// </summary>
        /// <param name="to">Stop-Datum (Ende des Tages).</param>
        /// <returns>Liste der gefundenen Rückrufe.</returns>
        List<RueckrufPoco> FindBisEnde(DateTime to);
    }
}
