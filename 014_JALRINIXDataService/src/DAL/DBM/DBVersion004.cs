/*
 * Upgrade step to version 4: it adds the Alphaschein header and position tables, a StartDatum
 * column on Einstellungen and the OblezaSyncState table, then writes 4 into DBVersion. Like every
 * step found by name, it runs from version "3" to "4".
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Alpha-Schein-Datenaustausch
    /// </summary>
	public class DBVersion004 : DBVersionBase, IDBVersionInit
	{
		#region IDBVersionInit Member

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
		#endregion

		#region UpgradeTables

        public void InitUpgrade()
        {
            DBDefinition myDBDef = null;

            // Belegnummer is UNIQUE but nullable, and SQL Server lets only one row hold NULL in
            // such a column.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "Alphaschein",
                    CommandCreate = @"
CREATE TABLE [Alphaschein] ([Id] Int IDENTITY NOT NULL,
  [Belegnummer] NVarChar(10) UNIQUE,
  [Belegdatum] DateTime NOT NULL,
  [Vertriebsweg_Id] Int,
  [Menge] Int NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  [Auftragsart] Int NOT NULL,
  Primary Key ([Id])
); -- End of Create Table Alphaschein
"
                });

            // Its foreign key on Kopf_Id needs Alphaschein, which is added to lstUpgrade before
            // it.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "AlphascheinPosition",
                    CommandCreate = @"
CREATE TABLE [AlphascheinPosition] ([Id] Int IDENTITY NOT NULL,
  [Kopf_Id] Int,
  [PosNr] Int NOT NULL,
  [PZN] Int,
  [Bezeichnung] NVarChar(255),
  [BestellDatum] DateTime NOT NULL,
  [BestellNummer] NVarChar(50),
  [NettoPreis] Decimal(15, 2) NOT NULL,
  [NettoWert] Decimal(15, 2) NOT NULL,
  [MWSt] Int NOT NULL,
  [AVP] Decimal(15, 2) NOT NULL,
  [Menge] Decimal(15, 2) NOT NULL,
  Primary Key ([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Alphaschein]([Id])
); -- End of Create Table AlphascheinPosition
"
                });

            // Existing Einstellungen rows receive the default, 30 days before the moment of the
            // upgrade, which is what lets a NOT NULL column be added to a filled table.
            myDBDef = new DBDefinition();
            myDBDef.Name = "Einstellungen";
            myDBDef.CommandCreate = "";
            // Unerklaerbar, bei einem Einstellungen.StartDatum=null kommt der SqlSerializer durcheinander und laesst alle Felder von Einstellungen null.
            myDBDef.CommandCreate += "ALTER TABLE Einstellungen ADD StartDatum DATETIME NOT NULL CONSTRAINT [Einstellungen_StartDatum_Default] default dateadd(d,-30, GETDATE())\r\n";
            lstUpgrade.Add(myDBDef);

            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "OblezaSyncState",
                    CommandCreate = @"
CREATE TABLE [OblezaSyncState] ([Id] Int IDENTITY NOT NULL,
  [Typ] Int NOT NULL,
  [Datum] DateTime NOT NULL,
  Primary Key ([Id])
); -- End of Create Table OblezaSyncState
"
                });

            // DB-Versionsnummer immer ganz am Ende hochzaehlen
            myDBDef = new DBDefinition();
            myDBDef.Name = "DBVersion";
            myDBDef.CommandCreate = "";
            // Must match the "4" derived from the class name, or the reread in CheckDBAndUpgrade
            // would not reach the next step.
            myDBDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 4\r\n";
            lstPostUpgrade.Add(myDBDef);
        }

		#endregion
	}
}
