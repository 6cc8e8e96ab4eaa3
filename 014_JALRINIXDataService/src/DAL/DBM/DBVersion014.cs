/*
 * Registers version 14: adds NaturalrabattMenge to WareneingangPosition and stamps Versionsnummer
 * 14.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion014 : DBVersionBase, IDBVersionInit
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

      // DECIMAL(15,2) NOT NULL with default 0 gives every existing row a quantity of 0.00.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "WareneingangPosition",
        CommandAlter = @"
ALTER TABLE [WareneingangPosition] ADD [NaturalrabattMenge] Decimal(15, 2) NOT NULL DEFAULT 0;
"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 14\r\n";

      lstPostUpgrade.Add(definition);
    }
  }
}
