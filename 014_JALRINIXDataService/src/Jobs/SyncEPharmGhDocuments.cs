/*
 * Downloads the PDFs for document records that are still waiting, stores them in the document
 * archive and links each record to its stored copy. FetchData first refreshes the
 * document-database entries and makes sure one exists for the current year. For each waiting
 * record it then requests the document by type and reference number, unwraps the reply in
 * GetDocPdf, and stores real PDFs inside a serializable transaction. TraceData uses the same
 * request path for one document and writes the bytes to a log folder instead. An exception on any
 * record rolls back an open transaction and ends the run as failed.
 */
using QUAVABEX.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using JALRINIX.DataService.Modules.EpharmGh;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using RestSharp;
using System;
using System.Data;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    [PeriodicJobWithPrecondition.SyncMustBeActiveEPharmGh]
    [PeriodicJobWithPrecondition.IDFMustBeValid]
    [PeriodicJobWithPrecondition.NotInNachtmodus]
    public class SyncEPharmGhDocuments : SyncEPharmGhJob
    {
        /// <summary>
        /// Passed to EPharmGhRequest by GetArgeInfoDoc, which sends it as a POST with an XML body.
        /// </summary>
        private const string DOC_REQUEST_ENDPOINT = "/epharmgh/argeinfodocrequest";

        /// <summary>
        /// Wraps only the archive store and the record update, and is rolled back in the catch
        /// block if a step fails while a transaction is open.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IDokumentDao _dokumentDao;
        private readonly IDokumentDBInfoDao _dokdbInfoDao;

        public SyncEPharmGhDocuments(ITransactionManagerSingleDS txManager,
                              IDokumentDao dokumentDao,
                              IDokumentDBInfoDao dokDBInfoDao)
        {
            _txManager = txManager;
            _dokumentDao = dokumentDao;
            _dokdbInfoDao = dokDBInfoDao;
        }

        protected override JobResult FetchData()
        {
            var dtNow = DateService.Now;
            
            // ToList reads all entries before ForEach runs, so every existing document database is
            // refreshed before anything is added.
            _dokdbInfoDao.ReadAll(true).ToList().ForEach(n => ElroZo.DocumentStore.UpdateDokDB(n, _dokdbInfoDao));
            // The entries are read again after the refresh. If none is for dtNow.Year, one is
            // created, so on the first run of a new year AddToStore below has a database for that
            // year.
            if (!_dokdbInfoDao.ReadAll(true).Any(n => n.Jahr == dtNow.Year))
                ElroZo.DocumentStoreConnector.Instance.CreateOrUpdateDokDB(ElroZo.DocumentStoreConnector.Instance, dtNow.Year, _dokdbInfoDao);
            

            var documents = _dokumentDao.FindDokumentsToDownloadFromEPharmGH(RekoLieferantToCheckForDoc);
            foreach (var dok in documents)
            {
                try
                {
                    // This stays false unless the PDF branch is reached, and it decides whether
                    // the 60-day check below applies.
                    bool downloadOK = false;
                    string docNr = dok.EPharmGhDocumentRef;
                    // EPharmGhDocumentType is nullable and read with .Value, so a record without a
                    // type throws and ends the run through the catch block.
                    enumDocTypeDocResponse docType = ConvertDocType(dok.EPharmGhDocumentType.Value);
                    typSupplier supplier;
                    // With no branch, the first entry of SupplierList is used as is. Otherwise a
                    // new supplier gets that entry's Id and the record's branch, so the request
                    // goes to the branch.
                    if (string.IsNullOrEmpty(dok.EPharmGhSupplierBranch))
                        supplier = SupplierList.First(); // OBLEZA Hauptsitz
                    else
                        supplier = new typSupplier()
                        {
                            Id = SupplierList.First().Id,
                            Branch = dok.EPharmGhSupplierBranch
                        };

                    Logger.LogInformation(string.Format("Lade Dokument für Branch {0}: {1} {2}", supplier.Branch, docType, docNr));
                    // Request failures come back as null rather than an exception, so they fall
                    // through to the 60-day check instead of ending the run.
                    ArgeInfoDocResponse response = GetArgeInfoDoc(docType, docNr, supplier);

                    if (response != null)
                    {

                        // This is null when either level of the reply carries exceptional-case
                        // info.
                        typDocumentPdf documentPDF = GetDocPdf(response);
                        if (documentPDF != null)
                        {
                            // Bytes that fail the PDF check are only logged, and the record counts
                            // as not downloaded.
                            if (SyncOblezaDocuments.IsPdf(documentPDF.Pdf))
                            {

                                // Lade PDF in Archiv und update Dokument-DB

                                _txManager.BeginTransaction(IsolationLevel.Serializable);
                                // The document is added under the current year, which the check at
                                // the top of the method ensures exists.
                                var result = ElroZo.DocumentStore.AddToStore(documentPDF.Pdf, dtNow.Year, _dokdbInfoDao);
                                if (result != null)
                                {
                                    // The store reports the database by name, and that name is
                                    // mapped back to its info number for the record.
                                    dok.DokumentDBInfoNr = _dokdbInfoDao.FindOneByName(result.DokumentDB.Name).DokumentDBInfoNr;

                                    dok.DokumentdatenId = result.DokumentId;
                                    dok.Zeitpunkt = dtNow;
                                    _dokumentDao.Update(dok);
                                }
                                // The commit and downloadOK follow whether or not AddToStore
                                // returned a result. With null, the record keeps its old values
                                // and is not flagged.
                                _txManager.CommitTransaction();
                                downloadOK = true;
                            }
                            else
                            {
                                Logger.LogWarning("Dokument {DokumentNr} für Branch {supplier.Branch}: {docType} {docNr} ist kein gültiges PDF.", dok.DokumentNr, supplier.Branch, docType, docNr);
                            }
                        }
                    }

                    if (!downloadOK)
                    {
                        // Sollte es nicht möglich sein ein Dokument nach 60 Tagen zu laden, wird das Downloadflag gesetzt.
                        if (dok.Zeitpunkt < DateTime.Now.AddDays(-60))
                        {
                            Logger.LogWarning("Dokument {DokumentNr} für Branch {supplier.Branch}: {docType} {docNr} ist älter als {Period} Tage und wird als fehlerhaft markiert.", dok.DokumentNr, supplier.Branch, docType, docNr, 60);
                            dok.DownloadFehlerhaft = true;
                            _dokumentDao.Update(dok);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A transaction is open only if the failure happened between BeginTransaction
                    // and CommitTransaction.
                    if (_txManager.GetCurrentTransaction() != null)
                    {
                        _txManager.RollbackTransaction();
                    }
                    Logger.LogError(e, "Fehler beim Laden des EPharmGH-Dokuments. DokumentNr: {DokumentNr}", dok.DokumentNr);

                    // Returning here skips all remaining records until the next run, and
                    // MarkAsCompleted is false.
                    return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler beim Herunterladen des Dokuments." };
                }
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// The reply is unwrapped in two levels, and an exceptional-case item at either level
        /// yields null. Single and SingleOrDefault throw when an item type repeats, and the final
        /// Single throws when no PDF item exists. Those exceptions reach the catch in FetchData or
        /// TraceData.
        /// </summary>
        private typDocumentPdf GetDocPdf(ArgeInfoDocResponse response)
        {
            var exceptionItem = response.Items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
            if (exceptionItem != null)
            {
                Logger.LogInformation("ExceptionalCaseInfo: Code " + exceptionItem.ExceptionCode + " Text: " + exceptionItem.ExceptionText);
                return null;
            }

            ArgeInfoDocResponseInfoDocResponse infoDocResponse = response.Items.OfType<ArgeInfoDocResponseInfoDocResponse>().Single();

            exceptionItem = infoDocResponse.Items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
            if (exceptionItem != null)
            {
                Logger.LogInformation("ExceptionalCaseInfo: Code " + exceptionItem.ExceptionCode + " Text: " + exceptionItem.ExceptionText);
                return null;
            }

            return infoDocResponse.Items.OfType<typDocumentPdf>().Single();
        }

        /// <summary>
        /// The first lambda builds the XML body and returns docType plus docNr as a label for the
        /// request. The second stores the raw data and passes the parsed reply through. Any
        /// exception is logged as a warning and turned into a null result.
        /// </summary>
        private ArgeInfoDocResponse GetArgeInfoDoc(enumDocTypeDocResponse docType, string docNr, typSupplier supplier)
        {
            try
            {
                string traceData = string.Empty;
                return EPharmGhRequest<ArgeInfoDocResponse, ArgeInfoDocResponse>(DOC_REQUEST_ENDPOINT,
                    (request, requestId) =>
                    {
                        var body = BuildArgeInfoDocRequest(requestId, docType, docNr, supplier);

                        request.AddXmlBody(body);
                        return docType + " " + docNr;
                    },
                    (resp, rawData) =>
                    {
                        traceData = rawData;
                        return resp;
                    },
                    Method.Post);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Fehler beim Download von Dokument {doctype} {docNr}", docType, docNr);
            }
            return null;
        }

        protected override JobResult TraceData(PeriodicEPharmJobTraceArgs args)
        {
            // This turns on JSON tracing for the call before the request is made.
            TraceJson = true;

            // Without a document number, no request is made and the result is still success.
            if (!string.IsNullOrEmpty(args.TraceDocNo))
            {
                typSupplier supplier;
                if (string.IsNullOrEmpty(args.TraceSupplierBranch))
                    supplier = SupplierList.First(); // OBLEZA Hauptsitz
                else
                    supplier = new typSupplier()
                    {
                        Id = SupplierList.First().Id,
                        Branch = args.TraceSupplierBranch
                    };

                Logger.LogInformation($"Rufe ArgeInfoDocRequest für {args.TraceDocType} {args.TraceDocNo} Branch {supplier.Branch} ab");
                // TraceDocType is cast straight to the enum, so any numeric value is sent
                // unchecked.
                ArgeInfoDocResponse response = GetArgeInfoDoc((enumDocTypeDocResponse)args.TraceDocType, args.TraceDocNo, supplier);
                if (args.TraceDocNo != null && response != null)
                {
                    typDocumentPdf documentPDF = GetDocPdf(response);
                    if (documentPDF != null)
                    {
                        var path = System.IO.Path.Combine(Common.Module.Logging.LoggerHelper.HDLogConfig.BaseOutputDir, Common.Module.Logging.LoggerHelper.HDLogConfig.OutputDir, "jsonEPharmGH", "PDF");
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        // For supplier Id 7, branch "B", doc type 3 and number "X1", the name
                        // starts with "7B_3_X1_" and ends with a local timestamp down to
                        // ten-thousandths of a second, so repeated traces do not collide.
                        var filename = $"{supplier.Id.ToString()}{supplier.Branch}_{args.TraceDocType.ToString()}_{args.TraceDocNo}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss-ffff}";
                        if (SyncOblezaDocuments.IsPdf(documentPDF.Pdf))
                        {
                            filename += ".pdf";
                        }
                        else
                        {
                            // Bytes that are not a PDF are still written, with a .txt extension,
                            // so the raw reply can be inspected.
                            filename += ".txt";
                        }

                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(path, filename), documentPDF.Pdf);
                    }
                }

                return JobResult.CreateSuccess();
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Each call gets a fresh TimeStamp from GenerateTimeStamp. DocTypeSpecified is set because
        /// XmlSerializer writes a value-type member that has a matching Specified flag only when
        /// that flag is true.
        /// </summary>
        private ArgeInfoDocRequest BuildArgeInfoDocRequest(string requestId, enumDocTypeDocResponse docType, string docNr, typSupplier supplier)
        {
            var docRequest = new ArgeInfoDocRequest
            {
                Version = typArgeInfoDocRequestVersion.Item500,
                Language = typLanguage.de,
                General = new ArgeInfoDocRequestGeneral
                {
                    RequestId = requestId,
                    TimeStamp = GenerateTimeStamp(),
                    Customer = new typCustomer
                    {
                        Id = EPharmGhCustomer,
                        SoftwareId = SOFTWARE_ID,
                    },
                    Supplier = supplier
                },
                InfoDocRequest = new ArgeInfoDocRequestInfoDocRequest
                {
                    DocType = docType,
                    DocTypeSpecified = true,
                    DocumentRefPdf = new typDocumentRefPdf
                    {
                        DocNr = docNr
                    }
                }
            };

            return docRequest;
        }

        /// <summary>
        /// This adds nothing to the base class's handling of the raw response before
        /// deserialization.
        /// </summary>
        protected override void OnBeforeDeserialization(RestResponse restResponse)
        {
            base.OnBeforeDeserialization(restResponse);
        }

        /// <summary>
        /// Nothing is released here. The transaction manager and the DAOs come in through the
        /// constructor and are not disposed by this class.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
