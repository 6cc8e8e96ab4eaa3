/*
 * Reads and writes rows of the [RueckstandSAPInfo] table through OLE DB commands made by
 * _cmdFactory, mapping each row to a RueckstandSAPInfoPoco. Read methods build a Select from
 * SelectColumns and SelectTables and bind key values to positional ? placeholders. They then hand
 * the command to ReadAllFromCmd, which turns each reader row into a poco via ReaderToPoco. Write
 * methods bind poco fields to Insert, Update and Delete statements, and the collection overloads
 * prepare one command and rebind its parameters for each poco. Inserts write the generated Id back
 * into the poco, so later Update or Delete calls can target that row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	public sealed partial class RueckstandSAPInfoDao
	{
		#region DAO interface

		/// <summary>
		/// Selects every row with no Where clause; includeRelations only changes the column and
		/// table lists that go into the Select.
		/// </summary>
		protected override ICollection<RueckstandSAPInfoPoco> DoReadAll(bool includeRelations)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns( includeRelations) + " From " + SelectTables( includeRelations)))
			{
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary>
		/// Looks up one row by poco.Id alone, qualifying the column with TableQualifier so it still
		/// resolves when the select joins other tables. Returns null if no row has that Id;
		/// SingleOrDefault throws if more than one does.
		/// </summary>
		public override RueckstandSAPInfoPoco FindOneByKey(RueckstandSAPInfoPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns( includeRelations) + " From " + SelectTables( includeRelations) + "\r\n Where " + TableQualifier + ".[Id]=?"))
			{
				#region Parameters
				// OLE DB binds ? placeholders by position, not by name, so the parameter name here
				// serves only as a label.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value			=		poco.Id;
				#endregion

				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary>
		/// Groups the keys with Batch using _findByKeyBatchSize, but still issues one FindOneByKey
		/// query per key. The result therefore keeps the input order and holds null for each key
		/// that has no row.
		/// </summary>
		protected override ICollection<RueckstandSAPInfoPoco> DoFindByKey(IEnumerable<RueckstandSAPInfoPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<RueckstandSAPInfoPoco>();
			foreach(var batch in primaryKeys.Batch(_findByKeyBatchSize))
			{
				foreach(var pazoco in batch)
				{
					result.Add(FindOneByKey(pazoco, includeRelations));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns all rows whose Kopf_Id equals foreignKey.Id; the temporary poco only carries the
		/// key into the parameter.
		/// </summary>
		public ICollection<RueckstandSAPInfoPoco> FindByFKeyKopf(RueckstandSAPPoco foreignKey, bool includeRelations)
		{
			var poco = new RueckstandSAPInfoPoco { Kopf = foreignKey };
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns( includeRelations) + " From " + SelectTables( includeRelations) + "\r\n Where " + TableQualifier + ".[Kopf_Id]=?"))
			{
				#region Parameters
				// A null foreignKey binds DBNull, and under standard SQL null rules "= NULL"
				// matches nothing, so that case returns an empty list.
				cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value		=												poco.Kopf?.Id	?? (object) DBNull.Value;
				#endregion

				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		#endregion 

		#region I/O 

		/// <summary>
		/// Executes cmd and maps each row through ReaderToPoco using the given ordinals, dropping
		/// any row for which it returns null. readCustomColumns, when supplied, is passed
		/// maxCustomOrdinal, the highest ordinal occupied by this table's own columns.
		/// </summary>
		protected override List<RueckstandSAPInfoPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RueckstandSAPInfoPoco, int> readCustomColumns = null)
		{
			List<RueckstandSAPInfoPoco> result = new List<RueckstandSAPInfoPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				// Computed once per reader rather than per row, since the ordinals are the same
				// for every row.
				var joinedOrds = GetJoinedOrdinals( includeRelations, ordinals, out var maxCustomOrdinal);
				while (reader.Read())
				{
					var poco = ReaderToPoco(reader, includeRelations, ordinals);
					if(poco != null)
					{
						// Joined columns are read only when relations are requested and
						// GetJoinedOrdinals reported joined ordinals.
						if (includeRelations && joinedOrds.HasValue)
						{
							JoinedSelectReading(reader, poco, joinedOrds.Value);
						}

						readCustomColumns?.Invoke(reader, poco, maxCustomOrdinal);
						result.Add(poco);
					}
				}
			}
			// Every result list passes through this step before it is returned.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		/// <summary>
		/// Each column is read only when its ordinal is set, so a select that omits a column leaves
		/// that property at its default.
		/// </summary>
		protected override RueckstandSAPInfoPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var result = new RueckstandSAPInfoPoco();
			// Kopf starts as a key-only stub, so only its Id is filled and the parent row itself
			// is not loaded. If the Kopf_Id ordinal is absent, the stub stays with its default Id.
			result.Kopf = new RueckstandSAPPoco() { IsKeyOnly = true };

			if (ordinals.Id.HasValue)
			{
				result.Id = reader.GetFieldValue<Int32>( ordinals.Id.Value);
			}

			if (ordinals.Kopf_Id.HasValue && result.Kopf != null)
			{
				object dbVal = reader.GetValue(ordinals.Kopf_Id.Value);
				// A database NULL in Kopf_Id means no parent, so Kopf is cleared instead of being
				// left as a stub with a default Id.
				if(dbVal != null && dbVal != DBNull.Value) 
				{
					result.Kopf.Id = (int)dbVal;
				}
				else
				{
					result.Kopf = null;
				}
			}

			if (ordinals.PosNr.HasValue)
			{
				result.PosNr = reader.GetFieldValue<Int32>( ordinals.PosNr.Value);
			}

			if (ordinals.Code.HasValue)
			{
				result.Code = reader.CheckForDBNull<String>( ordinals.Code.Value);
			}

			if (ordinals.Text.HasValue)
			{
				result.Text = reader.CheckForDBNull<String>( ordinals.Text.Value);
			}

			if (ordinals.ExternalText1.HasValue)
			{
				result.ExternalText1 = reader.CheckForDBNull<String>( ordinals.ExternalText1.Value);
			}

			if (ordinals.ExternalText2.HasValue)
			{
				result.ExternalText2 = reader.CheckForDBNull<String>( ordinals.ExternalText2.Value);
			}

			if (ordinals.ExternalText3.HasValue)
			{
				result.ExternalText3 = reader.CheckForDBNull<String>( ordinals.ExternalText3.Value);
			}

			if (ordinals.ExternalText4.HasValue)
			{
				result.ExternalText4 = reader.CheckForDBNull<String>( ordinals.ExternalText4.Value);
			}

			return result;
		}

		/// <summary>
		/// Returns the list as is.
		/// </summary>
		private List<RueckstandSAPInfoPoco> ReadAllFromCmdPostProcessRelations(List<RueckstandSAPInfoPoco> result, bool includeRelations)
		{
			return result;
		}

		#endregion

		#region Modifying Data

		/// <summary>
		/// Inserts poco and stores the database-generated key in poco.Id via OUTPUT INSERTED.[Id];
		/// the poco's own Id is not sent.
		/// </summary>
		public void Insert(RueckstandSAPInfoPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSAPInfo]([Kopf_Id], [PosNr], [Code], [Text], [ExternalText1], [ExternalText2], [ExternalText3], [ExternalText4]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				#region Parameters
				// Parameters are added in the same order as the column list because OLE DB matches
				// ? by position, so reordering either side breaks the mapping. Null references are
				// turned into DBNull, since a C# null would not be sent as SQL NULL.
				cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value			=						poco.Kopf?.Id						?? (object) DBNull.Value;
				cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value				=																	poco.PosNr;
				cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 4).Value			=										(object)poco.Code               	?? DBNull.Value;
				cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 45).Value			=										(object)poco.Text               	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText1]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText1      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText2]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText2      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText3]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText3      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText4]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText4      	?? DBNull.Value;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				using (var reader = cmd.ExecuteReader())
				{
					// OUTPUT returns one row holding the new Id in column 0.
					reader.Read();
					poco.Id = reader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Does the same insert as the single overload, but the command is prepared once with
		/// typed, value-less parameters and then reused. Each poco's values are rebound, its new Id
		/// is written back, and the return value counts the pocos processed.
		/// </summary>
		public int Insert(IEnumerable<RueckstandSAPInfoPoco> pocos)
		{
			var count = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSAPInfo]([Kopf_Id], [PosNr], [Code], [Text], [ExternalText1], [ExternalText2], [ExternalText3], [ExternalText4]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				#region Parameters
				cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
				cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 4);
				cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText1]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText2]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText3]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText4]", OleDbType.VarWChar, 45);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				foreach(var poco in pocos)
				{
					cmd.Parameters["[Kopf_Id]"].Value			=					poco.Kopf?.Id						?? (object) DBNull.Value;
					cmd.Parameters["[PosNr]"].Value				=																	poco.PosNr;
					cmd.Parameters["[Code]"].Value				=										(object)poco.Code               	?? DBNull.Value;
					cmd.Parameters["[Text]"].Value				=										(object)poco.Text               	?? DBNull.Value;
					cmd.Parameters["[ExternalText1]"].Value		=										(object)poco.ExternalText1      	?? DBNull.Value;
					cmd.Parameters["[ExternalText2]"].Value		=										(object)poco.ExternalText2      	?? DBNull.Value;
					cmd.Parameters["[ExternalText3]"].Value		=										(object)poco.ExternalText3      	?? DBNull.Value;
					cmd.Parameters["[ExternalText4]"].Value		=										(object)poco.ExternalText4      	?? DBNull.Value;

					using (var reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0);
					}
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Writes every column from poco into the row with the same Id; returns false when no row
		/// has that Id.
		/// </summary>
		public bool Update(RueckstandSAPInfoPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RueckstandSAPInfo] Set [Kopf_Id]=?, [PosNr]=?, [Code]=?, [Text]=?, [ExternalText1]=?, [ExternalText2]=?, [ExternalText3]=?, [ExternalText4]=?\r\n  Where [Id]=?"))
			{
				#region Parameters
				cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value			=						poco.Kopf?.Id						?? (object) DBNull.Value;
				cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value				=																	poco.PosNr;
				cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 4).Value			=										(object)poco.Code               	?? DBNull.Value;
				cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 45).Value			=										(object)poco.Text               	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText1]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText1      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText2]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText2      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText3]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText3      	?? DBNull.Value;
				cmd.Parameters.Add("[ExternalText4]", OleDbType.VarWChar, 45).Value	=										(object)poco.ExternalText4      	?? DBNull.Value;
				// Id is added last because its ? is the last one, in the Where clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value					=																	poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				return cmd.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Reuses one prepared command for all pocos; the returned count includes only pocos whose
		/// Id matched a row.
		/// </summary>
		public int Update(IEnumerable<RueckstandSAPInfoPoco> pocos)
		{
			var count = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RueckstandSAPInfo] Set [Kopf_Id]=?, [PosNr]=?, [Code]=?, [Text]=?, [ExternalText1]=?, [ExternalText2]=?, [ExternalText3]=?, [ExternalText4]=?\r\n  Where [Id]=?"))
			{
				#region Parameters
				cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
				cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 4);
				cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText1]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText2]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText3]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[ExternalText4]", OleDbType.VarWChar, 45);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				foreach(var poco in pocos)
				{
					cmd.Parameters["[Kopf_Id]"].Value			=					poco.Kopf?.Id						?? (object) DBNull.Value;
					cmd.Parameters["[PosNr]"].Value				=																	poco.PosNr;
					cmd.Parameters["[Code]"].Value				=										(object)poco.Code               	?? DBNull.Value;
					cmd.Parameters["[Text]"].Value				=										(object)poco.Text               	?? DBNull.Value;
					cmd.Parameters["[ExternalText1]"].Value		=										(object)poco.ExternalText1      	?? DBNull.Value;
					cmd.Parameters["[ExternalText2]"].Value		=										(object)poco.ExternalText2      	?? DBNull.Value;
					cmd.Parameters["[ExternalText3]"].Value		=										(object)poco.ExternalText3      	?? DBNull.Value;
					cmd.Parameters["[ExternalText4]"].Value		=										(object)poco.ExternalText4      	?? DBNull.Value;
					cmd.Parameters["[Id]"].Value				=																	poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Deletes the row with poco.Id; the affected count is discarded, so a missing Id passes
		/// without notice.
		/// </summary>
		public void Delete(RueckstandSAPInfoPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSAPInfo]\r\n  Where [Id]=?"))
			{
				#region Parameters
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value	=					poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns how many of the given Ids matched a row and were deleted.
		/// </summary>
		public int Delete(IEnumerable<RueckstandSAPInfoPoco> pocos)
		{
			var count = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSAPInfo]\r\n  Where [Id]=?"))
			{
				#region Parameters
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				#endregion

				foreach(var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value	=										poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Removes every row of the table with no condition.
		/// </summary>
		public void DeleteAll()
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSAPInfo]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
