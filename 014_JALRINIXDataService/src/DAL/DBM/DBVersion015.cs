/*
 * Registers version 15: adds a nullable Channel column of up to 10 characters to Parameter and
 * stamps Versionsnummer 15.
 */
namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion015 : DBVersionBase, IDBVersionInit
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

      // The column has no default, so Channel is NULL on every existing Parameter row until
      // something sets it.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Parameter",
        CommandAlter = @"
ALTER TABLE [Parameter] ADD [Channel] NVarChar(10);
"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 15\r\n";

      lstPostUpgrade.Add(definition);
    }
  }
}
