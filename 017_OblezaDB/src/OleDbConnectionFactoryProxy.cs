/*
 * Combines several connection factories into one. Supports asks whether any of them accepts a data
 * source. Creation goes to the first factory, in array order, that supports it.
 */
using System;
using System.Data.OleDb;
using System.Linq;

namespace Obleza.DB {

	/// <summary>Vereinigt verschiedene <see cref="IOleDbConnectionFactory"/>-Implementierungen</summary>
	public class OleDbConnectionFactoryProxy : IOleDbConnectionFactory {
		private readonly IOleDbConnectionFactory[] _factories;

		public OleDbConnectionFactoryProxy(params IOleDbConnectionFactory[] factories) {
			_factories = factories ?? throw new ArgumentNullException(nameof(factories));
		}

		public bool Supports(OblezaDataSource dataSource) {
			return _factories.Any(f => f.Supports(dataSource));
		}

		public OleDbConnection CreateAndOpenOleDbConnection(OblezaDataSource dataSource) {
			// A null result, whether no factory supports the source or the chosen one returns
			// null, becomes NotSupportedException. ConnectionManager wraps that exception in its
			// unknown-database error.
			var conn = _factories.FirstOrDefault(f => f.Supports(dataSource))?.CreateAndOpenOleDbConnection(dataSource);
			if (conn == null) throw new NotSupportedException($"Die Datenquelle {dataSource} wird nicht unterstützt.");
			return conn;
		}
	}
}
