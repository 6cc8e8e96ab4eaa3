/*
 * Registers version 19: three columns on Wareneingang and the stamp derived from the class name,
 * 19.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion019 : DBVersionBase, IDBVersionInit
  {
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
      DBDefinition definition = null;

      // WawiBearbeitetAm is NOT NULL, so existing rows get the default. Day and month are both 01,
      // so '01-01-1900' reads the same under month-first or day-first date settings. Naming the
      // constraint DF_We_WawiBearbeitetAm lets it be dropped by name.
      lstUpgrade.Add(new DBDefinition()
      {
      	Name = "Wareneingang",
      	CommandAlter = @"
  ALTER TABLE [Wareneingang] ADD [WawiBearbeitetAm] DateTime NOT NULL CONSTRAINT DF_We_WawiBearbeitetAm DEFAULT '01-01-1900';
  ALTER TABLE [Wareneingang] ADD [IDF] NVarChar(10);
  ALTER TABLE [Wareneingang] ADD [GHKennung] NVarChar(7);
"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
}
