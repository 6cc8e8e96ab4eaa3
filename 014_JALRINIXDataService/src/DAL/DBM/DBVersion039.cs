/*
 * Registers version 39, which creates the Retoure table and then stamps version 39. This is the
 * only class here that adds to lstCreates instead of lstUpgrade. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion039 : DBVersionBase, IDBVersionInit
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
            // The CREATE TABLE text sits in CommandAlter. Retoure has no foreign keys, and
            // Positionsnummer, DatumErstellt, WawiBearbeitetAm, Menge and PZN are required on
            // every insert.
            lstCreates.Add(new DBDefinition { Name = "Retoure", CommandAlter = @"
CREATE TABLE [Retoure] ([Id] Int IDENTITY NOT NULL,
  [Vorgangsnummer] NVarChar(60),
  [Positionsnummer] Int NOT NULL,
  [DatumErstellt] DateTime NOT NULL,
  [WawiBearbeitetAm] DateTime NOT NULL,
  [IDF] NVarChar(10),
  [GHKennung] NVarChar(7),
  [Menge] Decimal(15, 2) NOT NULL,
  [PZN] Int NOT NULL,
  [Bezeichnung] NVarChar(255),
  Primary Key ([Id])
); -- End of Create Table Retoure
"
            });

            var dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion039" → "39".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
