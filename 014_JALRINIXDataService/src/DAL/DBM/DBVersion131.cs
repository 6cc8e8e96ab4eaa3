
/*
 * Adds the FiktiveLagerreichweite setting column to EinstellungenAktionen as this version's single
 * upgrade step.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion131 : DBVersionBase, IDBVersionInit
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
            // Existing rows receive the default 1; Decimal(15, 3) allows three decimal places, so
            // a value such as 1.500 is stored exactly.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "EinstellungenAktionen_FiktiveLagerreichweite",
                CommandAlter = @"
       ALTER TABLE[EinstellungenAktionen] ADD [FiktiveLagerreichweite] Decimal(15, 3) NOT NULL
        CONSTRAINT DF_dbo_EinstellungenAktionen_FiktiveLagerreichweite DEFAULT 1"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
