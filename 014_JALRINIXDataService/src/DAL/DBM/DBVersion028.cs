/*
 * Registers version 28, which adds the IstBeigabe flag to AlphascheinPosition and then stamps
 * version 28. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion028 : DBVersionBase, IDBVersionInit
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
            // DEFAULT 0 fills existing positions, so the NOT NULL bit column can be added to a
            // table that already holds data.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPosition", CommandAlter = @"
ALTER TABLE AlphascheinPosition ADD [IstBeigabe] BIT NOT NULL DEFAULT 0
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion028" → "28".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
