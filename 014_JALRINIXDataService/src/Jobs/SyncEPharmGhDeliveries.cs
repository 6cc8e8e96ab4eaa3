/*
 * Pulls delivery documents for every configured supplier branch from the EPharmGh HTTP endpoints
 * and turns them into local delivery-note records, positions, matches and archived PDFs. FetchData
 * works out a date window and passes it to FetchSupplierSpan once per supplier. FetchSupplierSpan
 * cuts the window into chunks of at most 31 days, queries the list endpoint, requeues any
 * sub-ranges the service did not cover, and then dispatches the returned documents by type.
 * Delivery notes go through ProcessDataDeliveryNote, which reuses, converts or creates records
 * (via CreateReceivedLieferschein or CreateManualLieferschein) before attaching the PDF; the other
 * note types go through ProcessDocumentOther, which only archives the PDF. Database work runs in
 * transactions of the shared single-datasource manager, and failures are collected per supplier so
 * the remaining suppliers still run before the job reports them together.
 */
using JALRINIX.DataService.Modules.EpharmGh;
using QUAVABEX.Collections;
using RestSharp;
using Unity;
using Unity.Resolution;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Job whose FetchData override is the regular sync entry point and whose TraceData override
    /// only issues single diagnostic requests. RekoLieferantConfig, SupplierList, ArchiveTreeModel,
    /// RekoLieferantNode and the IsGh… supplier flags come from the SyncEPharmGhJob base and shape
    /// most branches below.
    /// </summary>
    [SyncMustBeActiveEPharmGh]
    [IDFMustBeValid]
    [NotInNachtmodus]
    public class SyncEPharmGhDeliveries : SyncEPharmGhJob
    {
        /// <summary>
        /// Remark texts written onto records created here. CreateReceivedLieferschein strips the
        /// first two from an existing remark and appends the third when a manual note is converted,
        /// so these strings must stay exactly equal to what earlier runs stored.
        /// </summary>
        public const string ONLY_DOC_BEMERKUNG = "Nur das PDF-Dokument war in der Großhandelsschnittstelle vorhanden.";
        public const string DATA_ERROR_BEMERKUNG = "Lieferscheindaten aus Großhandelsschnittstelle konnten nicht verarbeitet werden.";
        public const string MANUAL_TRANSFORMED_BEMERKUNG = "Manueller Lieferschein wurde nachträglich mit Großhandelsdaten befüllt.";

        #region Endpoints

        /// <summary>
        /// Relative paths passed to EPharmGhRequest: the list request returns document headers for
        /// a period, and the data request returns the full content of one document.
        /// </summary>
        public const string LIST_REQUEST_ENDPOINT = "/epharmgh/argeinfolistrequest";
        public const string DATA_REQUEST_ENDPOINT = "/epharmgh/argeinfodatarequest";

        #endregion

        /// <summary>
        /// Compared with the trimmed ExceptionCode of an exceptional-case item in a list response.
        /// The first makes the range count as done with nothing to import, and the second makes
        /// ProcessExceptionalCaseList requeue the range one day at a time.
        /// </summary>
        public const string EXCEPTIONAL_CASE_NO_RESULT = "803";
        public const string EXCEPTIONAL_CASE_TOO_MANY = "805";

        /// <summary>
        /// Shared transaction manager. Each Begin here is paired with a Commit at the end of its
        /// try block and a Rollback plus rethrow in the catch.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAlphascheinDao _alphDao;
        private readonly IAlphascheinPositionDao _alphPosDao;
        private readonly IDataAccess<AlphascheinMatchPoco> _alphMatchDao;
        private readonly IBelegDao _belegDao;
        private readonly IAlphascheinPositionZuschlagDao _alphPosZuschlagDao;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly ITageslieferscheinMatchDao _tageslieferscheinMatchDao;
        private readonly IBelegService _belegService;
        private readonly IDokumentDao _dokumentDao;
        private readonly ISAPRechnungskontrolleImportService _sapRechnungskontrolleImportService;
        private readonly IUserManagementService _userManagementService;
        private readonly IArchiveNodeDao _archiveNodeDao;
        private readonly IDocumentHelperService _documentHelperService;

        /// <summary>
        /// Dependencies are injected directly, except the document helper service, which needs a
        /// constructor argument and is therefore resolved from the container.
        /// </summary>
        public SyncEPharmGhDeliveries(ITransactionManagerSingleDS txManager, IAlphascheinDao alphDao, IAlphascheinPositionDao alphPosDao, IDataAccess<AlphascheinMatchPoco> alphMatchDao, IBelegDao belegDao, IAlphascheinPositionZuschlagDao alphPosZuschlagDao, ITageslieferscheinService tageslieferscheinService, ITageslieferscheinMatchDao tageslieferscheinMatchDao, IBelegService belegService, IDokumentDao dokumentDao, ISAPRechnungskontrolleImportService sapRechnungskontrolleImportService, IUserManagementService userManagementService, IArchiveNodeDao archiveNodeDao, IUnityContainer container)
        {
            _txManager = txManager;
            _alphDao = alphDao;
            _alphPosDao = alphPosDao;
            _alphMatchDao = alphMatchDao;
            _belegDao = belegDao;
            _alphPosZuschlagDao = alphPosZuschlagDao;
            _tageslieferscheinService = tageslieferscheinService;
            _tageslieferscheinMatchDao = tageslieferscheinMatchDao;
            _belegService = belegService;
            _dokumentDao = dokumentDao;
            _sapRechnungskontrolleImportService = sapRechnungskontrolleImportService;
            _userManagementService = userManagementService;
            _archiveNodeDao = archiveNodeDao;

            // The ParameterOverride fills the resolved service's "typ" constructor parameter with
            // the Lieferschein assignment type, so this instance is bound to delivery notes.
            _documentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Lieferschein));
        }

        /// <summary>
        /// Determines the start date, fetches each supplier, throws if any supplier failed, and
        /// only then advances the stored last-fetch date. Because a failure throws before that
        /// update, the next run covers the same window again.
        /// </summary>
        protected override JobResult FetchData()
        {
            // Keep the value read at the start so it can be compared with the database value after
            // the sync, to detect a concurrent change.
            var lastSyncDate = RekoLieferantConfig.WebserviceLastFetchDatum;
            var lastSyncDateBefore = lastSyncDate;
            // Widen the window to overlap earlier runs. If the last fetch was yesterday, start
            // eight days back; if it was today, start one day back. Example: today is the 10th and
            // the last fetch was the 9th, so the start becomes the 2nd. Any other stored date is
            // used as it is.
            if (lastSyncDate == DateService.Today.AddDays(-1))
            {
                lastSyncDate = lastSyncDate.Value.AddDays(-7);
            }
            else if (lastSyncDate == DateService.Today)
            {
                lastSyncDate = lastSyncDate.Value.AddDays(-1);
            }

            // An explicit override wins. Otherwise the adjusted last-fetch date is used, then the
            // configured start date, then today.
            var syncStartDate = OverrideStartDate ?? lastSyncDate ?? RekoLieferantConfig.WebserviceStartDatum ?? DateService.Today;
            if (OverrideStartDate == null)
            {
                // Without an override the start is clamped so it is never earlier than either
                // configured start date. LINQ Max over nullable values ignores nulls, and
                // syncStartDate itself is non-null, so Value cannot fail here.
                syncStartDate = new List<DateTime?>{
                    Einstellungen.    StartDatum.Date,
                    RekoLieferantConfig.WebserviceStartDatum,
                    syncStartDate
                }.Max().Value;
            }

            var syncEndDate = DateService.Today;

            var exceptions = new List<Exception>();
            // FetchSupplierSpan returns its exception instead of throwing, so one failing supplier
            // does not keep the others from being processed.
            foreach (var supplier in SupplierList)
            {
                var exception = FetchSupplierSpan(syncStartDate, syncEndDate, supplier);

                if (exception != null)
                {
                    exceptions.Add(exception);
                }

                // The configuration flag is checked again after each supplier, so once it reads
                // false the remaining suppliers are skipped for this run.
                if (!RekoLieferantConfig.WebserviceActive)
                {
                    break;
                }
            }

            // All per-supplier failures are thrown together after every supplier has been tried,
            // and this happens before the last-fetch date is written.
            if (exceptions.Any())
            {
                throw new System.AggregateException(exceptions);
            }

            // With WebserviceForce set, the stored last-fetch date is left unchanged, so forced
            // runs do not move the normal window forward.
            if (!Einstellungen.WebserviceForce)
            {
                var dbConfig = RekoLieferantConfigDao.FindOneByKey(RekoLieferantConfig);
                // Optimistic check: the date is written only if the database still holds the value
                // read at the start. If it differs, someone changed it during the sync, and it is
                // left alone with a warning.
                if (dbConfig.WebserviceLastFetchDatum == lastSyncDateBefore)
                {
                    if (RekoLieferantConfig.WebserviceLastFetchDatum != DateService.Today)
                    {
                        Logger.LogInformation($"Setze letztes Synchronisationsdatum für Lieferant auf {DateService.Today:d}");
                        RekoLieferantConfig.WebserviceLastFetchDatum = DateService.Today;
                        RekoLieferantConfigDao.UpdateLastSyncDate(RekoLieferantConfig);
                    }
                }
                else
                {
                    Logger.LogWarning($"{nameof(RekoLieferantConfigPoco.WebserviceLastFetchDatum)} wurde während der Synchronisation geändert und wird deshalb nicht angepasst! Datum zu Beginn der Synchronisation: {lastSyncDateBefore:d} | Datum jetzt: {dbConfig.WebserviceLastFetchDatum:d}");
                }
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Runs the whole fetch and import for one supplier. It returns null on success and
        /// otherwise returns the first exception raised, which also stops the processing of that
        /// supplier's remaining documents.
        /// </summary>
        private Exception FetchSupplierSpan(DateTime fetchStartDatum, DateTime fetchEndDatum, typSupplier supplier)
        {
            try
            {
                (DateTime from, DateTime to) currentSpan = (fetchStartDatum, fetchEndDatum);
                var rangesToFetch = new List<(DateTime from, DateTime to)>();
                Logger.LogInformation($"Prüfe Lieferscheine im Branch {supplier.Branch} für Zeitraum {currentSpan.from:d} - {currentSpan.to:d}");

                bool splitted;
                // Splits the period into chunks whose end is at most 30 days after their start.
                // Example in a non-leap year: Jan 1 – Mar 15 gives Jan 1–Jan 31, Feb 1–Mar 3 and
                // Mar 4–Mar 15.
                do
                {
                    splitted = false;
                    if ((currentSpan.to - currentSpan.from).Days > 30)
                    {
                        currentSpan.to = currentSpan.from.AddDays(30);
                        rangesToFetch.Add(currentSpan);
                        currentSpan.from = currentSpan.to.AddDays(1);
                        currentSpan.to = fetchEndDatum;
                        splitted = true;
                    }
                    else
                    {
                        rangesToFetch.Add(currentSpan);
                    }
                } while (splitted);

                var fetchedDocuments = new List<typDocuments>();
                var missingRanges = new List<(DateTime from, DateTime to)>();
                var run = true;
                // The first pass requests the chunks. Later passes request only the sub-ranges
                // queued in missingRanges, either gaps the service left out or single days from a
                // too-many response, until none remain.
                while (run || missingRanges.Any())
                {
                    run = false;
                    if (missingRanges.Any())
                    {
                        rangesToFetch.Clear();
                        rangesToFetch.AddRange(missingRanges);
                        missingRanges.Clear();
                    }

                    foreach (var currentRange in rangesToFetch)
                    {
                        Logger.LogInformation($"Frage Lieferscheine für Zeitraum {currentRange.from:d} - {currentRange.to:d} ab:");
                        // A null response means the request itself failed. Throwing aborts this
                        // supplier, and the exception is returned to FetchData.
                        var listResponse = GetArgeInfoList(currentRange, supplier);
                        if (listResponse == null)
                        {
                            throw new SyncAbortedException("Zeitraumsabfrage wurde mit Fehler abgebrochen.");
                        }

                        // Exceptional-case items can appear at the top level of the response and
                        // again inside the info list, so both levels are checked. A handled case
                        // skips to the next range.
                        if (ProcessExceptionalCaseList(listResponse.Items, currentRange, missingRanges))
                        {
                            continue;
                        }

                        // Single throws if the response does not contain exactly one info list.
                        // That exception also ends up as this supplier's failure.
                        var infoList = listResponse.Items.OfType<ArgeInfoListResponseInfoListResponse>().Single();

                        if (ProcessExceptionalCaseList(infoList.Items, currentRange, missingRanges))
                        {
                            continue;
                        }

                        // The service may answer with a shorter period than requested. The
                        // uncovered start and end portions are queued for another pass. Example:
                        // asked for Jan 1–31, answered Jan 1–20, so Jan 21–31 is requested next.
                        var period = infoList.Items.OfType<typPeriod>().Single();
                        if (period.Begin != currentRange.from)
                        {
                            missingRanges.Add((currentRange.from, period.Begin.AddDays(-1)));
                        }

                        if (period.End != currentRange.to)
                        {
                            missingRanges.Add((period.End.AddDays(1), currentRange.to));
                        }

                        var foundDocuments = infoList.Items.OfType<typDocuments>().ToList();
                        var foundDockNos = string.Join(", ", foundDocuments.Select(d => $"{d.DocNr} | {d.Date:d}"));
                        Logger.LogInformation($"{foundDocuments.Count} Lieferscheine erhalten: ({foundDockNos})");

                        fetchedDocuments.AddRange(foundDocuments);
                    }
                }

                // Documents are processed oldest first, and within one date by document type.
                // Range order and requeueing therefore do not affect the import order.
                var vgdSave = fetchedDocuments
                        .OrderBy(d => d.Date)
                        .ThenBy(d => d.DocType)
                        .ToList();

                foreach (var document in vgdSave)
                {
                    switch (document.DocType)
                    {
                        case enumDocType.DeliveryNote:
                            ProcessDataDeliveryNote(document, supplier);
                            break;
                        case enumDocType.NarcoticNote:
                        case enumDocType.AlcoholNote:
                        case enumDocType.PoisonNote:
                            ProcessDocumentOther(document, supplier);
                            break;
                        default:
                            Logger.LogError("Dokument {docNr} vom {docDate:d} hat unbekannten Typ {typ} und wird ignoriert.", document.DocNr, document.Date, document.DocType);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                return ex;
            }

            return null;
        }

        /// <summary>
        /// Static, and passed by ref to LogOnceSerious, so whatever it records is shared by all
        /// instances of this job and outlives any single run.
        /// </summary>
        private static ImmutableHashSet<string> _logEmptyDocument;
        /// <summary>
        /// The key passed to LogOnceSerious combines type, number and date, so the same empty
        /// document is tracked under one key across runs.
        /// </summary>
        private void LogEmptyDocument(typDocuments document)
        {
            Logger.LogOnceSerious(ref _logEmptyDocument, $"{document.DocType} {document.DocNr} vom {document.Date:d}", LogLevel.Warning)
                  .LogInformation("{DocType} {DocNr} vom {Date} enthält weder Daten noch PDF-Dokument", document.DocType.ToString(), document.DocNr, string.Format("{0:d}", document.Date));
        }

        /// <summary>
        /// Archives the PDF of a narcotic, alcohol or poison note as an additional Beleg. The data
        /// request is used only to correct the document number and date used for the duplicate
        /// check and for the new Beleg.
        /// </summary>
        private void ProcessDocumentOther(typDocuments document, typSupplier supplier)
        {
            if (!document.DataAvailable && !document.DocAvailable)
            {
                LogEmptyDocument(document);
                return;
            }

            using (Logger.BeginScope($"{document.DocType.ToString()} {document.DocNr}"))
            {
                try
                {
                    // Serializable isolation keeps the existence check and the Beleg creation in
                    // one transaction, so the same document is not archived twice.
                    _txManager.BeginTransaction(IsolationLevel.Serializable);
                    var belegNummer = document.DocNr;
                    var belegDatum = document.Date;
                    // First duplicate check uses the number and date from the list response. It
                    // may be repeated below once the data response has changed either of them.
                    var isDocumentExisting = IsDocumentExisting(document, belegNummer, belegDatum);
                    if (!isDocumentExisting && document.DataAvailable)
                    {
                        DateTime dateFromData;
                        string deliveryDocRefNr;
                        string suppDocInfo;
                        switch (document.DocType)
                        {
                            case enumDocType.NarcoticNote:
                                var narcoticData = GetArgeInfoData<typNarcoticNote>(document.DocType, document.DocNr, supplier);
                                deliveryDocRefNr = narcoticData.typTyp.DeliveryDocRefNr;
                                dateFromData = narcoticData.documentData.DocDate;
                                suppDocInfo = narcoticData.typTyp.SuppDocInfo;
                                break;
                            case enumDocType.AlcoholNote:
                                var alcoholData = GetArgeInfoData<typAlcoholNote>(document.DocType, document.DocNr, supplier);
                                deliveryDocRefNr = alcoholData.typTyp.DeliveryDocRefNr;
                                dateFromData = alcoholData.documentData.DocDate;
                                suppDocInfo = alcoholData.typTyp.SuppDocInfo;
                                break;
                            case enumDocType.PoisonNote:
                                var poisonData = GetArgeInfoData<typPoisonNote>(document.DocType, document.DocNr, supplier);
                                deliveryDocRefNr = poisonData.typTyp.DeliveryDocRefNr;
                                dateFromData = poisonData.documentData.DocDate;
                                suppDocInfo = poisonData.typTyp.SuppDocInfo;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Under IsGhJacoby the document number is replaced. It first takes the
                        // Belegnummer of a delivery note whose external reference equals the
                        // data's DeliveryDocRefNr on the data's date, and otherwise the supplier's
                        // SuppDocInfo. If both are empty, the list number stays.
                        if (IsGhJacoby)
                        {
                            var belegNrNew = string.Empty;
                            if (!string.IsNullOrEmpty(deliveryDocRefNr))
                            {
                                var relevantAlphascheins = _alphDao.FindByExternalSystemRef(deliveryDocRefNr, new[] { AlphascheinTyp.Lieferschein, AlphascheinTyp.Tageslieferschein }, RekoLieferantToCheckForDoc, dateFromData.Date, dateFromData.Date).ToImmutableList();
                                if (relevantAlphascheins.Any())
                                {
                                    var alphaschein = relevantAlphascheins.First();
                                    belegNrNew = alphaschein.Belegnummer;
                                }
                            }

                            if (string.IsNullOrEmpty(belegNrNew) && !string.IsNullOrEmpty(suppDocInfo))
                            {
                                belegNrNew = suppDocInfo;
                            }

                            if (!string.IsNullOrEmpty(belegNrNew))
                            {
                                Logger.LogInformation("Belegnummer wird für Jacoby angepasst von " + belegNummer + " auf " + belegNrNew);
                                belegNummer = belegNrNew;
                            }
                        }

                        // When the list and data dates differ, the data date wins for both the
                        // duplicate check and the new Beleg.
                        if (document.Date.Date != dateFromData.Date)
                        {
                            Logger.LogWarning($"Belegdatum für {document.DocType.ToString()} {document.DocNr} von ArgeInfoListResponse {document.Date.Date:d} weicht von ArgeInfoDataResponse {dateFromData.Date:d} ab. Datum aus ArgeInfoDataResponse wird verwendet.");
                            belegDatum = dateFromData.Date;
                        }

                        // The lookup is repeated only when the key actually changed, so an
                        // unchanged document costs one query.
                        if (belegNummer != document.DocNr || belegDatum.Date != document.Date.Date)
                        {
                            isDocumentExisting = IsDocumentExisting(document, belegNummer, belegDatum);
                        }
                    }

                    if (!isDocumentExisting)
                    {
                        // Maps each of the three handled note types to its own archive node type.
                        // No other type reaches this method.
                        ArchiveNodeTyp archiveNodeTyp = document.DocType switch
                        {
                            enumDocType.NarcoticNote => ArchiveNodeTyp.BelegNarcoticNote,
                            enumDocType.AlcoholNote => ArchiveNodeTyp.BelegAlcoholNote,
                            enumDocType.PoisonNote => ArchiveNodeTyp.BelegPoisonNote,
                            _ => throw new ArgumentOutOfRangeException()
                        };

                        Logger.LogInformation($"Bereite {document.DocType.ToString()} {document.DocNr} vom {document.Date:d} auf von Schnittstelle erhaltenes PDF-Dokument vor");
                        // The Beleg gets the possibly adjusted number and date. The PDF link uses
                        // the original DocNr and the supplier branch, because that pair identifies
                        // the document at the service.
                        var beleg = _belegService.CreateBelegForLieferscheinZusatzbeleg(ArchiveTreeModel, RekoLieferantNode, belegNummer, belegDatum, archiveNodeTyp);
                        _belegService.AddEPharmGhDokumentToBeleg(beleg, ConvertDocType(document.DocType), document.DocNr, supplier.Branch);
                    }

                    _txManager.CommitTransaction();
                }
                catch
                {
                    // Any failure, including a failed data request, rolls back and rethrows.
                    // FetchSupplierSpan then stops this supplier's remaining documents.
                    _txManager.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// A document counts as existing when an EPharmGh document of the same converted type,
        /// number and calendar day is already stored for RekoLieferantToCheckForDoc.
        /// </summary>
        private bool IsDocumentExisting(typDocuments typDocuments, string belegNummer, DateTime belegDatum)
        {
            return _dokumentDao.FindDokumentsFromEPharmGH(RekoLieferantToCheckForDoc, ConvertDocType(typDocuments.DocType), belegNummer, belegDatum.Date).Any();
        }

        /// <summary>
        /// The first lambda builds the XML list request for the range and returns a label for the
        /// request. The second passes the deserialized response through unchanged.
        /// </summary>
        private ArgeInfoListResponse GetArgeInfoList((DateTime from, DateTime to) currentRange, typSupplier supplier)
        {
            return EPharmGhRequest<ArgeInfoListResponse, ArgeInfoListResponse>(LIST_REQUEST_ENDPOINT, (request, requestId) =>
            {
                var requestXml = BuildArgeInfoListRequest(requestId, currentRange.from, currentRange.to, supplier);
                request.AddXmlBody(requestXml);
                return $"{currentRange.from:d} - {currentRange.to:d}";
            }, (resp, rawData) => resp, Method.Post);
        }

        /// <summary>
        /// Diagnostic entry point. A document number takes priority over a list period, and if
        /// neither is given nothing is requested. Responses are not imported, only traced.
        /// </summary>
        protected override JobResult TraceData(PeriodicEPharmJobTraceArgs args)
        {
            // JSON-Format für bessere Lesbarkeit
            TraceJson = true;

            if (!string.IsNullOrEmpty(args.TraceDocNo))
            {
                // Uses the first configured supplier, or a copy of its Id with the requested
                // branch when one is given.
                var supplier = string.IsNullOrEmpty(args.TraceSupplierBranch) ? SupplierList.First() : new typSupplier { Id = SupplierList.First().Id, Branch = args.TraceSupplierBranch };
                Logger.LogInformation($"Rufe ArgeInfoDataRequest für {args.TraceDocType} {args.TraceDocNo} Branch {supplier.Branch} ab");
                // The data request is decoded as a delivery note, whatever type was requested.
                _ = GetArgeInfoData<typDeliveryNote>(args.TraceDocType, args.TraceDocNo, supplier);
            }
            else if (args.TraceListVon.HasValue && args.TraceListBis.HasValue)
            {
                var supplier = string.IsNullOrEmpty(args.TraceSupplierBranch) ? SupplierList.First() : new typSupplier { Id = SupplierList.First().Id, Branch = args.TraceSupplierBranch };
                Logger.LogInformation($"Rufe ArgeInfolistRequest für Zeitraum {args.TraceListVon:d} - {args.TraceListBis:d} Branch {supplier.Branch} ab");
                _ = GetArgeInfoList((args.TraceListVon.Value, args.TraceListBis.Value), supplier);
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Decides which delivery-note record a document belongs to and optionally attaches its
        /// PDF. Data handling comes first and may produce lieferschein; the PDF step then uses it
        /// or finds or creates a manual note.
        /// </summary>
        private void ProcessDataDeliveryNote(typDocuments document, typSupplier supplier)
        {
            if (!document.DataAvailable && !document.DocAvailable)
            {
                LogEmptyDocument(document);
                return;
            }

            using (Logger.BeginScope($"DocNr: {document.DocNr}"))
            {
                // True means the PDF must be attached without the duplicate check, because the
                // data step just created or converted the target record. False leaves that
                // decision to IsDocumentExisting.
                var manualToTransform = false;
                var belegNummer = document.DocNr;
                AlphascheinPoco lieferschein;

                // Candidates are notes of either type whose external reference equals DocNr within
                // seven days on either side of the list date. CreateManualLieferschein sets that
                // reference, so placeholders from earlier runs are found here too.
                var relevantAlphascheins = _alphDao
                        .FindByExternalSystemRef(document.DocNr, new[] { AlphascheinTyp.Lieferschein, AlphascheinTyp.Tageslieferschein }, RekoLieferantToCheckForDoc, document.Date.Date.AddDays(-7), document.Date.Date.AddDays(7))
                        .ToImmutableList();

                lieferschein = null;
                // Without data, lieferschein stays null and only the PDF branch below can act.
                if (document.DataAvailable)
                {
                    // An existing received note with this reference is reused as it is.
                    // SingleOrDefault throws if there are two, and that exception is not caught
                    // inside this method.
                    var alphaschein = relevantAlphascheins.SingleOrDefault(a => a.Typ == AlphascheinTyp.Lieferschein);
                    if (alphaschein == null)
                    {
                        try
                        {
                            // Errors from here to the catch blocks are only logged. The method
                            // then continues with lieferschein still null, so the fallback below
                            // can create a placeholder.
                            var receivedData = GetArgeInfoData<typDeliveryNote>(enumDocType.DeliveryNote, document.DocNr, supplier);
                            if (IsGhJacoby && !string.IsNullOrEmpty(receivedData.typTyp.SuppDocInfo))
                            {
                                Logger.LogInformation("Belegnummer wird für Jacoby angepasst von " + belegNummer + " auf " + receivedData.typTyp.SuppDocInfo);
                                belegNummer = receivedData.typTyp.SuppDocInfo;
                            }

                            // A date mismatch triggers a second lookup for a received note before
                            // the manual-note handling below runs.
                            if (document.Date.Date != receivedData.documentData.DocDate.Date)
                            {
                                Logger.LogWarning($"Belegdatum für Lieferschein {document.DocNr} von ArgeInfoListResponse {document.Date.Date:d} weicht von ArgeInfoDataResponse {receivedData.documentData.DocDate.Date:d} ab. Datum aus ArgeInfoDataResponse wird verwendet.");
                                alphaschein = _alphDao.FindByExternalSystemRef(document.DocNr, new[] { AlphascheinTyp.Lieferschein, AlphascheinTyp.Tageslieferschein }, RekoLieferantToCheckForDoc, document.Date.Date.AddDays(-7), document.Date.Date.AddDays(7)).ToImmutableList().SingleOrDefault(a => a.Typ == AlphascheinTyp.Lieferschein);
                            }

                            if (alphaschein == null)
                            {
                                alphaschein = relevantAlphascheins.SingleOrDefault(a => a.Typ == AlphascheinTyp.Tageslieferschein);
                                // A manual note with this reference can be converted only if it is
                                // still unreleased and has no positions. Its PDF then still goes
                                // through the duplicate check, because manualToTransform stays
                                // false.
                                if (alphaschein != null && alphaschein.FreigegebenAm == null && !_alphPosDao.FindByFKeyKopf(alphaschein).Any())
                                {
                                    Logger.LogInformation($"Lade Lieferschein {document.DocNr} (Belegnummer {belegNummer}) vom {document.Date:d} und verwende manuellen Lieferschein mit ID={alphaschein.Id}");
                                    lieferschein = CreateReceivedLieferschein(belegNummer, receivedData.documentData, receivedData.typTyp, alphaschein);
                                    manualToTransform = false;
                                }
                                else
                                {
                                    // Otherwise manual and received notes are looked up by the
                                    // possibly adjusted Belegnummer on the exact list date and
                                    // split by type.
                                    var (manuals, receives) = _alphDao.FindByBelegnummer(belegNummer, new[] { AlphascheinTyp.Tageslieferschein, AlphascheinTyp.Lieferschein }, RekoLieferantToCheckForDoc, document.Date.Date, document.Date.Date).ToImmutableList().SplitBy(b => b.Typ == AlphascheinTyp.Tageslieferschein);
                                    if (manuals.Count == 1 && manuals.Single().FreigegebenAm == null && !_alphPosDao.FindByFKeyKopf(manuals.Single()).Any())
                                    {
                                        Logger.LogInformation($"Lade Lieferschein {document.DocNr} (Belegnummer {belegNummer}) vom {document.Date:d} und verwende manuellen Lieferschein mit ID={manuals.Single().Id}");
                                        lieferschein = CreateReceivedLieferschein(belegNummer, receivedData.documentData, receivedData.typTyp, manuals.Single());
                                        // A single open, empty manual note found by number is
                                        // converted, and its PDF is attached unconditionally.
                                        manualToTransform = true;
                                    }
                                    else if (receives.Any())
                                    {
                                        // A received note with this number but a different
                                        // reference blocks the import; lieferschein stays null.
                                        Logger.LogWarning($"Es gibt bereits einen received Lieferschein mit Belegnummer {belegNummer} vom {document.Date}: ID: {receives.First().Id}, aber ohne passender ExternalSystemRef ({document.DocNr}). Dies sollte eigentlich nicht vorkommen. Verarbeitung für diese Lieferscheindaten wird nicht weitergeführt.");
                                    }
                                    else
                                    {
                                        Logger.LogInformation($"Lade Lieferschein {document.DocNr} (Belegnummer {belegNummer}) vom {document.Date:d}");
                                        // No usable record exists, so a new received note is
                                        // created from the data.
                                        lieferschein = CreateReceivedLieferschein(belegNummer, receivedData.documentData, receivedData.typTyp);
                                        manualToTransform = true;
                                    }
                                }
                            }
                            else
                            {
                                lieferschein = alphaschein;
                            }
                        }
                        catch (SyncAbortedException syncAbortedException)
                        {
                            Logger.LogError(syncAbortedException, "Lieferscheindaten nicht korrekt vorhanden {0}", document.DocNr);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Fehler beim Laden des Lieferscheins {0}", document.DocNr);
                        }

                        // When loading failed or was refused, a placeholder with the data-error
                        // remark is created, but only if no candidate existed. Otherwise existing
                        // notes would be duplicated.
                        if (lieferschein == null)
                        {
                            if (!relevantAlphascheins.Any())
                            {
                                Logger.LogInformation($"Erstelle manuellen Lieferschein {document.DocNr} vom {document.Date:d} ({DATA_ERROR_BEMERKUNG})");
                                lieferschein = CreateManualLieferschein(document.DocNr, document.Date.Date, belegNummer, DATA_ERROR_BEMERKUNG);
                                manualToTransform = false;
                            }
                            else
                            {
                                Logger.LogWarning($"Für Beleg {document.DocNr} vom {document.Date:d} existieren bereits Lieferscheine, die nicht verwendet werden konnten. Verarbeitung für diese Lieferscheindaten wird nicht weitergeführt.");
                            }
                        }
                    }
                    else
                    {
                        lieferschein = alphaschein;
                    }
                }

                // For a record just created or converted from data, the PDF is attached directly.
                // In every other case it is attached only if no stored document matches DocNr and
                // the record's date, or the list date when there is no record.
                if (document.DocAvailable)
                {
                    if (!manualToTransform)
                    {
                        manualToTransform = !IsDocumentExisting(document, document.DocNr, lieferschein?.Belegdatum ?? document.Date.Date);
                    }

                    if (manualToTransform)
                    {
                        try
                        {
                            // The manual-note lookup, optional placeholder creation and PDF
                            // attachment run in one RepeatableRead transaction.
                            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                            if (lieferschein == null)
                            {
                                // Reached when no data was available or the data step produced no
                                // record. Only an unreleased manual note without positions, found
                                // by number on the list date, may take the PDF.
                                var manuals = _alphDao.FindByBelegnummer(belegNummer, new[] { AlphascheinTyp.Tageslieferschein }, RekoLieferantToCheckForDoc, document.Date.Date, document.Date.Date).ToImmutableList();
                                if (!manuals.Any())
                                {
                                    Logger.LogInformation($"Erstelle manuellen Lieferschein {document.DocNr} vom {document.Date:d} ({ONLY_DOC_BEMERKUNG})");
                                    lieferschein = CreateManualLieferschein(document.DocNr, document.Date.Date, belegNummer, ONLY_DOC_BEMERKUNG);
                                }
                                else if (manuals.Count == 1 && manuals.Single().FreigegebenAm == null && !_alphPosDao.FindByFKeyKopf(manuals.Single()).Any())
                                {
                                    lieferschein = manuals.Single();
                                    Logger.LogInformation($"Verwende offenen Lieferschein ID={lieferschein.Id} ({document.DocNr} vom {document.Date:d}) für von Schnittstelle erhaltenes PDF-Dokument");
                                }
                                else
                                {
                                    Logger.LogWarning($"Für Beleg {document.DocNr} vom {document.Date:d} existieren bereits manuelle Lieferscheine, die nicht verwendet werden konnten, daher wird das Dokument nicht gespeichert");
                                }
                            }

                            if (lieferschein != null)
                            {
                                // Each delivery-note record is expected to have exactly one Beleg.
                                // Single throws otherwise, and the transaction rolls back.
                                var beleg = _belegDao.FindByFKeyAlphaschein(lieferschein).Single();

                                Logger.LogInformation($"Bereite Lieferschein {document.DocNr} vom {document.Date:d} auf von Schnittstelle erhaltenes PDF-Dokument vor");
                                // The branch is passed only for the IsGhPhoenix and IsGhRichter
                                // suppliers. For all others the document link is stored without
                                // it.
                                var branch = default(string);
                                if (IsGhPhoenix || IsGhRichter)
                                {
                                    branch = supplier.Branch;
                                }

                                _belegService.AddEPharmGhDokumentToBeleg(beleg, ConvertDocType(document.DocType), document.DocNr, branch);
                            }

                            _txManager.CommitTransaction();
                        }
                        catch
                        {
                            _txManager.RollbackTransaction();
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the items hold exceptional-case 803 or 805, meaning the caller must
        /// skip this range. Other codes only get logged and return false, so parsing continues.
        /// More than one exceptional-case item makes SingleOrDefault throw.
        /// </summary>
        private bool ProcessExceptionalCaseList(object[] items,
                                                (DateTime from, DateTime to) currentRange,
                                                List<(DateTime from, DateTime to)> missingRanges)
        {
            var exceptionalCase = items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
            if (exceptionalCase != null)
            {
                Logger.LogInformation("ExceptionalCaseInfo: Code " + exceptionalCase.ExceptionCode + " Text: " + exceptionalCase.ExceptionText);
                if (exceptionalCase.ExceptionCode.Trim() == EXCEPTIONAL_CASE_NO_RESULT)
                {
                    // Hier gibt es nichts zu tun - das ist ein vollkommen normaler Fall.
                    return true;
                }

                if (exceptionalCase.ExceptionCode.Trim() == EXCEPTIONAL_CASE_TOO_MANY)
                {
                    // Sonderfall: Zu viele Einträge gefunden. Hier wird versucht, die Problemmenge einzugrenzen, indem der Zeitraum tageweise
                    // abgefragt wird.
                    if (currentRange.from < currentRange.to)
                    {
                        // Each day of a multi-day range is queued as its own single-day range. A
                        // single-day range that still reports too many entries is not queued again
                        // and is skipped. Ranges of 366 days or more abort with
                        // SyncAbortedException.
                        var dayCount = 0;
                        for (var testDT = currentRange.from; testDT <= currentRange.to; testDT = testDT.AddDays(1))
                        {
                            missingRanges.Add((testDT, testDT));
                            dayCount++;
                            if (dayCount > 365)
                            {
                                throw new SyncAbortedException($"Fehler bei Abfrage für Zeitraum {currentRange.from:d} - {currentRange.to:d}");
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a placeholder delivery note plus its Beleg in its own transaction. The Beleg is
        /// filed under the supplier's delivery-note archive node and carries the given remark.
        /// </summary>
        private AlphascheinPoco CreateManualLieferschein(string docNr, DateTime docDate, string belegnummer, string bemerkung)
        {
            AlphascheinPoco alphaschein = null;
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var beleg = new BelegPoco
                {
                    Bezeichnung = belegnummer,
                    Belegdatum = docDate,
                    ArchiveNode = RekoLieferantNode[ArchiveNodeTyp.BelegLieferschein],
                    Bemerkung = bemerkung,
                };
                // Setting ExternalSystemRef after creation ties the placeholder to the service
                // document number, which the reference lookups in ProcessDataDeliveryNote search
                // for.
                alphaschein = _belegService.CreateBelegAndLieferschein(beleg, null);
                alphaschein.ExternalSystemRef = docNr;
                _alphDao.Update(alphaschein);
                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return alphaschein;
        }

        /// <summary>
        /// Führt den ArgeInfoDataRequest durch und extrahiert die ArgeInfoDataResponseInfoDataResponse Daten
        /// </summary>
        private (DocumentData documentData, TTyp typTyp, string traceData) GetArgeInfoData<TTyp>(enumDocType docType, string docNr, typSupplier supplier)
        {
            // Sends the data request for one document and unpacks three nesting levels (response,
            // info data, document data). An exceptional case at any level becomes a
            // SyncAbortedException. The raw response text is captured through the second lambda.
            var traceData = string.Empty;
            var infoDataResponse = EPharmGhRequest<ArgeInfoDataResponse, ArgeInfoDataResponse>(DATA_REQUEST_ENDPOINT, (request, requestId) =>
            {
                var requestXml = BuildArgeInfoDataRequest(requestId, docType, docNr, supplier);
                request.AddXmlBody(requestXml);
                return docNr;
            }, (resp, rawData) =>
            {
                traceData = rawData;
                return resp;
            }, Method.Post);

            // When the request returned nothing, a tuple of nulls is returned instead of throwing.
            // Callers that read typTyp then fail on their own.
            if (infoDataResponse != null)
            {
                var exceptionalCase = infoDataResponse.Items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
                if (exceptionalCase != null)
                {
                    throw new SyncAbortedException("ExceptionalCaseInfo: Code " + exceptionalCase.ExceptionCode + " Text: " + exceptionalCase.ExceptionText);
                }

                var infoDeliveryNote = infoDataResponse.Items.OfType<ArgeInfoDataResponseInfoDataResponse>().Single();
                exceptionalCase = infoDeliveryNote.Items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
                if (exceptionalCase != null)
                {
                    throw new SyncAbortedException("ExceptionalCaseInfo: Code " + exceptionalCase.ExceptionCode + " Text: " + exceptionalCase.ExceptionText);
                }

                // Single throws unless there is exactly one DocumentData, and likewise below for
                // the expected TTyp payload.
                var documentData = infoDeliveryNote.Items.OfType<DocumentData>().Single();

                exceptionalCase = documentData.Items.OfType<typExceptionalCaseInfo>().SingleOrDefault();
                if (exceptionalCase != null)
                {
                    throw new SyncAbortedException("ExceptionalCaseInfo: Code " + exceptionalCase.ExceptionCode + " Text: " + exceptionalCase.ExceptionText);
                }

                var typTyp = documentData.Items.OfType<TTyp>().Single();

                return (documentData, typTyp, traceData);
            }

            return (null, default(TTyp), traceData);
        }

        /// <summary>
        /// Builds a received delivery note, its positions, surcharges and matches in one
        /// transaction. Passing manualToTransform overwrites that open manual note under its Id
        /// instead of inserting a new row. It returns null without touching the database when the
        /// data or payload is missing.
        /// </summary>
        private AlphascheinPoco CreateReceivedLieferschein(string belegnummer, DocumentData documentData, typDeliveryNote deliveryNote, AlphascheinPoco manualToTransform = null)
        {
            AlphascheinPoco lieferschein = null;

            if (manualToTransform != null)
            {
                // Only an unreleased manual note may be converted. Anything else is rejected
                // before a transaction is opened.
                if (manualToTransform.FreigegebenAm != null || manualToTransform.Typ != AlphascheinTyp.Tageslieferschein)
                {
                    throw new ArgumentException($"{nameof(manualToTransform)} Id: {manualToTransform.Id} muss ein offener manueller Lieferschein sein!");
                }
            }

            if (documentData != null && deliveryNote != null)
            {
                // Parsed before the transaction starts, so a malformed quantity throws without a
                // rollback being needed.
                var menge = int.Parse(deliveryNote.QuantityEff, DefaultCultureInfo);
                try
                {
                    _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                    // Wert and WertRechnung both start from the delivered amount. Wert is later
                    // compared with the sum of the positions.
                    lieferschein = new AlphascheinPoco
                    {
                        Typ = AlphascheinTyp.Lieferschein,
                        Belegnummer = belegnummer,
                        ExternalSystemRef = documentData.DocNr,
                        Belegdatum = documentData.DocDate.Date,
                        Pos = int.Parse(deliveryNote.Positions, DefaultCultureInfo),
                        Wert = deliveryNote.AmountDelivery,
                        WertRechnung = deliveryNote.AmountDelivery,
                        Menge = menge,
                        RekoLieferant = RekoLieferantNode,
                    };

                    // For IsGhObleza the channel number selects the sales channel, and
                    // VertriebswegMappingDict maps it to the archive node used as supplier. A
                    // channel missing from the dictionary throws and rolls back.
                    if (IsGhObleza)
                    {
                        lieferschein.Vertriebsweg = new VertriebswegPoco
                        {
                            Id = int.Parse(deliveryNote.Channel, DefaultCultureInfo),
                        };

                        lieferschein.RekoLieferant = new ArchiveNodePoco
                        {
                            Id = ArchiveTreeModel.VertriebswegMappingDict[lieferschein.Vertriebsweg.Id],
                            IsKeyOnly = true,
                        };
                    }

                    // Keeps the manual note's own remark minus earlier automatic remarks, then
                    // appends the conversion remark. Example: "Prüfen" followed by the data-error
                    // remark becomes "Prüfen | " plus the conversion remark, and a remark made
                    // only of automatic texts becomes just the conversion remark.
                    if (manualToTransform != null)
                    {
                        var bemerkung = string.Empty;
                        if (manualToTransform.FreigabeBemerkung != null)
                        {
                            bemerkung = manualToTransform.FreigabeBemerkung.Replace(ONLY_DOC_BEMERKUNG, string.Empty).Replace(DATA_ERROR_BEMERKUNG, string.Empty);
                        }

                        if (bemerkung != string.Empty)
                        {
                            bemerkung += " | " + MANUAL_TRANSFORMED_BEMERKUNG;
                        }
                        else
                        {
                            bemerkung = MANUAL_TRANSFORMED_BEMERKUNG;
                        }

                        lieferschein.FreigabeBemerkung = bemerkung;
                        // Reusing the manual note's Id turns that row into the received note, so
                        // links that already point at it by Id, such as its Beleg and
                        // Tageslieferschein match, stay in place.
                        lieferschein.Id = manualToTransform.Id;
                        _alphDao.Update(lieferschein);
                    }
                    else
                    {
                        _alphDao.Insert(lieferschein);
                    }

                    // changed marks header fields altered after the insert or update, which then
                    // need one more Update. posNr numbers local positions from 1 and is advanced
                    // only by SaveAlphascheinPos.
                    var changed = false;
                    var posNr = 1;

                    var zuschlaege = new Dictionary<int, AlphascheinPositionZuschlagPoco>();
                    var positions = new List<AlphascheinPositionPoco>();

                    // Without position data, one placeholder position with value zero is stored
                    // and excluded from matching, so the note is not left without positions.
                    if (deliveryNote.DeliveryNotePos == null)
                    {
                        var posDummy = new AlphascheinPositionPoco
                        {
                            Kopf = new AlphascheinPoco { Id = lieferschein.Id, IsKeyOnly = true },
                            PosNrSAP = 0,
                            PosNr = posNr,
                            Bezeichnung = "Keine Positionsinformation",
                            Typ = "SO",
                            ExcludeFromMatching = true,
                        };
                        SaveAlphascheinPos(posDummy, positions, ref posNr);
                    }
                    else
                    {
                        foreach (var pos in deliveryNote.DeliveryNotePos)
                        {
                            // Goods positions are standard items, non-standard items without a
                            // reference, or items of unknown kind. Each of their split infos
                            // becomes its own position. Non-standard items with a PosRef are
                            // surcharges on another position.
                            if (pos.Item is typStandardItem || (pos.Item is typNonStandardItem && DALH.IsNullOrEmpty(pos.PosRef)) || pos.Item == null)
                            {
                                foreach (var deliveryPosSplitInfo in pos.DeliveryPosSplitInfo)
                                {
                                    var alphaPos = new AlphascheinPositionPoco
                                    {
                                        Kopf = new AlphascheinPoco { Id = lieferschein.Id, IsKeyOnly = true },
                                        PosNrSAP = int.Parse(pos.PosId, DefaultCultureInfo),
                                        PosNr = posNr,
                                        BestellDatum = deliveryPosSplitInfo.CustOrderRef?.Date ?? default,
                                        BestellNummer = deliveryPosSplitInfo.CustOrderRef?.OrderNumber,
                                        NettoPreis = deliveryPosSplitInfo.PriceDelivery,
                                        NettoWert = deliveryPosSplitInfo.AmountDelivery,
                                        MWSt = parseVat(pos.VAT),
                                        MengeApi = int.Parse(deliveryPosSplitInfo.Quantity, DefaultCultureInfo),
                                        MengeEffektivApi = int.Parse(deliveryPosSplitInfo.QuantityEff, DefaultCultureInfo),
                                        Typ = parseTyp(deliveryPosSplitInfo.PosType),
                                        ExcludeFromMatching = mustExcludeFromMatching(deliveryPosSplitInfo.PosType),
                                        Kiste = deliveryPosSplitInfo.BoxNumber,
                                        Charge = deliveryPosSplitInfo.Batch,

                                        Code = fillCode(pos),
                                        IstBeigabe = deliveryPosSplitInfo.PosType == enumDeliveryPosType.BP,
                                    };
                                    // The effective quantity from the service is the starting
                                    // quantity. ProcessPositionsTyp may then set it to zero for
                                    // non-goods position types.
                                    alphaPos.Menge = alphaPos.MengeEffektivApi;

                                    switch (pos.Item)
                                    {
                                        case typStandardItem standardItem:
                                            switch (standardItem.Type)
                                            {
                                                case enumItemIdType.Barcode:
                                                    alphaPos.FreigabeBemerkung = "Barcode=" + standardItem.Id;

                                                    break;
                                                case enumItemIdType.PZN:
                                                    // A numeric item id is stored as PZN. A non-numeric
                                                    // one is kept in the remark so that it is not lost.
                                                    if (int.TryParse(standardItem.Id, out var outInt))
                                                    {
                                                        alphaPos.PZN = outInt;
                                                    }
                                                    else
                                                    {
                                                        alphaPos.FreigabeBemerkung = "PZN=" + standardItem.Id;
                                                    }

                                                    break;
                                                default:
                                                    throw new ArgumentOutOfRangeException();
                                            }

                                            // Runs of whitespace in the product name are collapsed
                                            // to single spaces. A name that is blank after this
                                            // gets a fixed text.
                                            alphaPos.Bezeichnung = Regex.Replace(standardItem.Productname, @"\s+", " ");

                                            if (string.IsNullOrWhiteSpace(alphaPos.Bezeichnung))
                                            {
                                                alphaPos.Bezeichnung = "Unbekannt";
                                            }

                                            break;
                                        case typNonStandardItem nonStandardItem:
                                            alphaPos.Bezeichnung = nonStandardItem.Productname;
                                            break;
                                        default:
                                            alphaPos.Bezeichnung = "Unbekannt";
                                            break;
                                    }

                                    // The retail price goes to AVPAusland for imported items and
                                    // to AVP otherwise, and only when the service marks it as
                                    // specified.
                                    if (pos.Import)
                                    {
                                        if (pos.PriceRetailSpecified)
                                        {
                                            alphaPos.AVPAusland = pos.PriceRetail;
                                        }
                                    }
                                    else
                                    {
                                        if (pos.PriceRetailSpecified)
                                        {
                                            alphaPos.AVP = pos.PriceRetail;
                                        }
                                    }

                                    if (deliveryPosSplitInfo.CustOrderRef != null)
                                    {
                                        alphaPos.BestellNummer = deliveryPosSplitInfo.CustOrderRef.OrderNumber;
                                        alphaPos.BestellDatum = deliveryPosSplitInfo.CustOrderRef.Date;
                                    }

                                    // Must run before SaveAlphascheinPos, because the match stores
                                    // the position quantity as it is at that moment.
                                    if (ProcessPositionsTyp(lieferschein, alphaPos, deliveryPosSplitInfo.PosType))
                                    {
                                        changed = true;
                                    }

                                    SaveAlphascheinPos(alphaPos, positions, ref posNr);
                                }
                            }
                            else
                            {
                                if (pos.Item is typNonStandardItem nonStandardType)
                                {
                                    foreach (var itemSplit in pos.DeliveryPosSplitInfo.WithIndex())
                                    {
                                        if (itemSplit.Item2 != 0)
                                        {
                                            Logger.LogWarning("Zuschlag mit mehr als einer DeliveryPosSplitInfo");
                                        }
                                        var zuschlag = new AlphascheinPositionZuschlagPoco
                                        {
                                            Bezeichnung = nonStandardType.Productname,
                                            TypZuschlag = ZuschlagTyp.HndlerInterneBeigabe,
                                            NettoWert = itemSplit.Item1.AmountDelivery,
                                            IstAnwendbar = true,
                                        };

                                        // Surcharges are keyed by the referenced position's number
                                        // (PosRef) and linked only after all positions are saved,
                                        // since the target position needs its database Id.
                                        zuschlaege.Add(int.Parse(pos.PosRef, DefaultCultureInfo), zuschlag);
                                    }
                                }
                            }
                        }
                    }

                    // A surcharge whose position is found is linked to it, and its value is added
                    // to zuschlagSummeNeu. Otherwise its value is saved as a placeholder position,
                    // so it counts in the position sum instead and the total stays the same.
                    decimal zuschlagSummeNeu = default;
                    foreach (var zuschlagPair in zuschlaege)
                    {
                        var refPos = positions.FirstOrDefault(p => p.PosNrSAP == zuschlagPair.Key);
                        if (refPos != null)
                        {
                            zuschlagPair.Value.Position = new AlphascheinPositionPoco { Id = refPos.Id, IsKeyOnly = true };
                            _alphPosZuschlagDao.Insert(zuschlagPair.Value);
                            zuschlagSummeNeu += zuschlagPair.Value.NettoWert;
                        }
                        else
                        {
                            Logger.LogWarning("Referenzposition für Zuschlagsposition fehlt. PosRef laut Zuschlag = {posRef}", zuschlagPair.Key);
                            SaveAlphascheinPositionDummy(lieferschein, positions, ref posNr, zuschlagPair.Value);
                        }
                    }

                    // For IsGhObleza nodes, the node with GhOblezaGuid10 releases the note at once
                    // in the name of GetSapUser. A deactivated or never-used node is reactivated,
                    // and ArchiveTreeModel is reloaded so that later steps and later documents see
                    // the change.
                    if (IsGhObleza && ArchiveTreeModel.RekoLiefNodes.TryGetValue(lieferschein.RekoLieferant, out var archNode))
                    {
                        if (archNode.SystemGuid == ArchiveTreeService.GhOblezaGuid10.Guid)
                        {
                            lieferschein.FreigegebenDurch = _userManagementService.GetSapUser();
                            lieferschein.FreigegebenAm = DateTime.Now;
                            changed = true;
                        }

                        if (archNode.AktivStatusCoerced is ArchiveNodeAktivStatus.Deaktiviert or ArchiveNodeAktivStatus.NieGefued)
                        {
                            Logger.LogWarning("Beleg für deaktivierten RekoLieferanten {rekoLieferantNode} aus SAP erhalten. Lieferant wird aktiviert!", archNode.ToString());
                            archNode.AktivStatus = ArchiveNodeAktivStatus.Aktiviert;
                            _archiveNodeDao.Update(archNode);
                            ArchiveTreeModel = EinstellungenService.GetArchiveTreeModel(false);
                        }
                    }

                    if (changed)
                    {
                        _alphDao.Update(lieferschein);
                    }

                    // Compares the header value with positions plus linked surcharges. Example:
                    // Wert 100, positions 95 and surcharges 3 give 98, so a difference position
                    // covering 100 against 98 is created.
                    var posSum = positions.Sum(p => p.NettoWert);
                    if (lieferschein.Wert != posSum + zuschlagSummeNeu)
                    {
                        // For IsGhJacoby a header value of zero is accepted as it is, with no
                        // difference position.
                        if (IsGhJacoby && lieferschein.Wert == decimal.Zero)
                        {
                            Logger.LogDebug("Kopfwert für Lieferschein wird NICHT angepasst von {wertEmpfangen} auf {wertBerechnet} und es wird KEINE Differenzposition angelegt, da Jacoby nur teilweise Werte liefert.", lieferschein.Wert, posSum + zuschlagSummeNeu);
                        }
                        else
                        {
                            _sapRechnungskontrolleImportService.CreateDifferenzPosition(lieferschein, lieferschein.Wert, posSum + zuschlagSummeNeu);
                        }
                    }

                    // A converted manual note already has a Tageslieferschein match, whose value
                    // is updated. A new received note instead goes through the Tageslieferschein
                    // handling and gets its Beleg created.
                    if (manualToTransform != null)
                    {
                        var match = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(manualToTransform).Single();
                        match.Wert = lieferschein.WertRechnung;
                        _tageslieferscheinMatchDao.Update(match);
                    }
                    else
                    {
                        _tageslieferscheinService.HandleReceivedAlphaschein(lieferschein);
                        _belegService.CreateBelegForLieferschein(ArchiveTreeModel, lieferschein);
                    }

                    _txManager.CommitTransaction();

                    // Maps the service position type to the stored type text. NO is stored as an
                    // empty string, and an unknown value throws and rolls back the note.
                    string parseTyp(enumDeliveryPosType posType)
                    {
                        return posType switch
                        {
                            enumDeliveryPosType.NO => "",
                            enumDeliveryPosType.NR => "NR",
                            enumDeliveryPosType.VD => "VD",
                            enumDeliveryPosType.NB => "NB",
                            enumDeliveryPosType.NL => "NL",
                            enumDeliveryPosType.BP => "BP",
                            enumDeliveryPosType.SO => "SO",
                            _ => throw new ArgumentOutOfRangeException(nameof(posType), posType, null)
                        };
                    }

                    // NL, BP and SO positions are excluded from matching. This is the same set
                    // whose quantity ProcessPositionsTyp sets to zero.
                    bool mustExcludeFromMatching(enumDeliveryPosType posType)
                    {
                        return posType switch
                        {
                            enumDeliveryPosType.NO or enumDeliveryPosType.NR or enumDeliveryPosType.VD or enumDeliveryPosType.NB => false,
                            enumDeliveryPosType.NL or enumDeliveryPosType.BP or enumDeliveryPosType.SO => true,
                            _ => throw new ArgumentOutOfRangeException(nameof(posType), posType, null)
                        };
                    }

                    // Only the rates 0, 10, 13 and 20 are mapped. Any other rate is logged and
                    // stored as zero rate.
                    MWStEnum parseVat(decimal vat)
                    {
                        if (vat == 0.00m)
                        {
                            return MWStEnum.Null;
                        }

                        if (vat == 10.00m)
                        {
                            return MWStEnum.Zehn;
                        }

                        if (vat == 13.00m)
                        {
                            return MWStEnum.Dreizehn;
                        }

                        if (vat == 20.00m)
                        {
                            return MWStEnum.MWSt20;
                        }

                        Logger.LogWarning($"Ungültige VAT {vat}, setze auf 0.");
                        return MWStEnum.Null;
                    }

                    // Builds a flag string with one letter per set property, in a fixed order.
                    // Example: an imported prescription item with storage note K gives "IRK". The
                    // expiry letter A is added only when a storage note is specified.
                    string fillCode(typDeliveryNotePos pos)
                    {
                        var codeBuilder = new StringBuilder();
                        if (pos.Import)
                        {
                            codeBuilder.Append('I');
                        }

                        if (pos.Rx)
                        {
                            codeBuilder.Append('R');
                        }

                        if (pos.Narcotic)
                        {
                            codeBuilder.Append('S');
                        }

                        if (pos.NarcoticAppIII)
                        {
                            codeBuilder.Append('C');
                        }

                        if (pos.Psychotropic)
                        {
                            codeBuilder.Append('P');
                        }

                        if (pos.VetFarm || pos.VetOthers)
                        {
                            codeBuilder.Append('N');
                        }

                        if (pos.HazSubst)
                        {
                            codeBuilder.Append('U');
                        }

                        if (pos.HazGoods)
                        {
                            codeBuilder.Append('G');
                        }

                        // Storage notes T, M and U all map to the letter T. An unknown storage
                        // note is logged and adds no letter.
                        if (pos.StorageNoteSpecified)
                        {
                            switch (pos.StorageNote)
                            {
                                case enumStorageNote.K:
                                    codeBuilder.Append('K');
                                    break;
                                case enumStorageNote.E:
                                    codeBuilder.Append('E');
                                    break;
                                case enumStorageNote.T:
                                case enumStorageNote.M:
                                case enumStorageNote.U:
                                    codeBuilder.Append('T');
                                    break;
                                default:
                                    Logger.LogError("StorageNote bei Lieferscheinposition unbekannt: {storageNote}", pos.StorageNote);
                                    break;
                            }

                            if (pos.ExpiryIndicator)
                            {
                                codeBuilder.Append('A');
                            }
                        }

                        return codeBuilder.ToString();
                    }
                }
                catch
                {
                    _txManager.RollbackTransaction();
                    throw;
                }
            }

            return lieferschein;
        }

        /// <summary>
        /// For NL, BP and SO positions with a non-zero quantity, that quantity is taken off the
        /// header and the position is set to zero. Example: header 10 and a BP position of 2 give
        /// header 8 and position 0. It returns true so the caller updates the header.
        /// </summary>
        private bool ProcessPositionsTyp(AlphascheinPoco alphaKopf, AlphascheinPositionPoco alphaPos, enumDeliveryPosType posType)
        {
            if (alphaPos.Menge != 0)
            {
                if (posType is enumDeliveryPosType.NL or enumDeliveryPosType.BP or enumDeliveryPosType.SO)
                {
                    Logger.LogDebug($"Setzte Positionsmenge für PosNr {alphaPos.PosNr} {alphaPos.Bezeichnung} Typ {posType.ToString()} von {alphaPos.Menge} auf 0");
                    alphaKopf.Menge -= alphaPos.Menge;
                    alphaPos.Menge = 0;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the version 500 list request in German for the given period. Customer id and
        /// software id identify this installation, and the supplier selects the branch.
        /// </summary>
        private ArgeInfoListRequest BuildArgeInfoListRequest(string requestId, DateTime from, DateTime to, typSupplier supplier)
        {
            return new ArgeInfoListRequest
            {
                Version = typArgeInfoListRequestVersion.Item500,
                Language = typLanguage.de,
                General = new ArgeInfoListRequestGeneral
                {
                    RequestId = requestId,
                    TimeStamp = GenerateTimeStamp(),
                    Customer = new typCustomer
                    {
                        Id = EPharmGhCustomer,
                        SoftwareId = SOFTWARE_ID,
                    },
                    Supplier = supplier,
                },
                InfoListRequest = new ArgeInfoListRequestInfoListRequest
                {
                    Period = new typPeriod
                    {
                        Begin = from,
                        End = to,
                    },
                },
            };
        }

        /// <summary>
        /// Builds the data request for a single document number. DocTypeSpecified must be true,
        /// because under the XmlSerializer "Specified" convention DocType would otherwise not be
        /// serialized.
        /// </summary>
        private ArgeInfoDataRequest BuildArgeInfoDataRequest(string requestId, enumDocType docType, string docNr, typSupplier supplier)
        {
            return new ArgeInfoDataRequest
            {
                Version = typArgeInfoDataRequestVersion.Item500,
                Language = typLanguage.de,
                General = new ArgeInfoDataRequestGeneral
                {
                    RequestId = requestId,
                    TimeStamp = GenerateTimeStamp(),
                    Customer = new typCustomer
                    {
                        Id = EPharmGhCustomer,
                        SoftwareId = SOFTWARE_ID,
                    },
                    Supplier = supplier,
                },
                InfoDataRequest = new ArgeInfoDataRequestInfoDataRequest
                {
                    DocType = docType,
                    DocTypeSpecified = true,
                    DocumentRef = new[] { new typDocumentRef { DocNr = docNr } },
                },
            };
        }

        /// <summary>
        /// Only calls the base class, so response handling before deserialization is that of
        /// SyncEPharmGhJob.
        /// </summary>
        protected override void OnBeforeDeserialization(RestResponse restResponse)
        {
            base.OnBeforeDeserialization(restResponse);
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Stores the value of a surcharge whose reference position is missing as a position with
        /// quantity 0 and PosNrSAP -2. The value still counts in the note's position sum.
        /// </summary>
        private void SaveAlphascheinPositionDummy(AlphascheinPoco kopf, List<AlphascheinPositionPoco> positions, ref int posNr, AlphascheinPositionZuschlagPoco zuschlag)
        {
            var alphaPos = new AlphascheinPositionPoco
            {
                Kopf = new AlphascheinPoco { Id = kopf.Id },
                PosNr = posNr,
                PosNrSAP = -2,
                Bezeichnung = zuschlag.Bezeichnung,
                NettoPreis = zuschlag.NettoWert,
                NettoWert = zuschlag.NettoWert,
                Menge = 0,
                FreigabeBemerkung = "Referenzposition fehlt",
            };

            SaveAlphascheinPos(alphaPos, positions, ref posNr);
        }

        /// <summary>
        /// Shared by every position path. It inserts the position, records it for the later sums
        /// and surcharge lookup, creates its match, and advances the caller's position counter.
        /// </summary>
        private void SaveAlphascheinPos(AlphascheinPositionPoco alphaPos, List<AlphascheinPositionPoco> positions, ref int posNr)
        {
            // The insert comes first because the match below needs the position's database Id.
            _alphPosDao.Insert(alphaPos);
            positions.Add(alphaPos);
            // The match copies the position's current quantity, which ProcessPositionsTyp may
            // already have set to zero.
            var alphaMatch = new AlphascheinMatchPoco
            {
                Alphaschein = alphaPos.Kopf,
                AlphascheinPosition = new AlphascheinPositionPoco { Id = alphaPos.Id, IsKeyOnly = true },
                Menge = alphaPos.Menge,
            };
            _alphMatchDao.Insert(alphaMatch);
            // posNr is passed by ref so the counter in CreateReceivedLieferschein advances across
            // all positions, placeholders included.
            posNr++;
        }
    }
}
