/*
 * Adds the nullable FibuExportErwartetBemerkung column, up to 1000 characters, to Einstellungen in
 * one CommandAlter entry, then calls PostUpgradeUpdateDBVersion. The remaining interface methods
 * have empty bodies.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion096 : DBVersionBase, IDBVersionInit //FibuExport Bemerkung für Prüfung der Steuersätze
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
      ALTER TABLE [Einstellungen] ADD [FibuExportErwartetBemerkung] NVarChar(1000)
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
