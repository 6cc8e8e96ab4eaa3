/*
 * Queues the renaming of column Typ in AlphascheinPositionZuschlag to TypZuschlag, then stamps
 * version 61.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion061 : DBVersionBase, IDBVersionInit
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

            // sp_rename changes only the column name and keeps the data. Views, procedures or
            // queries that use the old name are not rewritten, and running this a second time
            // fails because Typ no longer exists.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "AlphascheinPositionZuschlag",
                CommandAlter =
@"
exec sp_rename 'AlphascheinPositionZuschlag.Typ', 'TypZuschlag', 'COLUMN';"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
