/*
 * Stores and fetches binary files in a FileStore table keyed by a string FileId. GetFile opens its
 * own connection from Fixwerte.GetConnString(3, true), while adding, deleting and listing use the
 * caller's connection and transaction. ShrinkUpdDatabase runs DBCC SHRINKDATABASE on the HD_Upd
 * database over a connection it opens itself.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JALRINIX.Common.DB.FileStore
{
    public static class FileStoreDAL
    {
        public const int FileIdLength = 100;

        /// <summary>
        /// Returns the Data column of the first row from spFileStore_GetFile, or null when no row
        /// matches; the connection is closed before returning.
        /// </summary>
        public static byte[] GetFile(string FileId)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(3, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    cmd.CommandText = "spFileStore_GetFile @FileId"; //liest aus der Tabelle FileStore
                    cmd.Parameters.Add("@FileId", System.Data.SqlDbType.NVarChar, FileIdLength).Value = FileId;

                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return DALH.GetValue<byte[]>(dr, "Data");
                        }
                    }
                }
            }
            return null;
        }

        public static bool AddFile(string Beschreibung, string Node, string FileId, byte[] Data,
            SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "spFileStore_AddFile @Beschreibung, @Node, @FileId, @Data";
                cmd.Parameters.Add("@Beschreibung", System.Data.SqlDbType.NVarChar, 50).Value = Beschreibung;
                cmd.Parameters.Add("@Node", System.Data.SqlDbType.NVarChar, 25).Value = Node;
                cmd.Parameters.Add("@FileId", System.Data.SqlDbType.NVarChar, FileIdLength).Value = FileId;
                cmd.Parameters.Add("@Data", System.Data.SqlDbType.VarBinary).Value = Data;

                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public static bool DeleteFile(string FileId,
            SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Transaction = st;
                cmd.Connection = cn;
                cmd.CommandText = "spFileStore_DeleteFile @FileId";
                cmd.Parameters.Add("@FileId", System.Data.SqlDbType.NVarChar, FileIdLength).Value = FileId;

                // False when no row with this id was removed.
                return cmd.ExecuteNonQuery() >= 1;
            }
        }

        /// <summary>
        /// Reads every id in FileStore, unfiltered; duplicates collapse in the set, and because no
        /// transaction is attached, SqlClient rejects the command if cn has a pending local
        /// transaction.
        /// </summary>
        public static HashSet<string> GetFileIdsInUPB(SqlConnection cn)
        {
            HashSet<string> ret = new HashSet<string>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.CommandText = "SELECT FileId FROM FileStore";
                using (var dr = cmd.ExecuteReader())
                {
                    while(dr.Read())
                    {
                        ret.Add(DALH.GetValue<string>(dr, "FileId"));
                    }
                }
            }

            return ret;
        }

        internal static void ShrinkUpdDatabase(string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    // The database name is fixed in the text, so the connection string only
                    // selects the server and the login.
                    cmd.CommandText = $"DBCC SHRINKDATABASE (HD_Upd)";
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
