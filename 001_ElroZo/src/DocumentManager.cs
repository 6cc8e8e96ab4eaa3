/*
 * Turns scan data into PDF bytes and stores and attaches documents through the document store and
 * the host-supplied connector. It also runs a client liveness scheme against SQL Server stored
 * procedures. That part shares static state: ClientAliveSystem_GetId fills in the client name,
 * node and id, the loop started by ClientAliveSystem_StartThread re-registers whenever the id is
 * no longer alive, and the mark, give-back and delete calls for temporary scans send that current
 * id. ClientAliveSystem_Shutdown sets the stop flag so the loop ends, then retires the id. Every
 * database call opens its own connection from DocumentManagerConnector.ConnStr.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Data.SqlClient;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Runtime.ExceptionServices;
using QUAVABEX.Threading;

namespace ElroZo
{
    public static class DocumentManager
    {
        /// <summary>
        /// Type codes are compared by exact, case-sensitive string equality in IsResizeType and in
        /// the XPS checks below.
        /// </summary>
        public const String DOKUMENTTYP_TIFF        = "TIFF";
        public const String DOKUMENTTYP_GIF         = "GIF";
        public const String DOKUMENTTYP_XPS         = "XPS";

        /// <summary>
        /// Seconds the alive loop waits between liveness checks.
        /// </summary>
        const int WAITSECONDS = 20;

        /// <summary>
        /// True only for "GIF" and "TIFF"; "XPS", lowercase forms and null all give false.
        /// </summary>
        public static Boolean IsResizeType(String Type)
        {
            if (Type == DOKUMENTTYP_GIF || Type == DOKUMENTTYP_TIFF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a PDF with one A4 page per image. Each XPS entry is expanded into one GIF per
        /// page, and every other entry is taken as a single image. Optional extra pages follow at
        /// the end, unrotated, and the document is saved to a memory stream and returned as bytes.
        /// </summary>
        public static Byte[] GetPDFFromScanData(List<ScanDAL.ScanData> lstSDA, List<byte[]> lstOptionalBeleg, Dispatcher CurrentDispatcher)
        {
            EO.Pdf.Runtime.AddLicense("EO_PDF_LICENSE_KEY");
            EO.Pdf.PdfDocument doc = new EO.Pdf.PdfDocument();

            Exception workerError = null;
            // The scan pages are processed on a separate STA thread, the apartment WPF objects
            // require, and the caller blocks on Join until that thread ends.
            Thread t = new Thread(() =>
            {
              try
              {
                // hole alle Dokumente
                foreach (ScanDAL.ScanData sd in lstSDA)
                {
                    if (sd.Typ == DOKUMENTTYP_XPS)
                    {
                        KeyValuePair<XpsDocument, Uri> xps = ScanDAL.XPSHelper.GetXpsFromByteArray(sd.ImageBytes);
                        // speichere die einzelnen Seiten des Dokuments
                        List<byte[]> lstBytes = ScanDAL.XPSHelper.GetAllPagesAsGIFFromXPS(xps.Key, CurrentDispatcher);

                        for (int i = 0; i < lstBytes.Count; i++)
                        {
                            AddPage(doc, lstBytes[i], sd.Rotation);
                            // Each page array, and then the list, is dropped once drawn so those
                            // references no longer hold the images while the next pages are
                            // processed.
                            lstBytes[i] = null;
                        }
                        lstBytes = null;
                        // The package URI is released only after all its pages are drawn. If an
                        // exception occurs earlier, the release is skipped and the error goes to
                        // workerError.
                        ScanDAL.XPSHelper.ReleaseUri(xps.Value);
                    }
                    else
                    {
                        AddPage(doc, sd.ImageBytes, sd.Rotation);
                    }
                }
              }
              catch (Exception ex)
              {
                // Exceptions do not cross from the worker to the caller by themselves, so the
                // exception is stored here and rethrown on the calling thread after Join.
                workerError = ex;
              }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start2("GetPDFFromScanData");
            t.Join();
            if (workerError != null)
            {
                // ExceptionDispatchInfo rethrows with the worker's original stack trace instead of
                // starting a new one.
                ExceptionDispatchInfo.Capture(workerError).Throw();
            }
            // notfalls die optionalen Beleg anfügen
            if (lstOptionalBeleg != null)
            {
                for (int i = 0; i < lstOptionalBeleg.Count; i++)
                {
                    // Optional pages are added on the calling thread after the scan pages, always
                    // with rotation 0.
                    AddPage(doc, lstOptionalBeleg[i], 0);
                }
            }

            using (MemoryStream me = new MemoryStream())
            {
                doc.Save(me);
                return me.ToArray();
            }
        }

        /// <summary>
        /// Adds one A4 page and draws the image on it. Only a rotation of exactly 180 flips the
        /// image; any other value draws it as stored. Pixel sizes are turned into points by
        /// dividing by 96 and multiplying by 72.
        /// </summary>
        private static void AddPage(EO.Pdf.PdfDocument doc, byte[] bytes, int rotation)
        {
            EO.Pdf.PdfPage page = doc.Pages.Add();
            page.Size = new EO.Pdf.Drawing.PdfSize(EO.Pdf.PdfPageSizes.A4.Width, EO.Pdf.PdfPageSizes.A4.Height);

            System.Drawing.Image img = null;
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                img = System.Drawing.Image.FromStream(ms);
                if (rotation == 180)
                {
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                }
                EO.Pdf.Contents.PdfImageContent ic = new EO.Pdf.Contents.PdfImageContent(new EO.Pdf.Drawing.PdfImage(img));

                // berechne Skalierung
                double x = 793.7 / img.Width;
                double y = 1122.5 / img.Height;
                // x and y are the ratios of the limits 793.7 and 1122.5 to the pixel width and
                // height. When both are at least 1, the image keeps its natural size and is
                // centered in 590 × 830: a 400 × 300 px image becomes 300 × 225 pt, placed at
                // (145, 302.5).
                if (x >= 1 && y >= 1)
                {
                    // alles ok, nichts skalieren, nur das Bild zentrieren
                    ic.GfxMatrix.Translate((590 - img.Width / 96f * 72f) / 2, (830 - img.Height / 96f * 72f) / 2);
                    ic.GfxMatrix.Scale(img.Width / 96f * 72f, img.Height / 96f * 72f);
                }
                else
                {
                    // ok, auf Bildausschnitt um den gleichen Faktor verkleinern
                    ic.GfxMatrix.Translate(Math.Max(0, (595.27f - (float)Math.Min(x, y) * img.Width / 96f * 72f) / 2), Math.Max(0, (841.88f - (float)Math.Min(x, y) * img.Height / 96f * 72f) / 2));
                    // In this branch the smaller ratio shrinks both sides equally, and the offset
                    // centers the result in 595.27 × 841.88, never going below 0. For 1600 × 1200
                    // px, x ≈ 0.496 and y ≈ 0.935, so the image becomes about 595.3 × 446.5 pt at
                    // offset (0, 197.7).
                    ic.GfxMatrix.Scale((float)Math.Min(x, y) * img.Width / 96f * 72f, (float)Math.Min(x, y) * img.Height / 96f * 72f);
                }
                page.Contents.Add(ic);
            }
        }

        // wird der Beleg aktuell in Bereichen angezeigt in dem es
        // Dokumente gibt, kann ein Dokument hinzugefügt werden.
        public static ScanDAL.IDokument AddDocument(DocumentManagerConnector conn, ScanDAL.IDokumentZuordnung dz, Byte[] data, String type, int Pages, int Rotation, int Jahr, object context)
        {
            // The bytes are stored first because the returned id and database info are what the
            // new document record points to.
            DocumentStore.DBDokumentStoreResult res = DocumentStore.AddToStore(data, Jahr, context);

            // GetIDokument and AddToDokument are host-supplied delegates on conn and must be
            // assigned before this call.
            ScanDAL.IDokument dk = conn.GetIDokument();
            dk.DokumentdatenId = res.DokumentId;
            dk.DokumentDBInfo2 = res.DokumentDB;
            dk.Typ = type;
            if (dk.Typ == DocumentManager.DOKUMENTTYP_XPS)
            {
                // For XPS documents IstDemo takes the current
                // DocumentManagerConnector.IsRegistered value; other types leave it as the new
                // object has it.
                dk.IstDemo = DocumentManagerConnector.IsRegistered;
            }
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            dk.Rotation = Rotation;
            // The same filled object is attached to the assignment dz and then handed to the
            // connector.
            dz.AddDokument(dk);

            conn.AddToDokument(dk);

            return dk;
        }

        // wird der Beleg aktuell in Bereichen angezeigt in dem es
        // Dokumente gibt, kann ein Dokument hinzugefügt werden.
        public static ScanDAL.IDokument UpdateDocument(ScanDAL.IDokumentZuordnung dz, ScanDAL.IDokument dk, Byte[] data, 
            String type, int Pages, int Jahr, object context)
        {
            // Stores the new bytes and repoints the existing record at them. Rotation and IstDemo
            // keep their values, nothing goes to the connector, and the same object is returned.
            DocumentStore.DBDokumentStoreResult res = DocumentStore.AddToStore(data, Jahr, context);
            dk.DokumentdatenId = res.DokumentId;
            dk.DokumentDBInfo2 = res.DokumentDB;
            dk.Typ = type;
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            return dk;
        }
        #region Methoden für Client zwischen Documenten zustellen

        // liefert das Dokument aus der Datenbank zurück
        public static Byte[] GetDocument(ScanDAL.IDokumentDBInfo dokumentDBInfo, int DokumentId)
        {
            // Reads the bytes back using the database info and id saved by AddDocument or
            // UpdateDocument.
            return DocumentStore.GetFromStore(dokumentDBInfo, DokumentId);
        }
        #endregion

        #region Verwaltung des Client-Alive-Systems

        /// <summary>
        /// Set by Shutdown to stop the alive loop; read by the loop and by the wait between checks.
        /// </summary>
        static bool ClientAliveSystem_bShutdown = false;
        /// <summary>
        /// Null until a registration returns a row; the loop uses null as the sign that no
        /// registration has succeeded yet.
        /// </summary>
        static string ClientAliveSystem_ClientName = null;
        static string ClientAliveSystem_Node = null;
        /// <summary>
        /// Current registration id, sent with every alive, mark, give-back and delete call; -1
        /// before registration and after Die.
        /// </summary>
        static Int64 ClientAliveSystem_ClientAliveSystemId = -1;

        // Ermittelt die ClientAliveSystemId zum aktuellen Client
        public static void ClientAliveSystem_GetId()
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                // Each call sends a fresh GUID as @ThreadId and a node made of machine name,
                // underscore and process id, e.g. "PC01_4711".
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ThreadId", System.Data.SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Node", System.Data.SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + Process.GetCurrentProcess().Id.ToString();
                    cmd.Parameters.Add("@KillOther", System.Data.SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", System.Data.SqlDbType.Bit).Value = false;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only a returned row updates the three fields; with no row they keep
                        // their previous values. A NULL id becomes 0 through GetValue.
                        if (dr.Read())
                        {
                            ClientAliveSystem_ClientName = dr["ClientName"].ToString();
                            ClientAliveSystem_Node = dr["Node"].ToString();
                            ClientAliveSystem_ClientAliveSystemId = DBHelper.GetValue<Int64>(dr, "ClientAliveSystemId");
                        }
                    }
                }
            }
        }

        // Ermittelt die ClientAliveSystemId zum aktuellen Client
        public static Int64? ClientAliveSystem_GetId_ForScan()
        {
            // Registers a separate scan node (suffix "_Scan", @Scan = 1) and returns its id
            // without touching the shared fields. It returns null when no row comes back, and 0
            // when the id column is NULL.
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ThreadId", System.Data.SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Node", System.Data.SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + Process.GetCurrentProcess().Id.ToString() + "_Scan";
                    cmd.Parameters.Add("@KillOther", System.Data.SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", System.Data.SqlDbType.Bit).Value = true;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return DBHelper.GetValue<Int64>(dr, "ClientAliveSystemId");
                        }
                    }
                }
            }
            return default(Int64?);
        }

        // Ermittelt die Anzahl noch nicht abgeschlossene Scans und löscht diese
        public static void ClientAliveSystem_CleanupThreads()
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                // Runs the cleanup procedure with a fixed argument of 1 and ignores any result.
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_CleanupThreads 1"))
                {
                    cmd.Connection = cn;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void ClientAliveSystem_Shutdown()
        {
            // The flag is set before Die so the loop stops within about a second. Errors from Die
            // are swallowed, and if its database call failed the id stays unchanged.
            ClientAliveSystem_bShutdown = true;
            try
            {
                ClientAliveSystem_Die();
            }
            catch { }
        }

        // Muss gestartet werden wenn der Client angemeldet wird
        public static void ClientAliveSystem_StartThread()
        {
            // Clears the stop flag so a restart after Shutdown runs again, then starts the loop on
            // its own thread.
            ClientAliveSystem_bShutdown = false;
            Thread thr = new Thread(new ThreadStart(ClientAliveSystem_Tick));
            thr.Start2("ClientAliveSystem_Tick");
        }

        /// <summary>
        /// Each round registers if there is no client name yet, waits WAITSECONDS in one-second
        /// steps, then, unless stopping, asks Alive and re-registers on false. Registration errors
        /// are swallowed, so the loop keeps running through database outages and retries next
        /// round.
        /// </summary>
        private static void ClientAliveSystem_Tick()
        {
            while (!ClientAliveSystem_bShutdown)
            {
                if (ClientAliveSystem_ClientName == null)
                {
                    try { ClientAliveSystem_GetId(); } catch { }
                }

                ClientAliveSystem_WaitForSeconds(WAITSECONDS);
                if (!ClientAliveSystem_bShutdown)
                {
                    // Prüfe ob der Client noch gültig ist... ansonsten melde dich wieder an
                    if (!ClientAliveSystem_Alive())
                    {
                        try { ClientAliveSystem_GetId(); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Sleeps one second at a time and checks the stop flag after each, so a shutdown is
        /// noticed within about a second rather than after the full wait.
        /// </summary>
        private static void ClientAliveSystem_WaitForSeconds(int seconds)
        {
            if (ClientAliveSystem_bShutdown)
            {
                return;
            }
            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                if (ClientAliveSystem_bShutdown)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// True when the alive procedure returns a non-NULL value for the current id. Any
        /// exception, such as a failed connection, gives false, which makes the loop and CheckAlive
        /// re-register.
        /// </summary>
        public static Boolean ClientAliveSystem_Alive()
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = cn;
                        cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;

                        return cmd.ExecuteScalar() != System.DBNull.Value;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same alive procedure with the same id as ClientAliveSystem_Alive and returns
        /// the same result; errors give false.
        /// </summary>
        public static Boolean ClientAliveSystem_Count()
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = cn;
                        cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;

                        return cmd.ExecuteScalar() != System.DBNull.Value;
                    }
                }
            }
            catch
            {
                return false;
            }
        }


        // Stop the whole aliveSystem
        // Muss gerufen wenn der Client abgemeldet wird
        public static void ClientAliveSystem_Die()
        {
            // Stop the ID
            _DieWithId(ClientAliveSystem_ClientAliveSystemId);
            // The id is reset only after the database call succeeds; a throw leaves the old id in
            // place.
            ClientAliveSystem_ClientAliveSystemId = -1;
        }

        // Stop the whole aliveSystem
        // Muss gerufen wenn der Client abgemeldet wird
        public static void ClientAliveSystem_DieForScan(Int64 ClientAliveSystemId)
        {
            // Stop the ID
            _DieWithId(ClientAliveSystemId);
        }


        // löscht
        public static void ClearDokumentsWithClientAliveSystemId(Int64 ClientAliveSystemId)
        {
            // Unlike the alive checks, this and the following id-based procedures let database
            // errors reach the caller.
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClearDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // aktiviert alle temporären Vorgänge
        public static void ActivateDokumentsWithClientAliveSystemId(Int64 ClientAliveSystemId)
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spActivateDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Prüft ob ein KB-Vorgang (Full Eigeninbetrieb) gestartet wurde
        public static bool CheckKBBarcodeFound(Int64 ClientAliveSystemId)
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spCheckKBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    // The scalar is cast straight to Boolean, so a NULL or missing result throws
                    // instead of reading as false.
                    return (Boolean)cmd.ExecuteScalar();
                }
            }
        }

        // Verschiebt die temporären Scans in eine andere Warteschlange
        public static void MoveTemporaryScansToOtherQueue(Int64 ClientAliveSystemId, int targetQueueId)
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spMoveTemporaryScansToOtherQueue @ClientAliveSystemId, @QueueId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = targetQueueId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Prüft ob ein LB-Vorgang (Full Eigeninbetrieb) gestartet wurde
        public static bool CheckLBBarcodeFound(Int64 ClientAliveSystemId)
        {
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spCheckLBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    // The same direct Boolean cast as in CheckKBBarcodeFound applies here.
                    return (Boolean)cmd.ExecuteScalar();
                }
            }
        }

        #region private Methoden
        // Stop the whole aliveSystem
        private static void _DieWithId(Int64 ClientAliveSystemId)
        {
            // Shared by Die and DieForScan; the id is passed on unchanged, including -1.
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Die @ClientAliveSystemId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Log of (scan id, true for mark or false for give-back, time) entries appended by the
        /// mark and give-back methods. Only the last entry is read, to skip a mark that closely
        /// follows a give-back of the same scan.
        /// </summary>
        public static List<Tuple<int, bool, DateTime>> lstMarkList = new List<Tuple<int, bool, DateTime>>();

        // Markiert ein Temporäres Dokument als mit diesem Thread bearbeitet
        public static void ClientAliveSystem_MarkTemporaryScanWithThread(int TemporaryScanId)
        {
            Tuple<int, bool, DateTime> last = lstMarkList.LastOrDefault();
            if (last != null)
            {
                // Example: give back scan 42 at time t, then mark 42 at t + 200 ms, and the method
                // returns here with no database call and no new entry; at t + 600 ms the mark goes
                // through.
                if (last.Item1 == TemporaryScanId && last.Item2 == false)
                {
                    if (DateTime.Now.Subtract(last.Item3).TotalMilliseconds < 500)
                    {
                        return;
                    }
                }
            }

            // Re-registers first if needed so the mark is sent with a live id; unlike in the loop,
            // registration errors here reach the caller.
            CheckAlive();

            // The entry is added before the database call, so it stays even if the call fails.
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, true, DateTime.Now));

            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_MarkTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;
                    String s = cmd.ExecuteScalar().ToString();
                }
            }
        }

        private static void CheckAlive()
        {
            // Überprüfen ob der Client noch lebt
            if (!ElroZo.DocumentManager.ClientAliveSystem_Alive())
            {
                ClientAliveSystem_GetId();
            }
        }

        // Gibt ein Temporäres Dokument zurück
        public static void ClientAliveSystem_GiveBackTemporaryScanWithThread(int TemporaryScanId, int SortOrderId)
        {
            // Recorded as a give-back (false) before the database call, which arms the 500 ms skip
            // in the mark method for this scan.
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, false, DateTime.Now));

            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GiveBackTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId, @SortOrderId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;
                    cmd.Parameters.Add("@SortOrderId", System.Data.SqlDbType.Int).Value = SortOrderId;
                    String s = cmd.ExecuteScalar().ToString();
                }
            }
        }

        // Löscht ein Temporäres Dokument
        public static void ClientAliveSystem_DeleteTemporaryScanWithThread(int TemporaryScanId)
        {
            // Deletes with the current id, makes no alive check first and adds no entry to
            // lstMarkList.
            using (SqlConnection cn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_DeleteTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #endregion
    }


}
