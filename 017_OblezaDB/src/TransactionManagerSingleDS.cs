/*
 * Puts one fixed data source in front of an ITransactionManager, so callers begin, commit, roll
 * back and query transactions without naming it. The debugger steps through these forwarders.
 */
using System.Data.OleDb;

namespace Obleza.DB {
	public class TransactionManagerSingleDS : ITransactionManagerSingleDS {
		private readonly ITransactionManager _txManager;
		private readonly OblezaDataSource _dataSource;

		public TransactionManagerSingleDS(ITransactionManager txManager, OblezaDataSource dataSource) {
			_txManager = txManager;
			_dataSource = dataSource;
		}

		#region Proxy-Code
		public IConnectionManager GetGenerallConnectionManager() {
			return _txManager.GetConnectionManager();
		}

		/// <summary>
		/// Each call returns a new wrapper over the shared manager. The connections it hands out
		/// are the same thread-local ones the transactions run on.
		/// </summary>
		public ConnectionManagerSingleDS GetConnectionManagerSameDS() {
			return new ConnectionManagerSingleDS(_txManager.GetConnectionManager(), _dataSource);
		}

        [System.Diagnostics.DebuggerStepThrough]
		public OleDbTransaction GetCurrentTransaction() {
			return _txManager.GetCurrentTransaction(_dataSource);
		}

        [System.Diagnostics.DebuggerStepThrough]
		public void BeginTransaction(System.Data.IsolationLevel iso) {
			_txManager.BeginTransaction(_dataSource, iso);
		}

        [System.Diagnostics.DebuggerStepThrough]
		public void CommitTransaction() {
			_txManager.CommitTransaction(_dataSource);
		}

        [System.Diagnostics.DebuggerStepThrough]
		public void RollbackTransaction() {
			_txManager.RollbackTransaction(_dataSource);
		}
		#endregion
	}
}
