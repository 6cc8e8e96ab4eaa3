/*
 * Introduces a Session table and ties the Rueckstand tables to it. RueckstandSAP gains a session
 * link, and RueckstandWaWi, RueckstandMatch and RueckstandNachlieferung are created. The five
 * definitions are added to lstCreates in dependency order, referenced tables first, and
 * PostUpgradeUpdateDBVersion is called after them.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion068 : DBVersionBase, IDBVersionInit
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
            // Comes first because RueckstandSAP, RueckstandWaWi and RueckstandNachlieferung all
            // reference Session([Id]).
            lstCreates.Add(new DBDefinition()
            {
                Name = "Session",
                CommandCreate = @"CREATE TABLE [Session] (
[Id] int IDENTITY NOT NULL,
[Start] Datetime,
[Stop] Datetime,
[Status] int,
Primary Key ([Id])
)"
            });

            // RueckstandSAP must already exist. The new foreign key is given no name, so SQL
            // Server generates one.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandAlter =
                    @"
ALTER TABLE [RueckstandSAP] ADD [Absagen] bit
ALTER TABLE [RueckstandSAP] ADD [ZuSession_Id] int
ALTER TABLE [RueckstandSAP] ADD FOREIGN KEY ([ZuSession_Id]) REFERENCES [Session]([Id])
"
            });

            // The constraint is named FK_WaWiSession, the name DBVersion075 uses to drop it again.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandWaWi",
                CommandCreate = @"
CREATE TABLE [RueckstandWaWi] (
[Id] int IDENTITY NOT NULL,
[Bestellnummer] nvarchar(35),
[Bezeichnung] nvarchar(40),
[WaWi_anpassen] bit,
[Menge] decimal(15,2),
[PZN] nvarchar(7),
[ZuSession_Id] int,
[EntstandenAm] DateTime,
Primary Key ([Id]),
CONSTRAINT FK_WaWiSession FOREIGN KEY ([ZuSession_Id]) REFERENCES [Session]([Id])
)"
            });
            // Must follow the RueckstandWaWi definition, since this table references
            // RueckstandWaWi as well as RueckstandSAP.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandMatch",
                CommandCreate = @"
CREATE TABLE [RueckstandMatch] (
[Id] int IDENTITY NOT NULL,
[ZuRueckstandWaWi_Id] int,
[ZuRueckstandSAP_Id] int,
[Akzeptiert] bit,
Primary Key ([Id]),
CONSTRAINT FK_MatchRueckstandWaWi FOREIGN KEY ([ZuRueckstandWaWi_Id]) REFERENCES [RueckstandWaWi]([Id]),
CONSTRAINT FK_MatchRueckstandSAP FOREIGN KEY ([ZuRueckstandSAP_Id]) REFERENCES [RueckstandSAP]([Id])
)"
            });

            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandNachlieferung",
                CommandCreate = @"
CREATE TABLE [RueckstandNachlieferung] (
[Id] int IDENTITY NOT NULL,
[PZN] nvarchar(7),
[Menge] decimal(15,2),
[ZuSession_Id] int,
Primary Key ([Id]),
CONSTRAINT FK_NachlieferungSession FOREIGN KEY ([ZuSession_Id]) REFERENCES [Session]([Id])
)"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
