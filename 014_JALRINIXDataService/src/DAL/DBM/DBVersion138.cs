
/*
 * Adds a nullable ExportStandardPfad column of up to 500 characters to Einstellungen.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion138 : DBVersionBase, IDBVersionInit
    {
        public void InitTriggers()
        {
        }

        public void InitViews()
        {
        }

        public void InitTables()
        {
        }

        public void InitProcs()
        {
        }

        public void InitUpgrade()
        {
            // With no default, existing Einstellungen rows hold NULL for the path until it is set.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Einstellungen",
                CommandAlter = @"
          ALTER TABLE Einstellungen ADD [ExportStandardPfad] NVarChar(500)"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
