/*
 * Lets DokumentZuordnung point at Evidenz and gives Dokument a SortOrder column. The two
 * definitions go to lstCreates before PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion074 : DBVersionBase, IDBVersionInit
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

            // The foreign key is named FK_DokZuord_EvidenzId, so it can be addressed later by that
            // name. Existing rows hold NULL, which it accepts.
            lstCreates.Add(new DBDefinition()
            {
                Name = "DokumentZuordnung",
                CommandAlter = @"
ALTER TABLE [DokumentZuordnung] ADD [Evidenz_Id] Int
ALTER TABLE [DokumentZuordnung] ADD CONSTRAINT [FK_DokZuord_EvidenzId] FOREIGN KEY ([Evidenz_Id]) REFERENCES [Evidenz]([Id])
"
            });

            // NOT NULL DEFAULT 0 fills every existing Dokument row with 0.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Dokument",
                CommandAlter = @"
ALTER TABLE [Dokument] ADD [SortOrder] Int NOT NULL DEFAULT 0
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
