/*
 * Registers version 18: adds two nullable name columns to Einstellungen and stamps the version
 * derived from the class name, 18.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion018 : DBVersionBase, IDBVersionInit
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

      // One ALTER TABLE adds both columns, comma separated, and existing rows get NULL in each.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Einstellungen",
        CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [Vertriebsweg1Name] NVarChar(50), [Vertriebsweg2Name] NVarChar(50);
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
