/*
 * Links Agenda to Rueckruf through a new nullable ZuRueckruf_Id column and the named constraint
 * FK_Agenda_Rueckruf, with the DDL carried in CommandUpdate.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion081 : DBVersionBase, IDBVersionInit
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
            // WITH CHECK validates existing rows. This passes here because the new column is NULL
            // in all of them.
            lstCreates.Add(new DBDefinition() {
                Name = "Agenda",
                CommandUpdate = @"
        ALTER TABLE [Agenda] ADD [ZuRueckruf_Id] Int
ALTER TABLE [dbo].[Agenda]  WITH CHECK ADD  CONSTRAINT [FK_Agenda_Rueckruf] FOREIGN KEY([ZuRueckruf_Id])
REFERENCES [dbo].[Rueckruf] ([Id])
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
