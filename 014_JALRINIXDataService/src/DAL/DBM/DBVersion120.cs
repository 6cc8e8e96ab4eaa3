/*
 * Adds the nullable FreigegebenDurch_Id to [KontraktPosition] with the foreign key KPos_FreiDurch
 * to [User], so existing positions stay unassigned. The column is added before the constraint that
 * references it.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion120 : DBVersionBase, IDBVersionInit
  {
    public DBVersion120() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "FreigegebenDurch_Id_Aktionen",
        CommandAlter = @"
ALTER TABLE [KontraktPosition] ADD [FreigegebenDurch_Id] Int
ALTER TABLE [KontraktPosition] ADD CONSTRAINT KPos_FreiDurch FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id])
      " });
      PostUpgradeUpdateDBVersion();
    }
  }
}
