/*
 * Upgrade step to version 5: it adds the User table, reshapes Alphaschein, and creates the
 * Wareneingang tables plus AlphascheinMatch, which links Alphaschein rows and positions to
 * WareneingangPosition rows; finally it writes 5 into DBVersion.
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Alpha-Schein-Datenaustausch
    /// </summary>
	public class DBVersion005 : DBVersionBase, IDBVersionInit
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

            // User is bracketed because USER is a reserved word in T-SQL; LoginName is UNIQUE, so
            // two accounts cannot share a non-null name.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "User",
                    CommandCreate = @"
CREATE TABLE [User] ([Id] Int IDENTITY NOT NULL,
  [LoginName] NVarChar(50) UNIQUE,
  [PasswordHashed] NVarChar(128),
  Primary Key ([Id])
); -- End of Create Table User
"
                });

            // This step goes through CommandAlter, not CommandCreate. All Alphaschein rows and
            // their positions are deleted first, positions before headers because of the foreign
            // key, so that Typ can be added as NOT NULL without a default; the existing data is
            // lost. sp_rename then renames Menge to Pos.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "Alphaschein",
                    CommandAlter = @"
DELETE [AlphascheinPosition]
DELETE [Alphaschein]
ALTER TABLE [Alphaschein] ADD [Typ] Int NOT NULL
ALTER TABLE [Alphaschein] ADD [FreigegebenDurch_Id] Int
ALTER TABLE [Alphaschein] ADD [FreigegebenAm] DateTime
ALTER TABLE [Alphaschein] ADD [FreigabeBemerkung] NVarChar(100)
EXEC sp_rename 'Alphaschein.Menge', 'Pos', 'COLUMN'
"
                });

            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "Wareneingang",
                    CommandCreate = @"
CREATE TABLE [Wareneingang] ([Id] Int IDENTITY NOT NULL,
  [Menge] Decimal(15, 2) NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  [Vorgangsnummer] NVarChar(60),
  [DatumErstellt] DateTime NOT NULL,
  Primary Key ([Id])
); -- End of Create Table Wareneingang
"
                });
            // Added after Wareneingang, which its foreign key references.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "WareneingangPosition",
                    CommandCreate = @"
CREATE TABLE [WareneingangPosition] ([Kopf_Id] Int,
  [Id] Int IDENTITY NOT NULL,
  [Vorgangsnummer] NVarChar(50),
  [Menge] Decimal(15, 2) NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  Primary Key ([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Wareneingang]([Id])
); -- End of Create Table WareneingangPosition
"
                });

            // References Alphaschein and AlphascheinPosition from version 4 and
            // WareneingangPosition from this step, so it is added last among the tables.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "AlphascheinMatch",
                    CommandCreate = @"
CREATE TABLE [AlphascheinMatch] ([Id] Int IDENTITY NOT NULL,
  [Alphaschein_Id] Int,
  [AlphascheinPosition_Id] Int,
  [WareneingangPosition_Id] Int,
  [Menge] Decimal(15, 2) NOT NULL,
  Primary Key ([Id]),
  FOREIGN KEY ([Alphaschein_Id]) REFERENCES [Alphaschein]([Id]),
  FOREIGN KEY ([AlphascheinPosition_Id]) REFERENCES [AlphascheinPosition]([Id]),
  FOREIGN KEY ([WareneingangPosition_Id]) REFERENCES [WareneingangPosition]([Id])
); -- End of Create Table AlphascheinMatch
"
                });

            // DB-Versionsnummer immer ganz am Ende hochzaehlen
            myDBDef = new DBDefinition();
            myDBDef.Name = "DBVersion";
            myDBDef.CommandCreate = "";
            // Must equal ToVersion "5" derived from the class name, or the next reread would not
            // match.
            myDBDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 5\r\n";
            lstPostUpgrade.Add(myDBDef);
        }

		#endregion
	}
}
