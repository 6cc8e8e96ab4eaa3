using System;
using System.Collections.Generic;
using System.Data;   //IDbConnection
using System.Data.OleDb;
using System.Linq;
using System.Threading;  //ThreadLocal
using QUAVABEX.LoggingMS;   //für MSI Logging
using Microsoft.Extensions.Logging;


namespace Obleza.DB {
	/// <summary>Verwaltet die Datenbankverbindungen für Threads unter Berücksichtigung des Verwendungszählers</summary>
	/// <remarks>Schützt vor dem Schließen einer von anderer Stelle des gleichen Threads noch benutzten Verbindung.
	/// Jeder DataSource wird genau <em>eine interne</em> Datenbankverbindung <em>pro Thread</em> zugeordnet die von da aus wiederverwendet wird.</remarks>
	public class ConnectionManager : IConnectionManager {
		/// <summary>
		/// Debug tracing of every release; only read in Release, and when false none of those debug
		/// lines are written.
		/// </summary>
		bool logConnRelease = false;
		private readonly object _allIdleConnectionsLck = new object();
		private readonly ILogger _logger;
		private readonly IOleDbConnectionFactory _connectionFactory;
		/// <summary>Diese Hashtable hält die internen Verbindungen.</summary>
		readonly IDictionary<OblezaDataSource, ThreadLocal<OleDbConnection>> connections;
		/// <summary>Aktuell reference-counted verwendete Verbindungen</summary>
		/// <remarks>Enthält einen Eintrag pro Datenbank mit einem ThreadLocal für jeden Thread, falls jemals einer von diesem Thread verwendet wurde.</remarks>
		readonly IDictionary<OblezaDataSource, ThreadLocal<DbConnection>> refCountedConnections;

		/// <summary>Alle im Moment inaktiven Verbindungen</summary>
		/// <remarks>
		/// <para>Wenn ein Client eine Verbindung freigibt und noch keine verfügbar ist, wird sie einfach hier eingetragen.
		/// Entleert würde das von <see cref="CloseAllIdleConnections"/>, die auch dann ausgefürt wird wenn die <see cref="ConnectionManagement"/> auf <see cref="ConnectionManagementEnum.CloseImmediately">CloseImmediately</see> umgestellt wird.</para>
		/// Access über das Lock <see cref="_allIdleConnectionsLck" />
		/// </remarks>
		List<WeakReference<OleDbConnection>> allIdleConnections;
		/// <summary>
		/// Stored as int so the setter can swap it atomically with Interlocked.Exchange; volatile
		/// makes the getter see the latest value from any thread.
		/// </summary>
		volatile int _policy;

		/// <summary>Legt fest, wie Verbindungen zur Datenbank wieder aufgeräumt werden.</summary>
		/// <remarks><para>Stellt sicher das nach Änderung der Einstellung alle nicht mehr reference-counted verwendeten Verbindungen geschlossen werden.</para>
		/// </remarks>
		public ConnectionManagementEnum ConnectionManagement { get => (ConnectionManagementEnum)_policy;
			set {
				// The exchange returns the previous policy, so only a real switch to
				// CloseImmediately triggers the cleanup below, even when two threads set it at
				// once.
				var old = (ConnectionManagementEnum)Interlocked.Exchange(ref _policy, (int)value);
				if (old != value && value == ConnectionManagementEnum.CloseImmediately) {
					//closing wurde aktiviert -> schließe nicht mehr verwendete Verbindungen
					CloseAllIdleConnections();
				}
			}
		}

		/// <summary>Konstruktor</summary>
		public ConnectionManager(ILogger logger, IOleDbConnectionFactory connectionFactory) {
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
			connections = new Dictionary<OblezaDataSource, ThreadLocal<OleDbConnection>>();
			// The list is swapped out in RemoveIdleConnection, so even construction touches it
			// under the same lock.
			lock (_allIdleConnectionsLck) { allIdleConnections = new List<WeakReference<OleDbConnection>>(); }
			refCountedConnections = new Dictionary<OblezaDataSource, ThreadLocal<DbConnection>>();

			// One ThreadLocal per enum value up front means the dictionaries are never written
			// after construction, so lookups from many threads need no lock.
			foreach (OblezaDataSource ds in Enum.GetValues(typeof(OblezaDataSource))) {
				// trackAllValues is false, so Dispose below cannot reach other threads'
				// connections; only idle ones listed in allIdleConnections get closed.
				connections.Add(ds, new ThreadLocal<OleDbConnection>(() => null, false));
				refCountedConnections.Add(ds, new ThreadLocal<DbConnection>(() => null, false));
			}
			// Runs the setter; since the start value is 0 the idle cleanup only happens if
			// KeepOpened is not 0.
			ConnectionManagement = ConnectionManagementEnum.KeepOpened;
		}

