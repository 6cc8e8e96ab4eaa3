/*
 * Registers version 16: a new Evidenz table, an EvidenzTage setting on Einstellungen, and the
 * version stamp. From this version on, the stamp number is derived from the class name rather than
 * written as a literal.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion016 : DBVersionBase, IDBVersionInit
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

      // Evidenz rows link to [User] through AngelegtVon_Id and ErledigtVon_Id and to
      // AlphascheinPosition through ZuPosition_Id; all three links are nullable here.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Evidenz",
        CommandAlter = @"CREATE TABLE [Evidenz] ([Id] Int IDENTITY NOT NULL,
                                                 [Datum] DateTime NOT NULL,
                                                 [Termin] DateTime,
                                                 [Art] Int NOT NULL,
                                                 [Menge] Decimal(15, 2),
                                                 [Betrag] Decimal(15, 2),
                                                 [Bemerkung] NVarChar(100),
                                                 [Status] Int NOT NULL,
                                                 [AngelegtVon_Id] Int,
                                                 [ErledigtVon_Id] Int,
                                                 [ZuPosition_Id] Int,
                                                 Primary Key ([Id]),
                                                 FOREIGN KEY ([AngelegtVon_Id]) REFERENCES [User]([Id]),
                                                 FOREIGN KEY ([ErledigtVon_Id]) REFERENCES [User]([Id]),
                                                 FOREIGN KEY ([ZuPosition_Id]) REFERENCES [AlphascheinPosition]([Id])
                                                );"
      });

      // Existing Einstellungen rows receive 3 through DEFAULT(3), since the column is NOT NULL.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "EvidenzTage",
        CommandAlter = @"ALTER TABLE [Einstellungen] ADD [EvidenzTage] INT NOT NULL DEFAULT(3);"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      // The number comes from the runtime type name: 'DBVersion016' minus 'DBVersion' leaves
      // '016', and trimming leading zeros gives '16'. Renaming the class therefore changes the
      // stamp, and GetType() reports a derived class's name when one is instantiated.
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
}
