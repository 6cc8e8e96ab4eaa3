// Stand-in for MS SQL Server (see ../../README.md): the sys. and INFORMATION_SCHEMA lookups the
// code makes, as views over SQLite's own catalog (sqlite_schema, pragma_table_info) kept in each
// catalog under the T-SQL names ([sys.tables], [INFORMATION_SCHEMA.COLUMNS], ..), so that
// <catalog>.sys.tables works for attached catalogs too; sys.databases and sys.master_files are
// per-connection TEMP tables (TSqlAdmin).
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal static class SchemaViews
    {
        const string Tables = @"
CREATE TABLE IF NOT EXISTS __standin_sequences (name TEXT PRIMARY KEY COLLATE NOCASE, current INTEGER NOT NULL, increment INTEGER NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS __standin_procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS __standin_meta (key TEXT PRIMARY KEY, value TEXT);
";

        const string Views = @"
CREATE VIEW [sys.objects] AS
  SELECT rowid AS object_id, name, CASE type WHEN 'table' THEN 'U' WHEN 'index' THEN 'IX' WHEN 'view' THEN 'V' ELSE 'TR' END AS type,
         CASE type WHEN 'table' THEN 'USER_TABLE' WHEN 'view' THEN 'VIEW' ELSE upper(type) END AS type_desc, 1 AS schema_id, 0 AS parent_object_id
  FROM sqlite_schema WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__standin_%' AND name NOT LIKE 'sys.%' AND name NOT LIKE 'INFORMATION_SCHEMA.%' AND name <> 'syslogins'
  UNION ALL SELECT 1000000 + rowid, name, 'P', 'SQL_STORED_PROCEDURE', 1, 0 FROM __standin_procedures
  UNION ALL SELECT 2000000 + rowid, name, 'SO', 'SEQUENCE_OBJECT', 1, 0 FROM __standin_sequences;
CREATE VIEW [sys.tables] AS SELECT object_id, name, 1 AS schema_id, type FROM [sys.objects] WHERE type = 'U';
CREATE VIEW [sys.procedures] AS SELECT object_id, name, 1 AS schema_id, type FROM [sys.objects] WHERE type = 'P';
CREATE VIEW [sys.sequences] AS SELECT object_id, name, 1 AS schema_id, type FROM [sys.objects] WHERE type = 'SO';
CREATE VIEW [sys.indexes] AS
  SELECT s.rowid AS index_id, substr(s.name, instr(s.name, '$') + 1) AS name, t.rowid AS object_id FROM sqlite_schema s JOIN sqlite_schema t ON t.type = 'table' AND t.name = s.tbl_name WHERE s.type = 'index';
CREATE VIEW [sys.columns] AS
  SELECT t.rowid AS object_id, c.name AS name, c.cid + 1 AS column_id, c.type AS type_name, CASE c.""notnull"" WHEN 1 THEN 0 ELSE 1 END AS is_nullable, 0 AS default_object_id
  FROM sqlite_schema t, pragma_table_info(t.name) c WHERE t.type = 'table';
CREATE VIEW [sys.schemas] AS SELECT 1 AS schema_id, 'dbo' AS name;
CREATE VIEW [sys.default_constraints] AS SELECT 0 AS object_id, '' AS name, 0 AS parent_object_id, 0 AS parent_column_id, 1 AS schema_id, 0 AS is_system_named, 'D' AS type, '' AS definition WHERE 0;
CREATE VIEW [sys.foreign_keys] AS SELECT 0 AS object_id, '' AS name, 0 AS parent_object_id, 0 AS referenced_object_id, 1 AS schema_id, 0 AS is_system_named WHERE 0;
CREATE VIEW [sys.key_constraints] AS
  SELECT s.rowid AS object_id, substr(s.name, instr(s.name, '$') + 1) AS name, t.rowid AS parent_object_id, 'UQ' AS type, 1 AS schema_id, 0 AS is_system_named
  FROM sqlite_schema s JOIN sqlite_schema t ON t.type = 'table' AND t.name = s.tbl_name WHERE s.type = 'index' AND instr(s.name, '$') > 0 AND s.sql LIKE 'CREATE UNIQUE%';
CREATE VIEW [sys.check_constraints] AS SELECT 0 AS object_id, '' AS name, 0 AS parent_object_id, 1 AS schema_id, 0 AS is_system_named WHERE 0;
CREATE VIEW [INFORMATION_SCHEMA.SEQUENCES] AS
  SELECT 'dbo' AS SEQUENCE_SCHEMA, name AS SEQUENCE_NAME, increment AS INCREMENT FROM __standin_sequences;
CREATE VIEW [INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS] AS
  SELECT 'dbo' AS CONSTRAINT_SCHEMA, '' AS CONSTRAINT_NAME, 'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, '' AS UNIQUE_CONSTRAINT_NAME WHERE 0;
CREATE VIEW [INFORMATION_SCHEMA.TABLE_CONSTRAINTS] AS
  SELECT 'dbo' AS CONSTRAINT_SCHEMA, substr(s.name, instr(s.name, '$') + 1) AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, s.tbl_name AS TABLE_NAME, 'UNIQUE' AS CONSTRAINT_TYPE
  FROM sqlite_schema s WHERE s.type = 'index' AND instr(s.name, '$') > 0 AND s.sql LIKE 'CREATE UNIQUE%';
CREATE VIEW [sys.database_principals] AS SELECT 1 AS principal_id, 'dbo' AS name, 'S' AS type;
CREATE VIEW IF NOT EXISTS [syslogins] AS SELECT '' AS name, '' AS loginname WHERE 0;
CREATE VIEW [INFORMATION_SCHEMA.TABLES] AS
  SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_schema WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__standin_%';
CREATE VIEW [INFORMATION_SCHEMA.COLUMNS] AS
  SELECT 'dbo' AS TABLE_SCHEMA, t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION,
         CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END AS DATA_TYPE,
         CASE c.""notnull"" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, c.dflt_value AS COLUMN_DEFAULT
  FROM sqlite_schema t, pragma_table_info(t.name) c WHERE t.type = 'table';
";

        /// <summary>Bumped whenever Views changes; each catalog keeps the version it has in __standin_meta.</summary>
        const string ViewsVersion = "5";

        public static void Register(Session session)
        {
            EnsureViews(session.Connection);
            TSqlAdmin.RefreshDatabases(session);
        }

        /// <summary>For a catalog that is attached without having been opened itself.</summary>
        public static void EnsureViews(string catalogFile)
        {
            using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = catalogFile, Pooling = false, DefaultTimeout = 60 }.ToString()))
            {
                c.Open();
                using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA busy_timeout=60000"; cmd.ExecuteNonQuery(); }
                EnsureViews(c);
            }
        }

        static void EnsureViews(SqliteConnection c)
        {
            string have = null;
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT value FROM sqlite_schema s, __standin_meta m WHERE s.name = '__standin_meta' AND m.key = 'views'";
                try { have = cmd.ExecuteScalar() as string; } catch (SqliteException) { }
            }
            if (have != ViewsVersion)
            {
                using (var tx = c.BeginTransaction(deferred: false))
                using (var cmd = c.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = Tables;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "SELECT value FROM __standin_meta WHERE key = 'views'";
                    if (cmd.ExecuteScalar() as string != ViewsVersion)
                    {
                        // views of an older stand-in are replaced
                        var old = new System.Collections.Generic.List<string>();
                        cmd.CommandText = "SELECT name FROM sqlite_schema WHERE type = 'view' AND (name LIKE 'sys.%' OR name LIKE 'INFORMATION_SCHEMA.%')";
                        using (var r = cmd.ExecuteReader()) while (r.Read()) old.Add(r.GetString(0));
                        foreach (string v in old)
                        {
                            cmd.CommandText = "DROP VIEW [" + v + "]";
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = Views + "INSERT OR REPLACE INTO __standin_meta (key, value) VALUES ('views', '" + ViewsVersion + "');";
                        cmd.ExecuteNonQuery();
                    }
                    tx.Commit();
                }
            }
        }
    }
}
