/*
 * Extends Einstellungen with four settings columns in one CommandAlter entry, then calls
 * PostUpgradeUpdateDBVersion.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion094 : DBVersionBase, IDBVersionInit  //FibuExport Einstellungen erweitern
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
            // The two NOT NULL columns carry defaults, so existing rows get FibuDateiExportAktiv =
            // 0 and FibuExportEntwurf = 1. FibuExportPath and SteuerberaterEmail stay NULL, and
            // SteuerberaterEmail is limited to 50 characters.
            lstCreates.Add(new DBDefinition
            {
                Name = "Einstellungen",
                CommandAlter = @"
      ALTER TABLE [Einstellungen] ADD [FibuDateiExportAktiv] Bit NOT NULL DEFAULT 0
      ALTER TABLE [Einstellungen] ADD [FibuExportPath] NVarChar(500)
      ALTER TABLE [Einstellungen] ADD [SteuerberaterEmail] NVarChar(50)
      ALTER TABLE [Einstellungen] ADD [FibuExportEntwurf] Int NOT NULL DEFAULT 1
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
