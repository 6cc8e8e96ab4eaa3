/*
 * Binds one data source to a connection manager, so callers can get the current thread's
 * connection without passing the source each time. Every call forwards it unchanged.
 */
using System.Data.OleDb;

namespace Obleza.DB {
	public class ConnectionManagerSingleDS : IConnectionManagerSingleDS {

		private readonly IConnectionManager _connManager;
		private readonly OblezaDataSource _dataSource;

		public ConnectionManagerSingleDS(IConnectionManager connManager, OblezaDataSource dataSource) {
			_connManager = connManager;
			_dataSource = dataSource;
		}

		/// <summary>
		/// With ConnectionManager, this returns null until the thread holds a counted connection. A
		/// non-null result carries an extra reference, which the caller must dispose.
		/// </summary>
		public IDbConnection GetCurrentConnection(bool reopen) {
			return _connManager.GetCurrentConnection(_dataSource, reopen);
		}

		public IDbConnection GetOrCreateConnection() {
			return _connManager.GetOrCreateConnection(_dataSource);
		}
	}
}
