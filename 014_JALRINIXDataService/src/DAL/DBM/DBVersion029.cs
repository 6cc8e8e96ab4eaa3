/*
 * Registers version 29, which adds a required Art column to AlphascheinMatch and then stamps
 * version 29. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion029 : DBVersionBase, IDBVersionInit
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
            // Existing AlphascheinMatch rows receive Art = 0 from the default, which satisfies NOT
            // NULL.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinMatch", CommandAlter = @"
ALTER TABLE AlphascheinMatch ADD [Art] Int NOT NULL DEFAULT 0
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion029" → "29".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
