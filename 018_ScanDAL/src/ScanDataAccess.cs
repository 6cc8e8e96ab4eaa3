/*
 * Writes scanned images and their recognized numbers to SQL Server and adjusts stored scans.
 * UploadImage retries UploadImageImpl after deadlocks. UploadImageImpl serializes uploads with an
 * exclusive table lock inside a transaction and inserts through a stored procedure that returns
 * the new id. UpdateImagePosition and UpdateQueueDok change the sort order and rotation of an
 * existing TemporaryScan row, each on a connection the caller has already opened.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;



namespace ScanDAL
{
    public static class ScanDataAccess
    {
        /// <summary>
        /// Returns a fixed identifier, and the connection argument is not read.
        /// </summary>
        public static string GetScannerId(SqlConnection cn)
        {
            return "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0001";
        }

        public static void SetScannerId(SqlConnection cn, string id)
        {
        }


        /// <summary>
        /// Retries without a limit while the exception message contains "deadlock" in any letter
        /// case, and rethrows every other exception. Arguments are passed on in a different order,
        /// with SortIndex before QueueId.
        /// </summary>
        public static int UploadImage(ScanData sd, SqlConnection cn, int QueueId, long lAliveId, int SortIndex = (-50000))
        {
            while (true)
            {
                try
                {
                    return UploadImageImpl(sd, cn, SortIndex, QueueId, lAliveId);
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToLower().Contains("deadlock"))
                    {
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        private static int UploadImageImpl(ScanData sd, SqlConnection cn, int SortIndex, int QueueId, long lAliveId)
        {
            // Everything below runs in one ReadCommitted transaction, so the connection must have
            // no other pending transaction.
            using (SqlTransaction tr = cn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                // The TABLOCKX,HOLDLOCK read takes an exclusive lock on TempLockTable and keeps it
                // until commit or rollback, so concurrent uploads run one after another. Waiting
                // is capped at 20000 ms by LOCK_TIMEOUT, inside the 25-second command timeout.
                using (SqlCommand cmdLockRows = new SqlCommand("SET LOCK_TIMEOUT 20000; SELECT * FROM TempLockTable WITH(TABLOCKX,HOLDLOCK)"))
                {
                    cmdLockRows.CommandTimeout = 25;
                    cmdLockRows.Transaction = tr;
                    cmdLockRows.Connection = cn;

                    cmdLockRows.ExecuteNonQuery();

                }

                int ret;
                using (SqlCommand cmd = new SqlCommand("exec spInsTemporaryScan @SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation"))
                {
                    cmd.Transaction = tr;
                    cmd.Connection = cn;

                    cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = (object)(SortIndex);
                    cmd.Parameters.Add("@QueueId", SqlDbType.Int).Value = (object)QueueId;
                    // An alive id of -1 is sent as NULL, and null image variants and numbers
                    // likewise become DBNull.
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = lAliveId == -1 ? DBNull.Value : (object)lAliveId;
                    cmd.Parameters.Add("@Typ", SqlDbType.NVarChar, 10).Value = (object)sd.Typ;
                    cmd.Parameters.Add("@ImageBytes", SqlDbType.VarBinary).Value = (object)(sd.ImageBytes);

                    cmd.Parameters.Add("@ImageBytesLowRes", SqlDbType.VarBinary).Value = sd.BitmapLowRes ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@ImageBytesHighRes", SqlDbType.VarBinary).Value = sd.BitmapHighRes ?? (object)DBNull.Value;

                    cmd.Parameters.Add("@SVNr", SqlDbType.NVarChar, 50).Value = sd.SvNr ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = sd.RezeptNr ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 50).Value = sd.SgNr ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@NAR", SqlDbType.NVarChar, 50).Value = sd.NAR ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@HERNAR", SqlDbType.NVarChar, 50).Value = sd.HERNAR ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@Rotation", SqlDbType.Int).Value = sd.Rotation;

                    var res = cmd.ExecuteScalar();

                    // Returning here skips Commit, so disposing the transaction rolls back the
                    // insert and the caller receives 0.
                    if (res == null || res == DBNull.Value)
                    {
                        return 0;
                    }

                    // The scalar is parsed through its string form, so a non-integer result throws
                    // before Commit and the insert is rolled back.
                    ret = int.Parse(res.ToString());
                }

                tr.Commit();
                return ret;
            }
        }

        /// <summary>
        /// Runs outside any transaction, so it cannot be called while cn has a pending local
        /// transaction. An unknown id updates no row and raises no error.
        /// </summary>
        public static void UpdateImagePosition(int TemporaryScanId, SqlConnection cn, int SortIndex = (-50000))
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE TemporaryScan SET SortOrderId = @SortOrderId WHERE TemporaryScanId = @TemporaryScanId"))
            {
                cmd.Connection = cn;
                cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = (object)SortIndex;
                cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = (object)TemporaryScanId;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores a new rotation value for one TemporaryScan row, under the same connection rules
        /// as UpdateImagePosition.
        /// </summary>
        public static void UpdateQueueDok(int TemporaryScanId, SqlConnection cn, int rotation)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE TemporaryScan SET Rotation = @Rotation WHERE TemporaryScanId = @TemporaryScanId"))
            {
                cmd.Connection = cn;
                cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = (object)TemporaryScanId;
                cmd.Parameters.Add("@Rotation", SqlDbType.Int).Value = rotation;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
