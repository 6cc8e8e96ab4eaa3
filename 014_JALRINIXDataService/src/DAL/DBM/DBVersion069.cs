/*
 * Adds a MengeBearbeitet decimal(15,2) column to both RueckstandSAP and RueckstandWaWi, as two
 * CommandAlter definitions followed by PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion069 : DBVersionBase, IDBVersionInit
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
            // Both new columns are nullable with no default, so existing rows start as NULL rather
            // than 0.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandAlter =
                    @"
ALTER TABLE [RueckstandSAP] ADD [MengeBearbeitet] decimal(15,2)
"
            });

            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandWaWi",
                CommandAlter =
                    @"
ALTER TABLE [RueckstandWaWi] ADD [MengeBearbeitet] decimal(15,2)
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
