/*
 * Registers version 35, which changes three tables (Evidenz, Rechnung and Tageslieferschein), one
 * entry each, and then stamps version 35. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion035 : DBVersionBase, IDBVersionInit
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
            // Adds an optional link from Evidenz to Gutschrift, enforced by a named foreign key to
            // Gutschrift's Id.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
ALTER TABLE Evidenz ADD [ZuGutschrift_Id] Int
ALTER TABLE Evidenz ADD CONSTRAINT FK_Evidenz_Gutschrift FOREIGN KEY ([ZuGutschrift_Id]) REFERENCES [Gutschrift]([Id])
" });
            // Existing invoices get Typ 1 from the default, so the new NOT NULL column is valid
            // immediately.
            lstUpgrade.Add(new DBDefinition { Name = "Rechnung", CommandAlter = @"
ALTER TABLE Rechnung ADD [Typ] Int NOT NULL DEFAULT 1
" });
            // Existing daily slips get IstDifferenz = 0, which satisfies NOT NULL.
            lstUpgrade.Add(new DBDefinition { Name = "Tageslieferschein", CommandAlter = @"
ALTER TABLE Tageslieferschein ADD [IstDifferenz] Bit NOT NULL DEFAULT 0
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion035" → "35".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
