/*
 * Supplies the schema for database version 1 as DBDefinition entries appended to lists inherited
 * from DBVersionBase. Tables go into lstCreates and stored procedures into lstProcs, while the
 * trigger, upgrade and view hooks add nothing. Besides the DBVersion and FileStore tables,
 * lstCreates also receives two unnamed entries whose CommandUpdate text clears DBVersion and
 * inserts version number 1. The stored procedures let callers add, fetch and delete FileStore rows
 * keyed by FileId. Each entry is a fresh DBDefinition whose command text is built line by line
 * with CRLF separators.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM.UPDDBVersion001
{
 /// <summary>
    /// Initialisiert und updatet die Datenbank
    /// </summary>
    public class UPDDBVersion001 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

        public void InitTables()
        {
            DBDefinition dbDef = null;
            
            dbDef = new DBDefinition();

            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += ")\r\n";

            lstCreates.Add(dbDef);

            //Am Anfang alles löschen
            dbDef = new DBDefinition();
            // Unlike the table entries, this entry sets only CommandUpdate and has no Name. It
            // sits in the list between the DBVersion and FileStore table definitions, followed by
            // the version insert.
            dbDef.CommandUpdate = "";
            dbDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(dbDef);

            //DB-Version triggern
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            // The literal 1 goes into a VARCHAR column, so it is stored as the text '1'.
            dbDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(1)\r\n";
            lstCreates.Add(dbDef);


            dbDef = new DBDefinition();

            dbDef.Name = "FileStore";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE FileStore\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  FileStoreId int PRIMARY KEY IDENTITY(1,1), \r\n";
            dbDef.CommandCreate += "  FileCreateDate datetime NOT NULL, \r\n";
            dbDef.CommandCreate += "  Beschreibung nvarchar(50), \r\n";
            dbDef.CommandCreate += "  Node nvarchar(25), \r\n";
            // FileId is limited to nvarchar(50), and all three procedures below declare @FileId
            // with the same width.
            dbDef.CommandCreate += "  FileId nvarchar(50), \r\n";
            dbDef.CommandCreate += "  Data varbinary(max), \r\n";
            // CanPick is nullable, and spFileStore_AddFile sets it to 1 for every file it stores.
            dbDef.CommandCreate += "  CanPick bit \r\n";
            dbDef.CommandCreate += ")\r\n";

            lstCreates.Add(dbDef);
        }

        public void InitProcs()
        {
            DBDefinition dbDef = null;

            dbDef = new DBDefinition();

            dbDef.Name = "spFileStore_AddFile";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_AddFile(@Beschreibung nvarchar(50), @Node nvarchar(25), @FileId nvarchar(50), @Data varbinary(max))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // The procedure fills CanPick and FileCreateDate itself, with 1 and the server's
            // getdate(), so callers pass only description, node, id and data.
            dbDef.CommandCreate += "  INSERT INTO FileStore(Beschreibung, Node, FileId, Data, CanPick, FileCreateDate)\r\n";
            dbDef.CommandCreate += "    SELECT @Beschreibung, @Node, @FileId, @Data, 1, getdate()\r\n";
            dbDef.CommandCreate += "END\r\n";
            
            dbDef.CommandDrop = "";
            // The drop checks sys.procedures first, so it succeeds whether or not the procedure
            // exists yet. Each procedure entry pairs such a guarded drop with its create.
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_AddFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_AddFile\r\n";

            lstProcs.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "spFileStore_GetFile";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_GetFile(@FileId nvarchar(50))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns every FileStore column for each row with the given FileId. Nothing in the
            // table makes FileId unique, so several rows can come back.
            dbDef.CommandCreate += "  SELECT * FROM FileStore WHERE FileId = @FileId\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_GetFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_GetFile\r\n";

            lstProcs.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "spFileStore_DeleteFile";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_DeleteFile(@FileId nvarchar(50))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Removes every row that shares the FileId, not just one.
            dbDef.CommandCreate += "  DELETE FROM FileStore WHERE FileId = @FileId\r\n";
            dbDef.CommandCreate += "END\r\n";

            
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_DeleteFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_DeleteFile\r\n";

            lstProcs.Add(dbDef);
        }

        /// <summary>
        /// Version 1 defines no triggers, upgrade steps or views, so these hooks stay empty.
        /// </summary>
        public void InitTriggers()
        {
        }

        public void InitUpgrade()
        {
        }

        public void InitViews()
        {
        }

        #endregion
    }
}
