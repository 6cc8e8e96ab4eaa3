/*
 * Registers the schema steps that bring the main database to version 6. It adds DDL for the tables
 * DokumentDBInfo, Dokument, DokumentZuordnung and OblezaDokument to lstUpgrade, two stored
 * procedures that create and upgrade a separate document database per year to lstProcs, and the
 * stamp setting DBVersion.Versionsnummer to 6 to lstPostUpgrade. Only InitUpgrade fills anything,
 * and no SQL runs here: each entry pairs a Name with SQL text in CommandCreate or CommandAlter,
 * plus a CommandDrop for procedures. The per-year procedures keep the main DokumentDBInfo table
 * and the info table inside each yearly database linked through a shared DBGuid.
 */
using System;
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion006 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Left empty, as are InitViews, InitTables and InitProcs; every object of this version,
    /// including the procedures placed in lstProcs, is registered from InitUpgrade.
    /// </summary>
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
      // Reused for the two procedures and the version stamp, while the tables below are built
      // inline. DokumentDBInfo, registered next, holds one row per yearly document database. The
      // procedures look that row up by Jahr and update it by Name, and its DBVersion column
      // records the yearly database's version, starting at 100.
      DBDefinition definition = null;

      // Kopfdatenbank ////////////////////////////////////////////////////////////

      lstUpgrade.Add(new DBDefinition()
      {
        Name = "DokumentDBInfo",
        CommandCreate = "CREATE TABLE [DokumentDBInfo] ([DokumentDBInfoNr] Int IDENTITY NOT NULL,\r\n" +
                              "                            [Created] DateTime NOT NULL,\r\n" +
                              "                            [Jahr] Int NOT NULL,\r\n" +
                              "                            [DBGuid] UniqueIdentifier NOT NULL,\r\n" +
                              "                            [Name] NVarChar(100),\r\n" +
                              "                            [DBVersion] Int NULL,\r\n" +
                              "                            Primary Key ([DokumentDBInfoNr])\r\n" +
                              "                          ); -- End of Create Table DokumentDBInfo"
      });


      // Each Dokument row points at its DokumentZuordnung entry and at the DokumentDBInfo row of
      // the yearly database that holds its content. Both foreign keys are added by DBVersion008,
      // once all four tables exist. DokumentdatenId carries no constraint, since the DokumentDaten
      // table with the varbinary Daten column lives in the yearly database, which a foreign key
      // cannot reach.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "Dokument",
        CommandAlter = "CREATE TABLE [Dokument] ([DokumentNr] Int IDENTITY NOT NULL,\r\n" +
                           "                           [DokumentZuordnungNr] Int NOT NULL,\r\n" +
                           "                           [Typ] NVarChar(3),\r\n" +
                           "                           [Zeitpunkt] DateTime NOT NULL,\r\n" +
                           "                           [Seiten] Int NOT NULL,\r\n" +
                           "                           [Rotation] Int NOT NULL,\r\n" +
                           "                           [IstGeloescht] bit NOT NULL,\r\n" +
                           "                           [IstDemo] bit NOT NULL,\r\n" +
                           "                           [ReorgFlag] bit NOT NULL,\r\n" +
                           "                           [DokumentDBInfoNr] Int NOT NULL,\r\n" +
                           "                           [DokumentdatenId] Int NOT NULL,\r\n" +
                           "                           Primary Key ([DokumentNr])\r\n" +
                           "                         ); -- End of Create Table Dokument"
      });


      // OblezaDokumentNr and AlphascheinNr are nullable, so an assignment can point at either
      // kind of source. The foreign keys on them are added in step 8.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "DokumentZuordnung",
        CommandCreate = "CREATE TABLE [DokumentZuordnung] ([DokumentZuordnungNr] Int IDENTITY NOT NULL,\r\n" +
                                 "                                 [IstQueue] bit NOT NULL,\r\n" +
                                 "                                  [ReorgFlag] bit NOT NULL,\r\n" +
                                 "                                  [OblezaDokumentNr] Int,\r\n" +
                                 "                                  [AlphascheinNr] Int,\r\n" +
                                 "                                  Primary Key([DokumentZuordnungNr])\r\n" +
                                 "                                ); -- End of Create Table DokumentZuordnung"
      });


      // OblezaDokument holds three string keys of an archive document. DBVersion007 indexes them
      // together, and DBVersion008 points DokumentZuordnung.OblezaDokumentNr at its Id.
      lstUpgrade.Add(new DBDefinition()
      {
        Name = "OblezaDokument",
        CommandCreate = "CREATE TABLE [OblezaDokument] ([Id] Int IDENTITY NOT NULL,\r\n" +
                                                        "                                                        [ArchiveDocumentId] NVarChar(50),\r\n" +
                                                        "                                                        [ArchiveDocumentTyp] NVarChar(5),\r\n" +
                                                        "                                                        [ArchiveId] NVarChar(5),\r\n" +
                                                        "                                                        Primary Key ([Id])\r\n" +
                                                        "                                                      ); -- End of Create Table OblezaDokument"
      });

      // spCreateDokDB(@Jahr, @Pfad) builds the yearly database name from db_name(), 'Dok_' and the
      // year, so db_name() 'X' with @Jahr 2021 works on 'XDok_2021'. It has three outcomes: it
      // relinks an existing database that lacks a DokumentDBInfo row, creates a new database when
      // neither exists, or does nothing when the row is already there.
      definition = new DBDefinition();
      definition.Name = "spCreateDokDB";
      // In the create branch one newid() value is written both into the new database's own
      // DokumentDBInfo and into the main table, which ties the two together, and the main row
      // starts at DBVersion 100. A non-null @Pfad becomes the data file name; otherwise the
      // server's default file location applies. In the relink branch the version is read from the
      // yearly DBVersion table, which only spUpdateDokDB creates, at target 101. Any error in the
      // create branch drops the half-built database, ignores a failing drop, and raises a
      // severity-16 error naming the database.
      definition.CommandCreate = "\r\n" +
      "CREATE PROCEDURE [dbo].[spCreateDokDB](@Jahr int, @Pfad nvarchar(100))\r\n" +
      "AS\r\n" +
      "BEGIN\r\n" + 
      "  DECLARE @DBName nvarchar(100)\r\n" +
      "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n" +
      "  \r\n" +
      "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n" +
      "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n" +
      "  BEGIN\r\n" + 
      "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n" +
      "    --> Wieder verknüpfen\r\n" +
      "    DECLARE @InsertInto1 nvarchar(300)\r\n" +
      "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name, DBVersion) '\r\n" + 
      "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, ' + convert(nvarchar(max), @Jahr) + ', DBGuid, Name, Versionsnummer FROM ' +\r\n" +
      "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n" +
      "    \r\n" + 
      "    exec(@InsertInto1)\r\n" +
      "  END\r\n" +
      "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n" +
      "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n" +
      "  BEGIN\r\n" +
      "    BEGIN TRY\r\n" +
      "      DECLARE @DBId uniqueidentifier\r\n" +
      "      SET @DBId = newid()\r\n" +
      "    \r\n" +
      "\t  IF @Pfad IS NOT NULL\r\n" +
      "\t\texec('CREATE DATABASE ' + @DBName + ' ON (NAME=' + @DBName + '_dat, FILENAME=''' + @Pfad + ''')')\r\n" +
      "\t  ELSE\r\n" +
      "\t\texec('CREATE DATABASE ' + @DBName)\r\n" +
      "      \r\n" +
      "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n" +
      "      '( ' + \r\n" +
      "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n" +
      "      '  Daten varbinary(max) ' + \r\n" +
      "      ') ')\r\n" +
      "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n" +
      "      '('  + \r\n" +
      "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n" +
      "      '  CreatedAt datetime NOT NULL,'  + \r\n" +
      "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n" +
      "      '  Name nvarchar(100) NOT NULL'  + \r\n" +
      "      ') ')\r\n" +
      "      \r\n" +
      "      DECLARE @InsertInto nvarchar(300)\r\n" +
      "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n" +
      "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n" +
      "      \r\n" +
      "      exec(@InsertInto)\r\n" +
      "      \r\n" +
      "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name, DBVersion) SELECT getdate(), @Jahr, @DBId, @DBName, 100\r\n" +
      "    END TRY\r\n" +
      "    BEGIN CATCH\r\n" +
      "      BEGIN TRY\r\n" +
      "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n" +
      "      END TRY\r\n" +
      "      BEGIN CATCH\r\n" +
      "      END CATCH\r\n" +
      "      \r\n" +
      "      DECLARE @ErrorVar nvarchar(250)\r\n" +
      "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n" +
      "      raiserror(@ErrorVar, 16, 2)\r\n" +
      "    END CATCH\r\n" +      
      "  END\r\n" +
      "END"; /* SP endet ohne Strichpunkt/Newline */
      // The drop text checks sys.procedures first, so it can run whether or not the procedure
      // exists yet.
      definition.CommandDrop = "";
      definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
      definition.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";

      // Procedures go into lstProcs rather than lstUpgrade, each carrying its drop text next to
      // its create text.
      lstProcs.Add(definition);

      // spUpdateDokDB(@Jahr, @SollVersion) moves one yearly database to a single target version
      // and does nothing unless the main DokumentDBInfo has a row for that year. Only 101 and 102
      // are handled and any other value changes nothing, so going from 100 to 102 takes two calls,
      // first 101 and then 102.
      definition = new DBDefinition();
      // A failure in either step becomes a severity-16 error naming the database. Steps already
      // executed before the failure stay in place, since no cleanup in the procedure undoes them.
      definition.Name = "spUpdateDokDB";
      // Target 101 adds UebungsModus (default 0) to DokumentDaten, creates a DBVersion table in
      // the yearly database holding one row 101, and copies 101 into the main row matched by Name.
      // Target 102 makes sa the owner. Then, only if the first of three logins exists on the
      // server, it creates any missing users for all three, grants reader and writer roles to the
      // first and db_owner to the other two, sets both versions to 102 and switches recovery to
      // SIMPLE. Without that login only the owner changes and both versions stay at 101.
      definition.CommandCreate = "\r\n" +
      "CREATE PROCEDURE [dbo].[spUpdateDokDB](@Jahr int, @SollVersion int)\r\n" +
      "AS\r\n" +
      "BEGIN\r\n" + 
      "  DECLARE @DBName nvarchar(100)\r\n" +
      "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n" +
      "  \r\n" +
      "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n" +
      "  BEGIN\r\n" +
      "    BEGIN TRY\r\n" +
      "      DECLARE @DBId uniqueidentifier\r\n" +
      "      SET @DBId = newid()\r\n" +
      "      \r\n" +
      "      IF(@SollVersion = 101)\r\n" +
      "      BEGIN\r\n" +
      "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n" +
      "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n" +
      "        '('  + \r\n" +
      "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n" +
      "        '  Versionsnummer INT NOT NULL'  + \r\n" +
      "        ') ')\r\n" +
      "        \r\n" +
      "        DECLARE @InsertInto nvarchar(200)\r\n" +
      "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n" +
      "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n" +
      "        \r\n" +
      "        exec(@InsertInto)\r\n" +
      "        \r\n" +
      "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n" +
      "      END\r\n" +
      "      IF(@SollVersion = 102)\r\n" +
      "      BEGIN\r\n" +
      "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n" +
      "      \r\n" +
      "\t\t    IF Exists (select loginname from master.dbo.syslogins where name = 'ProgHD')\r\n" +
      "\t\t    BEGIN\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgHD'') ' + \r\n" +
      "\t\t\t\t     'CREATE USER [ProgHD] FOR LOGIN [ProgHD]')\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminHD'') ' + \r\n" +
      "\t\t\t\t     'CREATE USER [ProgAdminHD] FOR LOGIN [ProgAdminHD]')\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n" +
      "\t\t\t\t     'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n" +
      "             \r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgHD''')\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgHD''')\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminHD''')\r\n" +
      "\t\t\t    exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n" +
      "\t\t\t    exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n" +
      "        \r\n" +
      "\t\t\t    UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n" +
      "\t\t\t    exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n" +
      "\t\t    END\r\n" +
      "      END\r\n" +
      "      \r\n" +
      "    END TRY\r\n" +
      "    BEGIN CATCH\r\n" +
      "      DECLARE @ErrorVar nvarchar(250)\r\n" +
      "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n" +
      "      raiserror(@ErrorVar, 16, 2)\r\n" +
      "    END CATCH\r\n" +      
      "  END\r\n" +
      "END"; /* SP endet ohne Strichpunkt/Newline */
      definition.CommandDrop = "";
      definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
      definition.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";

      lstProcs.Add(definition);


      // eigentliches Update ////////////////////////////////////////////////////////////

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      // The literal 6 must match this class; from DBVersion016 on, the number is derived from the
      // class name instead.
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 6\r\n";

      lstPostUpgrade.Add(definition);
    }
  }
} /* namespace */