		/// <summary>Closes all idle connections and disposes the thread-local stores.</summary>
		public void Dispose() {
			CloseAllIdleConnections();
			foreach (KeyValuePair<OblezaDataSource, ThreadLocal<OleDbConnection>> pair in connections) {
				pair.Value.Dispose();
			}
			connections.Clear();
			foreach (KeyValuePair<OblezaDataSource, ThreadLocal<DbConnection>> pair in refCountedConnections) {
				pair.Value.Dispose();
			}
			refCountedConnections.Clear();
		}

		/// <summary>Every Connection, which is not reference-counted in use, is closed</summary>
		public void CloseAllIdleConnections() {
			// Closing a connection can raise events; a handler that calls back into this class on
			// another thread would block on this lock.
			lock (_allIdleConnectionsLck) { //Warning: Not reentrant! incl. Close()-Event!
				foreach (WeakReference<OleDbConnection> wr in allIdleConnections) {
					// Entries whose connection was already collected are skipped; clearing
					// afterwards drops them too.
					if (wr.TryGetTarget(out OleDbConnection conn)) {
						conn.Close();
					}
				}
				allIdleConnections.Clear();
			}
		}

		/// <summary>Entfernt eine Verbindung aus der Liste der Leerlaufverbindungen</summary>
		/// <param name="connToRemove">Die gesuchte Verbindung. Muss das gleiche Objekt sein um entfernt zu werden - keine semantische Suche.</param>
		/// <returns>Wahr falls eine Verbindung entfernt wurde.</returns>
		private bool RemoveIdleConnection(OleDbConnection connToRemove) {
			lock (_allIdleConnectionsLck) {
				bool found = false;
				// Builds a new list instead of removing in place, which also drops dead weak
				// references on each call.
				List<WeakReference<OleDbConnection>> newList = new List<WeakReference<OleDbConnection>>(allIdleConnections.Count);
				foreach (WeakReference<OleDbConnection> wr in allIdleConnections) {
					if (wr.TryGetTarget(out OleDbConnection conn)) {
						// Reference comparison, so only the very same object is removed.
						if (conn == connToRemove) {
							found = true;
						}
						else {
							newList.Add(wr);
						}
					} //else wr ist schon weg -> auch keine IdleConnection
				}
				allIdleConnections = newList;   //return list with removed entry
				return found;
			}
		}
		private void AddIdleConnection(OleDbConnection connection) {
			lock (_allIdleConnectionsLck) {
				allIdleConnections.Add(new WeakReference<OleDbConnection>(connection));
			}
		}

		/// <summary>Gibt die für den aktiven Thread zuerst angelegte Datenbankverbindung zurück.</summary>
		/// <returns>Die aktuelle Verbindung oder null falls bislang nicht benutzt.</returns>
		public IDbConnection GetCurrentConnection(OblezaDataSource dataSource, bool reopen) {
			// Only looks at the current thread's slot; another thread's connection is never
			// returned.
			DbConnection conn = GetCurrentConnection(refCountedConnections[dataSource]);
			if (conn != null) {
				// Every hit raises the reference count, so each caller must dispose the returned
				// object once; a count that is not balanced never reaches Release.
				conn.Duplicate();
				if (reopen) {
					// Reopens a raw connection that was closed while shared, e.g. by
					// CloseAllIdleConnections.
					if (conn.RawObject.State != ConnectionState.Open) conn.RawObject.Open();
				}
			}
			return conn;
		}

		private DbConnection GetCurrentConnection(ThreadLocal<DbConnection> threadConnections) {
			if (threadConnections.IsValueCreated) {
				return threadConnections.Value;
			}
			return null;
		}

		/// <summary>Erstellt eine neue, geöffnete Datenbankverbindung, die nicht vom ConnectionManager verwaltet wird.</summary>
		public IDbConnection GetUnmanagedConnection(OblezaDataSource dataSource) {
			var unmanagedConn = CreateAndOpenOleDbConnection(dataSource);
			return new UnmanagedDbConnection(unmanagedConn, _logger);
		}

		/// <summary>Gibt die Connection für aktuellem Thread. Verwalten die den aktiven Thread slokalen (erste) Datenbankverbindung (und somit auch die Commands) entspechend des '*ConnectionManagement*' Eigenschaftswert.</summary>
		/// <remarks>Der Rückgabewert unterliegt der Reference-Countung. Wird die Methode danach erneut ausgeführt, wird die selbe Connection wieder zurückgegeben.
		/// Auch darf man aktuell geöffnete DataReader nicht einfach durch Reference-Counted Objekte wie Connection, Transaction oder auch Commands schließen.
		/// Dafür: im <b>try</b>-Statement und im <b>finally</b> im entsprechenden using-Block schließen.</remarks>
		/// <returns>Einen Wert der Klasse DbConnection der das IDbConnection-Interface implementiert. Bei Verwendung von "Dispose" sollte auch der IDataReader mittels "using" vorher gesichert werden.</returns>
		public IDbConnection GetOrCreateConnection(OblezaDataSource dataSource) {
			// Reuses the thread's live wrapper if present, which already counted this use.
			IDbConnection conn = GetCurrentConnection(dataSource, true);
			if (conn == null) {
				//Thread-lokale Verbindung nur erstellen falls noch wirklich ungenutzt.
				OleDbConnection rawOleDbConn = GetOrCreateRawConnection(dataSource);
				var dbConn = new DbConnection(this, dataSource, rawOleDbConn, _logger);
				conn = dbConn;  //and return
				// The new wrapper starts with its own count, so no Duplicate is needed on the
				// first use.
				refCountedConnections[dataSource].Value = dbConn;
			}
			return conn;
		}

