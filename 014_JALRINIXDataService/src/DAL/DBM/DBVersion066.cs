/*
 * Adds a nullable ErledigtAm DateTime column to Agenda via one DBDefinition in lstCreates,
 * followed by PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion066 : DBVersionBase, IDBVersionInit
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
            // No default is given, so rows already in Agenda hold NULL here.
            lstCreates.Add(new DBDefinition() {
                Name = "Agenda",
                CommandAlter = @"
ALTER TABLE [Agenda] ADD [ErledigtAm] DateTime
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
