/*
 * Stores document bytes in per-year SQL Server databases. Each database is reached by taking the
 * shared DocumentManagerConnector connection string and swapping its catalog for the name held in
 * an IDokumentDBInfo. AddToStore gets that info by creating or updating the year's database.
 * GetFromStore and UpdateInStore first run UpdateDokDB so the schema is migrated before they query
 * it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using ScanDAL;

namespace ElroZo
{
	/// <summary>
	/// Speichert Dokumentdaten in der Datenbank
	/// </summary>
	public static class DocumentStore
	{
		public const int DBVERSION100 = 100;
		public const int DBVERSION101 = 101;
		public const int DBVERSION102 = 102;

		/// <summary>
		/// Equals the highest version UpdateDokDB migrates to.
		/// </summary>
		public const int LATESTDOCDBVERSION = DBVERSION102;

		public static DBDokumentStoreResult AddToStore(Byte[] data, int Jahr, Object context)
		{
			IDokumentDBInfo ddi = DocumentStoreConnector.Instance.CreateOrUpdateDokDB(  DocumentStoreConnector.Instance,
																						Jahr,
																						context);

			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(DocumentManagerConnector.ConnStr);
			csb.InitialCatalog = ddi.Name;
			using (var conn = new SqlConnection(csb.ToString()))
			{
				conn.Open();

				// The trailing SELECT returns the identity this insert generated, cast to int so
				// ExecuteScalar's result unboxes as Int32.
				using (var cmd = new SqlCommand(@"INSERT INTO DokumentDaten(Daten, UebungsModus) VALUES(@Daten, @UebungsModus); SELECT cast(SCOPE_IDENTITY() AS int)"))
				{
					cmd.Connection = conn;

					cmd.Parameters.Add("@Daten", SqlDbType.VarBinary).Value = data;
					// Each row records the UebungsModus flag as it was at insert time.
					cmd.Parameters.Add("@UebungsModus", SqlDbType.Bit).Value = DocumentManagerConnector.UebungsModus;

					Int32 newDocumentId = (Int32)cmd.ExecuteScalar();

					return new DBDokumentStoreResult()
					{
						DokumentId = newDocumentId,
						DokumentDB = ddi
					};

				}
			}
		}

		public class DBDokumentStoreResult
		{
			public Int32 DokumentId { get; set; }
			public IDokumentDBInfo DokumentDB { get; set; }
		}

		public static void UpdateDokDB(IDokumentDBInfo ddi, Object entities) 
		{
			
			/*
			 * Update 100 -> 101
			 * new DB structure:
			 * [DokumentDaten]
			 * [DokumentDatenNr]
			 * [Daten]
			 * [UebungsModus]	new
			 */



			if (ddi.DBVersion == DBVERSION100)
			{
				DocumentStoreConnector.Instance.UpdateDokumentDB(ddi.Jahr, DBVERSION101, entities);

				ddi.Refresh();

				// Set locally after Refresh so the check below sees 101.
				ddi.DBVersion = DBVERSION101;
			}

			// A separate if, not an else branch, so a version-100 database reaches 102 in one
			// call; at 102 neither step runs.
			if (ddi.DBVersion == DBVERSION101)
			{
				DocumentStoreConnector.Instance.UpdateDokumentDB(ddi.Jahr, DBVERSION102, entities);

				ddi.Refresh();

				ddi.DBVersion = DBVERSION102;
			}
		}


		public static Byte[] GetFromStore(IDokumentDBInfo dokumentDBInfo, Int32 DokumentId)
		{
			// Migrating first ensures the UebungsModus column named in the SELECT exists; entities
			// is passed as null.
			UpdateDokDB(dokumentDBInfo, null);

			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(DocumentManagerConnector.ConnStr);
			csb.InitialCatalog = dokumentDBInfo.Name;
			// Gives up connecting after 2 seconds.
			csb.ConnectTimeout = 2;

			using (var conn = new SqlConnection(csb.ToString()))
			{
				conn.Open();

				using (var cmd = new SqlCommand(@"SELECT Daten, UebungsModus FROM DokumentDaten WHERE DokumentDatenNr = @DokumentDatenNr"))
				{
					cmd.Connection = conn;

					cmd.Parameters.Add("@DokumentDatenNr", SqlDbType.Int).Value = DokumentId;

					using (var dr = cmd.ExecuteReader())
					{
						// Returns only the Daten column of the first matching row, or null when no
						// row has this id.
						if (dr.Read())
						{
							return DBHelper.GetValue<Byte[]>(dr, "Daten");
						}
						else
						{
							return null;
						}

					}
				}
			}
			 
		}

		public static void UpdateInStore(IDokumentDBInfo dokumentDBInfo, Int32 DokumentId, Byte[] newData)
		{
			UpdateDokDB(dokumentDBInfo, null);

			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(DocumentManagerConnector.ConnStr);
			csb.InitialCatalog = dokumentDBInfo.Name;

			using (var conn = new SqlConnection(csb.ToString()))
			{
				conn.Open();

				using (var cmd = new SqlCommand(@"UPDATE DokumentDaten SET Daten = @Daten WHERE DokumentDatenNr = @DokumentDatenNr"))
				{
					cmd.Connection = conn;

					cmd.Parameters.Add("@Daten", SqlDbType.VarBinary).Value = newData;
					cmd.Parameters.Add("@DokumentDatenNr", SqlDbType.Int).Value = DokumentId;


					var anz = cmd.ExecuteNonQuery();

					// Zero affected rows means no document has this id; any count other than one
					// throws.
					if (anz != 1)
					{
						throw new Exception("Konnte Daten nicht aktualisieren");
					}
				}
			}
		}



	}
}
