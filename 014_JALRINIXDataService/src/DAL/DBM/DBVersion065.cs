/*
 * Adds the IstDirektbestellung flag to Wareneingang through one queued DBDefinition, followed by
 * PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion065 : DBVersionBase, IDBVersionInit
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
            // NOT NULL with DEFAULT 0 lets the column be added to a filled table, and existing
            // rows receive 0.
            lstCreates.Add(new DBDefinition() {
                Name = "Wareneingang",
                CommandAlter = @"
ALTER TABLE [Wareneingang] ADD [IstDirektbestellung] Bit NOT NULL DEFAULT 0
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
