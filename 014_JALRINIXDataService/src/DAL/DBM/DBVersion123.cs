/*
 * Adds purchase totals to contracts and positions: EinkaufWert and EinkaufRabatt go on [Kontrakt],
 * and those two plus EinkaufMenge go on [KontraktPosition]. Each column is NOT NULL with a named
 * default of 0, so existing rows get 0 and the ADD succeeds on tables that already hold data. Two
 * definitions are added, one per table, before the version update.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion123 : DBVersionBase, IDBVersionInit
  {
    public DBVersion123() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "Kontrakt_Einkauf",
        CommandAlter = @"
ALTER TABLE[Kontrakt] ADD [EinkaufWert] Decimal(15, 2) NOT NULL
CONSTRAINT DF_dbo_Kontrakt_EinkaufWert DEFAULT 0 
ALTER TABLE[Kontrakt] ADD [EinkaufRabatt] Decimal(15, 2) NOT NULL
CONSTRAINT DF_dbo_Kontrakt_EinkaufRabatt DEFAULT 0 
" });
      lstUpgrade.Add(new DBDefinition() { Name = "KontraktPosition_Einkauf",
        CommandAlter = @"
ALTER TABLE[KontraktPosition] ADD [EinkaufMenge] Int NOT NULL
CONSTRAINT DF_dbo_KontraktPosition_EinkaufMenge DEFAULT 0 
ALTER TABLE[KontraktPosition] ADD [EinkaufWert] Decimal(15, 2) NOT NULL
CONSTRAINT DF_dbo_KontraktPosition_EinkaufWert DEFAULT 0 
ALTER TABLE[KontraktPosition] ADD [EinkaufRabatt] Decimal(15, 2) NOT NULL
CONSTRAINT DF_dbo_KontraktPosition_EinkaufRabatt DEFAULT 0 
" });
      PostUpgradeUpdateDBVersion();
    }
  }
}
