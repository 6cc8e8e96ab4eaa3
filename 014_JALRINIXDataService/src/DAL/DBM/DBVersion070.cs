/*
 * Adds a nullable Reklamationsgrund text column of up to 50 characters to Evidenz, then calls
 * PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion070 : DBVersionBase, IDBVersionInit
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
            // Existing Evidenz rows get NULL, since no default is set.
            lstCreates.Add(new DBDefinition() {
                Name = "Evidenz",
                CommandAlter = @"
ALTER TABLE [Evidenz] ADD [Reklamationsgrund] NVarChar(50) 
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
