/*
 * Registers version 38, which adds a discount column to AlphascheinPosition and then stamps
 * version 38. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion038 : DBVersionBase, IDBVersionInit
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
            // Decimal(15, 2) holds up to 13 digits before the point and two after, so the largest
            // value is 9999999999999.99. The column is nullable, so existing rows hold NULL.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPosition", CommandAlter = @"
ALTER TABLE AlphascheinPosition ADD [Rabatt] Decimal(15, 2)
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion038" → "38".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
