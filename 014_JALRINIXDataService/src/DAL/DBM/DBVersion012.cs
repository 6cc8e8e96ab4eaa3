/*
 * Registers version 12: drops Vorgangsnummer from WareneingangPosition, adds the integer columns
 * PosNr and PZN, and stamps Versionsnummer 12.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion012 : DBVersionBase, IDBVersionInit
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

      // Existing rows get -1 in PosNr and PZN through the defaults; the Vorgangsnummer values are
      // discarded, not carried over.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "WareneingangPosition",
        CommandAlter = @"
ALTER TABLE [WareneingangPosition] DROP COLUMN [Vorgangsnummer];
ALTER TABLE [WareneingangPosition] ADD [PosNr] Int NOT NULL DEFAULT -1;
ALTER TABLE [WareneingangPosition] ADD [PZN] Int NOT NULL DEFAULT -1;
"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 12\r\n";

      lstPostUpgrade.Add(definition);
    }
  }
}
