/*
 * Moves the settings held in the Parameter table into new Einstellungen columns and then removes
 * Parameter. InitUpgrade queues five entries whose order matters. They add the columns as
 * nullable, clear Einstellungen when Parameter has no rows, and copy the values across. Then they
 * tighten six columns to NOT NULL and drop Parameter.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion098 : DBVersionBase, IDBVersionInit //Migrate- Parameter in Einstellungen tabelle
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
            // Every column is added as NULL so the ALTER succeeds on a table that already has
            // rows. The required columns become NOT NULL only after the copy in a later entry.
            lstCreates.Add(new DBDefinition
            {
                Name = "ParameterEinstellungenMerge",
                CommandCreate = @"
        ALTER TABLE Einstellungen
        ADD [ApothekenName] [nvarchar](100)NULL,
        [Strasse] [nvarchar](60)NULL,
        [Ort] [nvarchar](50) NULL,
        [WebserviceURL] [nvarchar](500) NULL,
        [WebserviceUser] [nvarchar](50) NULL,
        [WebservicePassword] [nvarchar](50) NULL,
        [WebserviceIDF] [nvarchar](50) NULL,
        [AVSMandantId] [int] NULL,
        [AVSTNS] [nvarchar](50) NULL,
        [WawiTyp] [int] NULL,
        [SicherungsstreckeAktiv] [bit] NULL,
        [SicherungsstreckePfad] [nvarchar](500) NULL,
        [SicherungsstreckeBenutzer] [nvarchar](500) NULL,
        [SicherungsstreckeKennwort] [nvarchar](500) NULL,
        [BackupPath] [nvarchar](255) NULL,
        [BackupTime] [datetime] NULL,
        [BackupGenerations] [int] NULL,
        [WebserviceAktiv] [bit] NULL,
        [Channel] [nvarchar](10) NULL,
        [OblezaPointUser] [nvarchar](50) NULL,
        [OblezaPointPassword] [nvarchar](50) NULL;"
            });

            // This entry queries Parameter, and when that returns no rows it deletes every
            // Einstellungen row. The later UPDATE then has nothing to fill, and the NOT NULL
            // changes meet no NULL values.
            lstCreates.Add(new DBDefinition
            {
                Name = "Prevent update if table does not exist",
                CommandUpdate = @"
        IF NOT EXISTS (SELECT * FROM Parameter)
        BEGIN 
        DELETE FROM Einstellungen
        END;"
            });

            // The FROM clause has no join condition, so each Einstellungen row takes its values
            // from Parameter. With one Parameter row, every settings row gets that row's values.
            // Parameter.Name goes into ApothekenName, and every other column keeps its name.
            lstCreates.Add(new DBDefinition
            {
                Name = "UpdateEinstellungenFromParameters",
                CommandUpdate = @"
        UPDATE Einstellungen
        SET
        Einstellungen.ApothekenName = Parameter.Name,
        Einstellungen.Strasse = Parameter.Strasse,
        Einstellungen.Ort = Parameter.Ort,
        Einstellungen.WebserviceURL = Parameter.WebserviceURL,
        Einstellungen.WebserviceUser = Parameter.WebserviceUser,
        Einstellungen.WebservicePassword = Parameter.WebservicePassword,
        Einstellungen.WebserviceIDF = Parameter.WebserviceIDF,
        Einstellungen.AVSMandantId = Parameter.AVSMandantId,
        Einstellungen.AVSTNS = Parameter.AVSTNS,
        Einstellungen.WawiTyp = Parameter.WawiTyp,
        Einstellungen.SicherungsstreckeAktiv = Parameter.SicherungsstreckeAktiv,
        Einstellungen.SicherungsstreckePfad = Parameter.SicherungsstreckePfad,
        Einstellungen.SicherungsstreckeBenutzer = Parameter.SicherungsstreckeBenutzer,
        Einstellungen.SicherungsstreckeKennwort = Parameter.SicherungsstreckeKennwort,
        Einstellungen.BackupPath = Parameter.BackupPath,
        Einstellungen.BackupTime = Parameter.BackupTime,
        Einstellungen.BackupGenerations = Parameter.BackupGenerations,
        Einstellungen.WebserviceAktiv = Parameter.WebserviceAktiv,
        Einstellungen.Channel = Parameter.Channel,
        Einstellungen.OblezaPointUser = Parameter.OblezaPointUser,
        Einstellungen.OblezaPointPassword = Parameter.OblezaPointPassword
        FROM Parameter"
            });

            // Each ALTER COLUMN fails if any row still holds NULL in that column, which is why
            // this entry follows the copy; on an empty Einstellungen all six succeed. The other
            // copied columns stay nullable.
            lstCreates.Add(new DBDefinition
            {
                Name = "AddNotNullDefinitions",
                CommandUpdate = @"
        ALTER TABLE Einstellungen ALTER COLUMN ApothekenName [nvarchar](100) NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN Strasse [nvarchar](60) NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN Ort [nvarchar](50) NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN WawiTyp [int] NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN SicherungsstreckeAktiv bit NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN WebserviceAktiv bit NOT NULL;
        "
            });

            // Parameter is dropped only after every entry that reads from it has been queued ahead
            // of this one.
            lstCreates.Add(new DBDefinition
            {
                Name = "DropParameterTable",
                CommandUpdate = @"
        DROP TABLE Parameter"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
