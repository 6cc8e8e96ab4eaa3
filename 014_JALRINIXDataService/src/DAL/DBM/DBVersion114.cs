/*
 * Adds the AktionTage integer to [Einstellungen] as NOT NULL with a default of 0, so existing rows
 * get 0. The default constraint has no name, so SQL Server generates one.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion114 : DBVersionBase, IDBVersionInit
  {
    public DBVersion114() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "AktionTage",
        CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [AktionTage] INT NOT NULL DEFAULT(0);" });
      PostUpgradeUpdateDBVersion();
    }

  }
}
