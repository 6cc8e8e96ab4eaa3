/*
 * Adds a nullable Int FreigegebenNummer to Tageslieferschein and to Rechnung in two entries that
 * share one Name. Because there is no default, existing rows get NULL.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion165 : DBVersionBase, IDBVersionInit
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
                Name = "FreigegebenNummer",
                CommandAlter = @"
ALTER TABLE [Tageslieferschein] ADD [FreigegebenNummer] Int
      "
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "FreigegebenNummer",
                CommandAlter = @"
ALTER TABLE [Rechnung] ADD [FreigegebenNummer] Int
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
