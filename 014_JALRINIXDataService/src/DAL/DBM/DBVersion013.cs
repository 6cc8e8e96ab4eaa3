/*
 * Registers version 13: keeps the old AlphascheinPosition.PosNr values under the name PosNrSAP,
 * adds a new PosNr filled from them, and stamps 13.
 */
namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion013 : DBVersionBase, IDBVersionInit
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

      // CommandUpdate needs the renamed and added columns, so it only works after CommandAlter. A
      // row with PosNrSAP 7 ends with PosNr 7, while later rows get -1 unless PosNr is set.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "AlphascheinPosition",
        CommandAlter = @"
EXEC sp_rename 'AlphascheinPosition.PosNr', 'PosNrSAP', 'COLUMN'
ALTER TABLE [AlphascheinPosition] ADD [PosNr] Int NOT NULL DEFAULT -1;
",
        CommandUpdate = "UPDATE[AlphascheinPosition] SET PosNr = PosNrSAP"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 13\r\n";

      lstPostUpgrade.Add(definition);
    }
  }
}
