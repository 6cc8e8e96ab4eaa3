/*
 * Adds the same NOT NULL Bit IstManuelleEvidenzPosition column, defaulting to 0, to Alphaschein
 * and to Tageslieferschein. Each table gets its own entry and its own named default constraint.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion169 : DBVersionBase, IDBVersionInit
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
            // Without the DEFAULT, adding this NOT NULL column would fail on a table that already
            // holds rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "AlphaIstManuelleEvidenzPosition",
                CommandAlter = @"
ALTER TABLE [Alphaschein] ADD [IstManuelleEvidenzPosition] Bit NOT NULL
CONSTRAINT DF_dbo_Alphaschein_IstManuelleEvidenzPosition DEFAULT 0
      "
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "TageslsIstManuelleEvidenzPosition",
                CommandAlter = @"
ALTER TABLE [Tageslieferschein] ADD [IstManuelleEvidenzPosition] Bit NOT NULL
CONSTRAINT DF_dbo_Tageslieferschein_IstManuelleEvidenzPosition DEFAULT 0
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
