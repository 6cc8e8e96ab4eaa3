/*
 * Reads and maintains a queue of temporary scans in a SQL Server database reached through
 * DocumentManagerConnector.ConnStr. Each method opens its own connection and disposes it before
 * returning. Both queue reads return the rows of one queue that have no ClientAliveSystemId,
 * ordered by SortOrderId and then TemporaryScanId. One read returns all fields including image
 * bytes; the other returns only the ordering keys. Read methods and the changeset query swallow
 * errors and return null or "NULL", and ReorderQueue returns false. The delete, node, upload and
 * position methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ElroZo;
using QUAVABEX.Logging;
using CommonServiceLocator;
using ScanDAL;
using D = ScanDAL.ScanDataAccess;

namespace JALRINIX.Client.Data
{
    public class HDDocumentManagerService : IDocumentManagerService
    {
        public void AddDocument(IDokument dok)
        {
        }

        /// <summary>
        /// Returns the full rows of queue iQueue, or null if anything fails, whether opening the
        /// connection, running the query or casting a column. An empty queue gives an empty list.
        /// </summary>
        public List<DTemporaryScan> GetDocumentQueue(int iQueue)
        {
            try
            {
                List<DTemporaryScan> alDTemporaryScan = new List<DTemporaryScan>();
                using (SqlConnection oCon = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    oCon.Open();

                    // READPAST skips rows that other transactions hold locked instead of waiting
                    // for them, so rows being written or deleted at that moment are left out of
                    // this read.
                    using (var command =
                        new SqlCommand("SELECT * FROM TemporaryScan with(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", oCon))
                    {
                        command.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var oDTemporaryScan = new DTemporaryScan();
                                oDTemporaryScan.TemporaryScanId = GetValue<Int32>(dr, "TemporaryScanId");
                                oDTemporaryScan.SortOrderId = GetValue<Int32>(dr, "SortOrderId");
                                oDTemporaryScan.Typ = GetValue<string>(dr, "Typ");
                                oDTemporaryScan.SVNummer = GetValue<string>(dr, "SVNr");
                                oDTemporaryScan.RezeptNummer = GetValue<string>(dr, "RezeptNr");
                                oDTemporaryScan.VignetteNummer = GetValue<string>(dr, "SGVignetteNr");
                                oDTemporaryScan.NAR = GetValue<string>(dr, "NAR");
                                oDTemporaryScan.HERNAR = GetValue<string>(dr, "HERNAR");
                                oDTemporaryScan.Rotation = GetValue<Int32>(dr, "Rotation");
                                // ImageBytes is cast directly, so a NULL in that column throws and
                                // the whole read returns null. The low and high resolution columns
                                // go through GetValue and simply read as null.
                                oDTemporaryScan.Data = (Byte[])dr["ImageBytes"];
                                oDTemporaryScan.DataLowRes = GetValue<byte[]>(dr, "ImageBytesLowRes");
                                oDTemporaryScan.DataHighRes = GetValue<byte[]>(dr, "ImageBytesHighRes");

                                alDTemporaryScan.Add(oDTemporaryScan);
                            }
                        }
                    }
                }

                return alDTemporaryScan;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns Changeset and Zeilen joined by two underscores, so 17 and 4 give "17__4". Only
        /// the first row is used. If there is no row or anything fails, the result is "NULL".
        /// </summary>
        public string GetDocumentQueueChangeset()
        {
            try
            {
                using (SqlConnection oCon = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    oCon.Open();
                    // READPAST lets this query return at once even while other sessions hold the
                    // changeset row locked; a locked row is skipped.
                    using (SqlCommand command = new SqlCommand("SELECT cast(Changeset as varchar(50)) + '__' + cast(Zeilen as varchar(50)) FROM TemporaryScanChangeset WITH(READPAST)", oCon))
                    {
                        object result = command.ExecuteScalar();
                        if (result == null)
                            return "NULL";

                        return result.ToString();
                    }

                }
            }
            catch (Exception Ex)
            {
                return "NULL";
            }

        }

        /// <summary>
        /// Uses the same filter and order as GetDocumentQueue but reads only the two ordering keys.
        /// All other fields of each DTemporaryScan keep their defaults, and no image bytes are
        /// loaded.
        /// </summary>
        public List<DTemporaryScan> GetDocumentQueueOrderOnly(int iQueue)
        {
            try
            {
                List<DTemporaryScan> alDTemporaryScan = new List<DTemporaryScan>();
                using (SqlConnection oCon = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    oCon.Open();
                    using (SqlCommand command = new SqlCommand("SELECT SortOrderId, TemporaryScanId FROM TemporaryScan WITH(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", oCon))
                    {
                        command.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var oDTemporaryScan = new DTemporaryScan();
                                oDTemporaryScan.TemporaryScanId = GetValue<Int32>(dr, "TemporaryScanId");
                                oDTemporaryScan.SortOrderId = GetValue<Int32>(dr, "SortOrderId");
                                alDTemporaryScan.Add(oDTemporaryScan);
                            }
                        }
                    }
                }
                return alDTemporaryScan;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs spReOrderQueue up to ten times. A failure whose message contains "deadlock" in any
        /// casing is retried at once. Any other failure returns false immediately, success returns
        /// true, and ten deadlocks in a row return false.
        /// </summary>
        public bool ReorderQueue()
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    using (SqlConnection dbConnection = new SqlConnection(DocumentManagerConnector.ConnStr))
                    {
                        dbConnection.Open();
                        using (SqlCommand command = new SqlCommand("exec spReOrderQueue", dbConnection))
                        {
                            command.ExecuteNonQuery();
                            return true;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Ex.Message.ToLower().Contains("deadlock"))
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        public void RemoveTemporaryDocument(int Id)
        {
            using (SqlConnection dbConnection = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                dbConnection.Open();
                // DEADLOCK_PRIORITY 5 raises this session's priority, so SQL Server prefers
                // another session as the deadlock victim. An Id that has no row deletes nothing
                // and does not fail.
                using (SqlCommand command = new SqlCommand("SET DEADLOCK_PRIORITY 5; DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId", dbConnection))
                {
                    command.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = Id;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void RemoveAllTemporaryDocument(int iQueue)
        {
            using (SqlConnection dbConnection = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                dbConnection.Open();
                // The whole queue is deleted by the stored procedure. As with the single delete,
                // any error goes to the caller.
                using (SqlCommand command = new SqlCommand("spDeleteTemporaryDocumentQueue @QueueId", dbConnection))
                {
                    command.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the distinct node names found in ClientAliveSystem as one comma-separated
        /// string, or an empty string when there are none.
        /// </summary>
        public static string GetActiveDBNodes()
        {
            string sNodes = string.Empty;
            using (SqlConnection dbConnection = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                dbConnection.Open();

                // Alive Thread einmalig aufräumen
                using (SqlTransaction dbTransaction = dbConnection.BeginTransaction())
                using (var comm = new SqlCommand())
                {
                    comm.Connection = dbConnection;
                    comm.Transaction = dbTransaction;
                    // The cleanup procedure and the select below share one transaction, so the
                    // nodes are read after the cleanup and both are committed together.
                    comm.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                    comm.ExecuteNonQuery();

                    // In LIKE, underscores are wildcards, so this pattern also excludes names that
                    // have any single character in place of either underscore around UPD.
                    comm.CommandText = "SELECT Node FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'";
                    using (SqlDataReader dr = comm.ExecuteReader())
                    {
                        var nodes = new List<string>();
                        while (dr.Read())
                        {
                            var node = dr["Node"] as string;

                            // Everything from the last underscore onward is cut off, so
                            // "PC01_4711" and "PC01_12" both become "PC01" and are listed once. A
                            // name without an underscore, or whose only underscore is its first
                            // character, is kept whole.
                            int iStart = -1;
                            if ((iStart = node.LastIndexOf('_')) > 0)
                            {
                                node = node.Substring(0, iStart);
                            }

                            if (!nodes.Contains(node))
                            {
                                nodes.Add(node);
                            }
                        }

                        sNodes = String.Join(", ", nodes.ToArray());
                    }
                    dbTransaction.Commit();
                }
            }

            return sNodes;
        }

        public int UploadImage(ScanData sd, int QueueId, long lAliveId, int SortIndex)
        {
            using (SqlConnection oCon = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                oCon.Open();
                // The open connection is handed to ScanDataAccess.UploadImage together with the
                // queue, alive id and sort index, and its int result is returned unchanged.
                return D.UploadImage(sd, oCon, QueueId, lAliveId, SortIndex);
            }
        }

        public void UpdateImagePosition(int TemporaryReference, int SortIndex)
        {
            using (SqlConnection oCon = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                oCon.Open();
                // The repositioning is delegated to ScanDataAccess on a fresh connection, which
                // closes as soon as the call returns.
                D.UpdateImagePosition(TemporaryReference, oCon, SortIndex);
            }
        }

        /// <summary>
        /// Maps DBNull to default(T): 0 for Int32, and null for string or byte[]. Any other value
        /// is cast directly, so a column whose type differs from T throws InvalidCastException.
        /// </summary>
        private static T GetValue<T>(SqlDataReader dr, string key)
        {
            var value = dr[key];
            if (value == DBNull.Value)
            {
                return default(T);
            }

            return (T)value;
        }
    }
}
