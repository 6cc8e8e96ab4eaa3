/*
 * Registers version 30, which adds a Vertriebsweg_Id column to Evidenz and then stamps version 30.
 * The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion030 : DBVersionBase, IDBVersionInit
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
            // The column is nullable and has no foreign key, so nothing checks its values against
            // another table.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
ALTER TABLE Evidenz ADD [Vertriebsweg_Id] Int
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion030" → "30".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
