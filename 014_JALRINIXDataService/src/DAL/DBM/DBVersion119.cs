/*
 * Creates the EinstellungenAktionen table: eight mandatory Decimal(15, 3) values, each with three
 * decimals, keyed by an Id that is not an identity, so each insert must supply the Id. The script
 * is stored as CommandCreate on lstUpgrade, and the version update follows.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion119 : DBVersionBase, IDBVersionInit
  {
    public DBVersion119() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "EinstellungenAktionen",
        CommandCreate = @"
CREATE TABLE [EinstellungenAktionen] ([Id] Int NOT NULL,
  [RSG] Decimal(15, 3) NOT NULL,
  [RSE] Decimal(15, 3) NOT NULL,
  [EWG] Decimal(15, 3) NOT NULL,
  [EWE] Decimal(15, 3) NOT NULL,
  [LRG] Decimal(15, 3) NOT NULL,
  [LRE] Decimal(15, 3) NOT NULL,
  [Absatzsteigerungsfaktor] Decimal(15, 3) NOT NULL,
  [Bevorratungszeit] Decimal(15, 3) NOT NULL,
  CONSTRAINT PK_EinstellungenAktionen Primary Key ([Id])
);
      " });
      PostUpgradeUpdateDBVersion();
    }
  }
}
