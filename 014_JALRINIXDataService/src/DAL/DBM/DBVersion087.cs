/*
 * Adds three NoWE_Vertriebsweg Bit flags to Einstellungen in one CommandAlter definition, then
 * calls PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion087 : DBVersionBase, IDBVersionInit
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
            // NOT NULL with defaults lets the bits be added to existing rows. NoWE_Vertriebsweg10
            // becomes 1, and the other two become 0.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Einstellungen",
                CommandAlter = @"
ALTER TABLE[Einstellungen] ADD[NoWE_Vertriebsweg10] BIT NOT NULL DEFAULT 1 
ALTER TABLE[Einstellungen] ADD[NoWE_Vertriebsweg20] BIT NOT NULL DEFAULT 0 
ALTER TABLE[Einstellungen] ADD[NoWE_Vertriebsweg30] BIT NOT NULL DEFAULT 0"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
