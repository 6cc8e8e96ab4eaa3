
/*
 * Adds a ReceivedMatchesWertAlreadyUsed bit flag to Gutschrift and Tageslieferschein as two
 * upgrade steps.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion141 : DBVersionBase, IDBVersionInit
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
            // The flag is NOT NULL with a named DEFAULT (0) constraint declared in the same ALTER
            // TABLE, so inserts that omit it store 0.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandAlter = @"
          ALTER TABLE [Gutschrift] ADD 
          [ReceivedMatchesWertAlreadyUsed] Bit NOT NULL,
          CONSTRAINT DF_Gutschrift_ReceivedMatchesWertAlreadyUsed DEFAULT (0) FOR ReceivedMatchesWertAlreadyUsed;"
            });
            // Same column and default for Tageslieferschein, with a constraint name of its own
            // since names must be unique in the schema.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandAlter = @"
          ALTER TABLE [Tageslieferschein] ADD 
          [ReceivedMatchesWertAlreadyUsed] Bit NOT NULL,
          CONSTRAINT DF_Tageslieferschein_ReceivedMatchesWertAlreadyUsed DEFAULT (0) FOR ReceivedMatchesWertAlreadyUsed;"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
