/*
 * Registers version 36, which adds "FreigabeAufgehoben" link columns to Rechnung,
 * Tageslieferschein, Gutschrift and Alphaschein, each with a foreign key to a document table. It
 * then stamps version 36. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion036 : DBVersionBase, IDBVersionInit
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
            // Adds two nullable link columns to Rechnung, one pointing at a Tageslieferschein and
            // one at a Gutschrift.
            lstUpgrade.Add(new DBDefinition { Name = "Rechnung", CommandAlter = @"
ALTER TABLE Rechnung ADD [TageslieferscheinFreigabeAufgehoben_Id] Int
ALTER TABLE Rechnung ADD [GutschriftFreigabeAufgehoben_Id] Int
ALTER TABLE Rechnung ADD CONSTRAINT FK_Rechn_TagFrei FOREIGN KEY ([TageslieferscheinFreigabeAufgehoben_Id]) REFERENCES [Tageslieferschein]([Id])
ALTER TABLE Rechnung ADD CONSTRAINT FK_Rechn_GutFrei FOREIGN KEY ([GutschriftFreigabeAufgehoben_Id]) REFERENCES [Gutschrift]([Id])
" });
            // The first link references Tageslieferschein itself, so a row can point at another
            // row of the same table. The second points at an Alphaschein.
            lstUpgrade.Add(new DBDefinition { Name = "Tageslieferschein", CommandAlter = @"
ALTER TABLE Tageslieferschein ADD [TageslieferscheinFreigabeAufgehoben_Id] Int
ALTER TABLE Tageslieferschein ADD [AlphascheinFreigabeAufgehoben_Id] Int
ALTER TABLE Tageslieferschein ADD CONSTRAINT FK_Tag_TagFrei FOREIGN KEY ([TageslieferscheinFreigabeAufgehoben_Id]) REFERENCES [Tageslieferschein]([Id])
ALTER TABLE Tageslieferschein ADD CONSTRAINT FK_Tag_AlphaFrei FOREIGN KEY ([AlphascheinFreigabeAufgehoben_Id]) REFERENCES [Alphaschein]([Id])
" });
            // The constraint line alters Rechnung and uses the Rechnung column of the same name,
            // which the first entry of this method adds. This entry therefore depends on that one
            // having run.
            lstUpgrade.Add(new DBDefinition { Name = "Gutschrift", CommandAlter = @"
ALTER TABLE Gutschrift ADD [GutschriftFreigabeAufgehoben_Id] Int
ALTER TABLE Rechnung ADD CONSTRAINT FK_Gut_GutFrei FOREIGN KEY ([GutschriftFreigabeAufgehoben_Id]) REFERENCES [Gutschrift]([Id])
" });
            // This foreign key is another self-reference: one Alphaschein row can point at
            // another.
            lstUpgrade.Add(new DBDefinition { Name = "Alphaschein", CommandAlter = @"
ALTER TABLE Alphaschein ADD [AlphascheinFreigabeAufgehoben_Id] Int
ALTER TABLE Alphaschein ADD CONSTRAINT FK_Alpha_AlphaFrei FOREIGN KEY ([AlphascheinFreigabeAufgehoben_Id]) REFERENCES [Alphaschein]([Id])
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion036" → "36".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
