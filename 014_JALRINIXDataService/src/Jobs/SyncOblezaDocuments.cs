/*
 * Downloads pending archive documents from a remote archive service and stores them in a
 * year-based document database. FetchData reads the pending OblezaDokument rows, loads the
 * document database connections into the DocumentStore cache and makes sure a database exists for
 * the current year. It then runs SaveOblezaDocument once for every linked DokumentPoco, each in
 * its own transaction. SaveOblezaDocument calls FetchAndStoreDokumentInDokDB, which requests the
 * document with retries, decodes it from Base64, checks the PDF header and adds it to the store.
 * On success the DokumentPoco is pointed at the stored data; on failure it is flagged only once it
 * is too old.
 */
using ElroZo;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP;
using System;
using System.Data;
using System.Linq;
using Obleza.DB.DAO;
using JALRINIX.DataService.Modules.SAP;
using ScanDAL;
using JALRINIX.DataService.Modules.SAP.ArchiveDocDownload;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using Obleza.DB;

namespace JALRINIX.DataService.Jobs
{
    public class SyncOblezaDocuments : SyncOblezaJob
    {
        /// <summary>
        /// Age limit in days for failed downloads: a document whose Zeitpunkt is earlier than now
        /// minus 60 days is marked DownloadFehlerhaft. For example, a Zeitpunkt 61 days ago is
        /// flagged, while one 59 days ago is left pending for a later run.
        /// </summary>
        public const int MAX_DOWNLOAD_PERIOD = 60;

        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IOblezaDokumentDao _oblezaDokDao;
        private readonly IBelegDao _belegDao;
        private readonly IDokumentDao _dokDao;
        private readonly IDokumentDBInfoDao _dokdbInfoDao;

        /// <summary>
        /// Only OblezaInit creates this client, so OblezaInit must have run before any download;
        /// Dispose uses ?. because the client may never have been created.
        /// </summary>
        private ArchiveDocDownloadClient _dokservice;
        protected override JALRINIX.Common.Model.Poco.OblezaSyncTypeEnum OblezaSyncType => OblezaSyncTypeEnum.ArchArchiveDocsDownload;
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.OblezaUnit_DocPropsFromECM;
        
        public SyncOblezaDocuments(ITransactionManagerSingleDS txManager, IOblezaDokumentDao oblezaDokDao, IBelegDao belegDao, IDokumentDao dokDao, IDokumentDBInfoDao dokDBInfoDao)
        {
            _txManager = txManager;
            _oblezaDokDao = oblezaDokDao;
            _belegDao = belegDao;
            _dokDao = dokDao;
            _dokdbInfoDao = dokDBInfoDao;
        }

        protected override void OblezaInit()
        {
           _dokservice = new ArchiveDocDownloadClient(Einstellungen);
        }        

        public override void Dispose()
        {
            _dokservice?.Close();
        }

        protected override JobResult FetchData()
        {
            // Taken once per run, so every document stored in this run gets the same timestamp and
            // storage year, even if the run crosses midnight or a year boundary.
            var dtNow = DateTime.Now;
            var dokumente = _oblezaDokDao.ReadAllPending(true);
            if (dokumente.Count == 0)
            {
                Logger.LogInformation($"Es gibt keine zum Download ausstehenden Dokumente");
                return JobResult.CreateSuccess(null);
            }



            // load dokdbsinfo from database
            // to cache db connects in DokumentStore
            _dokdbInfoDao.ReadAll(true).ToList().ForEach(n => ElroZo.DocumentStore.UpdateDokDB(n, _dokdbInfoDao));

            // Read again after the cache is filled; if no row matches the current year, a database
            // for that year is created before any document is stored with dtNow.Year.
            var localDokDBs = _dokdbInfoDao.ReadAll(true);
            if (!localDokDBs.Any(n => n.Jahr == dtNow.Year))
            {
                ElroZo.DocumentStoreConnector.Instance.CreateOrUpdateDokDB(ElroZo.DocumentStoreConnector.Instance, dtNow.Year, _dokdbInfoDao);
            }
            foreach (var herbadok in dokumente)
            {
                var verknuepfteDokumente = _dokDao.FindByFKeyOblezaDokument(herbadok);
                // One OblezaDokument can be linked to several DokumentPoco rows, and each of them
                // is downloaded and stored separately.
                foreach (var dok in verknuepfteDokumente.ToList())
                {
                    // Each linked document gets its own transaction, so a failure rolls back only
                    // that document's update and the loop goes on with the next one.
                    try
                    {
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                        Logger.LogInformation($"Lade OblezaDokument {herbadok.ArchiveId} {herbadok.ArchiveDocumentTyp} {herbadok.ArchiveDocumentId} " +
                                                                                              $"für Dokument {dok.DokumentNr} vom {dok.Zeitpunkt} ...");


                        // Download and store errors are caught inside FetchAndStoreDokumentInDokDB
                        // and returned as a failed result, so this catch mostly sees errors from
                        // the lookup and the updates in SaveOblezaDocument.
                        SaveOblezaDocument(dtNow, herbadok, dok);
                        _txManager.CommitTransaction();


                    }
                    catch (Exception e)
                    {
                        _txManager.RollbackTransaction();
                        Logger.LogError(e, $"Fehler beim Laden des OblezaDokumentes.");
                    }
                    
                }
            }
            // Reports success even when single documents failed; those failures are only logged
            // and their documents stay pending.
            return JobResult.CreateSuccess(null);            
        }

