/*
 * Gives Agenda two more optional links, each with a named foreign key: ZuRueckstandWaWi_Id to
 * RueckstandWaWi and ZuRueckstandNachbestellen_Id to RueckstandKopf.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion083 : DBVersionBase, IDBVersionInit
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
            // Each column is added just before its constraint. Both start as NULL in existing
            // rows, which the foreign keys allow.
            lstCreates.Add(new DBDefinition() {
                Name = "Agenda",
                CommandUpdate = @"
ALTER TABLE [Agenda] ADD [ZuRueckstandWaWi_Id] Int
ALTER TABLE [Agenda] ADD CONSTRAINT FK_Agenda_RWaWi FOREIGN KEY ([ZuRueckstandWaWi_Id]) REFERENCES [RueckstandWaWi]([Id])

ALTER TABLE [Agenda] ADD [ZuRueckstandNachbestellen_Id] Int
ALTER TABLE [Agenda] ADD CONSTRAINT FK_Agenda_RKopfNachbestellen FOREIGN KEY ([ZuRueckstandNachbestellen_Id]) REFERENCES [RueckstandKopf]([Id])
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
