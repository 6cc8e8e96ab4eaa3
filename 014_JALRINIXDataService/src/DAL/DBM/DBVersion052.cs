/*
 * Queues an optional EmailSignatur column of up to 1000 characters on Einstellungen through
 * lstUpgrade, then stamps version 52.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion052 : DBVersionBase, IDBVersionInit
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


            // This entry reuses the name Email from DBVersion050 but adds a separate column, which
            // starts as NULL in existing rows.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Email",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [EmailSignatur]  NVarChar(1000)"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
