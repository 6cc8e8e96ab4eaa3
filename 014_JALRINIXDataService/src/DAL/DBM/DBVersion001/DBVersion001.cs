namespace JALRINIX.DataService.DAL.DBM.DBVersion001
{
    /// <summary>
    /// Legt die Datenbank an: Versionstabelle (Version 1), Parameter, Update- und Downloadinfos,
    /// Sicherungsstrecke, ClientAliveSystem und die Tabellen der Scan-Warteschlange, dazu die
    /// Prozeduren für Sicherung, Updates und Downloads.
    /// </summary>
    public class DBVersion001 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

        public void InitTables()
        {
            AddTable("DBVersion", @"
CREATE TABLE DBVersion
(
  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,
  Versionsnummer VARCHAR(100) NOT NULL
)");

            // Genau eine Zeile mit Version 1; die weiteren Versionen zählen sie hoch.
            lstCreates.Add(new DBDefinition { Name = "DBVersion", CommandUpdate = "INSERT INTO DBVersion(Versionsnummer) VALUES('1')" });

            // Apothekendaten und Einstellungen bis Version 98, danach in Einstellungen.
            AddTable("Parameter", @"
CREATE TABLE Parameter
(
  ParameterId INT IDENTITY(1,1) PRIMARY KEY,
  Name NVARCHAR(100) NULL,
  Strasse NVARCHAR(60) NULL,
  Ort NVARCHAR(50) NULL,
  WebserviceURL NVARCHAR(500) NULL,
  WebserviceUser NVARCHAR(50) NULL,
  WebservicePassword NVARCHAR(50) NULL,
  WebserviceIDF NVARCHAR(50) NULL,
  AVSMandantId INT NULL,
  AVSTNS NVARCHAR(50) NULL,
  WawiTyp INT NOT NULL DEFAULT 0,
  SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,
  SicherungsstreckePfad NVARCHAR(500) NULL,
  SicherungsstreckeBenutzer NVARCHAR(500) NULL,
  SicherungsstreckeKennwort NVARCHAR(500) NULL,
  BackupPath NVARCHAR(255) NULL,
  BackupTime DATETIME NULL,
  BackupGenerations INT NULL
)");

            // Programmupdates (Typ X) und Datendienste (Typ D); die Datei liegt im FileStore der _Upd-Datenbank.
            AddTable("UpdateInfo", @"
CREATE TABLE UpdateInfo
(
  UpdateInfoId INT IDENTITY(1,1) PRIMARY KEY,
  FileSize BIGINT NOT NULL,
  FileName NVARCHAR(100) NOT NULL,
  LastModifiedDate DATETIME NOT NULL,
  Typ CHAR(1) NOT NULL,
  FileId NVARCHAR(100) NOT NULL,
  FileInfoVersion NVARCHAR(50) NULL,
  Eingespielt BIT NOT NULL DEFAULT 0,
  EingespieltAm DATETIME NULL
)");

            AddTable("DownloadInfo", @"
CREATE TABLE DownloadInfo
(
  DownloadInfoId INT IDENTITY(1,1) PRIMARY KEY,
  Typ CHAR(1) NOT NULL,
  FileSize BIGINT NOT NULL,
  FileName NVARCHAR(100) NULL,
  LastModifiedDate DATETIME NOT NULL,
  CheckedTime DATETIME NOT NULL,
  ResultText NVARCHAR(255) NULL
)");

            // CopyStatus: 1 kopiert, 0 fehlgeschlagen, 2 Netzlaufwerk nicht erreichbar.
            AddTable("SicherungsstreckeHistory", @"
CREATE TABLE SicherungsstreckeHistory
(
  SicherungsstreckeHistoryNr INT IDENTITY(1,1) PRIMARY KEY,
  DBName NVARCHAR(500) NOT NULL,
  FromPath NVARCHAR(500) NOT NULL,
  ToPath NVARCHAR(500) NOT NULL,
  CopyWhen DATETIME NOT NULL,
  CopyStatus INT NOT NULL
)");

            AddTable("ClientAliveSystem", @"
CREATE TABLE ClientAliveSystem
(
  ClientAliveSystemId BIGINT IDENTITY(1,1) PRIMARY KEY,
  ThreadId NVARCHAR(50) NOT NULL,
  Node NVARCHAR(25) NOT NULL,
  ClientName NVARCHAR(25) NOT NULL,
  Scan BIT NOT NULL DEFAULT 0,
  Started DATETIME NOT NULL,
  LastAlive DATETIME NOT NULL
)");

            AddTable("TemporaryScan", @"
CREATE TABLE TemporaryScan
(
  TemporaryScanId INT IDENTITY(1,1) PRIMARY KEY,
  SortOrderId INT NOT NULL,
  QueueId INT NOT NULL,
  ClientAliveSystemId BIGINT NULL,
  Typ NVARCHAR(10) NULL,
  ImageBytes VARBINARY(MAX) NOT NULL,
  ImageBytesLowRes VARBINARY(MAX) NULL,
  ImageBytesHighRes VARBINARY(MAX) NULL,
  SVNr NVARCHAR(50) NULL,
  RezeptNr NVARCHAR(50) NULL,
  SGVignetteNr NVARCHAR(50) NULL,
  NAR NVARCHAR(50) NULL,
  HERNAR NVARCHAR(50) NULL,
  Rotation INT NOT NULL DEFAULT 0
)");

            // Eine Zeile: Zähler der Änderungen an TemporaryScan und deren Zeilenzahl, woran die
            // Clients erkennen, ob sie die Warteschlange neu laden müssen.
            AddTable("TemporaryScanChangeset", @"
CREATE TABLE TemporaryScanChangeset
(
  Changeset BIGINT NOT NULL,
  Zeilen INT NOT NULL
)");
            lstCreates.Add(new DBDefinition { Name = "TemporaryScanChangeset", CommandUpdate = "INSERT INTO TemporaryScanChangeset(Changeset, Zeilen) VALUES(0, 0)" });

            // Wird beim Hochladen eines Scans exklusiv gesperrt, damit nur ein Upload zugleich läuft.
            AddTable("TempLockTable", @"
CREATE TABLE TempLockTable
(
  TempLockTableId INT NOT NULL PRIMARY KEY
)");
            lstCreates.Add(new DBDefinition { Name = "TempLockTable", CommandUpdate = "INSERT INTO TempLockTable(TempLockTableId) VALUES(1)" });
        }

        public void InitProcs()
        {
            AddProc("spBackup_GetSettings", @"
CREATE PROCEDURE spBackup_GetSettings
AS
BEGIN
  SELECT BackupPath, BackupTime, BackupGenerations, SicherungsstreckeAktiv, SicherungsstreckePfad, SicherungsstreckeBenutzer, SicherungsstreckeKennwort
    FROM Parameter
END");

            AddProc("spSettings_GetURL", @"
CREATE PROCEDURE spSettings_GetURL
AS
BEGIN
  SELECT WebserviceURL FROM Parameter
END");

            // Letzte Vollsicherung je Datenbank des Programms (Daten, _Upd, Dokumente).
            AddProc("spBackup_GetBackupHistory", @"
CREATE PROCEDURE spBackup_GetBackupHistory
AS
BEGIN
  SELECT d.name AS DBName, MAX(b.backup_finish_date) AS LastBackup
    FROM sys.databases d
    LEFT JOIN msdb.dbo.backupset b ON b.database_name = d.name AND b.type = 'D'
   WHERE d.name LIKE DB_NAME() + '%'
   GROUP BY d.name
END");

            AddProc("spBackup_GetBackupFiles", @"
CREATE PROCEDURE spBackup_GetBackupFiles(@Path NVARCHAR(255))
AS
BEGIN
  CREATE TABLE #Files(Name NVARCHAR(255), Depth INT, IsFile INT)
  INSERT INTO #Files(Name, Depth, IsFile) EXEC master.dbo.xp_dirtree @Path, 1, 1
  SELECT Name FROM #Files WHERE IsFile = 1 ORDER BY Name
  DROP TABLE #Files
END");

            AddProc("spBackup_DeleteBackupFile", @"
CREATE PROCEDURE spBackup_DeleteBackupFile(@Path NVARCHAR(255))
AS
BEGIN
  EXEC master.dbo.xp_delete_file 0, @Path
END");

            AddProc("spGetLastDownloadInfo", @"
CREATE PROCEDURE spGetLastDownloadInfo(@Typ CHAR(1))
AS
BEGIN
  SELECT TOP 1 DownloadInfoId, Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText
    FROM DownloadInfo
   WHERE Typ = @Typ
   ORDER BY CheckedTime DESC, DownloadInfoId DESC
END");

            AddProc("spSetLastDownloadInfo", @"
CREATE PROCEDURE spSetLastDownloadInfo(@Typ CHAR(1), @FileSize INT, @FileName NVARCHAR(100), @LastModifiedDate DATETIME, @CheckedTime DATETIME, @ResultText NVARCHAR(255))
AS
BEGIN
  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)
  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)
END");

            AddProc("spDeleteDownloadInfo", @"
CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId INT)
AS
BEGIN
  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId
END");

            AddProc("spUpdate_GetLastUpdate", @"
CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ CHAR(1))
AS
BEGIN
  SELECT TOP 1 UpdateInfoId, FileSize, FileName, LastModifiedDate, FileInfoVersion, FileId, Typ, Eingespielt
    FROM UpdateInfo
   WHERE Typ = @Typ
   ORDER BY LastModifiedDate DESC, UpdateInfoId DESC
END");

            AddProc("spUpdate_GetFirstNewUpdate", @"
CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ CHAR(1))
AS
BEGIN
  SELECT TOP 1 UpdateInfoId, FileSize, FileName, LastModifiedDate, FileInfoVersion, FileId, Typ, Eingespielt
    FROM UpdateInfo
   WHERE Typ = @Typ AND Eingespielt = 0
   ORDER BY LastModifiedDate, UpdateInfoId
END");

            AddProc("spUpdate_InsLastUpdate", @"
CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize BIGINT, @FileName NVARCHAR(100), @LastModifiedDate DATETIME, @Typ CHAR(1), @FileId NVARCHAR(100), @FileInfoVersion NVARCHAR(50))
AS
BEGIN
  INSERT INTO UpdateInfo(FileSize, FileName, LastModifiedDate, Typ, FileId, FileInfoVersion, Eingespielt)
  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion, 0)
END");

            AddProc("spUpdate_SetEingespielt", @"
CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId INT)
AS
BEGIN
  UPDATE UpdateInfo SET Eingespielt = 1, EingespieltAm = GETDATE() WHERE UpdateInfoId = @UpdateInfoId
END");

            AddProc("spUpdate_DeleteUpdateInfo", @"
CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId INT)
AS
BEGIN
  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId
END");

            AddProc("spGetLastEingespieltenDatendienst", @"
CREATE PROCEDURE spGetLastEingespieltenDatendienst
AS
BEGIN
  SELECT TOP 1 LastModifiedDate AS Datum
    FROM UpdateInfo
   WHERE Typ = 'D' AND Eingespielt = 1
   ORDER BY LastModifiedDate DESC
END");

            AddProc("spInsSicherungsstreckeHistory", @"
CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName NVARCHAR(500), @FromPath NVARCHAR(500), @ToPath NVARCHAR(500), @CopyWhen DATETIME, @CopyStatus INT)
AS
BEGIN
  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)
  VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)
END");

            // Offen sind die Kopien, die nicht erfolgreich waren.
            AddProc("spGetSicherungsstreckeToDo", @"
CREATE PROCEDURE spGetSicherungsstreckeToDo
AS
BEGIN
  SELECT SicherungsstreckeHistoryNr, DBName, FromPath, ToPath
    FROM SicherungsstreckeHistory
   WHERE CopyStatus <> 1
   ORDER BY SicherungsstreckeHistoryNr
END");

            AddProc("spFinishSicherungsstreckeToDo", @"
CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr INT, @CopyStatus INT, @CopyWhen DATETIME)
AS
BEGIN
  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen
   WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr
END");
        }

        public void InitTriggers()
        {
        }

        /// <summary>
        /// Version 1 is the starting schema, so there are no upgrade steps.
        /// </summary>
        public void InitUpgrade()
        {
        }

        public void InitViews()
        {
        }

        #endregion

        private void AddTable(string name, string create)
        {
            lstCreates.Add(new DBDefinition { Name = name, CommandCreate = create.Trim() + "\r\n" });
        }

        private void AddProc(string name, string create)
        {
            lstProcs.Add(new DBDefinition
            {
                Name = name,
                CommandDrop = "IF EXISTS(SELECT * FROM sys.procedures WHERE name = '" + name + "')\r\n  DROP PROCEDURE " + name + "\r\n",
                CommandCreate = create.Trim() + "\r\n",
            });
        }
    }
}
