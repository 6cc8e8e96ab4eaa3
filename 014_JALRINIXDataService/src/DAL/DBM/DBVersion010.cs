/*
 * Registers version 10: a nullable AgendaNr on DokumentZuordnung, an IstEigen flag on Dokument, a
 * new Agenda table, and the stamp setting Versionsnummer to 10. The three schema steps go into
 * lstUpgrade in this order, each as CommandCreate text.
 */
using System;
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion010 : DBVersionBase, IDBVersionInit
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
        Name = "DokumentZuordnung.AgendaNr",
        CommandCreate = "ALTER TABLE [DokumentZuordnung] ADD AgendaNr Int"
      });

      // Existing Dokument rows receive 0 through the default, which is what lets a NOT NULL column
      // be added to a table that already has rows.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Dokument.IstEigen",
        CommandCreate = "ALTER TABLE [Dokument] ADD IstEigen BIT NOT NULL DEFAULT 0"
      });

      // Agenda rows reference [User] twice, through AngelegtVon_Id and ErledigtVon_Id. Both
      // columns are nullable, so an entry can exist with neither set, and the [User] table must
      // already exist when this runs.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Dokument.IstEigen",
        CommandCreate = "CREATE TABLE [Agenda] ([Id] Int IDENTITY NOT NULL,\r\n" +
                                      "                          [Datum] DateTime NOT NULL,\r\n" +
                                      "                          [Aufgabe] NVarChar(100),\r\n" +
                                      "                          [Bemerkung] NVarChar(100),\r\n" +
                                      "                          [Termin] DateTime,\r\n" +
                                      "                          [Status] Int NOT NULL,\r\n" +
                                      "                          [AngelegtVon_Id] Int,\r\n" +
                                      "                          [ErledigtVon_Id] Int,\r\n" +
                                      "                          Primary Key ([Id]),\r\n" +
                                      "                          FOREIGN KEY ([AngelegtVon_Id]) REFERENCES [User]([Id]),\r\n" +
                                      "                          FOREIGN KEY ([ErledigtVon_Id]) REFERENCES [User]([Id])\r\n" +
                                      "                          )"
      });

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 10\r\n";

      lstPostUpgrade.Add(definition);
    }

  }
}
