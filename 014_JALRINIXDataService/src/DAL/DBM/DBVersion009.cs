/*
 * Registers version 9: adds the flag WebserviceAktiv to Parameter and stamps Versionsnummer 9.
 */
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion009 : DBVersionBase, IDBVersionInit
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

      definition = new DBDefinition();
      definition.Name = "Parameter.WebserviceAktiv";
      definition.CommandCreate = "";
      // NOT NULL with DEFAULT 1 fills the new column on existing rows, so WebserviceAktiv is 1 on
      // every Parameter row present at upgrade time.
      definition.CommandCreate += "ALTER TABLE Parameter ADD WebserviceAktiv BIT NOT NULL DEFAULT 1";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 9\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
} /* namespace */
