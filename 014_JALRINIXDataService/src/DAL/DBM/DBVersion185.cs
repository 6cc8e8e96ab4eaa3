/*
 * Queues one ALTER that adds a nullable FreigabeBemerkung column to WareneingangPosition, then the
 * version stamp.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion185 : DBVersionBase, IDBVersionInit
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
            // Only WareneingangPosition is altered here. The column holds up to 1000 characters
            // and is NULL on existing rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add FreigabeBemerkung bei WE und WE-Pos",
                CommandAlter = $@"
ALTER TABLE WareneingangPosition ADD [FreigabeBemerkung] NVarChar(1000)
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
