/*
 * Registers version 37, which gives AlphascheinPositionZuschlag its own approval columns and then
 * stamps version 37. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion037 : DBVersionBase, IDBVersionInit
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
            // All three columns are nullable. Only FreigegebenDurch_Id is constrained, by a named
            // foreign key to User's Id. The remark length matches the 250 characters used
            // elsewhere for FreigabeBemerkung.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPositionZuschlag", CommandAlter = @"
ALTER TABLE AlphascheinPositionZuschlag ADD [FreigegebenDurch_Id] Int
ALTER TABLE AlphascheinPositionZuschlag ADD [FreigegebenAm] DateTime
ALTER TABLE AlphascheinPositionZuschlag ADD [FreigabeBemerkung] NVarChar(250)
ALTER TABLE AlphascheinPositionZuschlag ADD CONSTRAINT APosZu_FreiDurch FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id])
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion037" → "37".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
