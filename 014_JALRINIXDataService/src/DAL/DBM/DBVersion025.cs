/*
 * Registers version 25, which creates the EvidenzMatch table and then stamps version 25. The other
 * Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion025 : DBVersionBase, IDBVersionInit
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

            // Each EvidenzMatch row must point at one Evidenz and may point at one
            // AlphascheinPosition. Status has no default, so every insert has to supply it. Both
            // targets must already exist for the foreign keys to be created.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Rechnung",
                CommandCreate = @"
CREATE TABLE [EvidenzMatch] ([Id] Int IDENTITY NOT NULL,
  [Status] Int NOT NULL,
  [Evidenz_Id] Int NOT NULL,
  [AlphascheinPosition_Id] Int,
  Primary Key ([Id]),
  FOREIGN KEY ([Evidenz_Id]) REFERENCES [Evidenz]([Id]),
  FOREIGN KEY ([AlphascheinPosition_Id]) REFERENCES [AlphascheinPosition]([Id])
); -- End of Create Table EvidenzMatch
"

            });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion025" → "25".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
