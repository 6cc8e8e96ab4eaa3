/*
 * Queues one statement that drops ForderungMailAdresse from Einstellungen, followed by the version
 * stamp.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion179 : DBVersionBase, IDBVersionInit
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
            // Any data still in this column is lost once the drop runs; DBVersion190 writes the
            // same-named column on RekoLieferantConfig.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Drop ForderungMailAdresse from Einstellungen, since new one is in RekoLieferantConfig",
                CommandAlter = $@"
ALTER TABLE [Einstellungen] DROP COLUMN [ForderungMailAdresse]"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
