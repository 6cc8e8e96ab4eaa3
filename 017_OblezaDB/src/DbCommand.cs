/*
 * Wraps an OleDbCommand in a reference-counted disposable and holds the connection it was built
 * on. The constructors either take a ready command or build one from text on the connection's raw
 * OleDbConnection, optionally enlisted in a transaction. The execute methods run the raw command.
 * On failure they log the SQL text and parameter details, then rethrow.
 */
using System;
using System.Collections.Concurrent;
using System.Data;   //IDbConnection
using System.Data.OleDb;
using System.Threading;  //ThreadLocal
using QUAVABEX.Disposable; //RefCountedIDisposable
using QUAVABEX.LoggingMS;   //für MSI Logging
using Microsoft.Extensions.Logging;


namespace Obleza.DB {
	/// <summary>Representiert ein reference-countendes Datenbank-Command</summary>
    public class DbCommand : RefCountedIDisposable<OleDbCommand>, IDbCommand {
        const string LOGGING_NULL_TEXT = "#NULL#";
		private readonly IDbConnection _connection;
		private readonly ILogger _logger;

		public DbCommand(IDbConnection connection, OleDbCommand command, ILogger logger) : base(command, logger) {
			_connection = connection;
			_logger = logger;
		}

        public DbCommand(string cmdText, IDbConnection connection, ILogger logger) : this(connection, new OleDbCommand(cmdText, connection.RawObject), logger) { }

        public DbCommand(string cmdText, IDbConnection connection, OleDbTransaction transaction, ILogger logger) : this(connection, new OleDbCommand(cmdText, connection.RawObject, transaction), logger) { }

		/// <summary>
		/// Disposing the command drops one reference on the connection. For commands from
		/// OleDbCommandFactory, that is the reference taken by GetOrCreateConnection when the
		/// command was made, so without this the connection would never be released to the manager.
		/// </summary>
		protected override void OnAfterDispose() {
			_connection.Dispose();
		}

		#region Proxy-Code
		public CommandType CommandType { get => RawObject.CommandType; set => RawObject.CommandType = value; }
		public int CommandTimeout { get => RawObject.CommandTimeout; set => RawObject.CommandTimeout = value; }
		public OleDbParameterCollection Parameters { get => RawObject.Parameters; }
		public OleDbDataReader ExecuteReader() { return ExecAndLogExWithDetails(RawObject.ExecuteReader); }
		public OleDbDataReader ExecuteReader(CommandBehavior behavior) { return ExecAndLogExWithDetails(() => RawObject.ExecuteReader(behavior)); }
		public int ExecuteNonQuery() { return ExecAndLogExWithDetails(RawObject.ExecuteNonQuery); }
		public object ExecuteScalar() { return ExecAndLogExWithDetails(RawObject.ExecuteScalar); }
		public void Prepare() { RawObject.Prepare(); }
		#endregion

		#region Logging
		/// <summary>
		/// Exceptions are logged at debug level with the command text and parameter list, using
		/// #NULL# where either is null. Rethrowing with a bare throw keeps the original stack trace
		/// for the caller.
		/// </summary>
		private T ExecAndLogExWithDetails<T>(Func<T> executeCode) {
			try {
				return executeCode();
			} catch (Exception e) {
				_logger?.LogDebug(e, "Fehler beim Ausführen des Befehls {sqlCommand} mit Parameter {parameters}",
				RawObject.CommandText ?? LOGGING_NULL_TEXT,
				RawObject.Parameters?.ToStringWithDetails(LOGGING_NULL_TEXT) ?? LOGGING_NULL_TEXT);
				throw;
			}
		}
		#endregion
	}
}
