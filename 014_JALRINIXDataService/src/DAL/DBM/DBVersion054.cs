/*
 * Queues an optional SapKundennummer column of up to 50 characters on Einstellungen through
 * lstUpgrade, then stamps version 54.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion054 : DBVersionBase, IDBVersionInit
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


            // Existing settings rows get NULL. The entry is named after the column, not after the
            // table it alters.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "SapKundennummer",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [SapKundennummer]  NVarChar(50)"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
