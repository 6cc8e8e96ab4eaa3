/*
 * Replaces two stored procedures. The first entry drops spBackup_GetSettings and
 * spSettings_GetURL. The second recreates spBackup_GetSettings to select its backup and
 * Sicherungsstrecke columns from Einstellungen, which DBVersion098 filled from Parameter.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion100 : DBVersionBase, IDBVersionInit //spBackup_GetSettings Stored Procedure erstellen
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
            // Neither DROP PROCEDURE has an existence check like the CommandDrop in DBVersion097,
            // so both procedures are expected to be present.
            lstCreates.Add(new DBDefinition
            {
                Name = "Drop_Parameter_Procedures",
                CommandDrop = @"
        DROP PROCEDURE spBackup_GetSettings;
        DROP PROCEDURE spSettings_GetURL;"
            });

            // Returns one result row per Einstellungen row. spSettings_GetURL is not recreated
            // here.
            lstCreates.Add(new DBDefinition
            {
                Name = "Create_spBackup_GetSettings",
                CommandCreate = @"
        CREATE PROCEDURE spBackup_GetSettings
        AS
        BEGIN
        SELECT BackupPath, BackupTime, BackupGenerations,
        SicherungsstreckeAktiv,
        SicherungsstreckePfad,
        SicherungsstreckeBenutzer,
        SicherungsstreckeKennwort
        FROM Einstellungen
        END"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
