using Obleza.DB;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB.DAO;
using QUAVABEX.Collections;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	public sealed class WareneingangDao : DaoBaseRange<WareneingangPoco, WareneingangDao.ColumnOrdinals>, IWareneingangDao
	{
		#region Query-related fields
		private const string _table = "[Wareneingang]";
		private readonly string _tableQualifier;
		private readonly string _joinedSelectTables;
		private const string _defaultSelectColumns = "[Id], [Menge], [Wert], [Vorgangsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [IstDirektbestellung], [Auftragsnummer]";
		private readonly string _joinedSelectColumns;
		private readonly int _defaultJoinedSelectMaxOrdinal;
		private const int _findByKeyBatchSize = 500;

		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddVorgangsnummer(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Vorgangsnummer]", OleDbType.VarWChar, 60);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddDatumErstellt(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[DatumErstellt]", OleDbType.Date);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddWawiBearbeitetAm(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[WawiBearbeitetAm]", OleDbType.Date);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddLieferantenName(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[LieferantenName]", OleDbType.VarWChar, 255);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddIDF(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[IDF]", OleDbType.VarWChar, 10);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddGHKennung(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[GHKennung]", OleDbType.VarWChar, 7);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddIstDirektbestellung(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[IstDirektbestellung]", OleDbType.Boolean);
		}
		/// <summary>
		/// Build a default OleDb Wareneingang parameter from an extrapolation
		/// of the underlying schema.
		/// <para>Developers anticipate customizing column value validation after returning the new parameter.</para>
		/// </summary>
		/// <param name="paramName">Defaults to the column name in brackets.</param>
		internal static OleDbParameter AddAuftragsnummer(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Auftragsnummer]", OleDbType.VarWChar, 60);
		}
		#endregion

		#region Abstract implementations
		public override string Table { get { return _table; } }
		public override string TableQualifier { get { return _tableQualifier; } }
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }
		public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
		public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
		public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
		public Action<OleDbDataReader, WareneingangPoco, IntPtr> JoinedSelectReading { get; }
		#endregion

		#region Construction
		/// <summary>
		/// These ordinals must follow the column order of _defaultSelectColumns, where [Id] is at 0
		/// and [Auftragsnummer] at 11. FindOneByVorgangsnummer spells out the same list and relies
		/// on the same order.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
			new ColumnOrdinals
			{
				Id = 0,
				Menge = 1,
				Wert = 2,
				Vorgangsnummer = 3,
				DatumErstellt = 4,
				WawiBearbeitetAm = 5,
				LieferantenName = 6,
				IDF = 7,
				GHKennung = 8,
				RekoLieferant_Id = 9,
				IstDirektbestellung = 10,
				Auftragsnummer = 11
			};
		#endregion

		#region Sync
		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
		public WareneingangDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			_cmdFactory = oleDbCmdFactory;
			// The qualifier must be set before the two lines below, because the Table and
			// TableQualifier properties read these fields.
			_tableQualifier = string.Intern("we");
			// This yields "[Wareneingang] we". It is the alias that the qualified columns and the
			// WHERE clauses in the Find methods refer to.
			_joinedSelectTables = string.Intern($"{Table} {TableQualifier}");
			// Prefixing every "[" with the qualifier turns "[Id], [Menge], ..." into "we.[Id],
			// we.[Menge], ...", so column names stay unambiguous once tables are joined.
			_joinedSelectColumns = string.Intern($"{_defaultSelectColumns.Replace("[", $"{TableQualifier}.[")}");

			#region Ordinals, ResultSurrogates, PostQueryActions
			GetJoinedOrdinals(includeRelations: true, ordinals: DefaultSelectOrdinals, maxOrdinal: out _defaultJoinedSelectMaxOrdinal);
			#endregion

			JoinedSelectReading = null;
		}

		#region Helpers

		/// <summary>
		/// This reports the base table's highest ordinal and always returns null. As a result,
		/// ReadAllFromCmd never invokes JoinedSelectReading.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(in bool includeRelations, in ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}

		#endregion

		#region FindAll
		protected override ICollection<WareneingangPoco> DoReadAll(bool includeRelations)
		{
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)
			))
			{
				// Disposing the command after ReadAllFromCmd is fine, because the rows have
				// already been materialized into a list.
				return ReadAllFromCmd(cmd, includeRelations: includeRelations);
			}
		}
		#endregion

		#region FindOneByKey
		public override WareneingangPoco FindOneByKey(WareneingangPoco poco, bool includeRelations = true)
		{
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
				$"\r\n Where {TableQualifier}.[Id]=?"
			))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				// SingleOrDefault returns null when no row has this [Id]. It throws if the query
				// ever returns more than one row.
				return ReadAllFromCmd(cmd, includeRelations: includeRelations).SingleOrDefault();
			}
		}
		#endregion

		#region FindByKey
		protected override ICollection<WareneingangPoco> DoFindByKey(
			IEnumerable<WareneingangPoco> primaryKeys, bool includeRelations)
		{
			// Keys are grouped into batches of 500, but each key is still fetched with its own
			// query. A key with no matching row adds a null entry, so the result has one entry per
			// key and keeps the input order.
			const int batchSize = _findByKeyBatchSize;
			var results = new List<WareneingangPoco>();
			foreach (var batch in primaryKeys.Batch(batchSize))
				foreach (var poco in batch)
					results.Add(FindOneByKey(poco, includeRelations));
			return results;
		}
		#endregion

		#region FindByFKey

		public ICollection<WareneingangPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
		{
			var tmp = new WareneingangPoco { RekoLieferant = foreignKey };
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
				$"\r\n Where {TableQualifier}.[RekoLieferant_Id]=?"
			))
			{
				// The supplier is wrapped in a temporary poco, so a null foreign key is sent as
				// DBNull, the same way the insert and update helpers send it.
				cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = tmp.RekoLieferant?.Id ?? (object)DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations: includeRelations);
			}
		}

		#endregion

		#region ColumnOrdinals

		public struct ColumnOrdinals
		{
			public int? Id;
			public int? Menge;
			public int? Wert;
			public int? Vorgangsnummer;
			public int? DatumErstellt;
			public int? WawiBearbeitetAm;
			public int? LieferantenName;
			public int? IDF;
			public int? GHKennung;
			public int? RekoLieferant_Id;
			public int? IstDirektbestellung;
			public int? Auftragsnummer;

			/// <summary>
			/// With the default ordinals 0 to 11 this yields 11. When every ordinal is null, Max
			/// returns null and the result is -1.
			/// </summary>
			public int MaxOrdinal => (new[] { Id, Menge, Wert, Vorgangsnummer, DatumErstellt, WawiBearbeitetAm, LieferantenName, IDF, GHKennung, RekoLieferant_Id, IstDirektbestellung, Auftragsnummer }).Max() ?? -1;
			public int MinOrdinal => (new[] { Id, Menge, Wert, Vorgangsnummer, DatumErstellt, WawiBearbeitetAm, LieferantenName, IDF, GHKennung, RekoLieferant_Id, IstDirektbestellung, Auftragsnummer }).Min() ?? -1;
		}

		#endregion

		#region READ Helpers
		/// <summary>
		/// Read cmd output.
		/// </summary>
		protected override List<WareneingangPoco> ReadAllFromCmd(
			IDbCommand cmd,
			bool includeRelations, ColumnOrdinals ordinals,
			Action<OleDbDataReader, WareneingangPoco, int> readCustomColumns = null
		)
		{
			List<WareneingangPoco> result = new List<WareneingangPoco>();
			using (OleDbDataReader reader = cmd.ExecuteReader())
			{
				// maxOrdinal is passed to readCustomColumns so that extra selected columns can be
				// read from the positions after the last default column.
				IntPtr? relOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
				while (reader.Read())
				{
					WareneingangPoco parentPoco = ReaderToPoco(reader, includeRelations, ordinals);
					if (parentPoco != null)
					{
						// relOrdinals is null here, because GetJoinedOrdinals returns null. The
						// JoinedSelectReading delegate, which the constructor sets to null, is
						// therefore not called.
						if (includeRelations && relOrdinals.HasValue)
							JoinedSelectReading(reader, parentPoco, relOrdinals.Value);
						if (readCustomColumns != null)
							readCustomColumns(reader, parentPoco, maxOrdinal);

						result.Add(parentPoco);
					}
				}
			}
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		protected override WareneingangPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var poco = new WareneingangPoco();


			// The supplier starts as a key-only placeholder so that only its Id needs to be read.
			// It is replaced by null below when the column is DBNull.
			poco.RekoLieferant = new ArchiveNodePoco() { IsKeyOnly = true };


			// GetFieldValue on a DBNull column throws InvalidCastException. The non-string columns
			// read this way are therefore assumed to be non-nullable in the table.
			if (ordinals.Id.HasValue)
				poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value); //CAST:int
			if (ordinals.Menge.HasValue)
				poco.Menge = reader.GetFieldValue<decimal>(ordinals.Menge.Value); //CAST:decimal
			if (ordinals.Wert.HasValue)
				poco.Wert = reader.GetFieldValue<decimal>(ordinals.Wert.Value); //CAST:decimal
			// String columns go through CheckForDBNull so that NULL values can be mapped rather
			// than cast.
			if (ordinals.Vorgangsnummer.HasValue)
				poco.Vorgangsnummer = reader.CheckForDBNull<string>(ordinals.Vorgangsnummer.Value); //CAST:string
			if (ordinals.DatumErstellt.HasValue)
				poco.DatumErstellt = reader.GetFieldValue<DateTime>(ordinals.DatumErstellt.Value); //CAST:DateTime
			if (ordinals.WawiBearbeitetAm.HasValue)
				poco.WawiBearbeitetAm = reader.GetFieldValue<DateTime>(ordinals.WawiBearbeitetAm.Value); //CAST:DateTime
			if (ordinals.LieferantenName.HasValue)
				poco.LieferantenName = reader.CheckForDBNull<string>(ordinals.LieferantenName.Value); //CAST:string
			if (ordinals.IDF.HasValue)
				poco.IDF = reader.CheckForDBNull<string>(ordinals.IDF.Value); //CAST:string
			if (ordinals.GHKennung.HasValue)
				poco.GHKennung = reader.CheckForDBNull<string>(ordinals.GHKennung.Value); //CAST:string
			if (ordinals.RekoLieferant_Id.HasValue && poco.RekoLieferant != null)
			{
				// The column is read through GetValue rather than GetFieldValue<int>, because a
				// NULL foreign key must become a null RekoLieferant instead of throwing.
				var val = reader.GetValue(ordinals.RekoLieferant_Id.Value);
				if (val != null && val != DBNull.Value)
					poco.RekoLieferant.Id = (int)val;
				else
					poco.RekoLieferant = null;
			}
			if (ordinals.IstDirektbestellung.HasValue)
				poco.IstDirektbestellung = reader.GetFieldValue<bool>(ordinals.IstDirektbestellung.Value); //CAST:bool
			if (ordinals.Auftragsnummer.HasValue)
				poco.Auftragsnummer = reader.CheckForDBNull<string>(ordinals.Auftragsnummer.Value); //CAST:string
			return poco;
		}
		#endregion

		#region Command Helpers
		/// <summary>
		/// Helper for inserts and related classes.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void InsertPrepare(IDbCommand cmd, in WareneingangPoco poco)
		{
			// Precision 15 with scale 2 leaves 13 digits before the decimal point, so the largest
			// value is 9999999999999.99. The same precision and scale are declared in AddMenge and
			// AddWert, and all of these must agree.
			cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = poco.Menge, Precision = 15, Scale = 2 });
			cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
			// A null string is sent as DBNull, because a parameter whose Value is null is not sent
			// as SQL NULL.
			cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = poco.Vorgangsnummer ?? (object)DBNull.Value;
			cmd.Parameters.Add("[DatumErstellt]", OleDbType.Date).Value = poco.DatumErstellt;
			cmd.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date).Value = poco.WawiBearbeitetAm;
			cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = poco.LieferantenName ?? (object)DBNull.Value;
			cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 10).Value = poco.IDF ?? (object)DBNull.Value;
			cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7).Value = poco.GHKennung ?? (object)DBNull.Value;
			// A null supplier reference writes NULL to [RekoLieferant_Id]. A present one writes
			// only its Id.
			cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
			cmd.Parameters.Add("[IstDirektbestellung]", OleDbType.Boolean).Value = poco.IstDirektbestellung;
			cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60).Value = poco.Auftragsnummer ?? (object)DBNull.Value;
		}
		/// <summary>
		/// Declares the insert parameters without values, for batch prepared statements.
		/// </summary>
		private void InsertDeclare(IDbCommand cmd)
		{
			AddMenge(cmd.Parameters);
			AddWert(cmd.Parameters);
			AddVorgangsnummer(cmd.Parameters);
			AddDatumErstellt(cmd.Parameters);
			AddWawiBearbeitetAm(cmd.Parameters);
			AddLieferantenName(cmd.Parameters);
			AddIDF(cmd.Parameters);
			AddGHKennung(cmd.Parameters);
			AddRekoLieferant_Id(cmd.Parameters);
			AddIstDirektbestellung(cmd.Parameters);
			AddAuftragsnummer(cmd.Parameters);
		}
		/// <summary>
		/// Helper for insert batch prepared statement parameter binding.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void InsertBindAsPrepared(IDbCommand cmd, in WareneingangPoco poco)
		{
			// These names only look up parameters already declared by InsertDeclare. The binding
			// order comes from the declaration, not from the order of these assignments.
			cmd.Parameters["[Menge]"].Value = poco.Menge;
			cmd.Parameters["[Wert]"].Value = poco.Wert;
			cmd.Parameters["[Vorgangsnummer]"].Value = poco.Vorgangsnummer ?? (object)DBNull.Value;
			cmd.Parameters["[DatumErstellt]"].Value = poco.DatumErstellt;
			cmd.Parameters["[WawiBearbeitetAm]"].Value = poco.WawiBearbeitetAm;
			cmd.Parameters["[LieferantenName]"].Value = poco.LieferantenName ?? (object)DBNull.Value;
			cmd.Parameters["[IDF]"].Value = poco.IDF ?? (object)DBNull.Value;
			cmd.Parameters["[GHKennung]"].Value = poco.GHKennung ?? (object)DBNull.Value;
			cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
			cmd.Parameters["[IstDirektbestellung]"].Value = poco.IstDirektbestellung;
			cmd.Parameters["[Auftragsnummer]"].Value = poco.Auftragsnummer ?? (object)DBNull.Value;
		}
		/// <summary>
		/// Helper for updates and related class.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void UpdatePrepare(IDbCommand cmd, in WareneingangPoco poco)
		{
			cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = poco.Menge, Precision = 15, Scale = 2 });
			cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
			cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = poco.Vorgangsnummer ?? (object)DBNull.Value;
			cmd.Parameters.Add("[DatumErstellt]", OleDbType.Date).Value = poco.DatumErstellt;
			cmd.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date).Value = poco.WawiBearbeitetAm;
			cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = poco.LieferantenName ?? (object)DBNull.Value;
			cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 10).Value = poco.IDF ?? (object)DBNull.Value;
			cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7).Value = poco.GHKennung ?? (object)DBNull.Value;
			cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
			cmd.Parameters.Add("[IstDirektbestellung]", OleDbType.Boolean).Value = poco.IstDirektbestellung;
			cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60).Value = poco.Auftragsnummer ?? (object)DBNull.Value;
			// [Id] is added after all SET values because it fills the final "?" in the WHERE
			// clause. Moving it earlier shifts every positional binding by one.
			cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
		}
		/// <summary>
		/// Declares the update parameters without values, for batch prepared statements.
		/// </summary>
		private void UpdateDeclare(IDbCommand cmd)
		{
			// Reusing InsertDeclare works only because the UPDATE SET list has the same column
			// order as the INSERT list. [Id] is then appended for the WHERE placeholder.
			InsertDeclare(cmd);
			AddId(cmd.Parameters);
		}
		/// <summary>
		/// Helper for update batch prepared statement parameter binding.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void UpdateBindAsPrepared(IDbCommand cmd, in WareneingangPoco poco)
		{
			cmd.Parameters["[Menge]"].Value = poco.Menge;
			cmd.Parameters["[Wert]"].Value = poco.Wert;
			cmd.Parameters["[Vorgangsnummer]"].Value = poco.Vorgangsnummer ?? (object)DBNull.Value;
			cmd.Parameters["[DatumErstellt]"].Value = poco.DatumErstellt;
			cmd.Parameters["[WawiBearbeitetAm]"].Value = poco.WawiBearbeitetAm;
			cmd.Parameters["[LieferantenName]"].Value = poco.LieferantenName ?? (object)DBNull.Value;
			cmd.Parameters["[IDF]"].Value = poco.IDF ?? (object)DBNull.Value;
			cmd.Parameters["[GHKennung]"].Value = poco.GHKennung ?? (object)DBNull.Value;
			cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
			cmd.Parameters["[IstDirektbestellung]"].Value = poco.IstDirektbestellung;
			cmd.Parameters["[Auftragsnummer]"].Value = poco.Auftragsnummer ?? (object)DBNull.Value;
			cmd.Parameters["[Id]"].Value = poco.Id;
		}
		/// <summary>
		/// Helper for deletions and related classes.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void DeletePrepare(IDbCommand cmd, in WareneingangPoco poco)
		{
			cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
		}
		/// <summary>
		/// Helper for delete batch prepared statement parameter binding.
		/// <para>Developers: customize this to your realities, or implement it per IDao.</para>
		/// </summary>
		private void DeleteBindAsPrepared(IDbCommand cmd, in WareneingangPoco poco)
		{
			cmd.Parameters["[Id]"].Value = poco.Id;
		}
		#endregion

		public void Insert(WareneingangPoco poco)
		{
			// The insert returns the new key through OUTPUT INSERTED.[Id], so the command is run
			// as a reader instead of ExecuteNonQuery. The one row it yields holds the identity
			// value in column 0, and it is copied back onto the caller's poco.
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Wareneingang]([Menge], [Wert], [Vorgangsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [IstDirektbestellung], [Auftragsnummer]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				// OLE DB binds the "?" placeholders by position, not by parameter name.
				// InsertPrepare must therefore add its parameters in exactly the column order of
				// the INSERT list above. Reordering either side silently writes values into the
				// wrong columns.
				InsertPrepare(cmd, poco);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					reader.Read();
					poco.Id = reader.GetInt32(0); //CAST:int
				}
			}
		}

		public int Insert(IEnumerable<WareneingangPoco> pocos)
		{
			int rowsAffected = 0;
			// The statement is prepared once with value-less parameters. Each poco then only
			// rebinds values by name and executes again, and the new identity is read back per
			// row.
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Wareneingang]([Menge], [Wert], [Vorgangsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [IstDirektbestellung], [Auftragsnummer]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				InsertDeclare(cmd);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					InsertBindAsPrepared(cmd, poco);
					using (OleDbDataReader reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0); //CAST:int
					}
					// Every poco in the sequence is counted, since each execution inserts one row.
					// An exception from the database ends the loop, and rows inserted earlier
					// remain.
					rowsAffected++;
				}
			}
			return rowsAffected;
		}

		public bool Update(WareneingangPoco poco)
		{
			// The SET list binds placeholders 1 to 11 and [Id] binds placeholder 12. UpdatePrepare
			// and UpdateDeclare must add [Id] last to match.
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [Wareneingang] Set [Menge]=?, [Wert]=?, [Vorgangsnummer]=?, [DatumErstellt]=?, [WawiBearbeitetAm]=?, [LieferantenName]=?, [IDF]=?, [GHKennung]=?, [RekoLieferant_Id]=?, [IstDirektbestellung]=?, [Auftragsnummer]=?\r\n  Where [Id]=?"))
			{
				UpdatePrepare(cmd, poco);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				var numRowsAffected = cmd.ExecuteNonQuery();
				// A true result means at least one row with this [Id] was updated. False means no
				// row matched.
				return numRowsAffected > 0;
			}
		}

		public int Update(IEnumerable<WareneingangPoco> pocos)
		{
			int numRowsAffected = 0;
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [Wareneingang] Set [Menge]=?, [Wert]=?, [Vorgangsnummer]=?, [DatumErstellt]=?, [WawiBearbeitetAm]=?, [LieferantenName]=?, [IDF]=?, [GHKennung]=?, [RekoLieferant_Id]=?, [IstDirektbestellung]=?, [Auftragsnummer]=?\r\n  Where [Id]=?"))
			{
				UpdateDeclare(cmd);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					UpdateBindAsPrepared(cmd, poco);
					// Only pocos whose [Id] matched a row are counted. For example, updating 5
					// pocos of which 2 no longer exist returns 3.
					if (cmd.ExecuteNonQuery() > 0)
						numRowsAffected++;
				}
			}
			return numRowsAffected;
		}

		public void Delete(WareneingangPoco poco)
		{
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Wareneingang]\r\n  Where [Id]=?"))
			{
				DeletePrepare(cmd, poco);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				// The affected-row count is ignored, so deleting an [Id] that does not exist
				// completes without error.
				cmd.ExecuteNonQuery();
			}
		}

		public int Delete(IEnumerable<WareneingangPoco> pocos)
		{
			int rowsAffected = 0;
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Wareneingang]\r\n  Where [Id]=?"))
			{
				// The statement needs only the [Id] parameter. It is declared once here and
				// rebound for each poco in DeleteBindAsPrepared.
				AddId(cmd.Parameters);
				cmd.CommandType = CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					DeleteBindAsPrepared(cmd, poco);
					// Pocos whose [Id] no longer exists are not counted, so the result can be
					// smaller than the number of pocos passed in.
					if (cmd.ExecuteNonQuery() > 0)
						rowsAffected++;
				}
			}
			return rowsAffected;
		}

		public void DeleteAll()
		{
			// This statement has no WHERE clause, so it removes every row of the table.
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Wareneingang]"))
			{
				cmd.CommandType = System.Data.CommandType.Text;
				#region PreparedStatementSpecialActions
				#endregion
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		private List<WareneingangPoco> ReadAllFromCmdPostProcessRelations(in List<WareneingangPoco> result, in bool includeRelations)
		{
			return result;
		}

		public WareneingangPoco FindOneByVorgangsnummer(string vorgangsnummer)
		{
			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
				"Select [Id], [Menge], [Wert], [Vorgangsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [IstDirektbestellung], [Auftragsnummer] From [Wareneingang]\r\n Where [Vorgangsnummer] = ?"
			))
			{
				// Vorgangsnummer is not used as a key, so several rows may match. FirstOrDefault
				// returns one of them, or null when none match.
				cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = vorgangsnummer ?? (object)DBNull.Value;
				// The query names the default columns explicitly, so it is read with the default
				// ordinals rather than through SelectColumns.
				return ReadAllFromCmd(cmd, true, _defaultSelectColumnsOrdinals).FirstOrDefault();
			}
		}

		public DateTime? FindNewestWawiBearbeitetAm()
		{
			var sql = "Select max(WawiBearbeitetAm) From [Wareneingang]";

			using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				// On an empty table, or when every WawiBearbeitetAm is NULL, max yields DBNull.
				// The "as DateTime?" conversion then turns this into null.
				return cmd.ExecuteScalar() as DateTime?;
			}
		}
		#endregion
	}
}
