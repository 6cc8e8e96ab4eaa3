/*
 * Queues one ALTER that adds the nullable two-character column EPharmGhSupplierBranch to Dokument,
 * then the version stamp.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion184 : DBVersionBase, IDBVersionInit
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
            // The column has no default, so existing Dokument rows get NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Dokument ePharmGh Branch",
                CommandAlter = $@"
ALTER TABLE Dokument ADD [EPharmGhSupplierBranch] NVarChar(2)
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
