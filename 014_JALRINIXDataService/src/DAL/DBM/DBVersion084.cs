/*
 * Adds a nullable WaWiQueryTime DateTime column to RueckrufCharge, matching the column
 * DBVersion082 gave Rueckruf.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion084 : DBVersionBase, IDBVersionInit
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
            // Existing RueckrufCharge rows hold NULL in the new column.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckrufCharge",
                CommandUpdate = @"
ALTER TABLE [RueckrufCharge] ADD [WaWiQueryTime] DateTime 
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
