/*
 * Reworks the Rueckstand schema. RueckstandNachlieferung and RueckstandMatch are dropped, and
 * Session is renamed to RueckstandSession. A new RueckstandKopf table replaces the session link as
 * the table RueckstandSAP and RueckstandWaWi point to, and Einstellungen gains StornierenArt. The
 * two drops go to lstCreates, the rest to lstUpgrade, and PostUpgradeUpdateDBVersion is called
 * last.
 */
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion075 : DBVersionBase, IDBVersionInit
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
            // DROP TABLE has no existence test, so this table must exist. Its rows are discarded.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckstandNachlieferung",
                CommandAlter = @"
DROP TABLE [RueckstandNachlieferung];
"
            });

            // RueckstandMatch holds foreign keys to RueckstandSAP and RueckstandWaWi. Dropping it
            // removes those references along with its rows.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckstandMatch",
                CommandAlter = @"
DROP TABLE [RueckstandMatch];
"
            });

            // The rename must come before RueckstandKopf, whose foreign key names
            // RueckstandSession. The Stop column becomes ErledigtAm, and the added Vertriebsweg_Id
            // is nullable.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "RueckstandSession",
                CommandAlter =
                    @"
exec sp_rename 'Session', 'RueckstandSession';
exec sp_rename 'RueckstandSession.Stop', 'ErledigtAm', 'COLUMN';
ALTER TABLE [RueckstandSession] ADD 
Vertriebsweg_Id int NULL;"
            });

            // Created before the RueckstandSAP and RueckstandWaWi steps below, since both add a
            // Kopf_Id foreign key to this table.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "RueckstandKopf",
                CommandAlter =
                    @"CREATE TABLE [RueckstandKopf] (
[Id] int IDENTITY NOT NULL,
[PZN] nvarchar(7),
[MengeBearbeitet] decimal(15,2),
[ErledigtDurch_Id] int,
[MengeNachbestellen] decimal(15,2),
[ZuRueckstandSession_Id] int,
Primary Key ([Id]),
CONSTRAINT FK_RueckstandKopf_User FOREIGN KEY ([ErledigtDurch_Id]) REFERENCES [User]([Id]),
CONSTRAINT FK_RueckstandKopf_RueckstandSession FOREIGN KEY ([ZuRueckstandSession_Id]) REFERENCES [RueckstandSession]([Id])
)"
            });

            // SQL Server refuses to drop a column that a foreign key depends on, so both foreign
            // keys are removed before the DROP COLUMN. The values in the four dropped columns are
            // lost.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandAlter = @"
" + SQLUtils.GetDropFK("RueckstandSAP", "FK__Rueckstan__Aufge") + @"
" + SQLUtils.GetDropFK("RueckstandSAP", "FK__Rueckstan__ZuSes") + @"
ALTER TABLE [RueckstandSAP] DROP COLUMN AufgeloestDurch_Id, AufgeloestAm, Absagen, ZuSession_Id;
ALTER TABLE [RueckstandSAP] ADD Kopf_Id int,
CONSTRAINT FK_RueckstandSAP_RueckstandKopf FOREIGN KEY ([Kopf_Id]) REFERENCES [RueckstandKopf]([Id])"
            });
            // FK_WaWiSession is the name given in DBVersion068. It must be dropped before
            // ZuSession_Id can be dropped.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "RueckstandWaWi",
                CommandAlter = @"
" + SQLUtils.GetDropFK("RueckstandWaWi", "FK_WaWiSession") + @"
ALTER TABLE [RueckstandWaWi] DROP COLUMN WaWi_anpassen, ZuSession_Id;
ALTER TABLE [RueckstandWaWi] ADD Kopf_Id int,
CONSTRAINT FK_RueckstandWaWi_RueckstandKopf FOREIGN KEY ([Kopf_Id]) REFERENCES [RueckstandKopf]([Id])"
            });

            // NOT NULL DEFAULT 0 gives every existing Einstellungen row the value 0.
            lstUpgrade.Add(new DBDefinition() {
                Name = "Einstellungen",
                CommandAlter = @"
ALTER TABLE[Einstellungen] ADD[StornierenArt] int NOT NULL DEFAULT 0"
            });

            PostUpgradeUpdateDBVersion();

        }
    }
}
