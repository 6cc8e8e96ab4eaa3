/*
 * Adds two nullable columns to [User] that hold the client version and the time of the last login,
 * as one upgrade step followed by the version update.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion111 : DBVersionBase, IDBVersionInit
  {
    public DBVersion111() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "LoggedInUserHDVersion",
        CommandAlter = @"
ALTER TABLE [User] Add [LastLoginHDVersion] NVarChar(50)
ALTER TABLE [User] Add [LastLoginTimestamp] DateTime
"
      });

      PostUpgradeUpdateDBVersion();
    }
  }
}
