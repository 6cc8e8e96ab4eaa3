/*
 * Queues the creation of the SyncState table, then the version stamp 42 in the post-upgrade list.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion042 : DBVersionBase, IDBVersionInit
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
            // Typ is the primary key, so there is at most one row per Typ. DatumErfolgreich may
            // stay NULL.
            lstCreates.Add(new DBDefinition()
            {
                Name = "SyncState",
                CommandCreate = 
@"
CREATE TABLE [SyncState] ([Typ] Int NOT NULL,
  [DatumErfolgreich] DateTime NULL,
  Primary Key ([Typ])
);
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
