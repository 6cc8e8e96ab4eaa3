
/*
 * Removes the spUpdateInfo_GetOldFilesToDelete stored procedure through an upgrade step rather
 * than a procedure definition.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion137 : DBVersionBase, IDBVersionInit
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
            // The EXISTS check against sys.procedures turns the step into a no-op when the
            // procedure is already absent, so running it again raises no error.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Drop_SpUpdateInfo_GetOldFilesToDelete",
                CommandAlter = @"
          IF EXISTS(SELECT 1 FROM sys.procedures 
                    WHERE Name = 'spUpdateInfo_GetOldFilesToDelete')
          BEGIN
              DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete
          END"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
