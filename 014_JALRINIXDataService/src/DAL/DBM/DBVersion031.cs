/*
 * Registers version 31, which changes three tables (Evidenz, Alphaschein and
 * AlphascheinPositionZuschlag) in separate lstUpgrade entries and then stamps version 31. The
 * other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion031 : DBVersionBase, IDBVersionInit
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
            // Adds a link from Evidenz to a whole Alphaschein alongside the existing position
            // link, and redefines ZuPosition_Id as Int. The foreign key targets Alphaschein's
            // primary key.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
ALTER TABLE Evidenz ADD [ZuAlphaschein_Id] Int
ALTER TABLE Evidenz ALTER COLUMN [ZuPosition_Id] Int
ALTER TABLE [Evidenz] ADD CONSTRAINT FK_Evidenz_ZuAlphaschein FOREIGN KEY ([ZuAlphaschein_Id]) REFERENCES [Alphaschein];
" });
            // PosNrSAP is nullable. IstDifferenz uses DEFAULT 0 so that existing rows satisfy NOT
            // NULL.
            lstUpgrade.Add(new DBDefinition { Name = "Alphaschein", CommandAlter = @"
ALTER TABLE Alphaschein ADD [PosNrSAP] Int
ALTER TABLE Alphaschein ADD [IstDifferenz] Bit NOT NULL DEFAULT 0
" });
            // The default here is 1, not 0, so every pre-existing surcharge row ends up with Typ
            // 1.
            lstUpgrade.Add(new DBDefinition { Name = "AlphascheinPositionZuschlag", CommandAlter = @"
ALTER TABLE AlphascheinPositionZuschlag ADD [Typ] Int NOT NULL DEFAULT 1
" });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion031" → "31".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