		private OleDbConnection GetOrCreateRawConnection(OblezaDataSource dataSource) {
			{
				// The raw connection outlives the wrapper: with KeepOpened it stays in this slot
				// after Release and is reused here.
				OleDbConnection conn = connections[dataSource].Value;
				if (conn == null) {
					conn = CreateAndOpenOleDbConnection(dataSource);
					connections[dataSource].Value = conn;
				}
				//sicherstellen das die aktuelle Verbindung benutzbar ist
				else {
					// The connection is removed from the idle list first, so CloseAllIdleConnections
					// cannot close it after the state check or the open below.
					bool wasIdle = RemoveIdleConnection(conn);
					if (conn.State == ConnectionState.Closed) {
						_logger.LogInformationWC("Datenbankverbindung wird erneut geöffnet...", nameof(GetOrCreateRawConnection));
						conn.Open();
						if (wasIdle) { _logger.LogWarningWC("Datenbankverbindung wurde in den inaktiven Verbindungen gefunden. Dies kann passieren wenn die Verbindung manuell geschlossen wurde.", nameof(GetOrCreateRawConnection)); }
					}
					else if (wasIdle == false) {
						_logger.LogWarningWC("Datenbankverbindung wurde nicht in den inaktiven Verbindungen gefunden.", nameof(GetOrCreateRawConnection));
					}
				}
				return conn;
			}
		}

		public void Release(OblezaDataSource dataSource, IDbConnection conn) {
			// Only the own wrapper type carries the thread-local bookkeeping; any other
			// implementation is rejected.
			if (conn is DbConnection == false) { throw new Exception("Der IDbConnection Typ $" + conn.GetType().Name + " wird vom ConnectionManager nicht unterstützt"); }
			// Only logs; the slot is still cleared below even if conn belongs to another thread.
			if (refCountedConnections[dataSource].Value != (DbConnection)conn) { _logger.LogWarningWC("Die Connection ist unbekannt und konnte nicht freigegeben werden (falscher Thread?).", nameof(Release)); }
			if (logConnRelease) _logger.LogDebug("Nicht mehr benötigte thread-lokale Verbindung zur Datenbank {dataSource} für Thread {ManagedThreadId} wird freigegeben.", dataSource, Thread.CurrentThread.ManagedThreadId);
			//remove the reference-counted connection
			refCountedConnections[dataSource].Value = null;
			//if needed release the thread-local internal connection
			switch (ConnectionManagement) {
				case ConnectionManagementEnum.KeepOpened:
					// The raw connection stays in its thread slot and stays open; the idle list
					// only lets another thread close it later.
					AddIdleConnection(connections[dataSource].Value);
					if (logConnRelease) _logger.LogDebug("Freigegebene thread-lokale Verbindung zur Datenbank {dataSource} für Thread {ManagedThreadId} wurde in die inaktiv Liste verschoben.", dataSource, Thread.CurrentThread.ManagedThreadId);
					break;

				case ConnectionManagementEnum.CloseImmediately:
					// Clearing the slot forces GetOrCreateRawConnection to build a fresh
					// connection on the next use.
					connections[dataSource].Value.Close();
					connections[dataSource].Value.Dispose();
					connections[dataSource].Value = null;
					if (logConnRelease) _logger.LogDebug("Freigegebene thread-lokale Verbindung zur Datenbank {dataSource} für Thread {ManagedThreadId} wurde geschlossen.", dataSource, Thread.CurrentThread.ManagedThreadId);
					break;

				// Reached only for enum values without a case here; the connection then stays as
				// it is.
				default:
					_logger.LogErrorWC("Hier fehlt eine Fallbehandlung für einen Enum-Wert.", nameof(Release));
					break;
			}
		}

		private OleDbConnection CreateAndOpenOleDbConnection(OblezaDataSource dataSource) {
			_logger.LogDebug("Erstelle eine neue thread-lokale Verbindung zur Datenbank {dataSource} für Thread {ManagedThreadId}", dataSource, Thread.CurrentThread.ManagedThreadId);
			try {
				// The proxy factory signals an unknown data source with NotSupportedException;
				// that is rewrapped here with the source named.
				return _connectionFactory.CreateAndOpenOleDbConnection(dataSource);
			} catch (NotSupportedException e) {
				throw new Exception($"Es wurde versucht sich zur unbekannten Datenbank {dataSource} zu verbinden.", e);
			}
		}
	}
}
