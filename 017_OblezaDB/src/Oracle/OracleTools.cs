/*
 * Changes Oracle session settings (rule-based optimizer, SQL tracing) by running ALTER SESSION
 * statements, either directly on a given OleDbConnection or through a command factory. Each public
 * constructor supplies one of the two and passes null for the other, and CreateAndExecuteNonQuery
 * uses the connection when present and the factory otherwise. Both public methods turn any failure
 * into a logged error and a false return instead of an exception.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;


namespace Obleza.DB.Oracle
{
    public class OracleTools
    {
        private readonly IOleDbCommandFactorySingleDS _oleDbCmdFactory;
        private readonly OleDbConnection? _connection;
        private readonly ILogger? _logger;

        /// <summary>
        /// Commands run directly on this connection, which is never opened, closed or disposed
        /// here, so the caller keeps ownership and must have it open beforehand.
        /// </summary>
        public OracleTools(OleDbConnection connection, ILogger? logger = null)
            : this(oleDbCmdFactory: null, connection, logger)
        { }

        public OracleTools(IOleDbCommandFactorySingleDS oleDbCmdFactory, ILogger? logger = null)
            : this(oleDbCmdFactory, connection: null, logger)
        { }

        private OracleTools(IOleDbCommandFactorySingleDS? oleDbCmdFactory, OleDbConnection? connection, ILogger? logger = null)
        {
            _oleDbCmdFactory = oleDbCmdFactory;
            _connection = connection;
            _logger = logger;
        }

        private void CreateAndExecuteNonQuery(string cmdTxt)
        {
            // The connection takes precedence; the factory is used only when no connection was
            // given, which with the public constructors means the factory overload was chosen.
            if(_connection != null)
            {
                using (var cmd = new OleDbCommand(cmdTxt, _connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                using (var cmd = _oleDbCmdFactory!.CreateOleDbCommand(cmdTxt))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Aktiviert für die Oracle Db Verbindung den Rule Based Optimizer.
        /// </summary>
        /// <returns>Erfolgsstatus</returns>
        public bool ActivateRuleBasedOptimizer()
        {
            // Any exception from building or executing the command is caught below, so callers
            // must check the returned flag to know whether the session was switched.
            try
            {
                string sql = "ALTER SESSION SET OPTIMIZER_MODE = RULE";
                _logger?.LogDebug("Es wird mittels '" + sql + 
                    "' versucht den Rule-Based-Optimizer für die Connection zu verwenden.");
                CreateAndExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Die Session konnte nicht auf den Rule-Based-Optimizer umgestellt werden.");
                return false;
            }
        }

        /// <summary>
        /// Aktiviert für die Oracle Db Verbindung das Tracing.
        /// </summary>
        /// <returns>Erfolgsstatus</returns>
        public bool ActivateSqlTrace()
        {
            try
            {
                // Same pattern as ActivateRuleBasedOptimizer; the setting applies only to the
                // session that executes the statement.
                string sql = "ALTER SESSION SET SQL_TRACE = TRUE";
                _logger?.LogDebug("Es wird mittels '" + sql +
                    "' versucht SQL-TRACING für die Connection zu verwenden.");
                CreateAndExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Für die Session konnte nicht SQL-TRACING aktiviert werden.");
                return false;
            }
        }
    }
}
