/*
 * Adds WertRechnung to Alphaschein in three queued steps, so the column can end up NOT NULL
 * without a default. The steps add it as nullable, copy values into it, then tighten it; the
 * version stamp follows.
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion188 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein WertRechnung",
                CommandAlter = $@"
ALTER TABLE Alphaschein ADD [WertRechnung] Decimal(15, 2)
"
            });

            // Covers every row, so after this step WertRechnung is NULL only where Wert itself is
            // NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill Alphaschein WertRechnung",
                CommandAlter = $@"
UPDATE [Alphaschein] SET 
WertRechnung = Wert
"
            });

            // This step must run after the fill. Run earlier, existing rows would still hold NULL
            // and the ALTER COLUMN to NOT NULL would fail.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein WertRechnung",
                CommandAlter = $@"
ALTER TABLE Alphaschein ALTER COLUMN [WertRechnung] Decimal(15, 2) NOT NULL
"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
