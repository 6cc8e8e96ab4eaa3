using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRekoLieferantConfigDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RekoLieferantConfigPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RekoLieferantConfigDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRekoLieferantConfigDao : IDataAccess<RekoLieferantConfigPoco>,
        IQueryRangeDataAccess<RekoLieferantConfigPoco>, IQueryDataAccess<RekoLieferantConfigPoco>, IReadDataAccess<RekoLieferantConfigPoco>, IWriteDataAccess<RekoLieferantConfigPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_RekoLieferantConfig_zuFibuParam</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RekoLieferantConfigPoco> FindByFKeyFibuParameter(FibuParameterPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Aktualisiert für reko-Lieferant-Konfiguration den Synchronisierungszeitpunkt.
        /// Die Methode prüft im Gegensatz einem <code>Update...</code>, dass die Konfiguration existiert.
        /// </summary>
        /// <param name="forPoco">Konfiguration, für die Synchronisierungszeit gesetzt werden soll.</param>
        /// <returns>Konfiguration wurde gefunden; Synchronisierungszeit wurde aktualisiert.</returns>
        bool UpdateLastSyncDate(RekoLieferantConfigPoco forPoco);

        /// <summary>
        /// Liest die Konfiguration; mit <paramref name="markForUpdate"/> bleibt die Zeile bis zum Ende der Transaktion für Änderungen gesperrt.
        /// </summary>
        RekoLieferantConfigPoco FindOneByKey(RekoLieferantConfigPoco poco, bool includeRelations = true, bool markForUpdate = false);

    }
}
