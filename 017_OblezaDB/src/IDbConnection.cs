using System.Data.OleDb;
using QUAVABEX.Disposable;

namespace Obleza.DB {
	/// <summary>Reference-counted Datenbankverbindung; <see cref="RawObject"/> ist die darunterliegende OleDb-Verbindung.</summary>
	public interface IDbConnection : ISharedIDisposable<OleDbConnection> {
	}
}
