/*
 * Registers version 34, which adds a Tageslieferschein link and a surcharge type to Evidenz and
 * then stamps version 34. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion034 : DBVersionBase, IDBVersionInit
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
            // Only ZuTageslieferschein_Id gets a foreign key, and it needs the Tageslieferschein
            // table from version 24. ZuschlagTyp is a plain nullable Int with no constraint.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
ALTER TABLE Evidenz ADD [ZuTageslieferschein_Id] Int
ALTER TABLE Evidenz ADD [ZuschlagTyp] Int
ALTER TABLE Evidenz ADD CONSTRAINT FK_Evidenz_Tageslieferschein FOREIGN KEY ([ZuTageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id])
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion034" → "34".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
