/*
 * Queues e-mail settings columns and an AutoPrepMail flag on Einstellungen through lstUpgrade,
 * then stamps version 50.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion050 : DBVersionBase, IDBVersionInit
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

            // One ALTER TABLE adds five columns. Only EmailDienst is NOT NULL, with DEFAULT 0
            // written into existing rows; the other four start as NULL.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Email",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [EmailDienst]    int NOT NULL DEFAULT 0,
                                [EmailAbsender]  NVarChar(100),
                                [EmailPasswort]  NVarChar(100),
                                [EmailBenutzer]  NVarChar(100),
                                [OwaExchangeUrl] NVarChar(100)"
            });

            // Existing Einstellungen rows get AutoPrepMail = 1, because a NOT NULL column with a
            // default is filled in when it is added.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "AutoPrepMail",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [AutoPrepMail]   BIT NOT NULL DEFAULT 1"
            });


            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            // TrimStart('0') removes only leading zeros, so "050" yields 50, not 5.
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
