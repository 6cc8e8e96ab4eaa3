/*
 * Registers version 23, which adds the IstDifferenz flag to AlphascheinPosition and then stamps
 * version 23. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion023 : DBVersionBase, IDBVersionInit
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
            DBDefinition dbDef = null;

            // NOT NULL is allowed on a table that already holds data only because DEFAULT 0 fills
            // in existing rows.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPosition", CommandAlter = @"
ALTER TABLE AlphascheinPosition ADD [IstDifferenz] Bit NOT NULL DEFAULT 0
" });
            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion023" → "023" → "23" after trimming the leading zeros.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
