/*
 * Registers version 17: a flag on AlphascheinPosition, a second position link on Evidenz, a NOT
 * NULL rule for ZuPosition_Id, and the stamp derived from the class name.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion017 : DBVersionBase, IDBVersionInit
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

      lstUpgrade.Add(new DBDefinition()
      {
        Name = "AlphascheinPosition",
        CommandAlter = @"ALTER TABLE [AlphascheinPosition] ADD [IstErwarteteAlphaPos] Bit NOT NULL DEFAULT 0;"
      });

      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Evidenz",
        CommandAlter = @"ALTER TABLE [Evidenz] ADD [ZuUeberlieferung_Id] INT;"
      });

      // SQL Server rejects this change while any Evidenz row still holds NULL in ZuPosition_Id.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Evidenz",
        CommandAlter = @"ALTER TABLE [Evidenz] ALTER COLUMN [ZuPosition_Id] INT NOT NULL;"
      });

      // This entry must follow the one that adds ZuUeberlieferung_Id, because the constraint needs
      // that column. Naming only the table makes the key target AlphascheinPosition's primary key.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Evidenz",
        CommandAlter = @"ALTER TABLE [Evidenz] ADD CONSTRAINT FK_Evidenz_ZuUeberlieferung FOREIGN KEY ([ZuUeberlieferung_Id]) REFERENCES [AlphascheinPosition];"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
}
