/*
 * Changes the FibuExportAktiv default on [Einstellungen] to 1 and sets the column to 1 in every
 * existing row. Both definitions are added to lstCreates, not lstUpgrade.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion117 : DBVersionBase, IDBVersionInit
  {
    public DBVersion117() { }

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
      // The script from SQLUtils.GetDropDefaultConstraint comes first, so the old default is
      // removed before a new one with the same name is added.
      lstCreates.Add(new DBDefinition() { Name = "AktionTage",
        CommandAlter = SQLUtils.GetDropDefaultConstraint("Einstellungen", "FibuExportAktiv") + @"
      ALTER TABLE [Einstellungen] 
      ADD CONSTRAINT DF_dbo_Einstellungen_FibuExportAktiv DEFAULT 1 FOR FibuExportAktiv
      "
      });
      lstCreates.Add(new DBDefinition() { Name = "AktionTage",
        CommandUpdate = @"
      UPDATE [Einstellungen]
      SET FibuExportAktiv = 1;
      "
      });
      PostUpgradeUpdateDBVersion();
    }
  }
}
