using System;
using System.Collections.Generic;
using System.Data;   //IDbConnection
using System.Data.OleDb;
using System.Threading;  //ThreadLocal
using QUAVABEX.LoggingMS;   //für MSI Logging
using Microsoft.Extensions.Logging;


namespace Obleza.DB {
	public class TransactionManager : ITransactionManager {
		private readonly ILogger _logger;
		private readonly IConnectionManager _connManager;
		readonly IDictionary<OblezaDataSource, ThreadLocal<TransactionLevel>> transactionStore;

		public TransactionManager(ILogger logger, IConnectionManager connManager) {
			_logger = logger;
			_connManager = connManager;
			transactionStore = new Dictionary<OblezaDataSource, ThreadLocal<TransactionLevel>>();
			foreach (OblezaDataSource ds in Enum.GetValues(typeof(OblezaDataSource))) {
				// Default null per thread; the value exists only after the first Begin on that
				// thread.
				transactionStore[ds] = new ThreadLocal<TransactionLevel>(false);
			}
		}

		#region public methods
		public IConnectionManager GetConnectionManager() {
			return _connManager;
		}

		public void Dispose() {
			foreach (KeyValuePair<OblezaDataSource, ThreadLocal<TransactionLevel>> pair in transactionStore) {
				pair.Value.Dispose();
			}
			transactionStore.Clear();
		}

		/// <summary>Gibt die aktuell offene Transaktion zurück.</summary>
		/// <returns>Falls eine Transaktion gestartet wurde, gibt sie diese zurück. Falls nicht wird null zurückgegeben.</returns>
		public OleDbTransaction GetCurrentTransaction(OblezaDataSource dataSource) {
			return GetCurrentTransaction(transactionStore[dataSource]);
		}

		private OleDbTransaction GetCurrentTransaction(ThreadLocal<TransactionLevel> singleDataTx) {
			// A null slot after commit or rollback also counts as no transaction.
			return (singleDataTx.IsValueCreated) ? singleDataTx.Value?.tx : null;
		}
		#endregion

		/// <summary>Started eine neue Datenbanktransaktion mit der gewünschten Isolationseinstellung.</summary>
		/// <remarks>Ist für den aktuellen Thread bereits eine Transaktion offen, wird keine neue begonnen, sondern nur die Verschachtelungstiefe erhöht.
		/// Als Isolationseinstellung können bspw. die folgenden Eigenschaftswerte angegeben werden:
		/// <list type="bullet">
		/// <item>ReadCommitted</item>
		/// <item>Unspecified</item>
		/// </list>
		/// Weitere Einstellungen sind möglich.
		/// </remarks>
		public void BeginTransaction(OblezaDataSource dataSource, IsolationLevel iso) {
			var singleDataTx = transactionStore[dataSource];
            // Only the outermost call opens a real transaction; nested calls just raise the
            // counter.
            if (GetCurrentTransaction(singleDataTx) == null) {
                _logger.LogDebug("BeginTransaction: mit IsolationLevel " + iso.ToString());
                // The connection reference taken here is held until the outermost commit or
                // rollback.
                IDbConnection conn = _connManager.GetOrCreateConnection(dataSource);
                OleDbTransaction tx = conn.RawObject.BeginTransaction(iso);
                singleDataTx.Value = new TransactionLevel(tx, conn);
            }
            else {
				singleDataTx.Value.nestedTransactions++;
            }
		}

		/// <summary>Commits an open database-transaction.</summary>
		public void CommitTransaction(OblezaDataSource dataSource) {
            CommitTransaction(transactionStore[dataSource]);
        }

        private void CommitTransaction(ThreadLocal<TransactionLevel> singleDataTx) {
			// A slot with no transaction throws NullReferenceException here, so a commit without a
			// begin fails.
			if (singleDataTx.Value.nestedTransactions <= 0) {
				_logger.LogDebug("CommitTransaction: oberste Transaktion wird commited.");
				//Falls wir schon ein Rollback bekommen haben, machen wir auch eins. Das ist dann debugbar die Fehlerursache
				if (singleDataTx.Value.rolledBack) {
					_logger.LogWarning("CommitTransaction: Es wurde versucht eine Transaktion zu commiten die bereits gerollbacked wurde.");
					// An inner rollback poisons the whole transaction; the outer commit rolls back
					// instead.
					RollbackTransaction(singleDataTx);
				}
				else {
					try {
						singleDataTx.Value.tx.Commit();
					}
					finally {
						singleDataTx.Value.tx.Dispose();
						// Gives back the reference taken in BeginTransaction.
						singleDataTx.Value.connection.Dispose();
						singleDataTx.Value = null;
					}
					_logger.LogDebug("CommitTransaction: war erfolgreich.");
				}
			}
			else {
				// An inner commit only lowers the depth; nothing is written yet.
				singleDataTx.Value.nestedTransactions--;
			}
		}

		/// <summary>Rolles back an open database-transaction.</summary>
		public void RollbackTransaction(OblezaDataSource dataSource) {
			RollbackTransaction(transactionStore[dataSource]);
		}

		private void RollbackTransaction(ThreadLocal<TransactionLevel> singleDataTx) {
			if (singleDataTx.Value.nestedTransactions <= 0) {
				try {
					singleDataTx.Value.tx.Rollback();
				}
				finally {
					singleDataTx.Value.tx.Dispose();
					singleDataTx.Value.connection.Dispose();
					singleDataTx.Value = null;
				}
				_logger.LogDebug("RollbackTransaction");
			}
			else {
				singleDataTx.Value.nestedTransactions--;
				// Marks the transaction so the outermost commit does a rollback.
				singleDataTx.Value.rolledBack = true;
			}
		}

		private class TransactionLevel {
			public OleDbTransaction tx;
			public IDbConnection connection;
			/// <summary>
			/// Zero for the outermost level; each nested begin adds one.
			/// </summary>
			public int nestedTransactions;
			public bool rolledBack;

			public TransactionLevel(OleDbTransaction tx, IDbConnection conn) {
				this.tx = tx;
				connection = conn;
				nestedTransactions = 0;
				rolledBack = false;
			}
		}	
	}
}
