/*
 * Links DokumentZuordnung to Rueckruf through a new nullable Rueckruf_Id column and an unnamed
 * foreign key, queued as one CommandAlter definition.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion071 : DBVersionBase, IDBVersionInit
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
            // Existing rows hold NULL in the new column, which the foreign key accepts. The
            // constraint references the Rueckruf table as recreated by DBVersion067.
            lstCreates.Add(new DBDefinition() {
                Name = "DokumentZuordnung",
                CommandAlter =
                    @"
ALTER TABLE [DokumentZuordnung] ADD [Rueckruf_Id] Int
ALTER TABLE [DokumentZuordnung] ADD FOREIGN KEY ([Rueckruf_Id]) REFERENCES [Rueckruf]([Id])
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
