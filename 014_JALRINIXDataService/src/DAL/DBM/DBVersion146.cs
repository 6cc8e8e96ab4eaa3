
/*
 * Adds the AktionenAktiv switch to Einstellungen.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion146 : DBVersionBase, IDBVersionInit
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
            // NOT NULL with DEFAULT 0 leaves the switch at 0 on every existing Einstellungen row
            // until it is changed.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "AktionenAktiv",
                CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [AktionenAktiv] Bit NOT NULL
CONSTRAINT DF_dbo_Einstellungen_AktionenAktiv DEFAULT 0
      "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
