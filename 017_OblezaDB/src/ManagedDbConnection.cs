/*
 * The inner object of a DbConnection's reference count. It keeps the data source, the raw
 * connection and the outer DbConnection. Disposing it hands the manager exactly the object the
 * manager stored for this thread.
 */
using System;
using System.Data.OleDb;
using System.Threading;  //ThreadLocal
using QUAVABEX.Disposable;
using QUAVABEX.LoggingMS;   //für MSI Logging
using Microsoft.Extensions.Logging;


namespace Obleza.DB {
	/// <summary>Repräsentiert eine OleDb-Datenbankverbindung. <note>Beim Dispose wird sie an den ConnectionManager zurückgegeben</note>.</summary>
	internal class ManagedDbConnection : IDisposable {
		private readonly IConnectionManager _manager;
		private readonly OblezaDataSource _dataSource;
		public readonly OleDbConnection Connection;
		private readonly DbConnection _outerConnection;

		public ManagedDbConnection(IConnectionManager connManager, OblezaDataSource dataSource, OleDbConnection connection, DbConnection outerConnection) {
			_manager = connManager;
			_dataSource = dataSource;
			Connection = connection;
			_outerConnection = outerConnection;
		}

		/// <summary>
		/// ConnectionManager.Release checks this outer object against the thread's stored one.
		/// Depending on ConnectionManagement, it then parks the raw connection as idle or closes
		/// it.
		/// </summary>
		public void Dispose() {
			_manager.Release(_dataSource, _outerConnection);
		}
	}
}
