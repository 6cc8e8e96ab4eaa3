/*
 * Adds AktionenPlanungFreigabeArt to [Einstellungen] as a NOT NULL integer with the named default
 * DF_dbo_Einstellungen_AktionenPlanungFreigabeArt of 0, which existing rows receive. The version
 * update follows.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion122 : DBVersionBase, IDBVersionInit
  {
    public DBVersion122() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "AktionenPlanungFreigabeArt",
        CommandAlter = @"
ALTER TABLE[Einstellungen] ADD[AktionenPlanungFreigabeArt] int NOT NULL 
CONSTRAINT DF_dbo_Einstellungen_AktionenPlanungFreigabeArt DEFAULT 0
" });
      PostUpgradeUpdateDBVersion();
    }
  }
}
