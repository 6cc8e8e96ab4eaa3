/*
 * Adds a NOT NULL Bit IstManuelleEvidenzPosition to AlphascheinPosition. The named DEFAULT 0
 * constraint gives every existing row 0, which a NOT NULL column added to a filled table requires.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion168 : DBVersionBase, IDBVersionInit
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
                Name = "AlphaPosIstManuelleEvidenzPosition",
                CommandAlter = @"
ALTER TABLE [AlphascheinPosition] ADD [IstManuelleEvidenzPosition] Bit NOT NULL
CONSTRAINT DF_dbo_AlphascheinPosition_IstManuelleEvidenzPosition DEFAULT 0
      "
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
