/*
 * Registers version 11: new columns on AlphascheinPosition and WareneingangPosition, a new table
 * AlphascheinPositionZuschlag, and the stamp setting Versionsnummer to 11. Each schema step is a
 * single multi-statement batch, so one entry covers all the changes to one table.
 */
using System;
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion011 : DBVersionBase, IDBVersionInit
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

      // AVP is changed to DECIMAL(15,2) in place. FreigegebenDurch_Id is added earlier in the
      // batch than the constraint that points it at [User], because the constraint needs the
      // column.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "AlphascheinPosition",
        CommandAlter = @"
ALTER TABLE AlphascheinPosition ADD [Typ] NVarChar(10);
ALTER TABLE AlphascheinPosition ADD [Kiste] NVarChar(100);
ALTER TABLE AlphascheinPosition ADD [Charge] NVarChar(100);
ALTER TABLE AlphascheinPosition ALTER COLUMN [AVP] DECIMAL(15,2);
ALTER TABLE AlphascheinPosition ADD [AVPAusland] DECIMAL(15,2);
ALTER TABLE AlphascheinPosition ADD [Code] NVarChar(20);

ALTER TABLE AlphascheinPosition ADD [FreigegebenDurch_Id] Int;
ALTER TABLE AlphascheinPosition ADD [FreigegebenAm] DateTime;
ALTER TABLE AlphascheinPosition ADD [FreigabeBemerkung] NVarChar(100);
ALTER TABLE AlphascheinPosition ADD CONSTRAINT FK_AlphascheinPosition_FreigegebenDurch FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id])
"
      });

      // NettoPreis and MWSt are NOT NULL with default 0, so existing rows get 0, while Bezeichnung
      // and Charge stay NULL on those rows.
      lstUpgrade.Add(new DBDefinition()
      {
      	Name = "WareneingangPosition",
      	CommandAlter = @"
ALTER TABLE WareneingangPosition ADD [Bezeichnung] NVarChar(255);
ALTER TABLE WareneingangPosition ADD [Charge] NVarChar(100);
ALTER TABLE WareneingangPosition ADD [NettoPreis] Decimal(15, 2) NOT NULL DEFAULT 0;
ALTER TABLE WareneingangPosition ADD [MWSt] Int NOT NULL DEFAULT 0;
"
      });

      // Several rows can refer to one AlphascheinPosition through Position_Id, which is nullable.
      // The constraint is named so it can be addressed by that name later.
      lstUpgrade.Add(new DBDefinition()
      {
        CommandCreate = @"
CREATE TABLE [AlphascheinPositionZuschlag] ([Id] Int IDENTITY NOT NULL,
  [Position_Id] Int,
  [Bezeichnung] NVarChar(255),
  [NettoWert] Decimal(15, 2) NOT NULL,
  Primary Key ([Id]),
  CONSTRAINT FK_AlphascheinPositionZuschlag_AlphascheinPosition FOREIGN KEY ([Position_Id]) REFERENCES [AlphascheinPosition]([Id])
);
"
      });


      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 11\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
} /* namespace */
