/*
 * Registers version 33, which adds the IstFolgeevidenz flag to Evidenz and then stamps version 33.
 * The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion033 : DBVersionBase, IDBVersionInit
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
            // DEFAULT 0 marks every existing Evidenz row as not a follow-up, which lets the bit
            // column be NOT NULL.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
ALTER TABLE Evidenz ADD [IstFolgeevidenz] Bit NOT NULL DEFAULT 0
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion033" → "33".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
