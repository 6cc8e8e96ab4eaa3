/*
 * Queues a Typ column on the Rueckruf table that DBVersion055 creates, then stamps version 56.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion056 : DBVersionBase, IDBVersionInit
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

            // NOT NULL DEFAULT 0 puts 0 into every existing Rueckruf row. This statement needs the
            // Rueckruf table to exist already, so it must run after version 55.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Rueckruf",
                CommandAlter =
@"ALTER TABLE [Rueckruf] ADD [Typ] Int NOT NULL DEFAULT 0"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
