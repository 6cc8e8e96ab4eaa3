/*
 * Queues two schema changes that add bit flag columns to RekoLieferantConfig and Alphaschein, then
 * queues the version stamp. Each new column is NOT NULL and gets a default of 0. The other Init
 * methods add nothing.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion178 : DBVersionBase, IDBVersionInit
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
            // Each NOT NULL column gets its DEFAULT (0) in the same statement, so SQL Server fills
            // existing rows with 0 instead of rejecting the ALTER.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add RekoLieferantConfig LieferscheinIstRechnungErlaubt, LieferscheinIstRechnungStd",
                CommandAlter = $@"
ALTER TABLE RekoLieferantConfig ADD [LieferscheinIstRechnungErlaubt] Bit NOT NULL,
[LieferscheinIstRechnungStd] Bit NOT NULL,
CONSTRAINT DF_RekoLieferantConfig_LieferscheinIstRechnungErlaubt DEFAULT (0) FOR LieferscheinIstRechnungErlaubt,
CONSTRAINT DF_RekoLieferantConfig_LieferscheinIstRechnungStd DEFAULT (0) FOR LieferscheinIstRechnungStd"
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein LieferscheinIstRechnung",
                CommandAlter = $@"
ALTER TABLE Alphaschein ADD [LieferscheinIstRechnung] Bit NOT NULL,
CONSTRAINT DF_Alphaschein_LieferscheinIstRechnung DEFAULT (0) FOR LieferscheinIstRechnung;"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
