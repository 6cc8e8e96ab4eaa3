/*
 * Queues the new Agenda columns Art and ZuEvidenz_Id, a foreign key from Agenda to Evidenz, and an
 * AgendaTage setting in Einstellungen, all through lstUpgrade, then stamps version 46. Within the
 * Agenda script, ZuEvidenz_Id is added before the constraint that references it.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion046 : DBVersionBase, IDBVersionInit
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
            DBDefinition tDB = null;

            // Neues Feld: Art
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter =
@"
ALTER TABLE [Agenda] ADD [Art] Int NOT NULL DEFAULT 0
ALTER TABLE [Agenda] ADD [ZuEvidenz_Id] Int
ALTER TABLE [Agenda] ADD CONSTRAINT [FK_Agenda_Evidenz] FOREIGN KEY ([ZuEvidenz_Id]) REFERENCES [Evidenz]([Id])
"
            });

            // Art and AgendaTage are NOT NULL with DEFAULT 0, so SQL Server writes 0 into every
            // existing row. This entry's name, AgendaTage, differs from the table it alters,
            // Einstellungen.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "AgendaTage",
                CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [AgendaTage] INT NOT NULL DEFAULT(0);"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
