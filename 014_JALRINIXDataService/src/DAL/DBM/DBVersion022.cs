/*
 * Registers version 22, which widens remark columns on three tables. It queues one lstUpgrade
 * entry per table, then the version stamp in lstPostUpgrade. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion022 : DBVersionBase, IDBVersionInit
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

            // Each table gets its own entry, and each ALTER COLUMN sets the text length to 250.
            // SQL Server rejects the change if an existing value is longer than the new length.
            lstUpgrade.Add(new DBDefinition { Name = "Alphaschein", CommandAlter = "ALTER TABLE [Alphaschein] ALTER COLUMN [FreigabeBemerkung] NVarChar(250)" });
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPosition", CommandAlter = "ALTER TABLE [AlphascheinPosition] ALTER COLUMN [FreigabeBemerkung] NVarChar(250)" });
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = "ALTER TABLE [Evidenz] ALTER COLUMN [Bemerkung] NVarChar(250)" });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion022" yields "22", so the stored Versionsnummer becomes 22.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
