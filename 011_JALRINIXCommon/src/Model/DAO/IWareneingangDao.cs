using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IWareneingangDao</code> definiert Datenzugriffsmethoden für das Pojo <code>WareneingangPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="WareneingangDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IWareneingangDao : IDataAccess<WareneingangPoco>,
        IQueryRangeDataAccess<WareneingangPoco>, IQueryDataAccess<WareneingangPoco>, IReadDataAccess<WareneingangPoco>, IWriteDataAccess<WareneingangPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_WarEing_RekoLieferant</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<WareneingangPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Findet einen WAR anhand der Vorgangsnummer.
        /// </summary>
        /// <param name="vorgangsnummer">Vorgangsnummer.</param>
        /// <returns>I.d.R. ein Datensatz. <c>null</c>, falls kein Datensatz gefunden wurde.</returns>
        WareneingangPoco FindOneByVorgangsnummer(string vorgangsnummer);

        /// <summary>
        /// Findet Wawi-Bearbeitet-Wert des WAR-Pocos mit dem neuesten Änderungsdatum.
        /// </summary>
        /// <returns>Letztes Änderungsdatum; <c>null</c> - Keine WAR-Schein existieren.</returns>
        DateTime? FindNewestWawiBearbeitetAm();
    }
}
