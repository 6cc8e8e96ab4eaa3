/*
 * Adds the stored procedure spCreateDokDB, together with its drop script, to lstProcs from within
 * InitUpgrade, then updates the version. The procedure makes sure a document database exists for a
 * given year and is registered in the local DokumentDBInfo table.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion113 : DBVersionBase, IDBVersionInit
  {
    public DBVersion113() { }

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
      // The database name is the current database name plus 'Dok_' plus the year, so database Main
      // and year N give MainDok_N. If the year has no local row but the database exists, the
      // procedure registers it again by copying that database's DokumentDBInfo row; it takes the
      // version from the database's DBVersion table when one exists, and uses 100 otherwise. If
      // neither the row nor the database exists, it creates the database (on file @Pfad when
      // given), creates DokumentDaten and DokumentDBInfo in it, and stores one shared new GUID
      // there and locally with version 100. On failure it drops the database and raises a severity
      // 16 error. If a row for the year already exists, nothing happens. The drop script checks
      // sys.procedures first, so it does nothing when the procedure is absent.
      lstProcs.Add(new DBDefinition() {
        Name = "spCreateDokDB",
        CommandCreate = @"
CREATE PROCEDURE [dbo].[spCreateDokDB](@Jahr int, @Pfad nvarchar(100))
AS
BEGIN
  DECLARE @DBName nvarchar(100)
  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))
  
  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)
     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)
  BEGIN
    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)
    --> Wieder verknüpfen
    -- Aber dann ist die DBversion Tabelle in der Dokumenten Datenbank ziemlich sicher auch noch nicht vorhanden --> prüfen ob vorhanden
    DECLARE @InsertInto1 nvarchar(300)
    Declare @dbVersionColumn nvarchar(100)
    Declare @countO INT
    Declare @tmpQuery nvarchar(300)
    Set @tmpQuery = 'select @countOut = count(*) from ' +  @DBName + '.sys.tables where name = ''DBVersion'''
    exec sp_executesql @tmpQuery, N'@countOut INT OUTPUT', @countOut = @countO OUTPUT
    if @countO > 0
    BEGIN
      -- DBVersion tabelle gibt es schon in der Dok-DB @DBName und daher die Version von dort kopieren
      SET @dbVersionColumn = '(Select Versionsnummer FROM ' + @DBName + '.dbo.DBVersion) '
    END
    else
    BEGIN
      SET @dbVersionColumn = '100'
    END
    
    --  wenn das insert angepasst wird muss dieses auch unten angepasst werden.
    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, Jahr, DBVersion) ' +
        ' SELECT CreatedAt, DBGuid, Name, ' + convert(nvarchar(max), @Jahr) + ', ' + @dbVersionColumn + ' FROM ' +
        @DBName + '.dbo.DokumentDBInfo '
    exec(@InsertInto1)
  END
  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)
          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)
  BEGIN
    BEGIN TRY
      DECLARE @DBId uniqueidentifier
      SET @DBId = newid()
    
	  IF @Pfad IS NOT NULL
		exec('CREATE DATABASE ' + @DBName + ' ON (NAME=' + @DBName + '_dat, FILENAME=''' + @Pfad + ''')')
	  ELSE
		exec('CREATE DATABASE ' + @DBName)
      
      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + 
      '( ' + 
      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + 
      '  Daten varbinary(max) ' + 
      ') ')
      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + 
      '('  + 
      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + 
      '  CreatedAt datetime NOT NULL,'  + 
      '  DBGuid uniqueidentifier NOT NULL,'  + 
      '  Name nvarchar(100) NOT NULL'  + 
      ') ')
      
      DECLARE @InsertInto nvarchar(300)
      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '
      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''
      
      exec(@InsertInto)
      
      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name, DBVersion) SELECT getdate(), @Jahr, @DBId, @DBName, 100
    END TRY
    BEGIN CATCH
      BEGIN TRY
        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen
      END TRY
      BEGIN CATCH
      END CATCH
      
      DECLARE @ErrorVar nvarchar(250)
      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName
      raiserror(@ErrorVar, 16, 2)
    END CATCH
  END
END",
        CommandDrop = @"
IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')
DROP PROCEDURE spCreateDokDB
"
      });

      // Runs after the procedure definition is added.
      PostUpgradeUpdateDBVersion();
    }

  }
}
