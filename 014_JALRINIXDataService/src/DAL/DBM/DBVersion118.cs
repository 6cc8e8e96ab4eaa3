/*
 * Adds RechnungskontrolleAktiv to [Einstellungen] as a NOT NULL bit with a named default of 1, so
 * the flag is on in existing rows. The version update follows.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion118 : DBVersionBase, IDBVersionInit
  {
    public DBVersion118() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "RechnungskontrolleAktiv",
        CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [RechnungskontrolleAktiv] Bit NOT NULL
CONSTRAINT DF_dbo_Einstellungen_RechnungskontrolleAktiv DEFAULT 1
      " });
      PostUpgradeUpdateDBVersion();
    }
  }
}
