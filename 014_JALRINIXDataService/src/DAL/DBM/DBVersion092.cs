/*
 * Adds a Bemerkung column of up to 1000 characters to FibuExport. It also removes the
 * FibuExportDatum column that DBVersion090 added to Einstellungen, then calls
 * PostUpgradeUpdateDBVersion.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion092 : DBVersionBase, IDBVersionInit //FibuExport Bemerkung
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
                Name = "FibuExport",
                CommandAlter = @"
      ALTER TABLE [FibuExport] ADD [Bemerkung] NVarChar(1000)
      "
            }); ;

            // The SQL from SQLUtils.GetDropDefaultConstraint is placed first so that the default
            // constraint created by DEFAULT NULL in DBVersion090 is gone before DROP COLUMN runs.
            // SQL Server refuses to drop a column that a default constraint still depends on.
            lstCreates.Add(new DBDefinition
            {
                Name = "Einstellungen",
                CommandAlter = JALRINIX.Common.SQLUtils.GetDropDefaultConstraint("Einstellungen", "FibuExportDatum") + @"
      ALTER TABLE [Einstellungen] DROP COLUMN [FibuExportDatum]
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
