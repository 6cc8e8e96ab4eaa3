/*
 * Queues an optional TooltipText column of up to 100 characters on RueckstandSAP, then stamps
 * version 60.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion060 : DBVersionBase, IDBVersionInit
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

            // Unlike DBVersion058, this ALTER is stored in CommandAlter. Existing rows get NULL.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandAlter =
@"
ALTER TABLE RueckstandSAP ADD [TooltipText] NVarChar(100)
"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
