/*
 * Reads and writes rows of an UpdateInfo table that records update files by type code, size, name,
 * modification date, file id and an applied flag. Every method takes an already open SqlConnection
 * plus a transaction from the caller and runs exactly one command. The read methods map each
 * result row through GetUpdateInfoFromDR. Most calls go through stored procedures, while
 * GetOldFilesToDelete builds its own query to find rows outside the newest ones kept per type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JALRINIX.Common.DB
{
    public class DUpdateInfo
    {
        public const char TYP_PROG = 'X';
        public const char TYP_STAMM = 'S';
        public const char TYP_PV_F = 'P';
        public const char TYP_PV_I = 'O';
        public const char TYP_DATENDIENST = 'D';
        public const string PRAEFIX_PROG_ = "HD_zip_";
        public const string PRAEFIX_STAMM_ = "HD_xml_";
        public const string PRAEFIX_ARTIKELSTAMM_PV_VOLL_ = "Daten";
        public const string PRAEFIX_ARTIKELSTAMM_PV_INKR_ = "PV";

        public int UpdateInfoId { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileInfoVersion { get; set; }
        /// <summary>
        /// Held as a string as read from the column, while the query methods take the type code as
        /// a char.
        /// </summary>
        public string Typ { get; set; }
        public string FileId { get; set; }

        /// <summary>
        /// Read back from the Eingespielt column; SetUpdateInfoEingespielt is the method here that
        /// sets it.
        /// </summary>
        public bool Eingespielt { get; set; }

        /// <summary>
        /// Returns the first row produced by spUpdate_GetLastUpdate for the type code, or null when
        /// the procedure returns no row; st defaults to null, so the command then runs without a
        /// transaction.
        /// </summary>
        public static DUpdateInfo GetLastUpdateInfoFromStore(char typ, SqlConnection cn, SqlTransaction st = null, bool bGetToDelete = false)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                // The text batch starts with the procedure name, which SQL Server runs as a
                // procedure call with @Typ as its positional argument.
                cmd.CommandText = "spUpdate_GetLastUpdate @Typ";
                cmd.Parameters.Add("@Typ", System.Data.SqlDbType.Char, 1).Value = typ;
                using (var dr = cmd.ExecuteReader())
                {
                    // Only the first row is mapped; any further rows are ignored and the reader is
                    // closed when the method returns.
                    if (dr.Read())
                    {
                        return GetUpdateInfoFromDR(dr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetLastUpdateInfoFromStore but via spUpdate_GetFirstNewUpdate; here the
        /// transaction argument has no default and must be passed, even if null.
        /// </summary>
        public static DUpdateInfo GetFirstNewUpdateInfoFromStore(char typ, SqlConnection cn, SqlTransaction st, bool bGetToDelete = false)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "spUpdate_GetFirstNewUpdate @Typ";
                cmd.Parameters.Add("@Typ", System.Data.SqlDbType.Char, 1).Value = typ;
                using (var dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return GetUpdateInfoFromDR(dr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Marks one row as applied; the affected-row count is discarded, so an id that matches
        /// nothing raises no error.
        /// </summary>
        public static void SetUpdateInfoEingespielt(SqlConnection cn, SqlTransaction st, int UpdateInfoId)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "spUpdate_SetEingespielt @UpdateInfoId";
                cmd.Parameters.Add("@UpdateInfoId", System.Data.SqlDbType.Int).Value = UpdateInfoId;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns every row that is in neither the newest numberOfUpdatesToKeep 'X' rows nor the
        /// newest numberOfUpdatesToKeep 'D' rows, so rows of any other type are always returned.
        /// Example: keep 2 with three 'X' rows and one 'S' row gives the oldest 'X' row and the 'S'
        /// row.
        /// </summary>
        public static HashSet<DUpdateInfo> GetOldFilesToDelete(int numberOfUpdatesToKeep, SqlConnection cn, SqlTransaction st)
        {
            HashSet<DUpdateInfo> ProgsToDelete = new HashSet<DUpdateInfo>();
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText =
                    @"SELECT * FROM UpdateInfo
                        WHERE UpdateInfoId NOT IN
                            (SELECT TOP (@numberOfUpdatesToKeep) UpdateInfoId FROM UpdateInfo where Typ = @Typ_Prog ORDER BY LastModifiedDate DESC)
                        AND UpdateInfoId NOT IN
                            (SELECT TOP (@numberOfUpdatesToKeep) UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Datendienst ORDER BY LastModifiedDate DESC)";


                // One parameter feeds both TOP clauses; a value of 0 protects no row, so the whole
                // table is returned.
                cmd.Parameters.Add("@numberOfUpdatesToKeep", System.Data.SqlDbType.Int).Value = numberOfUpdatesToKeep;
                cmd.Parameters.Add("@Typ_Prog", System.Data.SqlDbType.Char, 1).Value = TYP_PROG;
                cmd.Parameters.Add("@Typ_Datendienst", System.Data.SqlDbType.Char, 1).Value = TYP_DATENDIENST;
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // DUpdateInfo does not override Equals, so the set compares by reference
                        // and each row becomes its own entry.
                        ProgsToDelete.Add(GetUpdateInfoFromDR(dr));
                    }
                }
            }
            return ProgsToDelete;
        }

        /// <summary>
        /// Maps the reader's current row by column name; the reader must already be on a row, and
        /// every query feeding it must return all eight columns.
        /// </summary>
        private static DUpdateInfo GetUpdateInfoFromDR(SqlDataReader dr)
        {
            return new DUpdateInfo
            {
                UpdateInfoId = DALH.GetValue<int>(dr, "UpdateInfoId"),
                FileSize = DALH.GetValue<long>(dr, "FileSize"),
                FileName = DALH.GetValue<string>(dr, "FileName"),
                LastModifiedDate = DALH.GetValue<DateTime>(dr, "LastModifiedDate"),
                FileInfoVersion = DALH.GetValue<string>(dr, "FileInfoVersion"),
                FileId = DALH.GetValue<string>(dr, "FileId"),
                Typ = DALH.GetValue<string>(dr, "Typ"),
                Eingespielt = DALH.GetValue<bool>(dr, "Eingespielt"),
            };
        }

        /// <summary>
        /// Inserts one record via spUpdate_InsLastUpdate and returns true when the procedure
        /// reports at least one affected row; the procedure's argument order differs from this
        /// method's parameter order.
        /// </summary>
        public static bool InsLastUpdate(string strFileId, string strFileName, long lContentLength,
            DateTime dtLastChanged, char typ, string FileInfoVersion,
            SqlConnection cn, SqlTransaction st)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "spUpdate_InsLastUpdate @FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion";
                cmd.Parameters.Add("@FileSize", System.Data.SqlDbType.BigInt).Value = lContentLength;
                cmd.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar, 100).Value = strFileName;
                cmd.Parameters.Add("@LastModifiedDate", System.Data.SqlDbType.DateTime).Value = dtLastChanged;
                cmd.Parameters.Add("@Typ", System.Data.SqlDbType.Char, 1).Value = typ;
                cmd.Parameters.Add("@FileId", System.Data.SqlDbType.NVarChar, 100).Value = strFileId;
                cmd.Parameters.Add("@FileInfoVersion", System.Data.SqlDbType.NVarChar, 50).Value = FileInfoVersion;
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Returns false when the procedure reports that no row was affected, for example for an
        /// unknown id.
        /// </summary>
        public static bool DelUpdateInfo(int UpdateInfoId, SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "spUpdate_DeleteUpdateInfo @UpdateInfoId";
                cmd.Parameters.Add("@UpdateInfoId", System.Data.SqlDbType.Int).Value = UpdateInfoId;
                return cmd.ExecuteNonQuery() > 0;
            }
        }

    }
}
