/*
 * Adds FibuExportAktiv to [Einstellungen] as a NOT NULL bit with the named default
 * DF_dbo_Einstellungen_FibuExportAktiv of 0, which existing rows receive. The step is named
 * AktionTage.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion116 : DBVersionBase, IDBVersionInit
  {
    public DBVersion116() { }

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
ALTER TABLE [Einstellungen] ADD [FibuExportAktiv] Bit NOT NULL
CONSTRAINT DF_dbo_Einstellungen_FibuExportAktiv DEFAULT 0 
      " });
      PostUpgradeUpdateDBVersion();
    }
  }
}
