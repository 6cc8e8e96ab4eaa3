/*
 * Adds a nullable FibuExportDatum datetime column to Einstellungen through a single CommandAlter
 * entry, then calls PostUpgradeUpdateDBVersion. Existing rows get NULL, and DBVersion092 drops the
 * column again.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion090 : DBVersionBase, IDBVersionInit //FibuExport Datum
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
            lstCreates.Add(new DBDefinition
            {
                Name = "Einstellungen",
                CommandAlter = @"
      ALTER TABLE [Einstellungen] ADD [FibuExportDatum] Datetime DEFAULT NULL
      "
            }); ;

            PostUpgradeUpdateDBVersion();
        }
    }
}
