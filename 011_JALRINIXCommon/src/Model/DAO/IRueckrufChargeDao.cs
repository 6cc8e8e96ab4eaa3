using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRueckrufChargeDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RueckrufChargePoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RueckrufChargeDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRueckrufChargeDao : IDataAccess<RueckrufChargePoco>,
        IQueryRangeDataAccess<RueckrufChargePoco>, IQueryDataAccess<RueckrufChargePoco>, IReadDataAccess<RueckrufChargePoco>, IWriteDataAccess<RueckrufChargePoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RueckrufCharge_RueckrufKopf</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RueckrufChargePoco> FindByFKeyKopf(RueckrufPoco foreignKey, bool includeRelations = true);

    }
}
