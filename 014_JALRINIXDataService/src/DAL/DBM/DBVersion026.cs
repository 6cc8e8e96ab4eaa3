/*
 * Registers version 26, which adds a required Art column to EvidenzMatch and then stamps version
 * 26. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion026 : DBVersionBase, IDBVersionInit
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

            // DEFAULT 0 gives every existing EvidenzMatch row Art = 0, which lets the column be
            // NOT NULL.
            lstUpgrade.Add(new DBDefinition { Name = "EvidenzMatch", CommandAlter = @"
ALTER TABLE EvidenzMatch ADD [Art] Int NOT NULL DEFAULT 0
" });
            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion026" → "26".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
