/*
 * Adds a nullable NVarChar(255) LieferantenName to Alphaschein in one entry, so existing rows get
 * NULL.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion174 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein LieferantenName",
                CommandAlter = @"
ALTER TABLE Alphaschein ADD [LieferantenName] NVarChar(255);
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
