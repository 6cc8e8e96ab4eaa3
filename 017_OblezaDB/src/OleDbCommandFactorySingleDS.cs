/*
 * Puts one fixed data source in front of an IOleDbCommandFactory, so callers create commands from
 * text alone. Every call forwards the stored source, and GetDataSource reports which source that
 * is.
 */
using System.Data;   //IDbConnection

namespace Obleza.DB {
	public class OleDbCommandFactorySingleDS : IOleDbCommandFactorySingleDS {

		private readonly IOleDbCommandFactory _oleDbFactory;
		private readonly OblezaDataSource _dataSource;

		public OleDbCommandFactorySingleDS(IOleDbCommandFactory oleDbFactory, OblezaDataSource dataSource) {
			_oleDbFactory = oleDbFactory;
			_dataSource = dataSource;
		}

		public IDbCommand CreateOleDbCommand(string command) {
			// Defaults the logging flag to false, the same default as the wrapped factory's
			// two-argument overload.
			return CreateOleDbCommand(command, false);
		}

		public IDbCommand CreateOleDbCommand(string command, bool withoutDebugLogging) {
			return _oleDbFactory.CreateOleDbCommand(_dataSource, command, withoutDebugLogging);
		}

		public OblezaDataSource GetDataSource() {
			return _dataSource;
		}
	}
}
