/*
 * Queues a self-referencing ZuEvidenz_Id column on Evidenz, then stamps version 47.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion047 : DBVersionBase, IDBVersionInit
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
            // The column is nullable and its foreign key points back to Evidenz.Id, so a row may
            // reference another Evidenz row or none. Existing rows start with NULL.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Evidenz",
                CommandAlter =
@"
ALTER TABLE [Evidenz] ADD [ZuEvidenz_Id] Int
ALTER TABLE [Evidenz] ADD CONSTRAINT [FK_Ev_ZuEvidenz] FOREIGN KEY ([ZuEvidenz_Id]) REFERENCES [Evidenz]([Id])
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
