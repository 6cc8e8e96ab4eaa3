namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Builds one schema version of the database. The order in which callers invoke these methods
    /// is not fixed here.
    /// </summary>
    public interface IDBVersionInit
    {
        /// <summary>
        /// Erstellt die Triggers für diese SchemaVersion
        /// </summary>
        void InitTriggers();

        /// <summary>
        /// Erstellt die Views für diese SchemaVersion
        /// </summary>
        void InitViews();

        /// <summary>
        /// Erstellt die Tabellen für diese SchemaVersion
        /// </summary>
        void InitTables();

        /// <summary>
        /// Erstellt die Procedures für diese SchemaVersion
        /// </summary>
        void InitProcs();

        /// <summary>
        /// Hier wird ermittelt, ob Änderungsbedarf besteht, oder ob die DB neu angelegt werden muss
        /// </summary>
        void InitUpgrade();
    }

}
