using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>ISyncStateDao</code> definiert Datenzugriffsmethoden für das Pojo <code>SyncStatePoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="SyncStateDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface ISyncStateDao : IDataAccess<SyncStatePoco>,
        IQueryRangeDataAccess<SyncStatePoco>, IQueryDataAccess<SyncStatePoco>, IReadDataAccess<SyncStatePoco>, IWriteDataAccess<SyncStatePoco>, IResetData
    {
        /// <summary>
        /// Führt <code>Insert</code>- oder <code>Update</code>-Befehle für die <code>SyncState</code>-Daten aus.
        /// Bei mehrfachem Schreiben (z.B. mehrfachen Starten des Dienstes ohne Datenbank-Schemaänderung) werden die Daten überschrieben.
        /// </summary>
        /// <param name="syncStatePoco">Zustandsverwaltungsdaten-Poco.</param>
        void TryInsertOrUpdate(SyncStatePoco syncStatePoco);

    }
}
