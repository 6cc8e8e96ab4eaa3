/*
 * Adds OblezaPointUser and OblezaPointPassword, both nullable nvarchar(50), to Parameter via one
 * CommandAlter definition, then calls PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion073 : DBVersionBase, IDBVersionInit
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
            // No default is given, so existing Parameter rows hold NULL in both columns.
            lstCreates.Add(new DBDefinition() {
                Name = "Parameter",
                CommandAlter =
                    @"
ALTER TABLE [Parameter] ADD [OblezaPointUser] nvarchar(50)
ALTER TABLE [Parameter] ADD [OblezaPointPassword] nvarchar(50)

"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
