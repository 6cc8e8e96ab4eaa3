/*
 * Queues an optional PZN column on RueckstandSAP, then stamps version 58.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion058 : DBVersionBase, IDBVersionInit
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

            // The ALTER statement is stored in CommandCreate, not CommandAlter. Existing rows get
            // NULL for PZN, and the statement needs the table that DBVersion057 creates.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandCreate =
@"
ALTER TABLE [RueckstandSAP] ADD [PZN] NVarChar(7)"
            });


            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
