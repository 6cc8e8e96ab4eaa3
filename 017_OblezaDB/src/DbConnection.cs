/*
 * Gives callers a counted handle to one thread's OleDbConnection. The handle and its inner
 * ManagedDbConnection reference each other. Dispose passes to the counted inner object, whose own
 * Dispose hands this handle back to the connection manager.
 */
using QUAVABEX.Disposable;
using QUAVABEX.LoggingMS;   //für MSI Logging
using Microsoft.Extensions.Logging;

namespace Obleza.DB {

	/// <summary>Enthält ein Reference-Counted-Wrapper für die ManagedDbConnection </summary>
	public class DbConnection : IDbConnection {
		private readonly RefCountedIDisposable<ManagedDbConnection> _innerConnection;

		public DbConnection(IConnectionManager connManager, OblezaDataSource dataSource,
			System.Data.OleDb.OleDbConnection connection, ILogger logger) {
			_innerConnection = new RefCountedIDisposable<ManagedDbConnection>(
				new ManagedDbConnection(connManager, dataSource, connection, this), logger);
		}

		public System.Data.OleDb.OleDbConnection RawObject => _innerConnection.RawObject.Connection;

		public void Dispose() {
			_innerConnection.Dispose();
		}

		/// <summary>
		/// Adds a reference and returns this same object. Each Duplicate, including the one inside
		/// ConnectionManager.GetCurrentConnection, therefore needs its own Dispose.
		/// </summary>
		public ISharedIDisposable<System.Data.OleDb.OleDbConnection> Duplicate() {
			_innerConnection.Duplicate();
			return this;
		}

		public bool IsStillValid() {
			return _innerConnection.IsStillValid();
		}
	}
}
