
/*
 * Adds the AktionenAbruferWarnungTage integer setting to Einstellungen.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion132 : DBVersionBase, IDBVersionInit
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
            // NOT NULL with DEFAULT 14 means every existing Einstellungen row reads 14 after the
            // upgrade, and inserts that omit the column also get 14.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Einstellungen_AktionenAbruferWarnungTage",
                CommandAlter = @"
       ALTER TABLE[Einstellungen] ADD [AktionenAbruferWarnungTage] Int NOT NULL
        CONSTRAINT DF_dbo_Einstellungen_AktionenAbruferWarnungTage DEFAULT 14"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
