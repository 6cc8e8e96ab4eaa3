/*
 * Upgrade step that empties all contract tables and then tightens them: it makes several
 * references and columns NOT NULL, drops Abrufer, adds MengeBestellung and points the tier foreign
 * keys at Kondition. The delete step is added first, so the later NOT NULL changes and new
 * constraints meet no existing rows.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion110 : DBVersionBase, IDBVersionInit
  {
    public DBVersion110() { }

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
      // Rows are deleted child-first (tiers, conditions, positions, mix groups, contracts), so no
      // row is removed while a foreign key elsewhere still references it.
      lstUpgrade.Add(new DBDefinition() { Name = "Kontrakt",
        CommandAlter = @"
-- KonditionStaffel: FK constraints werden bei Bestandsdaten illegal
-- KontraktPosition hat neue NOT NULL Spalte.
-- Da fast noch keine Testdaten da sind einfach löschen, ist einfacher
DELETE FROM [KonditionStaffel];
DELETE FROM [Kondition];
DELETE FROM [KontraktPosition];
DELETE FROM [Mischgruppe];
DELETE FROM [Kontrakt];
"
      });
      lstUpgrade.Add(new DBDefinition() { Name = "Kontrakt",
        CommandAlter = @"
ALTER TABLE [Kontrakt] ALTER COLUMN [ZuAktionenSession_Id] Int NOT NULL;
ALTER TABLE [Kontrakt] DROP COLUMN [Abrufer];
ALTER TABLE [Kontrakt] ALTER COLUMN [Periode] Int NOT NULL;
"
      });
      lstUpgrade.Add(new DBDefinition() { Name = "Mischgruppe",
        CommandAlter = @"
ALTER TABLE [Mischgruppe] ALTER COLUMN [ZuKontrakt_Id] Int NOT NULL;
"
      });
      // MengeBestellung is added as NOT NULL with no default, which SQL Server only accepts here
      // because the table was emptied by the first step.
      lstUpgrade.Add(new DBDefinition() { Name = "KontraktPosition",
        CommandAlter = @"
ALTER TABLE [KontraktPosition] ALTER COLUMN [ZuKontrakt_Id] Int NOT NULL;
ALTER TABLE [KontraktPosition] ADD [MengeBestellung] Int NOT NULL;
ALTER TABLE [KontraktPosition] ALTER COLUMN [SuchtgiftKennzeichen] Int NOT NULL;
"
      });
      lstUpgrade.Add(new DBDefinition() { Name = "Kondition",
        CommandAlter = @"
ALTER TABLE [Kondition] ALTER COLUMN [EinschreiberEndeBeiZielmenge] Bit;
ALTER TABLE [Kondition] ALTER COLUMN [EinschreiberAufstockfaktor] Decimal(5, 5);
"
      });
      // Each foreign key is dropped and recreated under the same name, now pointing at Kondition.
      // The new CHECK requires at least one of the two ids; unlike the rule on Kondition, it also
      // allows both to be set.
      lstUpgrade.Add(new DBDefinition() { Name = "KonditionStaffel",
        CommandAlter = @"
ALTER TABLE [KonditionStaffel] DROP CONSTRAINT FK_KonditionStaffel_ZuKPKondition_Id;
ALTER TABLE [KonditionStaffel] ADD CONSTRAINT FK_KonditionStaffel_ZuKPKondition_Id FOREIGN KEY ([ZuKPKondition_Id]) REFERENCES [Kondition]([Id]);
ALTER TABLE [KonditionStaffel] DROP CONSTRAINT FK_KonditionStaffel_ZuMGKondition_Id;
ALTER TABLE [KonditionStaffel] ADD CONSTRAINT FK_KonditionStaffel_ZuMGKondition_Id FOREIGN KEY ([ZuMGKondition_Id]) REFERENCES [Kondition]([Id]);

ALTER TABLE [KonditionStaffel] ADD CONSTRAINT CHK_KonditionStaffel_OR_KP_MG CHECK (
  [ZuKPKondition_Id] IS NOT NULL OR [ZuMGKondition_Id] IS NOT NULL
);
"
      });

      // Runs after all six definitions are added.
      PostUpgradeUpdateDBVersion();
    }
  }
}
