
/*
 * Adds a LagerKennzeichen bit flag to KontraktPosition.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion145 : DBVersionBase, IDBVersionInit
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
            // DEFAULT 0 fills existing rows so the NOT NULL column can be added; the constraint
            // name follows the DF_dbo_<table>_<column> pattern.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kontraktposition_Lagerkennzeichen",
                CommandAlter = @"
ALTER TABLE [Kontraktposition] ADD [LagerKennzeichen] Bit NOT NULL
CONSTRAINT DF_dbo_KontraktPosition_LagerKennzeichen DEFAULT 0
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
