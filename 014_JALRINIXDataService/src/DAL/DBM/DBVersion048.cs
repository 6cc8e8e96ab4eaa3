/*
 * Queues a nullable Systembemerkung column on Agenda and a ForderungMailAdresse column on
 * Einstellungen through lstUpgrade, then stamps version 48.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion048 : DBVersionBase, IDBVersionInit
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
            // This variable stays null until the version stamp is built at the end.
            DBDefinition tDB = null;

            // Neues Feld: Systembemerkung
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter = 
@"
ALTER TABLE [Agenda] ADD [Systembemerkung] NVarChar(600)
"
            });


            // Neues Feld: EMail-Adr, As Forderungen
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "ForderungMailAdresse",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [ForderungMailAdresse] NVarChar(100)"
            });

            // Both columns added above are nullable, so existing rows get NULL. This post-upgrade
            // entry writes 48, taken from "DBVersion048".
            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
