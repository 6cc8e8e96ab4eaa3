/*
 * Queues a change that lets EvidenzMatch.Evidenz_Id hold NULL, then queues the version stamp
 * through PostUpgradeUpdateDBVersion.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion063 : DBVersionBase, IDBVersionInit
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
            // Existing values are kept. After this change, an EvidenzMatch row no longer needs an
            // Evidenz_Id value.
            lstCreates.Add(new DBDefinition()
            {
                Name = "EvidenzMatch",
                CommandAlter =
@"
ALTER TABLE EvidenzMatch ALTER COLUMN Evidenz_Id INT NULL
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
