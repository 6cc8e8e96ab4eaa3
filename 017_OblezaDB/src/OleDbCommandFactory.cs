/*
 * Builds commands for a data source on the calling thread's managed connection. It attaches the
 * thread's open transaction, if there is one, and sets CommandTimeout to 0, meaning no time limit.
 */
using System.Data;   //IDbConnection
using System.Data.OleDb;
using Microsoft.Extensions.Logging;


namespace Obleza.DB {
	public class OleDbCommandFactory : IOleDbCommandFactory {
		private readonly ILogger _logger;
		private readonly ITransactionManager _txManager;

		public OleDbCommandFactory(ILogger logger, ITransactionManager txManager) {
			_logger = logger;
			_txManager = txManager;
		}

		public IDbCommand CreateOleDbCommand(OblezaDataSource dataSource, string command) {
			return CreateOleDbCommand(dataSource, command, false);
		}

		public IDbCommand CreateOleDbCommand(OblezaDataSource dataSource, string command, bool withoutDebugLogging) {
			OleDbTransaction tx = _txManager.GetCurrentTransaction(dataSource);
			DbCommand cmd;
			// Both branches take a new reference to the thread's connection, which the command
			// releases on dispose. When a transaction is open on this thread, the command is
			// enlisted in it, as OleDb requires on a connection with a pending transaction.
			if (tx == null)
				cmd = new DbCommand(command, _txManager.GetConnectionManager().GetOrCreateConnection(dataSource), _logger);
			else
				cmd = new DbCommand(command, _txManager.GetConnectionManager().GetOrCreateConnection(dataSource), tx, _logger);
			//Default CommandTimeout = 30; 0 for unlimited wait
			cmd.RawObject.CommandTimeout = 0;
			return cmd;
		}
	}
}
