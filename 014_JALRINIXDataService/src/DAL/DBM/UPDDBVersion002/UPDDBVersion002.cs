/*
 * Supplies the schema for database version 2. It matches version 1 except that FileId and the
 * @FileId procedure parameters widen from 50 to 100 characters and the initial version row stores
 * 2. For databases that already exist, InitUpgrade queues steps in lstUpgrade that rebuild
 * FileStore.FileId at the new width while keeping its values. A final step in lstPostUpgrade then
 * records version 2 in DBVersion. Tables, procedures, upgrade steps and post-upgrade steps go into
 * separate inherited lists, and how and when each list runs is not decided in this class.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM.UPDDBVersion002
{
 /// <summary>
    /// Initialisiert und updatet die Datenbank
    /// </summary>
    public class UPDDBVersion002 : DBVersionBase, IDBVersionInit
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
            dbDef.CommandUpdate = "";
            dbDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(dbDef);

            //DB-Version triggern
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            // The literal 2 is stored as the text '2' in the VARCHAR column.
            dbDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(2)\r\n";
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
            // New databases get width 100 here directly, and InitUpgrade brings existing FileStore
            // tables to the same width.
            dbDef.CommandCreate += "  FileId nvarchar(100), \r\n";
            dbDef.CommandCreate += "  Data varbinary(max), \r\n";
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
            // @FileId is nvarchar(100) in all three procedures. A narrower parameter would
            // silently truncate longer ids before they reach the widened column.
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_AddFile(@Beschreibung nvarchar(50), @Node nvarchar(25), @FileId nvarchar(100), @Data varbinary(max))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  INSERT INTO FileStore(Beschreibung, Node, FileId, Data, CanPick, FileCreateDate)\r\n";
            dbDef.CommandCreate += "    SELECT @Beschreibung, @Node, @FileId, @Data, 1, getdate()\r\n";
            dbDef.CommandCreate += "END\r\n";
            
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_AddFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_AddFile\r\n";

            lstProcs.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "spFileStore_GetFile";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_GetFile(@FileId nvarchar(100))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SELECT * FROM FileStore WHERE FileId = @FileId\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_GetFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_GetFile\r\n";

            lstProcs.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "spFileStore_DeleteFile";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFileStore_DeleteFile(@FileId nvarchar(100))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DELETE FROM FileStore WHERE FileId = @FileId\r\n";
            dbDef.CommandCreate += "END\r\n";

            
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_DeleteFile')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spFileStore_DeleteFile\r\n";

            lstProcs.Add(dbDef);
        }

        /// <summary>
        /// Version 2 adds no triggers or views.
        /// </summary>
        public void InitTriggers()
        {
        }

        /// <summary>
        /// The six steps only work in this order: copy FileId into a temporary FileId2, drop
        /// FileId, re-add it as nvarchar(100), copy the values back, then drop FileId2. Without the
        /// first copy, every id would be lost when the column is dropped.
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition dbDef = null;

            dbDef = new DBDefinition();

            dbDef.Name = "FileId2";
            dbDef.CommandCreate = "";
            // FileId2 is nvarchar(50), which is wide enough for every value of the old
            // nvarchar(50) FileId.
            dbDef.CommandCreate += "ALTER TABLE FileStore ADD FileId2 nvarchar(50)";

            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "FileId3";
            dbDef.CommandCreate = "";
            // Every row gets its current id copied, and NULL ids stay NULL.
            dbDef.CommandCreate += "UPDATE FileStore SET FileId2 = FileId";

            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "FileId4";
            dbDef.CommandCreate = "";
            // After this drop, the ids exist only in FileId2 until step FileId6 copies them back.
            dbDef.CommandCreate += "ALTER TABLE FileStore DROP COLUMN FileId";

            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "FileId5";
            dbDef.CommandCreate = "";
            // SQL Server appends an added column at the end, so after this step FileId follows
            // CanPick. SELECT * in spFileStore_GetFile then returns columns in a different order
            // than on a freshly created table.
            dbDef.CommandCreate += "ALTER TABLE FileStore ADD FileId nvarchar(100)";

            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "FileId6";
            dbDef.CommandCreate = "";
            // Copies each row's id back into the widened column before the temporary column is
            // removed.
            dbDef.CommandCreate += "UPDATE FileStore SET FileId = FileId2";

            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();

            dbDef.Name = "FileId7";
            dbDef.CommandCreate = "";
            // Removes the temporary column, leaving FileStore with FileId as nvarchar(100).
            dbDef.CommandCreate += "ALTER TABLE FileStore DROP COLUMN FileId2";

            lstUpgrade.Add(dbDef);

            
            dbDef = new DBDefinition();

            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // Goes to lstPostUpgrade rather than lstUpgrade, keeping the version change apart from
            // the column rebuild. It sets every DBVersion row to 2, stored as text in the VARCHAR
            // column.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 2\r\n";

            lstPostUpgrade.Add(dbDef);
        }

        public void InitViews()
        {
        }

        #endregion
    }
}
