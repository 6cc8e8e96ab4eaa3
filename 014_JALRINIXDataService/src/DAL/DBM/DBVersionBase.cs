/*
 * Runs one database version step inside a transaction supplied by the caller. A DBVersionNNN
 * subclass fills six shared definition lists from its Init methods; UpgradeDB then executes them
 * in a fixed order and finally grants EXECUTE on stored procedures. ClearLists empties the lists
 * between uses. Every SQL failure is rethrown with the failing statement stored in the exception's
 * Data under "CommandText".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersionBase
    {
        /// <summary>
        /// The lists stay filled after UpgradeDB, so calling the Init methods again without
        /// ClearLists would queue every statement twice.
        /// </summary>
        internal List<DBDefinition> lstTriggers = new List<DBDefinition>();
        internal List<DBDefinition> lstProcs = new List<DBDefinition>();
        internal List<DBDefinition> lstViews = new List<DBDefinition>();
        internal List<DBDefinition> lstCreates = new List<DBDefinition>();
        internal List<DBDefinition> lstUpgrade = new List<DBDefinition>();
        internal List<DBDefinition> lstPostUpgrade = new List<DBDefinition>();

        /// <summary>
        /// Called before any queued statement runs. Overrides can run their own SQL through the
        /// given factory, whose commands already carry the upgrade transaction.
        /// </summary>
        internal virtual void PreUpdateHook(Func<SqlCommand> buildSqlCommandInTransaction)
        {

        }

        internal virtual void PostUpdateHook(Func<SqlCommand> buildSqlCommandInTransaction)
        {

        }

        /// <summary>
        /// Derives the version from the runtime class name: DBVersion182 becomes "182", and leading
        /// zeros are trimmed, so DBVersion0190 would give "190". The stamp sits in lstPostUpgrade,
        /// so it runs after everything else in UpgradeDB within the same transaction.
        /// </summary>
        protected void PostUpgradeUpdateDBVersion()
        {
            lstPostUpgrade.Add(new DBDefinition
            {
                Name = "DBVersion",
                CommandCreate = "UPDATE DBVersion SET Versionsnummer = " + (GetType().Name.Replace("DBVersion", "").TrimStart('0')) + "\r\n"
            });
        }

        public void ClearLists()
        {
            lstTriggers.Clear();
            lstProcs.Clear();
            lstViews.Clear();
            lstCreates.Clear();
            lstUpgrade.Clear();
            lstPostUpgrade.Clear();
        }
        /// <summary>
        /// executes Upgrade
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public bool UpgradeDB(SqlConnection cn, SqlTransaction st)
        {

            // The lists run in this order: upgrades, creates, views, procs, triggers, then the
            // version stamp. Within each definition the commands run as drop, create, alter,
            // index, update, and null or empty commands are skipped. Reordering either level can
            // run statements against objects that do not exist yet.
            var drs = new List<DBDefinition>[]
            {
                lstUpgrade, lstCreates, lstViews, lstProcs, lstTriggers, lstPostUpgrade
            };

            // PreUpdateHook
            PreUpdateHook(() => CreateSqlCommandWithTransaction(st));

            foreach (var box in drs)
            {
                foreach (var dre in box)
                {
                    // drop
                    if (!string.IsNullOrEmpty(dre.CommandDrop))
                    {
                        Execute(cn, st, dre.CommandDrop);
                    }

                    // create
                    if (!string.IsNullOrEmpty(dre.CommandCreate))
                    {
                        Execute(cn, st, dre.CommandCreate);
                    }

                    // alter
                    if (!string.IsNullOrEmpty(dre.CommandAlter))
                    {
                        Execute(cn, st, dre.CommandAlter);
                    }

                    // index
                    if (!string.IsNullOrEmpty(dre.CommandIndex))
                    {
                        Execute(cn, st, dre.CommandIndex);
                    }

                    // update
                    if (!string.IsNullOrEmpty(dre.CommandUpdate))
                    {
                        Execute(cn, st, dre.CommandUpdate);
                    }
                }
            }

            // PostUpdateHook
            PostUpdateHook(() => CreateSqlCommandWithTransaction(st));

            // Rechte auf Stored Procedures erteilen
            var lsql = "";
            // Builds one T-SQL batch that loops with a local cursor over every object of type 'P'.
            // For each one it grants EXECUTE to ProgHD, ProgAdminHD and Sanodat, but only to those
            // that exist as database principals, so a missing principal is skipped. It runs after
            // PostUpdateHook, so procedures the hook creates are covered.
            lsql += "DECLARE @Function_Name nvarchar(250);\r\n";
            lsql += "DECLARE @CMDEXEC1 nvarchar(2000);\r\n";
            lsql += "DECLARE db_cursor CURSOR LOCAL FOR SELECT [name] FROM sys.objects WHERE Type = 'P' \r\n";
            lsql += "OPEN db_cursor   \r\n";
            lsql += "FETCH NEXT FROM db_cursor INTO @Function_Name \r\n";
            lsql += "WHILE @@FETCH_STATUS = 0   \r\n";
            lsql += "BEGIN\r\n";
            lsql += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'ProgHD'))\r\n";
            lsql += "  BEGIN\r\n";
            lsql += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [ProgHD]'\r\n";
            lsql += "    EXEC(@CMDEXEC1) \r\n";
            lsql += "  END\r\n";
            lsql += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'ProgAdminHD'))\r\n";
            lsql += "  BEGIN\r\n";
            lsql += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [ProgAdminHD]'\r\n";
            lsql += "    EXEC(@CMDEXEC1) \r\n";
            lsql += "  END\r\n";
            lsql += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'Sanodat'))\r\n";
            lsql += "  BEGIN\r\n";
            lsql += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [Sanodat]'\r\n";
            lsql += "    EXEC(@CMDEXEC1) \r\n";
            lsql += "  END\r\n";
            lsql += "  FETCH NEXT FROM db_cursor INTO @Function_Name\r\n";
            lsql += "END\r\n";
            lsql += "CLOSE db_cursor\r\n";
            lsql += "DEALLOCATE db_cursor\r\n";
            Execute(cn, st, lsql);

            // Any failure leaves through the exception from Execute, so this method never returns
            // false.
            return true;
        }

        /// <summary>
        /// Creates and disposes one command per statement, and the transaction must belong to cn.
        /// The bare throw keeps the original stack trace while adding the SQL text.
        /// </summary>
        private static void Execute(SqlConnection cn, SqlTransaction st, string sql)
        {
            try
            {
                using (var cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    cmd.CommandText = sql;
                    cmd.Transaction = st;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ex.Data["CommandText"] = sql;
                throw;
            }
        }

        /// <summary>
        /// Takes the connection from the transaction itself, so hook commands always share it. The
        /// caller must dispose the command, which the factory overload of Execute does with using.
        /// </summary>
        private SqlCommand CreateSqlCommandWithTransaction(SqlTransaction st)
        {
            var cmdSql = new SqlCommand();
            cmdSql.Connection = st.Connection;
            cmdSql.Transaction = st;
            return cmdSql;
        }

        /// <summary>
        /// Used with the factory passed to the hooks. Each call builds a fresh command, runs the
        /// SQL, disposes the command and annotates any failure like the other overload.
        /// </summary>
        internal static void Execute(Func<SqlCommand> buildSqlCommandInTransaction, string sql)
        {
            try
            {
                using (var cmd = buildSqlCommandInTransaction())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ex.Data["CommandText"] = sql;
                throw;
            }
        }
    }
}