        private void SaveOblezaDocument(DateTime dtNow, OblezaDokumentPoco herbadok, DokumentPoco dokument)
        {
            // The failure results set no Result, so the cast gives null for them, and null selects
            // the failure branch below.
            var result = FetchAndStoreDokumentInDokDB(herbadok, dokument, dtNow.Year, _dokdbInfoDao).Result as DocumentStore.DBDokumentStoreResult;
            if(result != null && dokument != null)
            {
                // Maps the store's database name back to its DokumentDBInfo row to get the number
                // that is saved on the document.
                dokument.DokumentDBInfoNr = _dokdbInfoDao.FindOneByName(result.DokumentDB.Name).DokumentDBInfoNr;
                dokument.DokumentdatenId = result.DokumentId;
                // Zeitpunkt is overwritten only on success, so on failure the age check measures
                // from the value the document already had.
                dokument.Zeitpunkt = dtNow;
                _dokDao.Update(dokument);
            }
            else
            {
                if(dokument != null)
                {
                    // Uses the current clock rather than dtNow. With Zeitpunkt 70 days ago, 70 >
                    // 60, so the document is flagged; with 10 days ago it is left unchanged.
                    if(dokument.Zeitpunkt < DateTime.Now.AddDays(-MAX_DOWNLOAD_PERIOD))
                    {
                        Logger.LogWarning("Dokument {DokumentNr} {ArchiveId} {ArchiveDocumentTyp} {ArchiveDocumentId} ist älter als {Period} Tage und wird als fehlerhaft markiert.",
                            dokument.DokumentNr,
                            herbadok.ArchiveId,
                            herbadok.ArchiveDocumentTyp,
                            herbadok.ArchiveDocumentId,
                            MAX_DOWNLOAD_PERIOD);

                        dokument.DownloadFehlerhaft = true;
                        _dokDao.Update(dokument);
                    }
                }
            }
        }


        /// <summary>
        /// Lädt OblezaDokument von der Schnittstelle herunter und speichert in Dokumentendatenbank
        /// </summary>
        private JobResult FetchAndStoreDokumentInDokDB(OblezaDokumentPoco doc, DokumentPoco dokument, int Jahr, IDokumentDBInfoDao context)
        {
            bool bSuccess;
            ct_ArchiveDocDownloadRequest_V1 req = new ct_ArchiveDocDownloadRequest_V1();
            req.CustomerId = this.Einstellungen.WebserviceIDF;
            req.ArchiveDocumentId = doc.ArchiveDocumentId;
            req.ArchiveDocumentType = doc.ArchiveDocumentTyp;
            req.ArchiveId = doc.ArchiveId;
            try
            {
                bSuccess = false;
                // bSuccess becomes true only when the service call inside the delegate returns
                // without throwing. If DoRetry returns with no successful call, the method falls
                // through to the failure result at the end.
                var docResult = DoRetry(doc.ArchiveDocumentId + "_" + doc.ArchiveDocumentTyp, () =>
                {
                    var result = this._dokservice.ArchiveDocDownload_O(req);
                    bSuccess = true;
                    return result;
                });
                if (bSuccess)
                {
                    byte[] Ar;
                    // Invalid Base64 throws a FormatException, which the catch below logs before
                    // the generic failure result is returned.
                    Ar = Convert.FromBase64String(docResult.DocumentSource);

                    if (!IsPdf(Ar))
                    {
                        Logger.LogWarning("Dokument {DokumentNr} | {ArchiveId} {ArchiveDocumentTyp} {ArchiveDocumentId} ist kein gültiges PDF.", dokument.DokumentNr, doc.ArchiveId, doc.ArchiveDocumentTyp, doc.ArchiveDocumentId);
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status = "Fehler beim Herunterladen des Dokuments."
                        };
                    }

                    // The store result becomes the payload of the success result, which
                    // SaveOblezaDocument casts to DBDokumentStoreResult.
                    return JobResult.CreateSuccess(DocumentStore.AddToStore(Ar, Jahr, context));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unbekannter Fehler beim Download des Dokumentes {DokumentNr} | {ArchiveId} {ArchiveDocumentTyp} {ArchiveDocumentId}",
                    dokument.DokumentNr,
                    doc.ArchiveId,
                    doc.ArchiveDocumentTyp,
                    doc.ArchiveDocumentId
                );
            }


            // Reached when no call succeeded or when any exception was caught above.
            return new JobResult
            {
                ActionResult = false,
                MarkAsCompleted = false,
                BeSilent = false,
                Status = "Fehler beim Herunterladen des Dokuments."
            };
        }

        /// <summary>
        /// This job works only from the pending list, so fetching by time span is rejected.
        /// </summary>
        protected override bool FetchSpan(DateTime @from, DateTime to)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compares the first five bytes with the "%PDF-" signature. Because the length must be
        /// greater than five, an array holding exactly those five bytes returns false.
        /// </summary>
        public static bool IsPdf(byte[] toTest)
        {
            var pdfHeader = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D }; // %PDF-
            return toTest.Length > 5 && toTest.AsSpan(0, 5).SequenceEqual(pdfHeader);
        }
    }
}
