/*
 * Extends User with name, title and salt columns, an active flag, a superuser flag and four
 * further Bit flags. It then marks the row with LoginName 'superuser' as superuser. One definition
 * carries both CommandAlter and CommandUpdate, and PostUpgradeUpdateDBVersion follows.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion076 : DBVersionBase, IDBVersionInit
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
            // Named defaults let the NOT NULL columns be added to a filled table. Existing users
            // get empty Vorname and Nachname, Aktiv 1 and every other flag 0, while Titel and Salt
            // stay NULL. The UPDATE changes no row if no user has that login name.
            lstCreates.Add(new DBDefinition() {
                Name = "User",
                CommandAlter = @"
ALTER TABLE [User] ADD [Vorname] NVarChar(50)
    CONSTRAINT DF_User_Vorname DEFAULT ('')  NOT NULL
ALTER TABLE [User] ADD [Nachname] NVarChar(50)
    CONSTRAINT DF_User_Nachname DEFAULT ('') NOT NULL
ALTER TABLE [User] ADD [Titel] NVarChar(20)
ALTER TABLE [User] ADD [Salt] NVarChar(128)
ALTER TABLE [User] ADD [Aktiv] Bit
    CONSTRAINT DF_User_Aktiv Default (1) NOT NULL
ALTER TABLE [User] ADD [IstSuperuser] Bit
    CONSTRAINT DF_User_IstSuperuser Default (0) NOT NULL
ALTER TABLE [User] ADD [Rechnungskontrolle] Bit
    CONSTRAINT DF_User_Rechnungskontrolle Default (0) NOT NULL
ALTER TABLE [User] ADD [Rueckstaende] Bit
    CONSTRAINT DF_User_Rueckstaende Default (0) NOT NULL
ALTER TABLE [User] ADD [Rueckrufe] Bit
    CONSTRAINT DF_User_Rueckrufe Default (0) NOT NULL
ALTER TABLE [User] ADD [Aufstockliste] Bit
    CONSTRAINT DF_User_Aufstockliste Default (0) NOT NULL
", CommandUpdate = @"
UPDATE [User] Set IstSuperuser = 1 WHERE LoginName = 'superuser'
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
