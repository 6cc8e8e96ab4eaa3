
/*
 * Adds three nullable text settings to Einstellungen for an AVS REST connection: URL, user and
 * password.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion144 : DBVersionBase, IDBVersionInit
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
            // All three ALTER statements share one command text within a single upgrade step; the
            // columns start as NULL on existing rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Einstellungen_AVS",
                CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [AVSRestUrl] NVarChar(200)
ALTER TABLE [Einstellungen] ADD [AVSUser] NVarChar(50)
ALTER TABLE [Einstellungen] ADD [AVSPassword] NVarChar(50)
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
