/*
 * Maps rows of the [User] table to UserPoco objects and back over OLE DB, using positional "?"
 * parameters. The constructor fixes the table alias "u" and builds the aliased table and column
 * strings before anything else runs. Every read goes through ReadAllFromCmd, which turns each row
 * into a poco with ReaderToPoco according to a ColumnOrdinals map of column positions. The insert,
 * update and delete methods each build one command; the batch overloads prepare it once and only
 * swap parameter values for each poco. Insert writes the database-generated Id back into the poco
 * it was given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;
using QUAVABEX.Collections;

using JALRINIX.Common.Model.Poco;


namespace JALRINIX.Common.Model.DAO.MsSQL
{
	/// <summary>
	/// Data access object for the [User] table; the generic base receives the poco type and the
	/// ordinal map type that the read methods share.
	/// </summary>
	public sealed class UserDao : DaoBaseRange<UserPoco, UserDao.ColumnOrdinals>,
		IUserDao
	{
		// Wichtig: Felder vor Properties.
		// Wertinitialisierungen direkt (also im Konstruktor) anhängen!
		#region Standard-Schnittstelle (automatisch generiert)

		private const string _table = "[User]";
		/// <summary>
		/// Alias "u" that prefixes the columns in joined selects; it is assigned in the constructor
		/// before the strings built from it.
		/// </summary>
		private readonly string _tableQualifier;
		/// <summary>
		/// Table part of a joined select, "[User] u", built in the constructor from Table and
		/// TableQualifier.
		/// </summary>
		private readonly string _joinedSelectTables;
		/// <summary>
		/// Column list in the exact order of _defaultSelectColumnsOrdinals, so position 0 is [Id]
		/// and position 14 is [LastLoginTimestamp]; changing one means changing the other.
		/// </summary>
		private const string _defaultSelectColumns = "[Id], [LoginName], [PasswordHashed], [Vorname], [Nachname], [Titel], [Aktiv], [Salt], [IstSuperuser], [Rechnungskontrolle], [Rueckstaende], [Rueckrufe], [Aktionen], [LastLoginHDVersion], [LastLoginTimestamp]";
		/// <summary>
		/// The default column list with every "[" replaced by "u.[", e.g. "[Id], [LoginName]"
		/// becomes "u.[Id], u.[LoginName]".
		/// </summary>
		private readonly string _joinedSelectColumns;
		/// <summary>
		/// Highest column position used by a joined select, written once through the out parameter
		/// of GetJoinedOrdinals in the constructor; with the default map it is 14.
		/// </summary>
		private readonly int _defaultJoinedSelectMaxOrdinal;
		/// <summary>
		/// Group size handed to Batch in DoFindByKey.
		/// </summary>
		private const int _findByKeyBatchSize = 500;

		public override string Table { get { return _table; } }
		public override string TableQualifier { get { return _tableQualifier; } }
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

		/// <summary>
		/// Adds an integer parameter for [Id]; paramName replaces the default name, which is the
		/// bracketed column name.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}

		/// <summary>
		/// The length 50 matches the size used for [LoginName] in Insert and Update.
		/// </summary>
		internal static OleDbParameter AddLoginName(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[LoginName]", OleDbType.VarWChar, 50);
		}

		/// <summary>
		/// The length 128 matches the size used for [PasswordHashed] in Insert and Update.
		/// </summary>
		internal static OleDbParameter AddPasswordHashed(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[PasswordHashed]", OleDbType.VarWChar, 128);
		}

		internal static OleDbParameter AddVorname(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Vorname]", OleDbType.VarWChar, 50);
		}

		internal static OleDbParameter AddNachname(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Nachname]", OleDbType.VarWChar, 50);
		}

		internal static OleDbParameter AddTitel(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Titel]", OleDbType.VarWChar, 20);
		}

		/// <summary>
		/// Boolean parameter; Insert and Update assign the poco's value to it directly, with no
		/// DBNull mapping.
		/// </summary>
		internal static OleDbParameter AddAktiv(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Aktiv]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddSalt(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Salt]", OleDbType.VarWChar, 128);
		}

		internal static OleDbParameter AddIstSuperuser(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[IstSuperuser]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddRechnungskontrolle(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Rechnungskontrolle]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddRueckstaende(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Rueckstaende]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddRueckrufe(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Rueckrufe]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddAktionen(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Aktionen]", OleDbType.Boolean);
		}

		internal static OleDbParameter AddLastLoginHDVersion(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[LastLoginHDVersion]", OleDbType.VarWChar, 50);
		}

		/// <summary>
		/// Date parameter; in Insert and Update a null LastLoginTimestamp is sent as DBNull.Value.
		/// </summary>
		internal static OleDbParameter AddLastLoginTimestamp(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[LastLoginTimestamp]", OleDbType.Date);
		}

		public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
		/// <summary>
		/// Computed from the default map, so it is 14 while the map holds positions 0 to 14.
		/// </summary>
		public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
		public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
		/// <summary>
		/// Row callback for joined columns; ReadAllFromCmd calls it only when GetJoinedOrdinals
		/// returns a value, and the constructor sets it to null.
		/// </summary>
		public Action<OleDbDataReader, UserPoco, IntPtr> JoinedSelectReading { get; }

		// Wichtig: Feld soll nach den externen Schnittstellenmethoden kommen.
		// Wertinitialisierung direkt (also im Konstruktor) anhängen.
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{
			Id = 0,
			LoginName = 1,
			PasswordHashed = 2,
			Vorname = 3,
			Nachname = 4,
			Titel = 5,
			Aktiv = 6,
			Salt = 7,
			IstSuperuser = 8,
			Rechnungskontrolle = 9,
			Rueckstaende = 10,
			Rueckrufe = 11,
			Aktionen = 12,
			LastLoginHDVersion = 13,
			LastLoginTimestamp = 14
		};
		#endregion

		/// <summary>
		/// Creates every command this class runs; the constructor rejects null, so it is never null
		/// afterwards.
		/// </summary>
		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		#region Konstruktoren und statische Tabelleneigenschaften

		/// <summary>
		/// Order matters here: _tableQualifier has to be set before the two joined strings read it
		/// through TableQualifier, and GetJoinedOrdinals may only run after both exist. The ordinal
		/// map is a field initializer, so it is ready before this body starts.
		/// </summary>
		public UserDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			if (oleDbCmdFactory == null)
				throw new ArgumentNullException(nameof(oleDbCmdFactory));
			_cmdFactory = oleDbCmdFactory;

			_tableQualifier = String.Intern("u");
			_joinedSelectTables = String.Intern(Table + " " + TableQualifier);
			_joinedSelectColumns = String.Intern(_defaultSelectColumns
				.Replace("[", TableQualifier + ".["));

			// Vor dem Aufruf der Methode müssen die Eigenschaftswerte
			// von 'JoinedSelectTables' und 'JoinedSelectColumns' ermittelt worden sein!
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

			/* Dieses Feature steht hier nur falls benötigt zur Verfügung.
			 * Die entsprechende Anzeige in den Codegenerator-Settings muss zu
			 * 'DAO' geändert oder diese Intiialisierung muss auskommentiert werden! */
			JoinedSelectReading = null;
		}
		#endregion

		#region Private Hilfsmethoden zur Laufzeit für die Anbindung von (n:m-)Zuordnungstabellen außerhalb der Entität
		/// <summary>
		/// Reports the highest position in ordinals through maxOrdinal and returns null, so there
		/// are no joined ordinals and callers skip the JoinedSelectReading branch.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}
		#endregion

		#region Select, Count

		/// <summary>
		/// Selects all rows with the column and table strings chosen by includeRelations, then
		/// hands the command to the base-class ReadAllFromCmd overload.
		/// </summary>
		protected override ICollection<UserPoco> DoReadAll(bool includeRelations)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
				return ReadAllFromCmd(cmd, includeRelations);
		}

		#endregion

		/// <summary>
		/// Looks up one user by poco.Id, binding the single "?" to that Id. SingleOrDefault gives
		/// null when no row matches and throws if more than one row comes back.
		/// </summary>
		public override UserPoco FindOneByKey(UserPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary>
		/// Walks the keys group by group as Batch yields them, but each poco still runs its own
		/// FindOneByKey query. So the result has one entry per key in input order, and a key
		/// without a row adds a null entry.
		/// </summary>
		protected override ICollection<UserPoco> DoFindByKey(IEnumerable<UserPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<UserPoco>();
			foreach (var pKey in primaryKeys.Batch(_findByKeyBatchSize))
				foreach (var poco in pKey)
					result.Add(FindOneByKey(poco, includeRelations));
			return result;
		}

		/// <summary>
		/// Reads every row of cmd into pocos and closes the reader before post-processing. Rows for
		/// which ReaderToPoco returns null are skipped. readCustomColumns gets the highest mapped
		/// position, so extra selected columns start right after it; with the default map it gets
		/// 14, so the first extra column is at 15.
		/// </summary>
		protected override List<UserPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, UserPoco, int> readCustomColumns = null)
		{
			var result = new List<UserPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				// Called once per command rather than once per row, since the map is the same for
				// every row.
				var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int otherOrdinal);
				while (reader.Read())
				{
					UserPoco entry = ReaderToPoco(reader, includeRelations, ordinals);
					if (entry != null)
					{
						// Both conditions are checked so the callback runs only when relations are
						// wanted and joined positions exist.
						if (includeRelations && joinedOrdinals.HasValue)
							JoinedSelectReading(reader, entry, joinedOrdinals.Value);
						readCustomColumns?.Invoke(reader, entry, otherOrdinal);
						result.Add(entry);
					}
				}
			}
			// The list goes through the relation post-processing step before it is returned.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		/// <summary>
		/// Builds a poco from the current row, reading only the columns whose position is set in
		/// ordinals and leaving the rest at their default values. Strings and the timestamp go
		/// through CheckForDBNull; Id and the flags go through GetFieldValue, which throws on a DB
		/// NULL for these value types.
		/// </summary>
		protected override UserPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var entry = new UserPoco();
			if (ordinals.Id.HasValue) entry.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
			if (ordinals.LoginName.HasValue) entry.LoginName = reader.CheckForDBNull<String>(ordinals.LoginName.Value);
			if (ordinals.PasswordHashed.HasValue) entry.PasswordHashed = reader.CheckForDBNull<String>(ordinals.PasswordHashed.Value);
			if (ordinals.Vorname.HasValue) entry.Vorname = reader.CheckForDBNull<String>(ordinals.Vorname.Value);
			if (ordinals.Nachname.HasValue) entry.Nachname = reader.CheckForDBNull<String>(ordinals.Nachname.Value);
			if (ordinals.Titel.HasValue) entry.Titel = reader.CheckForDBNull<String>(ordinals.Titel.Value);
			if (ordinals.Aktiv.HasValue) entry.Aktiv = reader.GetFieldValue<Boolean>(ordinals.Aktiv.Value);
			if (ordinals.Salt.HasValue) entry.Salt = reader.CheckForDBNull<String>(ordinals.Salt.Value);
			if (ordinals.IstSuperuser.HasValue) entry.IstSuperuser = reader.GetFieldValue<Boolean>(ordinals.IstSuperuser.Value);
			if (ordinals.Rechnungskontrolle.HasValue) entry.Rechnungskontrolle = reader.GetFieldValue<Boolean>(ordinals.Rechnungskontrolle.Value);
			if (ordinals.Rueckstaende.HasValue) entry.Rueckstaende = reader.GetFieldValue<Boolean>(ordinals.Rueckstaende.Value);
			if (ordinals.Rueckrufe.HasValue) entry.Rueckrufe = reader.GetFieldValue<Boolean>(ordinals.Rueckrufe.Value);
			if (ordinals.Aktionen.HasValue) entry.Aktionen = reader.GetFieldValue<Boolean>(ordinals.Aktionen.Value);
			if (ordinals.LastLoginHDVersion.HasValue) entry.LastLoginHDVersion = reader.CheckForDBNull<String>(ordinals.LastLoginHDVersion.Value);
			if (ordinals.LastLoginTimestamp.HasValue) entry.LastLoginTimestamp = reader.CheckForDBNull<DateTime?>(ordinals.LastLoginTimestamp.Value);
			return entry;
		}

		#region Einfügen, ändern, löschen

		/// <summary>
		/// Inserts one user and puts the generated key into poco.Id. The parameters must be added
		/// in the order of the column list, because OLE DB binds the "?" markers by position, not
		/// by name.
		/// </summary>
		public void Insert(UserPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [User]" +
					"([LoginName], [PasswordHashed], [Vorname], [Nachname], [Titel], [Aktiv], [Salt], [IstSuperuser], [Rechnungskontrolle], [Rueckstaende], [Rueckrufe], [Aktionen], [LastLoginHDVersion], [LastLoginTimestamp]) " +
					"OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				// The cast to object lets ?? turn a null string into DBNull.Value, so the column
				// receives SQL NULL.
				cmd.Parameters.Add("[LoginName]", OleDbType.VarWChar, 50).Value = (object)poco.LoginName ?? DBNull.Value;
				cmd.Parameters.Add("[PasswordHashed]", OleDbType.VarWChar, 128).Value = (object)poco.PasswordHashed ?? DBNull.Value;
				cmd.Parameters.Add("[Vorname]", OleDbType.VarWChar, 50).Value = (object)poco.Vorname ?? DBNull.Value;
				cmd.Parameters.Add("[Nachname]", OleDbType.VarWChar, 50).Value = (object)poco.Nachname ?? DBNull.Value;
				cmd.Parameters.Add("[Titel]", OleDbType.VarWChar, 20).Value = (object)poco.Titel ?? DBNull.Value;
				cmd.Parameters.Add("[Aktiv]", OleDbType.Boolean).Value = poco.Aktiv;
				cmd.Parameters.Add("[Salt]", OleDbType.VarWChar, 128).Value = (object)poco.Salt ?? DBNull.Value;
				cmd.Parameters.Add("[IstSuperuser]", OleDbType.Boolean).Value = poco.IstSuperuser;
				cmd.Parameters.Add("[Rechnungskontrolle]", OleDbType.Boolean).Value = poco.Rechnungskontrolle;
				cmd.Parameters.Add("[Rueckstaende]", OleDbType.Boolean).Value = poco.Rueckstaende;
				cmd.Parameters.Add("[Rueckrufe]", OleDbType.Boolean).Value = poco.Rueckrufe;
				cmd.Parameters.Add("[Aktionen]", OleDbType.Boolean).Value = poco.Aktionen;
				cmd.Parameters.Add("[LastLoginHDVersion]", OleDbType.VarWChar, 50).Value = (object)poco.LastLoginHDVersion ?? DBNull.Value;
				cmd.Parameters.Add("[LastLoginTimestamp]", OleDbType.Date).Value = (object)poco.LastLoginTimestamp ?? DBNull.Value;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// OUTPUT INSERTED.[Id] returns the new key as a one-column result, so the insert
				// runs through a reader instead of ExecuteNonQuery.
				using (var reader = cmd.ExecuteReader())
				{
					reader.Read();
					poco.Id = reader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Inserts every poco with one prepared command and returns how many were inserted, setting
		/// each poco's Id along the way. An empty sequence returns 0. Parameters are declared once
		/// here and then only their values change.
		/// </summary>
		public int Insert(IEnumerable<UserPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [User]" +
					"([LoginName], [PasswordHashed], [Vorname], [Nachname], [Titel], [Aktiv], [Salt], [IstSuperuser], [Rechnungskontrolle], [Rueckstaende], [Rueckrufe], [Aktionen], [LastLoginHDVersion], [LastLoginTimestamp]) " +
					"OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				cmd.Parameters.Add("[LoginName]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[PasswordHashed]", OleDbType.VarWChar, 128);
				cmd.Parameters.Add("[Vorname]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[Nachname]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[Titel]", OleDbType.VarWChar, 20);
				cmd.Parameters.Add("[Aktiv]", OleDbType.Boolean);
				cmd.Parameters.Add("[Salt]", OleDbType.VarWChar, 128);
				cmd.Parameters.Add("[IstSuperuser]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rechnungskontrolle]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rueckstaende]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rueckrufe]", OleDbType.Boolean);
				cmd.Parameters.Add("[Aktionen]", OleDbType.Boolean);
				cmd.Parameters.Add("[LastLoginHDVersion]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[LastLoginTimestamp]", OleDbType.Date);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (UserPoco poco in pocos)
				{
					// The parameters are looked up by the names given when they were added; their
					// positions still follow the column order of the command text.
					cmd.Parameters["[LoginName]"].Value = (object)poco.LoginName ?? DBNull.Value;
					cmd.Parameters["[PasswordHashed]"].Value = (object)poco.PasswordHashed ?? DBNull.Value;
					cmd.Parameters["[Vorname]"].Value = (object)poco.Vorname ?? DBNull.Value;
					cmd.Parameters["[Nachname]"].Value = (object)poco.Nachname ?? DBNull.Value;
					cmd.Parameters["[Titel]"].Value = (object)poco.Titel ?? DBNull.Value;
					cmd.Parameters["[Aktiv]"].Value = poco.Aktiv;
					cmd.Parameters["[Salt]"].Value = (object)poco.Salt ?? DBNull.Value;
					cmd.Parameters["[IstSuperuser]"].Value = poco.IstSuperuser;
					cmd.Parameters["[Rechnungskontrolle]"].Value = poco.Rechnungskontrolle;
					cmd.Parameters["[Rueckstaende]"].Value = poco.Rueckstaende;
					cmd.Parameters["[Rueckrufe]"].Value = poco.Rueckrufe;
					cmd.Parameters["[Aktionen]"].Value = poco.Aktionen;
					cmd.Parameters["[LastLoginHDVersion]"].Value = (object)poco.LastLoginHDVersion ?? DBNull.Value;
					cmd.Parameters["[LastLoginTimestamp]"].Value = (object)poco.LastLoginTimestamp ?? DBNull.Value;
					// Each execution returns that row's new Id as a one-row result.
					using (var reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0);
					}
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Overwrites every column except Id for the row with poco.Id. Returns false when no row
		/// has that Id.
		/// </summary>
		public bool Update(UserPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Update [User]" +
					" Set [LoginName]=?, [PasswordHashed]=?, [Vorname]=?, [Nachname]=?, [Titel]=?, [Aktiv]=?, [Salt]=?, [IstSuperuser]=?, [Rechnungskontrolle]=?, [Rueckstaende]=?, [Rueckrufe]=?, [Aktionen]=?, [LastLoginHDVersion]=?, [LastLoginTimestamp]=?" +
					"\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[LoginName]", OleDbType.VarWChar, 50).Value = (object)poco.LoginName ?? DBNull.Value;
				cmd.Parameters.Add("[PasswordHashed]", OleDbType.VarWChar, 128).Value = (object)poco.PasswordHashed ?? DBNull.Value;
				cmd.Parameters.Add("[Vorname]", OleDbType.VarWChar, 50).Value = (object)poco.Vorname ?? DBNull.Value;
				cmd.Parameters.Add("[Nachname]", OleDbType.VarWChar, 50).Value = (object)poco.Nachname ?? DBNull.Value;
				cmd.Parameters.Add("[Titel]", OleDbType.VarWChar, 20).Value = (object)poco.Titel ?? DBNull.Value;
				cmd.Parameters.Add("[Aktiv]", OleDbType.Boolean).Value = poco.Aktiv;
				cmd.Parameters.Add("[Salt]", OleDbType.VarWChar, 128).Value = (object)poco.Salt ?? DBNull.Value;
				cmd.Parameters.Add("[IstSuperuser]", OleDbType.Boolean).Value = poco.IstSuperuser;
				cmd.Parameters.Add("[Rechnungskontrolle]", OleDbType.Boolean).Value = poco.Rechnungskontrolle;
				cmd.Parameters.Add("[Rueckstaende]", OleDbType.Boolean).Value = poco.Rueckstaende;
				cmd.Parameters.Add("[Rueckrufe]", OleDbType.Boolean).Value = poco.Rueckrufe;
				cmd.Parameters.Add("[Aktionen]", OleDbType.Boolean).Value = poco.Aktionen;
				cmd.Parameters.Add("[LastLoginHDVersion]", OleDbType.VarWChar, 50).Value = (object)poco.LastLoginHDVersion ?? DBNull.Value;
				cmd.Parameters.Add("[LastLoginTimestamp]", OleDbType.Date).Value = (object)poco.LastLoginTimestamp ?? DBNull.Value;
				// [Id] is added last because it binds to the final "?" in the Where clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return cmd.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Updates each poco with one prepared command and returns how many rows were affected;
		/// pocos whose Id has no row are not counted.
		/// </summary>
		public int Update(IEnumerable<UserPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Update [User]" +
					" Set [LoginName]=?, [PasswordHashed]=?, [Vorname]=?, [Nachname]=?, [Titel]=?, [Aktiv]=?, [Salt]=?, [IstSuperuser]=?, [Rechnungskontrolle]=?, [Rueckstaende]=?, [Rueckrufe]=?, [Aktionen]=?, [LastLoginHDVersion]=?, [LastLoginTimestamp]=?" +
					"\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[LoginName]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[PasswordHashed]", OleDbType.VarWChar, 128);
				cmd.Parameters.Add("[Vorname]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[Nachname]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[Titel]", OleDbType.VarWChar, 20);
				cmd.Parameters.Add("[Aktiv]", OleDbType.Boolean);
				cmd.Parameters.Add("[Salt]", OleDbType.VarWChar, 128);
				cmd.Parameters.Add("[IstSuperuser]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rechnungskontrolle]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rueckstaende]", OleDbType.Boolean);
				cmd.Parameters.Add("[Rueckrufe]", OleDbType.Boolean);
				cmd.Parameters.Add("[Aktionen]", OleDbType.Boolean);
				cmd.Parameters.Add("[LastLoginHDVersion]", OleDbType.VarWChar, 50);
				cmd.Parameters.Add("[LastLoginTimestamp]", OleDbType.Date);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[LoginName]"].Value = (object)poco.LoginName ?? DBNull.Value;
					cmd.Parameters["[PasswordHashed]"].Value = (object)poco.PasswordHashed ?? DBNull.Value;
					cmd.Parameters["[Vorname]"].Value = (object)poco.Vorname ?? DBNull.Value;
					cmd.Parameters["[Nachname]"].Value = (object)poco.Nachname ?? DBNull.Value;
					cmd.Parameters["[Titel]"].Value = (object)poco.Titel ?? DBNull.Value;
					cmd.Parameters["[Aktiv]"].Value = poco.Aktiv;
					cmd.Parameters["[Salt]"].Value = (object)poco.Salt ?? DBNull.Value;
					cmd.Parameters["[IstSuperuser]"].Value = poco.IstSuperuser;
					cmd.Parameters["[Rechnungskontrolle]"].Value = poco.Rechnungskontrolle;
					cmd.Parameters["[Rueckstaende]"].Value = poco.Rueckstaende;
					cmd.Parameters["[Rueckrufe]"].Value = poco.Rueckrufe;
					cmd.Parameters["[Aktionen]"].Value = poco.Aktionen;
					cmd.Parameters["[LastLoginHDVersion]"].Value = (object)poco.LastLoginHDVersion ?? DBNull.Value;
					cmd.Parameters["[LastLoginTimestamp]"].Value = (object)poco.LastLoginTimestamp ?? DBNull.Value;
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
						result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes the row with poco.Id; the affected-row count is ignored, so a missing row goes
		/// unnoticed.
		/// </summary>
		public void Delete(UserPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [User]" +
					"\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes by each poco's Id with one prepared command and counts only the deletes that hit
		/// a row.
		/// </summary>
		public int Delete(IEnumerable<UserPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [User]" +
					"\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (UserPoco poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
						result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Removes every row of [User], with no condition.
		/// </summary>
		public void DeleteAll()
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [User]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Step after reading where one-to-many relations would be added to the pocos; the list is
		/// returned as it came in.
		/// </summary>
		List<UserPoco> ReadAllFromCmdPostProcessRelations(List<UserPoco> result, bool includeRelations)
		{
			// OneToMany-Beziehungen, die nicht über den cmd als Join ermittelt wurden.
			return result;
		}

		#endregion
		#region bereichsorientierte Methoden, optimiert für eine bestimmte Instanz

		/// <summary>
		/// Finds a user by poco.LoginName. The query lists the default columns without the alias,
		/// in the same order as _defaultSelectColumnsOrdinals, so includeRelations does not change
		/// the selected columns. SingleOrDefault throws if the login name occurs more than once.
		/// </summary>
		public UserPoco FindOneByLoginName(UserPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Select [Id], [LoginName], [PasswordHashed], [Vorname], [Nachname], [Titel], [Aktiv], [Salt], [IstSuperuser], [Rechnungskontrolle], [Rueckstaende], [Rueckrufe], [Aktionen], [LastLoginHDVersion], [LastLoginTimestamp] From [User]" +
					"\r\n Where [LoginName]=?"))
			{
				// AddWithValue derives the parameter type from the value, unlike the typed helpers
				// above.
				cmd.Parameters.AddWithValue("[LoginName]", poco.LoginName);
				return ReadAllFromCmd(cmd, includeRelations, _defaultSelectColumnsOrdinals).SingleOrDefault();
			}
		}

		#endregion

		#region Arbeitsklasse für optimierte Parameterinstanzen (häufige/massenhafte Abfragen dynamisch erstellen)
		/// <summary>
		/// Maps each column to its zero-based position in a reader row; a null field means the
		/// column is not selected and is not read.
		/// </summary>
		public struct ColumnOrdinals
		{
			public int? Id;
			public int? LoginName;
			public int? PasswordHashed;
			public int? Vorname;
			public int? Nachname;
			public int? Titel;
			public int? Aktiv;
			public int? Salt;
			public int? IstSuperuser;
			public int? Rechnungskontrolle;
			public int? Rueckstaende;
			public int? Rueckrufe;
			public int? Aktionen;
			public int? LastLoginHDVersion;
			public int? LastLoginTimestamp;

			/// <summary>
			/// Highest set position, or -1 when every field is null, because Max over int? skips
			/// nulls. With the default map, 0 to 14, it returns 14.
			/// </summary>
			public int MaxOrdinal
			{
				get
				{
					return new int?[] {
				Id,
				LoginName,
				PasswordHashed,
				Vorname,
				Nachname,
				Titel,
				Aktiv,
				Salt,
				IstSuperuser,
				Rechnungskontrolle,
				Rueckstaende,
				Rueckrufe,
				Aktionen,
				LastLoginHDVersion,
				LastLoginTimestamp
			}.Max() ?? -1;
				}
			}

			/// <summary>
			/// Lowest set position, or -1 when no field is set; the default map gives 0.
			/// </summary>
			public int MinOrdinal
			{
				get
				{
					return new int?[] {
				Id,
				LoginName,
				PasswordHashed,
				Vorname,
				Nachname,
				Titel,
				Aktiv,
				Salt,
				IstSuperuser,
				Rechnungskontrolle,
				Rueckstaende,
				Rueckrufe,
				Aktionen,
				LastLoginHDVersion,
				LastLoginTimestamp
			}.Min() ?? -1;
				}
			}
		}
		#endregion
	}
}
