/*
 * Widens eleven text columns across nine tables to NVarChar(1000). InitTriggers, InitViews,
 * InitTables and InitProcs are empty, so this step contributes only through InitUpgrade.
 * InitUpgrade adds one DBDefinition to the inherited lstCreates list and calls
 * PostUpgradeUpdateDBVersion after it.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion064 : DBVersionBase, IDBVersionInit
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
            // Widening an NVarChar column keeps every stored value. All eleven ALTER statements
            // share one CommandAlter string, which T-SQL accepts without separators.
            lstCreates.Add(new DBDefinition() {
                Name = "Bemerkungen",
                CommandAlter = @"
ALTER TABLE [Evidenz] ALTER COLUMN [Bemerkung] NVarChar(1000)
ALTER TABLE [Agenda] ALTER COLUMN [Systembemerkung] NVarChar(1000)
ALTER TABLE [Agenda] ALTER COLUMN [Bemerkung] NVarChar(1000)
ALTER TABLE [Agenda] ALTER COLUMN [Aufgabe] NVarChar(1000)
ALTER TABLE [Rechnung] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [Tageslieferschein] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [Gutschrift] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [AlphascheinPositionZuschlag] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [AlphascheinPosition] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [Alphaschein] ALTER COLUMN [FreigabeBemerkung] NVarChar(1000)
ALTER TABLE [Rueckruf] ALTER COLUMN [Bemerkung] NVarChar(1000)
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
