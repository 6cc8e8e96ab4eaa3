/*
 * Queues a nullable EvidenzRetoure_Id column on EvidenzMatch with a foreign key to Evidenz, then
 * stamps version 45.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion045 : DBVersionBase, IDBVersionInit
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
            // The entry is named Evidenz although both statements alter EvidenzMatch. The new
            // column is NULL in every existing row, so the foreign key validates at once.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Evidenz",
                CommandAlter =
@"
ALTER TABLE [EvidenzMatch] ADD [EvidenzRetoure_Id] Int
ALTER TABLE [EvidenzMatch] ADD CONSTRAINT [FK_EvMatch_EvRetoure] FOREIGN KEY ([EvidenzRetoure_Id]) REFERENCES [Evidenz]([Id])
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
