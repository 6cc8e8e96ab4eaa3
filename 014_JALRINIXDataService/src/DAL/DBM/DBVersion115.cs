/*
 * Passes the table, the column and the name DF_dbo_Einstellungen_AktionTage to
 * SQLUtils.GetRenameDefaultConstraint, and adds the script it returns as one upgrade step before
 * the version update.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion115 : DBVersionBase, IDBVersionInit
  {
    public DBVersion115() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "Einstellungen",
        CommandAlter = SQLUtils.GetRenameDefaultConstraint("Einstellungen", "AktionTage", "DF_dbo_Einstellungen_AktionTage") });
      PostUpgradeUpdateDBVersion();
    }

  }
}
