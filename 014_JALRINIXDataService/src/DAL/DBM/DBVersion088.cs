/*
 * Queues the schema changes for this database version. InitUpgrade adds three DBDefinition entries
 * to the inherited lstCreates list and then calls PostUpgradeUpdateDBVersion; the other four
 * interface methods are empty. The entries create FibuExport, create FibuExportBeleg, and give
 * DokumentZuordnung an optional reference to FibuExport.
 */
using System;
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion088 : DBVersionBase, IDBVersionInit //FibuExport
    {
        /// <summary>
        /// The trigger, view, table and procedure steps have nothing to do in this version, because
        /// every change is queued in InitUpgrade.
        /// </summary>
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
            // This entry comes first because the foreign keys in the two later entries point at
            // FibuExport.Id. CHK_Status makes the database reject any row whose Status is 1. Both
            // user columns are nullable references to [User].
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExport",
                CommandUpdate = @"
     CREATE TABLE [FibuExport] ([Id] Int IDENTITY NOT NULL,
       [Status] Int NOT NULL,
       [ExportiertDurch_Id] Int,
       [ExportiertAm] DateTime,
       [AufgehobenDurch_Id] Int,
       [AufgehobenAm] DateTime,
       Primary Key ([Id]),
       CONSTRAINT CHK_Status CHECK (Status != 1),
       CONSTRAINT FK_FibuExport_User_Export FOREIGN KEY ([ExportiertDurch_Id]) REFERENCES [User]([Id]),
       CONSTRAINT FK_FibuExport_User_Aufgehoben FOREIGN KEY ([AufgehobenDurch_Id]) REFERENCES [User]([Id])
     ); -- End of Create Table FibuExport
        "
            });

            // All four references are nullable, and nothing here requires exactly one document
            // column to be filled. A row may therefore point at any combination of
            // Tageslieferschein, Gutschrift and Rechnung.
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExportBeleg",
                CommandUpdate = @"
     CREATE TABLE [FibuExportBeleg] ([Id] Int IDENTITY NOT NULL,
       [FibuExport_Id] Int,
       [Tageslieferschein_Id] Int,
       [Gutschrift_Id] Int,
       [Rechnung_Id] Int,
       Primary Key ([Id]),
       CONSTRAINT FK_FibuExportBeleg_FibuExport FOREIGN KEY ([FibuExport_Id]) REFERENCES [FibuExport]([Id]),
       CONSTRAINT FK_FibuExportBeleg_Tageslieferschein FOREIGN KEY ([Tageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id]),
       CONSTRAINT FK_FibuExportBeleg_Gutschrift FOREIGN KEY ([Gutschrift_Id]) REFERENCES [Gutschrift]([Id]),
       CONSTRAINT FK_FibuExportBeleg_Rechnung FOREIGN KEY ([Rechnung_Id]) REFERENCES [Rechnung]([Id])
     ); -- End of Create Table FibuExportBeleg
        "
            });

            // The new column is nullable, so existing DokumentZuordnung rows get NULL and still
            // satisfy the new foreign key.
            lstCreates.Add(new DBDefinition
            {
                Name = "DokumentZuordnung",
                CommandAlter = @"
ALTER TABLE [DokumentZuordnung] ADD [FibuExport_Id] Int
ALTER TABLE [DokumentZuordnung] ADD CONSTRAINT [FK_DokZuord_FibuExport_Id] FOREIGN KEY ([FibuExport_Id]) REFERENCES [FibuExport]([Id])
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
