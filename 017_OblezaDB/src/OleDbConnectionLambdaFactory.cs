/*
 * Serves exactly one data source by calling a supplied function. Supports matches only that
 * source, and creation rejects any other source with NotSupportedException.
 */
using System;
using System.Data.OleDb;

namespace Obleza.DB {

	/// <summary>Erzeugt eine neue Datenbankverbindung durch externen Funktionsaufruf.</summary>
	public class OleDbConnectionLambdaFactory : IOleDbConnectionFactory {
		private readonly OblezaDataSource _dataSource;
		private readonly Func<OleDbConnection> _factoryFunc;

		public OleDbConnectionLambdaFactory(OblezaDataSource dataSource, Func<OleDbConnection> factoryFunc) {
			_dataSource = dataSource;
			_factoryFunc = factoryFunc ?? throw new ArgumentNullException(nameof(factoryFunc));
		}

		public bool Supports(OblezaDataSource dataSource) {
			return dataSource == _dataSource;
		}

		public OleDbConnection CreateAndOpenOleDbConnection(OblezaDataSource dataSource) {
			if (dataSource != _dataSource) throw new NotSupportedException($"Die Datenquelle {dataSource} wird nicht unterstützt. Es wird nur {_dataSource} unterstützt.");
			// The result is returned as is, with no Open call here, so the supplied function is
			// what opens the connection. A null result reaches OleDbConnectionFactoryProxy as
			// unsupported.
			return _factoryFunc();
		}
	}
}
