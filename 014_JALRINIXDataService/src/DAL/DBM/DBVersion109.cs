/*
 * Upgrade step that adds a session timestamp and a contract SAP id, converts validity and
 * enrollment columns on four tables from DateTime to Date, and adds two CHECK rules to the tier
 * table. Each table's statements form one DBDefinition on lstUpgrade, and
 * PostUpgradeUpdateDBVersion runs after all of them are added.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion109 : DBVersionBase, IDBVersionInit
  {
    public DBVersion109() { }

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
      // Existing rows get the current time through a temporary default, which is dropped again afterwards.
      lstUpgrade.Add(new DBDefinition() { Name = "AktionenSession",
        CommandAlter = @"
ALTER TABLE [AktionenSession] Add [SAPCalculationTime] DateTime NOT NULL CONSTRAINT [DF_AktionenSession_SAPCalculationTime] DEFAULT (GETDATE());
ALTER TABLE [AktionenSession] DROP CONSTRAINT [DF_AktionenSession_SAPCalculationTime];
"
      });
      
      // Converting DateTime to Date drops the time of day from stored values, so a value at 14:30
      // keeps only its day. NOT NULL is restated in each ALTER COLUMN so the column keeps that
      // rule.
      lstUpgrade.Add(new DBDefinition() { Name = "Kontrakt",
        CommandAlter = @"
ALTER TABLE [Kontrakt] ADD [SAPId] NVarChar(10);
ALTER TABLE [Kontrakt] ALTER COLUMN [GueltigVon] Date NOT NULL;
ALTER TABLE [Kontrakt] ALTER COLUMN [GueltigBis] Date;
ALTER TABLE [Kontrakt] ALTER COLUMN [AbruferEinschreibungBis] Date;
ALTER TABLE [Kontrakt] ALTER COLUMN [NaechsteEndabrechnung] Date NOT NULL;
"
      });
      lstUpgrade.Add(new DBDefinition() { Name = "Mischgruppe",
        CommandAlter = @"
ALTER TABLE [Mischgruppe] ALTER COLUMN [GueltigVon] Date NOT NULL;
ALTER TABLE [Mischgruppe] ALTER COLUMN [GueltigBis] Date;
"
      });
      lstUpgrade.Add(new DBDefinition() { Name = "KontraktPosition",
        CommandAlter = @"
ALTER TABLE [KontraktPosition] ALTER COLUMN [GueltigVon] Date NOT NULL;
ALTER TABLE [KontraktPosition] ALTER COLUMN [GueltigBis] Date;
"
      });
      // EinschreiberVon and EinschreiberBis receive the same Date conversion as the validity
      // columns.
      lstUpgrade.Add(new DBDefinition() { Name = "Kondition",
        CommandAlter = @"
ALTER TABLE [Kondition] ALTER COLUMN [GueltigVon] Date NOT NULL;
ALTER TABLE [Kondition] ALTER COLUMN [GueltigBis] Date;
ALTER TABLE [Kondition] ALTER COLUMN [EinschreiberVon] Date;
ALTER TABLE [Kondition] ALTER COLUMN [EinschreiberBis] Date;
"
      });
      // FaktorRabatt is made nullable first, because the second CHECK needs rows where it is NULL.
      // Exactly one of Staffelmenge and Staffelwert must be set, and exactly one of the four
      // benefit columns. For example, FixPreis 9.50 with the other three NULL passes, but
      // FaktorRabatt and NaturalrabattMenge both set fails. If any existing row breaks either
      // rule, the ADD CONSTRAINT fails.
      lstUpgrade.Add(new DBDefinition() { Name = "KonditionStaffel",
        CommandAlter = @"
ALTER TABLE [KonditionStaffel] ALTER COLUMN [FaktorRabatt] Decimal(5, 5);
ALTER TABLE [KonditionStaffel] ADD CONSTRAINT CHK_KonditionStaffel_XOR_Menge_Wert CHECK (
  (StaffelMenge IS NOT NULL AND StaffelWert IS NULL) 
  OR (StaffelMenge IS NULL AND StaffelWert IS NOT NULL)
);
ALTER TABLE [KonditionStaffel] ADD CONSTRAINT CHK_KonditionStaffel_XOR_Faktor_Fix_Zuschuss_NatRab CHECK (
  ([FaktorRabatt] IS NOT NULL AND [FixPreis] IS NULL AND [PreisZuschuss] IS NULL AND [NaturalrabattMenge] IS NULL) 
  OR ([FaktorRabatt] IS NULL AND [FixPreis] IS NOT NULL AND [PreisZuschuss] IS NULL AND [NaturalrabattMenge] IS NULL) 
  OR ([FaktorRabatt] IS NULL AND [FixPreis] IS NULL AND [PreisZuschuss] IS NOT NULL AND [NaturalrabattMenge] IS NULL) 
  OR ([FaktorRabatt] IS NULL AND [FixPreis] IS NULL AND [PreisZuschuss] IS NULL AND [NaturalrabattMenge] IS NOT NULL) 
);
"
      });

      // Runs after all six definitions are added.
      PostUpgradeUpdateDBVersion();
    }
  }
}
