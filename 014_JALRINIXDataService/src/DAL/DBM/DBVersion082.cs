/*
 * Adds six nullable columns to Rueckruf and renames its Lieferant column to RetoureAnLieferant,
 * all within one CommandUpdate.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion082 : DBVersionBase, IDBVersionInit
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
            // sp_rename keeps the column's data and type, but any query still naming
            // Rueckruf.Lieferant fails afterwards. The six added columns are NULL for existing
            // rows.
            lstCreates.Add(new DBDefinition() {
                Name = "Rueckruf",
                CommandUpdate = @"
ALTER TABLE [Rueckruf] ADD [Lagerstand] Int
ALTER TABLE [Rueckruf] ADD [LetzterBezug] DateTime
ALTER TABLE [Rueckruf] ADD [LetzterLieferant] NVarChar(100)
ALTER TABLE [Rueckruf] ADD [WaWiQueryTime] DateTime 
ALTER TABLE [Rueckruf] ADD [PrimaerLagerort] NVarChar(50)
ALTER TABLE [Rueckruf] ADD [WeitereLagerorte] NVarChar(50)
EXEC sp_rename 'Rueckruf.Lieferant', 'RetoureAnLieferant', 'COLUMN'
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
