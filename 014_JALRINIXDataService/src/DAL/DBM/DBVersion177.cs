/*
 * Queues two schema changes that recreate the default constraints on two Einstellungen columns,
 * then calls PostUpgradeUpdateDBVersion.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion177 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Left empty: of the five Init methods, only InitUpgrade adds anything.
        /// </summary>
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
            // The DROP entry goes in before the ADD entry because SQL Server rejects ADD
            // CONSTRAINT while a constraint with the same name still exists.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Einstellungen Defaultwerte Anpassung - DROPs",
                CommandAlter =
                    "\r\nALTER TABLE Einstellungen DROP CONSTRAINT\r\n  DF_dbo_Einstellungen_StornierenArt,\r\n  DF_dbo_Einstellungen_AktionenPlanungFreigabeArt\r\n      "
            });

            // Both defaults are formatted in as 1, so {0} becomes "DEFAULT 1 FOR [StornierenArt]".
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Einstellungen Defaultwerte Anpassung - ADDs",
                CommandAlter = string.Format(
                    "\r\nALTER TABLE Einstellungen ADD CONSTRAINT\r\n  DF_dbo_Einstellungen_StornierenArt DEFAULT {0} FOR [StornierenArt]\r\nALTER TABLE Einstellungen ADD CONSTRAINT\r\n  DF_dbo_Einstellungen_AktionenPlanungFreigabeArt DEFAULT {1} FOR [AktionenPlanungFreigabeArt]\r\n      ",
                    1,
                    1)
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
