/*
 * Adds creator and completer user references to [RueckstandSession] as one upgrade step, followed
 * by the version update.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion112 : DBVersionBase, IDBVersionInit
  {
    public DBVersion112() { }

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
      // The columns are added before the constraints that reference them. Both columns are
      // nullable, so existing sessions keep NULL in them.
      lstUpgrade.Add(new DBDefinition() { Name = "LoggedInUserATRueckstandSessions",
        CommandAlter = @"
ALTER TABLE [RueckstandSession] ADD [AngelegtVon_Id] Int
ALTER TABLE [RueckstandSession] ADD [ErledigtVon_Id] Int

ALTER TABLE [RueckstandSession] ADD CONSTRAINT FK_RueckstandSession_AngelegtVon_Id FOREIGN KEY ([AngelegtVon_Id]) REFERENCES [User]([Id])
ALTER TABLE [RueckstandSession] ADD CONSTRAINT FK_RueckstandSession_ErledigtVon_Id FOREIGN KEY ([ErledigtVon_Id]) REFERENCES [User]([Id])
"
      });

      PostUpgradeUpdateDBVersion();
    }
  }
}
