/*
 * Pulls one customer's invoice documents from a remote overview service and imports them, with
 * their detail positions, into the local tables. FetchSpan asks the overview client for every
 * document in a date span. It routes each row by cancellation reference, BillCategory or
 * SalesDocumentCategory to one of three importers: daily delivery notes, credit or debit notes, or
 * collective invoices. Each importer first looks for a stored record with the same number and
 * date; if one exists it only retries attaching an archive document, otherwise it inserts header,
 * archive entry, tax sums and positions inside one RepeatableRead transaction. The extractors
 * build entities from response rows, and TransferRowForStorno negates cancellation amounts in
 * place, while the archive tree model and the set of logged duplicate numbers are instance state
 * shared by all importer calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Modules.SAP;
using JALRINIX.DataService.Modules.SAP.InvoiceDetail;
using JALRINIX.DataService.Modules.SAP.InvoiceOverview;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs
{
    public class SyncOblezaInvoices : SyncOblezaJob
    {
        /// <summary>
        /// Returns the source line of its own call site through CallerLineNumber, so the
        /// consistency-error messages carry the line where the message was built.
        /// </summary>
        private static int LineNumber([CallerLineNumber] int lineNumber = 0) => lineNumber;
        /// <summary>
        /// Returns the calling member's name through CallerMemberName, so a consistency-error
        /// message names FetchTageslieferschein, FetchGutschriftLastschrift or FetchSammelrechnung.
        /// </summary>
        private static string MethodName([CallerMemberName] string methodName = "") => methodName;
        /// <summary>
        /// Transaction manager for the single data source; every new document is written between
        /// BeginTransaction and CommitTransaction or RollbackTransaction on it.
        /// </summary>
        private readonly Obleza.DB.ITransactionManagerSingleDS _txManager;
        private readonly IBelegDao _belegDao;
        private readonly IDokumentDao _dokumentDao;
        private readonly IFibuExportBelegDao _fibuExportBelegDao;
        private readonly IBelegSummenDao _belegSummenDao;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IAlphascheinDao _alphDao;
        private readonly IAlphascheinPositionDao _alphPosDao;
        private readonly IAlphascheinPositionZuschlagDao _alphPosZuschlagDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly ISAPRechnungskontrolleImportService _sapRechnungskontrolleImportService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IUserManagementService _userManagementService;
        private readonly ICurrencyService _currencyService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IRechnungService _rechnungService;
        private readonly IBelegService _belegService;
        private readonly IArchiveNodeDao _archiveNodeDao;
        /// <summary>
        /// Document numbers for which the 'same number, different date' notice has already been
        /// logged. It lives as long as this job instance and is shared by all three importers, so a
        /// number logs that notice at most once per instance, whatever the document type.
        /// </summary>
        private readonly ISet<string> _belegnummerDuplicateSet;
        /// <summary>
        /// Event ids for warnings about rows whose category codes are skipped, unexpected or
        /// unknown.
        /// </summary>
        private readonly EventId _unknownSalesDocumentCategoryEvent = new EventId(1, "Unbekannte SalesDocumentCategory");
        private readonly EventId _unexpectedSalesDocumentCategoryEvent = new EventId(2, "Unerwartete SalesDocumentCategory");
        private readonly EventId _unknownBillCategoryEvent = new EventId(3, "Unbekannte BillCategory");
        private readonly EventId _invalidBillCategoryEvent = new EventId(4, "Ungültige BillCategory");
        private readonly EventId _unexpectedBillCategoryEvent = new EventId(5, "Unerwartete BillCategory");
        private readonly EventId _missingTaxSegmentationEvent = new EventId(6, "Fehlende TaxSegmentation");
        private readonly EventId _unknownGutschriftFuerStornoEvent = new EventId(11, "Storno zu unbekannter Gutschrift");
        private readonly EventId _unknownTageslieferscheinFuerStornoEvent = new EventId(12, "Storno zu unbekanntem Tageslieferschein");
        private readonly EventId _unknownTlsPositionSRFuerStornoEvent = new EventId(13, "Storno zu unbekannter Tageslieferschein-Position einer Sammelrechnung");
        /// <summary>
        /// Archive tree loaded in the constructor; the extractors map a distribution channel to its
        /// supplier node through VertriebswegMappingDict. It is replaced only when
        /// EnsureArchiveNodeEnabled reactivates a node, so later lookups and archive entries see
        /// the new status.
        /// </summary>
        private ArchiveTreeModel _archiveTreeModel;
        /// <summary>
        /// Both clients are null until OblezaInit runs, so FetchSpan and the importers depend on
        /// the base class having called it first.
        /// </summary>
        private InvoiceOverviewClient _invoiceOverview;
        private InvoiceDetailClient _invoiceDetail;

        /// <summary>
        /// Stores the injected services and loads the archive tree; the overview and detail clients
        /// are created later, in OblezaInit.
        /// </summary>
        public SyncOblezaInvoices(Obleza.DB.ITransactionManagerSingleDS txManager,
            ITageslieferscheinDao tageslieferscheinDao,
            IGutschriftDao gutschriftDao,
            IRechnungDao rechnungDao,
            IAlphascheinDao alphDao,
            IAlphascheinPositionDao alphPosDao,
            IAlphascheinPositionZuschlagDao alphPosZuschlagDao,
            ISAPRechnungskontrolleImportService sapRechnungskontrolleImportService,
            IEvidenzDao evidenzDao,
            IBelegDao belegDao,
            IDokumentDao dokumentDao,
            IFibuExportBelegDao fibuExportBelegDao,
            IBelegSummenDao belegSummenDao,
            IEinstellungenService einstellungenService,
            IUserManagementService userManagementService,
            ICurrencyService currencyService,
            ITageslieferscheinService tageslieferscheinService,
            IRechnungService rechnungService,
            IBelegService belegService,
            IArchiveNodeDao archiveNodeDao)
        {
            _txManager = txManager;
            _tageslieferscheinDao = tageslieferscheinDao;
            _gutschriftDao = gutschriftDao;
            _rechnungDao = rechnungDao;
            _alphDao = alphDao;
            _alphPosDao = alphPosDao;
            _alphPosZuschlagDao = alphPosZuschlagDao;
            _evidenzDao = evidenzDao;
            _belegDao = belegDao;
            // This is the only dependency checked for null here; a missing one throws
            // ArgumentNullException at construction.
            _dokumentDao = dokumentDao ?? throw new ArgumentNullException(nameof(dokumentDao));
            _fibuExportBelegDao = fibuExportBelegDao;
            _belegSummenDao = belegSummenDao;
            _einstellungenService = einstellungenService;
            _currencyService = currencyService;
            _sapRechnungskontrolleImportService = sapRechnungskontrolleImportService;
            _userManagementService = userManagementService;
            _tageslieferscheinService = tageslieferscheinService;
            _rechnungService = rechnungService;
            _belegService = belegService;
            _archiveNodeDao = archiveNodeDao;
            // Loads the archive tree once, before any span is fetched; it reads the settings
            // service, so that field must already be assigned above.
            _archiveTreeModel = _einstellungenService.GetArchiveTreeModel();
            _belegnummerDuplicateSet = new HashSet<string>();
        }

        /// <summary>
        /// Tell the base job which kind of sync this is and under which stored sync state its
        /// progress is kept.
        /// </summary>
        protected override OblezaSyncTypeEnum OblezaSyncType => OblezaSyncTypeEnum.Invoice;
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.SyncOblezaInvoices;

        protected override void OblezaInit()
        {
            // Both clients are configured from the base class's Einstellungen, which must be
            // available by the time OblezaInit runs.
            _invoiceOverview = new InvoiceOverviewClient(Einstellungen);
            _invoiceDetail = new InvoiceDetailClient(Einstellungen);
        }

        public override void Dispose()
        {
            // Closes the overview client only if OblezaInit created it, so disposing an
            // uninitialized job does nothing.
            if (_invoiceOverview != null)
            {
                _invoiceOverview.Close();
            }
        }

        /// <summary>
        /// Imports every document of one span. Returns false when the overview fetch yields null,
        /// true when the response has no rows, and otherwise true only if every row succeeded. A
        /// row failure is logged and folded into the result without stopping the loop; only
        /// FetchOblezaAbortedException ends the span early.
        /// </summary>
        protected override bool FetchSpan(DateTime from, DateTime to)
        {
            // Never asks for documents before the configured start day: a from value earlier than
            // StartDatum is raised to midnight of that day, while to is left unchanged.
            if (from < Einstellungen.StartDatum.Date)
            {
                from = Einstellungen.StartDatum.Date;
            }

            // The span request sets customer id and both dates; the cancellation lookup below sets
            // an invoice number instead.
            ct_InvoiceOverviewRequest_V1 req = new ct_InvoiceOverviewRequest_V1
            {
                CustomerId = Einstellungen.WebserviceIDF,
                FromDate = from,
                ToDate = to,
            };

            // DoRetry from the base class wraps the remote call, keyed by the span's start date; a
            // null result makes the whole span fail.
            var resp = DoRetry(req.FromDate, () =>
            {
                Logger.LogInformation($@"Rechnungen Frage Rechnungen im Zeitraum { req.FromDate.ToString("dd.MM.yyyy")} - { req.ToDate.ToString("dd.MM.yyyy")} ab...");
                return _invoiceOverview.InvoiceOverview_O(req);
            });

            if (resp == null)
            {
                return false;
            }

            // A response without a row list counts as a successful empty span.
            if (resp.Rows?.Row is null)
            {
                return true;
            }

            bool success = true;
            var einstellungen = _einstellungenService.GetEinstellungen();
            // Learns the customer's partner number once: when the stored setting is empty, the
            // first row's BusinessPartnerId is saved. A null or empty id leaves the setting empty,
            // so a later span can try again.
            if (string.IsNullOrEmpty(einstellungen.SapKundennummer) && resp.Rows.Row.Any())
            {
                string kundenNummer = resp.Rows.Row.First().BusinessPartnerId;
                if (kundenNummer != null && kundenNummer != "")
                {
                    einstellungen.SapKundennummer = kundenNummer;
                    _einstellungenService.Set(einstellungen);
                }
            }
            // Collects already-stored documents that were only rechecked for archive documents; it
            // feeds the summary log after the loop and nothing else.
            var belegeProcessed = new List<(string Type, IRekoElement Beleg)>();
            foreach (ct_InvoiceOverviewResponseRow row in resp.Rows.Row)
            {
                try
                {
                    bool rowSuccess = true;
                    // A row that cancels an earlier document is routed by the category of the
                    // cancelled original, which is looked up by its number, not by the row's own
                    // category.
                    if (!String.IsNullOrWhiteSpace(row.ReferenceDocCancellation))
                    {
                        //Rechnungs-Storno
                        ct_InvoiceOverviewRequest_V1 reqStornoBeleg = new ct_InvoiceOverviewRequest_V1
                        {
                            CustomerId = Einstellungen.WebserviceIDF,
                            InvoiceNumber = row.ReferenceDocCancellation
                        };
                        // This lookup does not go through DoRetry, so a failing call throws into
                        // the catch below and fails only this row; SingleOrDefault also throws if
                        // more than one original comes back.
                        var stornoBeleg = _invoiceOverview.InvoiceOverview_O(reqStornoBeleg).Rows?.Row?.SingleOrDefault();

                        if (stornoBeleg != null)
                        {
                            // Without a BillCategory, the original's SalesDocumentCategory
                            // decides: 3 imports a collective invoice, M a delivery note, O a
                            // credit note and P a debit note. 4 and N are skipped but count as
                            // success, and any other value fails the row.
                            if (stornoBeleg.BillCategory == null)
                            {
                                switch (stornoBeleg.SalesDocumentCategory)
                                {
                                    case "3": //T8DA : Collective invoice
                                        rowSuccess = FetchSammelrechnung(row, ref belegeProcessed);
                                        break;
                                    case "4": //T8DG : Collective credit note or debit note»
                                        rowSuccess = true;//Soll nicht exportiert werden
                                        Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige SalesDocumentCategory, daher wird der Beleg ignoriert. SalesDocumentCategory: {SalesDocumentCategory}", row.SalesDocumentCategory);
                                        break;
                                    case "M":
                                        rowSuccess = FetchTageslieferschein(row, ref belegeProcessed);
                                        break;
                                    case "N": //T8DI : Delivery collective invoice
                                        rowSuccess = true;//Soll nicht exportiert werden
                                        Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige SalesDocumentCategory, daher wird der Beleg ignoriert. SalesDocumentCategory: {SalesDocumentCategory}", row.SalesDocumentCategory);
                                        break;
                                    case "O":
                                        rowSuccess = FetchGutschriftLastschrift(row, true, ref belegeProcessed);
                                        break;
                                    case "P":
                                        rowSuccess = FetchGutschriftLastschrift(row, false, ref belegeProcessed);
                                        break;
                                    default:
                                        rowSuccess = false;
                                        Logger.LogWarning(new EventId(5, "Unbekannte SalesDocumentCategory"), "Unbekannte SalesDocumentCategory " + stornoBeleg.SalesDocumentCategory);
                                        break;
                                }
                            }
                            else
                            {
                                // With a BillCategory, 01, 02 and 06 are skipped as successes. 03
                                // and 04 import the row as a credit note when the original's net
                                // value is zero or positive and as a debit note otherwise. 05
                                // imports a collective invoice, and unknown codes fail the row.
                                switch (stornoBeleg.BillCategory)
                                {
                                    case "01": //FKA
                                    case "02": //FKAZ
                                    case "06": //FKAK
                                        rowSuccess = true; //Soll nicht exportiert werden
                                        Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige BillCategory, daher wird der Beleg ignoriert. BillCategory: {SalesDocumentCategory}", row.BillCategory);
                                        break;
                                    case "03": //FKL
                                    case "04": //FKST
                                        rowSuccess = FetchGutschriftLastschrift(row, stornoBeleg.NetValue >= 0, ref belegeProcessed);
                                        break;
                                    case "05": //FKS
                                        rowSuccess = FetchSammelrechnung(row, ref belegeProcessed);
                                        break;
                                    default:
                                        rowSuccess = false;
                                        Logger.LogWarning(new EventId(5, "Unbekannte BillCategory"), "Unbekannte BillCategory " + stornoBeleg.BillCategory);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            rowSuccess = false;
                            Logger.LogWarning("Für den empfangengen stornier Beleg wurde vom SAP kein Original-Beleg zurückgeliefert");
                        }
                    }
                    else
                    {
                        // Ordinary rows use the same SalesDocumentCategory table as cancellations,
                        // but read the row itself.
                        if (row.BillCategory == null)
                        {
                            switch (row.SalesDocumentCategory)
                            {
                                case "3": //T8DA : Collective invoice
                                    rowSuccess = FetchSammelrechnung(row, ref belegeProcessed);
                                    break;
                                case "4": //T8DG : Collective credit note or debit note»
                                    rowSuccess = true;//Soll nicht exportiert werden
                                    Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige SalesDocumentCategory, daher wird der Beleg ignoriert. SalesDocumentCategory: {SalesDocumentCategory}", row.SalesDocumentCategory);
                                    break;
                                case "M":
                                    rowSuccess = FetchTageslieferschein(row, ref belegeProcessed);
                                    break;
                                case "N": //T8DI : Delivery collective invoice
                                    rowSuccess = true;//Soll nicht exportiert werden
                                    Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige SalesDocumentCategory, daher wird der Beleg ignoriert. SalesDocumentCategory: {SalesDocumentCategory}", row.SalesDocumentCategory);
                                    break;
                                case "O":
                                    rowSuccess = FetchGutschriftLastschrift(row, true, ref belegeProcessed);
                                    break;
                                case "P":
                                    rowSuccess = FetchGutschriftLastschrift(row, false, ref belegeProcessed);
                                    break;
                                default:
                                    rowSuccess = false;
                                    Logger.LogWarning(_unknownSalesDocumentCategoryEvent, "Unbekannte SalesDocumentCategory " + row.SalesDocumentCategory);
                                    break;
                            }
                        }
                        else
                        {
                            // Here 04 is skipped rather than imported. For 03, the row's own sign
                            // picks a credit note (net value zero or above) or a debit note.
                            switch (row.BillCategory)
                            {
                                case "01": //FKA
                                case "02": //FKAZ
                                case "06": //FKAK
                                    rowSuccess = true;//Soll nicht exportiert werden
                                    Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige BillCategory, daher wird der Beleg ignoriert. BillCategory: {SalesDocumentCategory}", row.BillCategory);
                                    break;
                                case "03": //FKL
                                    rowSuccess = FetchGutschriftLastschrift(row, row.NetValue >= 0, ref belegeProcessed);
                                    break;
                                case "04": //FKST
                                    rowSuccess = true;//Soll nicht exportiert werden
                                    Logger.LogWarning(_invalidBillCategoryEvent, "Ungültige BillCategory, daher wird der Beleg ignoriert. BillCategory: {SalesDocumentCategory}", row.BillCategory);
                                    break;
                                case "05": //FKS
                                    rowSuccess = FetchSammelrechnung(row, ref belegeProcessed);
                                    break;
                                default:
                                    rowSuccess = false;
                                    Logger.LogWarning(_unknownBillCategoryEvent, "Unbekannte BillCategory " + row.BillCategory);
                                    break;
                            }
                        }
                    }

                    // A single failed row makes the whole span unsuccessful, while the remaining
                    // rows are still processed.
                    success &= rowSuccess;
                }
                catch (FetchOblezaAbortedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception fails only this row; an importer that had opened a
                    // transaction has already rolled it back before rethrowing.
                    Logger.LogWarning(ex, "Fehler beim Abrufen und Verarbeiten der Details des Belegs {belegnummer}.", row.InvoiceNumber);
                    success = false;
                }
            }

            // Logs every already-known document whose archive document was rechecked, as type,
            // number and short date.
            if (belegeProcessed.Any())
            {
                Logger.LogInformation($"{belegeProcessed.Count} Belege wurden erneut auf Dokumente geprüft: {string.Join(", ", belegeProcessed.Select(a => $"{a.Type} {a.Beleg.Belegnummer} ({a.Beleg.Belegdatum:d})"))}");
            }

            return success;
        }

        /// <summary>
        /// Imports one daily delivery note row. A stored note with the same number and date is only
        /// rechecked for an archive document. Otherwise details are fetched, then note, archive
        /// entry, tax sums, positions and difference position are written in one transaction. After
        /// the commit, an Icr note of a supplier whose defect node is in a non-active export status
        /// is released. Always returns true; failures surface as exceptions.
        /// </summary>
        private bool FetchTageslieferschein(ct_InvoiceOverviewResponseRow row, ref List<(string Type, IRekoElement Beleg)> belegeProcessed)
        {
            // For a cancellation row this call negates the row's amounts in place, so later reads
            // of row, such as the tax segments in InsertBelegSummen, see negative values.
            TageslieferscheinPoco tls = _GetTageslieferschein(row);

            // Searches the number among Icr and Filler notes; several stored records may share a
            // number under different dates.
            var tlsInDb = _tageslieferscheinDao.FindByBelegnummer(tls.Belegnummer, new[] { TageslieferscheinTyp.Icr, TageslieferscheinTyp.Filler });
            bool belegnummerGleich = tlsInDb.Any(x => x.Belegdatum == tls.Belegdatum);
            // True only when another stored record has this number under a different date and the
            // notice has not yet been logged for this number.
            bool belegnummerZwarVorhanden_BelegdatumUnterschiedlich = tlsInDb.Any(x => x.Belegdatum != tls.Belegdatum) && !_belegnummerDuplicateSet.Contains(tls.Belegnummer);

            if (belegnummerGleich)
            {
                // Example: stored dates D1 and D2 for the number and row date D2 make
                // belegnummerGleich true. The D2 record is reused and, on first sight of the
                // number, the duplicate notice is logged because of D1.
                var tlsItem = tlsInDb.First(x => x.Belegdatum == tls.Belegdatum);
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // The number is recorded as it is logged, so the notice appears once per
                    // number for this instance.
                    _belegnummerDuplicateSet.Add(tls.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {tls.Belegnummer} und Datum {tls.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogTrace($"Tageslieferschein Tageslieferschein {tls.Belegnummer} ist bereits bekannnt...");
                belegeProcessed.Add(("Tageslieferschein", tlsItem));

                // Single expects exactly one archive entry for the stored note; none or several
                // throw and fail the row.
                var beleg = _belegDao.FindByFKeyTageslieferschein(tlsItem, false).Single();
                // A document counts as present only if it has a non-zero OblezaDokument Id.
                // Otherwise the archive document is requested again on every run until one
                // arrives.
                bool oblezaDocExists = _dokumentDao.FindByFKeyBeleg(beleg, true)
                    .Any(d => (d.OblezaDokument?.Id ?? 0) != 0);

                // A null result from AddNewDocument means no document is available yet. The check
                // above then stays false, so every later run asks again.
                if (!oblezaDocExists)
                {
                    Logger.LogInformation($"Tageslieferschein Versuche Dokumente für {tls.Belegnummer} nachzuladen.");
                    OblezaDokumentPoco newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                        Logger.LogInformation($"Tageslieferschein Dokumente zur Nachladung für {tls.Belegnummer} vorgemerkt.");
                    }
                    else
                    {
                        Logger.LogInformation($"Tageslieferschein Keine Dokumente für {tls.Belegnummer} gefunden.");
                    }
                }

                return true;
            }
            else
            {
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // log
                    _belegnummerDuplicateSet.Add(tls.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {tls.Belegnummer} und Datum {tls.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogInformation($"Tageslieferschein Speichere Tageslieferschein {tls.Belegnummer}");

                // The detail request runs before the transaction begins, so the remote call is not
                // held inside it and a failed call leaves nothing written.
                ct_InvoiceDetailRequest_V2 req = new ct_InvoiceDetailRequest_V2
                {
                    CustomerId = Einstellungen.WebserviceIDF,
                    InvoiceNumber = row.InvoiceNumber,
                    UserName = Einstellungen.WebserviceUser,
                };

                var detailResponse = DoRetry(req.InvoiceNumber, () =>
                {
                    Logger.LogInformation($"Tageslieferschein Frage Positionen für Tageslieferschein {req.InvoiceNumber} ab...");
                    return _invoiceDetail.InvoiceDetail_O(req);
                });

                // Everything written from here to the commit is undone together if any step
                // throws; the exception then reaches FetchSpan's row handler.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                try
                {
                    _tageslieferscheinDao.Insert(tls);

                    // Runs after the insert and before the archive entry is created. If the
                    // supplier was deactivated, it is reactivated here, so
                    // CreateBelegForSammelLieferschein receives the reloaded tree.
                    EnsureArchiveNodeEnabled(tls.RekoLieferant);

                    var beleg = _belegService.CreateBelegForSammelLieferschein(_archiveTreeModel, tls);

                    var newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                    }

                    // Only Filler notes get an export record, tax sums, consistency checks and
                    // header tax adjustment; Icr notes skip all of these.
                    if (tls.Typ == TageslieferscheinTyp.Filler)
                    {
                        List<BelegSummenPoco> belegSummen;
                        if (Einstellungen.FibuExportAktiv)
                        {

                            FibuExportBelegPoco fibuExportBeleg = new FibuExportBelegPoco
                            {
                                Tageslieferschein = tls,
                            };
                            // The export record is written only when finance export is switched
                            // on; tax sums are written either way.
                            _fibuExportBelegDao.Insert(fibuExportBeleg);
                        }
                        belegSummen = InsertBelegSummen(row, tls);
                        // Each check returns a flag and a message part; whether the order type is
                        // Express is passed to the first two checks.
                        var belegTaxSegmentationMissing = _sapRechnungskontrolleImportService.HatKeineTaxSegmentation(belegSummen, tls, (tls.Auftragsart == RechnungAuftragsartEnum.Express));
                        var belegDifferenzbuchung = _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(belegSummen, tls, (tls.Auftragsart == RechnungAuftragsartEnum.Express));
                        var belegKopfUmsatzInkonsistent = _sapRechnungskontrolleImportService.IstKopfWerteInkonsistent(tls);

                        // A failed consistency check is only reported to the Windows event log;
                        // the import goes on and still commits.
                        if (belegTaxSegmentationMissing.Item1 || belegDifferenzbuchung.Item1 || belegKopfUmsatzInkonsistent.Item1)
                        {

                            string message = @"Es ist ein Fehler bei der Konsistenzprüfung der Herbarechnungen aufgetreten: " +
                                             $"Methode: {MethodName()} Zeilennr.: {LineNumber()} | Beleg: {tls.Belegnummer}" + belegTaxSegmentationMissing.Item2 + belegDifferenzbuchung.Item2 + belegKopfUmsatzInkonsistent.Item2;
                            EventLog.WriteEntry("JALRINIX.DataService", message, EventLogEntryType.Error, 198);
                        }

                        // When the tax sums carry non-zero VAT, the header's VAT and gross are
                        // replaced and the note is saved again.
                        if (AdjustTax(belegSummen, tls))
                        {
                            _tageslieferscheinDao.Update(tls);
                        }
                    }

                    // Detail rows of a cancellation are negated before positions are built, so the
                    // positions match the negated header.
                    if (detailResponse.Rows.Row != null)
                    {
                        var alphascheinPositions = new List<AlphascheinPoco>();
                        foreach (var detrow in detailResponse.Rows.Row)
                        {
                            if (tls.IsStorno)
                            {
                                TransferRowForStorno(detrow);
                            }

                            // INFO statt ein Lieferschein mit vielen Positionen, können auch mehrere Lieferscheine je eine Position sein
                            alphascheinPositions.AddRange(_GetAlphascheinDetails(a => a.Tageslieferschein = tls, detrow, true).Item1);
                        }

                        // Example: a header net of 100.00 with alpha note values adding up to
                        // 99.98 creates a difference position with 99.98. Any mismatch triggers
                        // one, however small.
                        var alphascheinWert = alphascheinPositions.Sum(p => p.Wert);
                        if (alphascheinWert != tls.Wert)
                        {
                            _sapRechnungskontrolleImportService.CreateDifferenzPosition(tls, alphascheinWert);
                        }
                    }

                    // Only Icr notes are handed to the invoice service, still inside the
                    // transaction.
                    if (tls.Typ == TageslieferscheinTyp.Icr)
                    {
                        _rechnungService.HandleReceivedTageslieferschein(tls);
                    }

                    // The count in this log is 1 when AddNewDocument returned a document and 0
                    // otherwise.
                    Logger.LogInformation($"TL/ER {tls.Belegnummer} mit {(newOblezaDocument == null ? 0 : 1)} Dokument(en) empfangen.");
                    _txManager.CommitTransaction();
                }
                catch
                {
                    _txManager.RollbackTransaction();
                    throw;
                }

                // Runs after the commit, outside the transaction. If the supplier's mangel_rl
                // child node is in one of the two non-active export statuses, an Icr note is
                // marked released by the user from GetSapUser at the current local time. A missing
                // child node counts as active and releases nothing.
                if (
                    _archiveTreeModel.RekoLiefNodes.TryGetValue(tls.RekoLieferant, out ArchiveNodePoco rekolieferant) &&
                    new[] { ArchiveNodeAktivStatus.Nicht_aktiv_FiBu_Export, ArchiveNodeAktivStatus.Nicht_aktiv_FiBu_Export_MV }.Contains(rekolieferant[ArchiveNodeTyp.mangel_rl]?.AktivStatusCoerced ?? ArchiveNodeAktivStatus.Aktiv) &&
                    tls.Typ == TageslieferscheinTyp.Icr)
                {
                    tls.FreigegebenDurch = _userManagementService.GetSapUser();
                    tls.FreigegebenAm = DateTime.Now;
                    _tageslieferscheinDao.Update(tls);
                }
            }

            return true;
        }

        /// <summary>
        /// Imports a credit note (gutschrift true) or debit note row, with the same known-or-new
        /// split as FetchTageslieferschein. For a new document the positions are built first. An
        /// unbilled document whose header sign is opposite to its positions can then be negated
        /// before its archive entry is created. Billed documents also get an export record, tax
        /// sums and consistency checks.
        /// </summary>
        private bool FetchGutschriftLastschrift(ct_InvoiceOverviewResponseRow row, bool gutschrift, ref List<(string Type, IRekoElement Beleg)> belegeProcessed)
        {
            GutschriftPoco gutschrift_ = _GetGutschrift(row);
            // The type is set before the lookup, so stored records are searched only under the
            // same type; a stored credit note does not match a debit note with the same number and
            // date.
            gutschrift_.Typ = gutschrift ? GutschriftTyp.Gutschrift : GutschriftTyp.Lastschrift;

            var gutschriftsInDb = _gutschriftDao.FindByBelegnummer(gutschrift_.Belegnummer, new[] { gutschrift_.Typ });
            var belegnummerGleich = gutschriftsInDb.Any(x => x.Belegdatum == gutschrift_.Belegdatum);
            var belegnummerZwarVorhanden_BelegdatumUnterschiedlich = gutschriftsInDb.Any(x => x.Belegdatum != gutschrift_.Belegdatum) && !_belegnummerDuplicateSet.Contains(gutschrift_.Belegnummer);

            if (belegnummerGleich)
            {
                var gutschriftItem = gutschriftsInDb.First(x => x.Belegdatum == gutschrift_.Belegdatum);
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // log
                    _belegnummerDuplicateSet.Add(gutschrift_.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {gutschrift_.Belegnummer} und Datum {gutschrift_.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogTrace($"Gutschrift Gutschrift {gutschrift_.Belegnummer} ist bereits bekannnt...");
                belegeProcessed.Add((gutschrift ? "Gutschrift" : "Lastschrift", gutschriftItem));

                // Single expects exactly one archive entry for the stored credit or debit note;
                // otherwise it throws.
                var beleg = _belegDao.FindByFKeyGutschrift(gutschriftItem, false).Single();
                bool oblezaDocExists = _dokumentDao.FindByFKeyBeleg(beleg, true)
                    .Any(d => (d.OblezaDokument?.Id ?? 0) != 0);

                if (!oblezaDocExists)
                {
                    Logger.LogInformation($"Gutschrift Versuche Dokumente für {gutschrift_.Belegnummer} nachzuladen.");
                    OblezaDokumentPoco newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                        Logger.LogInformation($"Gutschrift Dokumente zur Nachladung für {gutschrift_.Belegnummer} vorgemerkt.");
                    }
                    else
                    {
                        Logger.LogInformation($"Gutschrift Keine Dokumente für {gutschrift_.Belegnummer} gefunden.");
                    }
                }

                return true;
            }
            else
            {
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // log
                    _belegnummerDuplicateSet.Add(gutschrift_.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {gutschrift_.Belegnummer} und Datum {gutschrift_.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogInformation($"Gutschrift Speichere Gutschrift {gutschrift_.Belegnummer}");

                ct_InvoiceDetailRequest_V2 req = new ct_InvoiceDetailRequest_V2
                {
                    CustomerId = Einstellungen.WebserviceIDF,
                    InvoiceNumber = row.InvoiceNumber,
                    UserName = Einstellungen.WebserviceUser,
                };

                var detailResponse = DoRetry(req.InvoiceNumber, () =>
                {
                    Logger.LogInformation($"Gutschrift Frage Gutschriftspositionen für Gutschrift {req.InvoiceNumber} ab...");
                    return _invoiceDetail.InvoiceDetail_O(req);
                });

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                try
                {
                    _gutschriftDao.Insert(gutschrift_);

                    EnsureArchiveNodeEnabled(gutschrift_.RekoLieferant);

                    List<AlphascheinPositionPoco> alphascheinPositions = new List<AlphascheinPositionPoco>();
                    AlphascheinPoco alphaschein = null;
                    // Without detail rows no positions are built, alphaschein stays null, and
                    // neither renumbering nor a difference position happens.
                    if (detailResponse.Rows.Row != null)
                    {
                        foreach (var detrow in detailResponse.Rows.Row)
                        {
                            if (gutschrift_.IsStorno)
                            {
                                TransferRowForStorno(detrow);
                            }

                            // INFO statt ein Beleg mit vielen Positionen, können auch mehrere Belege je eine Position sein
                            var alphaschein_ = _GetAlphascheinDetails(a => a.Gutschrift = gutschrift_, detrow, false);
                            // Passing false builds one alpha note per detail row, so
                            // SingleOrDefault sees at most one. Positions of all detail rows are
                            // collected, but only the alpha note of the last detail row is kept.
                            alphascheinPositions.AddRange(alphaschein_.Item2);
                            alphaschein = alphaschein_.Item1.SingleOrDefault();
                        }

                        var alphascheinWert = alphascheinPositions.Sum(p => p.NettoWert);
                        // An unbilled document whose positions add up to exactly the negated
                        // header gets its header negated. Example: header net 50.00 with positions
                        // summing to -50.00, so net, VAT and gross are negated and saved.
                        if (!gutschrift_.Fakturiert && alphascheinWert == -gutschrift_.Wert)
                        {
                            gutschrift_.Wert = -gutschrift_.Wert;
                            gutschrift_.WertMWSt = -gutschrift_.WertMWSt;
                            gutschrift_.WertBrutto = -gutschrift_.WertBrutto;
                            _gutschriftDao.Update(gutschrift_);
                            Logger.LogWarning("Für Beleg {Belegnummer} wurde die Kopfwerte negiert. Neue Werte, Netto: {Wert} MWSt: {WertMWSt} Brutto: {WertBrutto}", gutschrift_.Belegnummer, gutschrift_.Wert, gutschrift_.WertMWSt, gutschrift_.WertBrutto);
                        }
                    }

                    // The archive entry is created after any negation, so it receives the final
                    // header values.
                    var beleg = _belegService.CreateBelegForGutschrift(_archiveTreeModel, gutschrift_);

                    var newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                    }

                    var belegSummen = new List<BelegSummenPoco>();
                    // Only billed documents get an export record and tax sums; for unbilled ones
                    // belegSummen stays empty.
                    if (gutschrift_.Fakturiert)
                    {
                        if (gutschrift_.Typ == GutschriftTyp.Gutschrift || gutschrift_.Typ == GutschriftTyp.Lastschrift)
                        {
                            if (Einstellungen.FibuExportAktiv)
                            {

                                FibuExportBelegPoco fibuExportBeleg = new FibuExportBelegPoco
                                {
                                    Gutschrift = gutschrift_,
                                };
                                _fibuExportBelegDao.Insert(fibuExportBeleg);
                            }
                            belegSummen = InsertBelegSummen(row, gutschrift_);
                            if (AdjustTax(belegSummen, gutschrift_))
                            {
                                _gutschriftDao.Update(gutschrift_);
                            }
                        }
                    }

                    if (alphaschein != null)
                    {
                        // Renumbers all collected positions from 1, ordered by order number and
                        // then name, replacing the per-detail-row numbers given while they were
                        // built, and saves them in one update.
                        int posi = 1;

                        foreach (var p in alphascheinPositions.OrderBy(p => p.BestellNummer).ThenBy(p => p.Bezeichnung))
                        {
                            p.PosNr = posi++;
                        }

                        _alphPosDao.Update(alphascheinPositions);

                        var alphascheinWert = alphascheinPositions.Sum(p => p.NettoWert);

                        decimal zuschlagsSumme = 0;

                        foreach (var item in alphascheinPositions)
                        {
                            zuschlagsSumme += item.Zuschlaege.Where(z => z.IstAnwendbar).Sum(z => z.NettoWert);
                        }

                        // When the positions' net sum differs from the header net value, a
                        // difference position is created on the kept alpha note.
                        if (alphascheinWert != gutschrift_.Wert)
                        {
                            _sapRechnungskontrolleImportService.CreateDifferenzPosition(alphaschein, gutschrift_.Wert, alphascheinWert);
                        }
                    }

                    if (gutschrift_.Typ == GutschriftTyp.Gutschrift || gutschrift_.Typ == GutschriftTyp.Lastschrift)
                    {
                        // The new credit or debit note goes to the invoice service before the
                        // consistency checks run.
                        _rechnungService.HandleReceivedGuLa(gutschrift_);
                    }

                    if (gutschrift_.Fakturiert)
                    {
                        if (gutschrift_.Typ == GutschriftTyp.Gutschrift || gutschrift_.Typ == GutschriftTyp.Lastschrift)
                        {
                            // The checks work on the tax sums inserted above; failures go to the
                            // event log only and do not stop the commit.
                            var belegTaxSegmentationMissing = _sapRechnungskontrolleImportService.HatKeineTaxSegmentation(belegSummen, gutschrift_, (gutschrift_.Auftragsart == RechnungAuftragsartEnum.Express));
                            var belegDifferenzbuchung = _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(belegSummen, gutschrift_, (gutschrift_.Auftragsart == RechnungAuftragsartEnum.Express));
                            var belegKopfUmsatzInkonsistent = _sapRechnungskontrolleImportService.IstKopfWerteInkonsistent(gutschrift_);

                            if (belegTaxSegmentationMissing.Item1 || belegDifferenzbuchung.Item1 || belegKopfUmsatzInkonsistent.Item1)
                            {

                                string message = @"Es ist ein Fehler bei der Konsistenzprüfung der Herbarechnungen aufgetreten: " +
                                                 $"Methode: {MethodName()} Zeilennr.: {LineNumber()} | Beleg: {gutschrift_.Belegnummer}" + belegTaxSegmentationMissing.Item2 + belegDifferenzbuchung.Item2 + belegKopfUmsatzInkonsistent.Item2;
                                EventLog.WriteEntry("JALRINIX.DataService", message, EventLogEntryType.Error, 198);
                            }
                        }
                    }

                    _txManager.CommitTransaction();
                }
                catch
                {
                    _txManager.RollbackTransaction();
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Imports a collective invoice row. The header is stored with its archive entry, and for
        /// the Sammelrechnung type also with export record, tax sums, checks and tax adjustment.
        /// Each overview position then becomes a linked sub delivery note or sub credit or debit
        /// note, or cancels a stored delivery note. Finally the sub documents' sum is compared with
        /// the header, all in one transaction.
        /// </summary>
        private bool FetchSammelrechnung(ct_InvoiceOverviewResponseRow row, ref List<(string Type, IRekoElement Beleg)> belegeProcessed)
        {
            RechnungPoco rechnung = _GetRechnung(row);

            // Known invoices are searched under all three invoice types, while new ones are stored
            // as Sammelrechnung.
            var rechnungsInDb = _rechnungDao.FindByBelegnummer(rechnung.Belegnummer, new[] { RechnungTyp.Sammelrechnung, RechnungTyp.Einzelrechnung, RechnungTyp.StationaerExport });
            var belegnummerGleich = rechnungsInDb.Any(x => x.Belegdatum == rechnung.Belegdatum);
            var belegnummerZwarVorhanden_BelegdatumUnterschiedlich = rechnungsInDb.Any(x => x.Belegdatum != rechnung.Belegdatum) && !_belegnummerDuplicateSet.Contains(rechnung.Belegnummer);

            if (belegnummerGleich)
            {
                var rechnungsItem = rechnungsInDb.First(x => x.Belegdatum == rechnung.Belegdatum);
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // log
                    _belegnummerDuplicateSet.Add(rechnung.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {rechnung.Belegnummer} und Datum {rechnung.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogTrace($"Rechnung Rechnung {rechnung.Belegnummer} ist bereits bekannnt...");
                belegeProcessed.Add(("Sammelrechnung", rechnungsItem));

                var beleg = _belegDao.FindByFKeyRechnung(rechnungsItem, false).Single();
                bool oblezaDocExists = _dokumentDao.FindByFKeyBeleg(beleg, true)
                    .Any(d => (d.OblezaDokument?.Id ?? 0) != 0);

                if (!oblezaDocExists)
                {
                    Logger.LogInformation($"Rechnung Versuche Dokumente für {rechnung.Belegnummer} nachzuladen.");
                    OblezaDokumentPoco newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                        Logger.LogInformation($"Rechnung Dokumente zur Nachladung für {rechnung.Belegnummer} vorgemerkt.");
                    }
                    else
                    {
                        Logger.LogInformation($"Rechnung Keine Dokumente für {rechnung.Belegnummer} gefunden.");
                    }
                }

                return true;
            }
            else
            {
                if (belegnummerZwarVorhanden_BelegdatumUnterschiedlich)
                {
                    // log
                    _belegnummerDuplicateSet.Add(rechnung.Belegnummer);
                    Logger.LogInformation($"Die Suche nach Belegnummer {rechnung.Belegnummer} und Datum {rechnung.Belegdatum.ToShortDateString()} hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                }

                Logger.LogInformation($"Rechnung Speichere Rechnung {rechnung.Belegnummer}");

                // This importer makes no detail call, so the transaction starts at once; the
                // positions come from the overview row itself.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                try
                {
                    _rechnungDao.Insert(rechnung);

                    var beleg = _belegService.CreateBelegForRechnung(_archiveTreeModel, rechnung);

                    var newOblezaDocument = AddNewDocument(row);
                    if (newOblezaDocument != null)
                    {
                        _belegService.AddOblezaDokumentToBeleg(beleg, newOblezaDocument);
                    }

                    List<IRechnungPositionPoco> belegPositions;

                    // _GetRechnung sets Sammelrechnung on every header it builds, so each new
                    // invoice goes through this block.
                    if (rechnung.Typ == RechnungTyp.Sammelrechnung)
                    {
                        if (Einstellungen.FibuExportAktiv)
                        {

                            FibuExportBelegPoco fibuExportBeleg = new FibuExportBelegPoco
                            {
                                Rechnung = rechnung,
                            };
                            _fibuExportBelegDao.Insert(fibuExportBeleg);
                        }
                        var belegSummen = InsertBelegSummen(row, rechnung);
                        var belegTaxSegmentationMissing = _sapRechnungskontrolleImportService.HatKeineTaxSegmentation(belegSummen, rechnung, false);
                        var belegDifferenzbuchung = _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(belegSummen, rechnung, false);
                        var belegKopfUmsatzInkonsistent = _sapRechnungskontrolleImportService.IstKopfWerteInkonsistent(rechnung);

                        if (belegTaxSegmentationMissing.Item1 || belegDifferenzbuchung.Item1 || belegKopfUmsatzInkonsistent.Item1)
                        {

                            string message = @"Es ist ein Fehler bei der Konsistenzprüfung der Herbarechnungen aufgetreten: " +
                                             $"Methode: {MethodName()} Zeilennr.: {LineNumber()} | Beleg: {rechnung.Belegnummer}" + belegTaxSegmentationMissing.Item2 + belegDifferenzbuchung.Item2 + belegKopfUmsatzInkonsistent.Item2;
                            EventLog.WriteEntry("JALRINIX.DataService", message, EventLogEntryType.Error, 198);
                        }

                        if (AdjustTax(belegSummen, rechnung))
                        {
                            _rechnungDao.Update(rechnung);
                        }
                    }

                    // Unlike the other importers, this runs after the archive entry is created, so
                    // CreateBelegForRechnung above used the tree as it was before any
                    // reactivation.
                    EnsureArchiveNodeEnabled(rechnung.RekoLieferant);

                    belegPositions = new List<IRechnungPositionPoco>();
                    // row.Positions must be present; a null Positions throws and rolls back the
                    // whole invoice.
                    foreach (ct_InvoiceOverviewResponsePosition pos in row.Positions.Position)
                    {
                        // The row's own BillCategory, not the position's, picks the branch;
                        // without one, the position's SalesDocumentCategory decides.
                        if (row.BillCategory == null)
                        {
                            switch (pos.SalesDocumentCategory)
                            {
                                case "M":
                                    belegPositions.Add(FetchSubTageslieferschein(rechnung, pos));
                                    break;

                                case "N":
                                    // Cancelling positions update stored delivery notes and add
                                    // nothing to the sum compared below.
                                    FetchSubStornoTageslieferschein(rechnung, pos);
                                    break;

                                case "O":
                                    belegPositions.Add(FetchSubGutschrift(rechnung, pos, true));
                                    break;

                                case "P":
                                    belegPositions.Add(FetchSubGutschrift(rechnung, pos, false));
                                    break;

                                case "3":
                                // Nested collective documents are not imported, only logged.
                                case "4":
                                    Logger.LogWarning(_unexpectedSalesDocumentCategoryEvent, "Unerwartete SalesDocumentCategory " + pos.SalesDocumentCategory);
                                    break;

                                default:
                                    Logger.LogWarning(_unknownSalesDocumentCategoryEvent, "Unbekannte SalesDocumentCategory " + pos.SalesDocumentCategory);
                                    break;
                            }
                        }
                        else
                        {
                            switch (row.BillCategory)
                            {
                                // For 01, 02 and 06 the position is skipped without a log entry.
                                case "01": //FKA
                                    //Rechnung
                                    break;
                                case "02": //FKAZ
                                    //Storno Rechnung
                                    break;
                                case "06": //FKAK
                                    //Kredit Rechnung
                                    break;
                                // 03 turns every position into a sub credit note.
                                case "03": //FKL
                                    belegPositions.Add(FetchSubGutschrift(rechnung, pos, true));
                                    break;
                                case "04": //FKST
                                // Positions under 04 and 05 are logged and not imported.
                                case "05": //FKS
                                    Logger.LogWarning(_unexpectedBillCategoryEvent, "Unerwartete BillCategory " + row.BillCategory);
                                    break;
                                default:
                                    Logger.LogWarning(_unknownBillCategoryEvent, "Unbekannte BillCategory " + row.BillCategory);
                                    break;
                            }
                        }
                    }


                    // Sub credit notes (Gutschrift2) count negatively; everything else, including
                    // Lastschrift2, counts with its own sign. Example: sub delivery notes of 120
                    // and 30 plus a sub credit note of 20 give 120 + 30 - 20 = 130, so a header
                    // net of 130 needs no difference position.
                    var summeSubPositionen = belegPositions.Sum(p => p is GutschriftPoco g && g.Typ == GutschriftTyp.Gutschrift2 ? p.Wert * -1 : p.Wert);

                    if (summeSubPositionen != rechnung.Wert)
                    {
                        _sapRechnungskontrolleImportService.CreateDifferenzPosition(rechnung, summeSubPositionen);
                    }

                    _txManager.CommitTransaction();
                }
                catch
                {
                    _txManager.RollbackTransaction();
                    throw;
                }

                return true;
            }
        }

        /// <summary>
        /// Reactivates the supplier node of an incoming document if it is in one of the two
        /// non-active export statuses, saves it and reloads the whole archive tree. An unknown
        /// supplier node, or any other status, leaves everything unchanged.
        /// </summary>
        private void EnsureArchiveNodeEnabled(ArchiveNodePoco rekoLieferant)
        {
            if (_archiveTreeModel.RekoLiefNodes.TryGetValue(rekoLieferant, out var lieferantNode) && new[] { ArchiveNodeAktivStatus.Nicht_aktiv_FiBu_Export, ArchiveNodeAktivStatus.Nicht_aktiv_FiBu_Export_MV }.Contains(lieferantNode.AktivStatusCoerced))
            {
                Logger.LogWarning("Beleg für deaktivierten RekoLieferanten {rekoLieferantNode} aus SAP erhalten. Lieferant wird aktiviert!", lieferantNode.ToString());
                lieferantNode.AktivStatus = ArchiveNodeAktivStatus.Aktiv;
                _archiveNodeDao.Update(lieferantNode);
                _archiveTreeModel = _einstellungenService.GetArchiveTreeModel();
            }
        }

        /// <summary>
        /// Writes one VAT sum for each MWST or USt tax segment with a non-zero net value, plus a
        /// cash-discount sum for each segment whose SKTO relation has a non-zero net value, each
        /// linked to the given header. Returns the inserted sums; a row without tax segments logs a
        /// warning and returns an empty list.
        /// </summary>
        private List<BelegSummenPoco> InsertBelegSummen(ct_InvoiceOverviewResponseRow row, IRekoElement beleg)
        {
            // Links a sum to whichever header type is passed; an IRekoElement of any other type
            // leaves the sum without a header.
            void KopfZuordnen(BelegSummenPoco bs)
            {
                switch (beleg)
                {
                    case RechnungPoco r: bs.Rechnung = r; break;
                    case GutschriftPoco g: bs.Gutschrift = g; break;
                    case TageslieferscheinPoco tl: bs.Tageslieferschein = tl; break;
                }
            };

            var belegSummenPocos = new List<BelegSummenPoco>();
            if (row.TaxSegmentations == null || row.TaxSegmentations.TaxSegmentation == null)
            {
                Logger.LogWarning(_missingTaxSegmentationEvent, "Fehlende TaxSegmentation bei InvoiceNumber: " + row.InvoiceNumber);
            }
            else
            {
                // Segments of any other type are ignored.
                foreach (ct_InvoiceOverviewResponseTaxSegmentation tax in row.TaxSegmentations.TaxSegmentation.Where(x => x.Type.Equals("MWST") || x.Type.Equals("USt")))
                {
                    // Looks the segment up again by percentage; if two MWST or USt segments share
                    // a percentage, Single throws and the caller's transaction rolls back.
                    var taxSegmentation = row.TaxSegmentations.TaxSegmentation.Single(
                                                x => (x.Type.Equals("MWST") || x.Type.Equals("USt")) && x.Percentage == tax.Percentage);
                    // A segment with zero net value writes no VAT sum but can still yield a
                    // discount sum below.
                    if (taxSegmentation.NetValue != 0)
                    {
                        // The tax rate is the segment percentage truncated to an int and cast to
                        // MWStEnum, e.g. 7.5 becomes value 7.
                        var mwst = new BelegSummenPoco
                        {
                            SummenTyp = SummenTyp.Mwst,
                            Netto = taxSegmentation.NetValue,
                            Steuersatz = (MWStEnum)(int)taxSegmentation.Percentage,
                            USt = taxSegmentation.Amount,
                            Brutto = taxSegmentation.GrossValue
                        };
                        KopfZuordnen(mwst);
                        _belegSummenDao.Insert(mwst);
                        belegSummenPocos.Add(mwst);
                    }

                    if (taxSegmentation.Relations != null && taxSegmentation.Relations.Relation != null)
                    {
                        // SingleOrDefault throws if a segment carries more than one SKTO relation.
                        var relation = taxSegmentation.Relations.Relation.SingleOrDefault(x => x.Type.Equals("SKTO"));
                        // The discount is triggered by a non-zero net value, but it is built from
                        // the relation's Amount.
                        if (relation != null && relation.NetValue != decimal.Zero)
                        {
                            var skonto = new BelegSummenPoco
                            {
                                SummenTyp = SummenTyp.Skonto,
                                Brutto = relation.Amount,
                                Steuersatz = (MWStEnum)(int)taxSegmentation.Percentage
                            };

                            //Skonto wird nur Brutto geliefert. Der Betrag ist ggf. Netto, aber auf jeden Fall mit MWst aufgeschlagen
                            //Netto kann fehlen, also Bruttobetrag / (Steuer / 100 + 1)
                            skonto.Netto = skonto.Brutto / ((taxSegmentation.Percentage / 100) + 1);
                            // Example: Amount 11.90 at 19 percent gives Netto 11.90 / 1.19 = 10.00
                            // and USt 11.90 - 10.00 = 1.90.
                            skonto.USt = skonto.Brutto - skonto.Netto;
                            KopfZuordnen(skonto);
                            _belegSummenDao.Insert(skonto);
                            belegSummenPocos.Add(skonto);
                        }
                    }
                }
            }

            return belegSummenPocos;
        }

        /// <summary>
        /// Replaces the header's VAT with the sum of USt over the VAT sums, leaving out discount
        /// sums, and recomputes gross as net plus VAT. Example: net 100.00 with VAT sums of 19.00
        /// and 1.40 gives VAT 20.40 and gross 120.40. Returns true only when it changed the header;
        /// a zero sum, including an empty list, keeps the values parsed from the row.
        /// </summary>
        private bool AdjustTax(List<BelegSummenPoco> belegSummen, IRekoElement beleg)
        {
            var ustSummeMwSt = belegSummen.Where(r => r.SummenTyp == SummenTyp.Mwst).Sum(r => r.USt);
            if (ustSummeMwSt != 0)
            {
                beleg.WertMWSt = ustSummeMwSt;
                beleg.WertBrutto = beleg.Wert + beleg.WertMWSt;
                Logger.LogWarning(string.Format("Für Beleg {0} wurde die Steuer angepasst. Netto: {1} MWSt: {2} Brutto: {3}", beleg.Belegnummer, beleg.Wert, beleg.WertMWSt, beleg.WertBrutto));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds and inserts a sub delivery note of type Fsr from a collective invoice position.
        /// Channel and supplier come from the invoice, and Kopf is a reference holding only the
        /// invoice Id, so the invoice must already be inserted.
        /// </summary>
        private TageslieferscheinPoco FetchSubTageslieferschein(RechnungPoco rechnung, ct_InvoiceOverviewResponsePosition pos)
        {
            var tageslieferscheinPoco = _GetTageslieferschein(pos);

            tageslieferscheinPoco.Vertriebsweg = rechnung.Vertriebsweg;
            tageslieferscheinPoco.RekoLieferant = rechnung.RekoLieferant;

            tageslieferscheinPoco.Kopf = new RechnungPoco { Id = rechnung.Id };
            _tageslieferscheinDao.Insert(tageslieferscheinPoco);

            return tageslieferscheinPoco;
        }

        /// <summary>
        /// Builds and inserts a sub credit note (Gutschrift2) or sub debit note (Lastschrift2)
        /// linked to the invoice by Id. It also inserts an empty alpha note of type Gutschrift
        /// pointing to it, with zero value and quantity. No positions are fetched for sub notes.
        /// </summary>
        private GutschriftPoco FetchSubGutschrift(RechnungPoco rechnung, ct_InvoiceOverviewResponsePosition pos, bool gutschrift)
        {
            var gutschriftPoco = _GetGutschrift(pos);
            gutschriftPoco.Typ = gutschrift ? GutschriftTyp.Gutschrift2 : GutschriftTyp.Lastschrift2;
            gutschriftPoco.Vertriebsweg = rechnung.Vertriebsweg;
            gutschriftPoco.RekoLieferant = rechnung.RekoLieferant;
            gutschriftPoco.Kopf = new RechnungPoco { Id = rechnung.Id };
            _gutschriftDao.Insert(gutschriftPoco);

            var alphascheinPoco = new AlphascheinPoco
            {
                Belegnummer = gutschriftPoco.Belegnummer,
                Vertriebsweg = rechnung.Vertriebsweg,
                RekoLieferant = rechnung.RekoLieferant,
                Typ = AlphascheinTyp.Gutschrift,
                Wert = decimal.Zero,
                Menge = 0,
                Pos = 0,
                PosNrSAP = 0,
                Gutschrift = gutschriftPoco,
            };
            _alphDao.Insert(alphascheinPoco);

            return gutschriftPoco;
        }

        /// <summary>
        /// Marks stored delivery notes as cancelled by a collective invoice position. For Filler
        /// and for Icr, the first note with the referenced number gets the position's date as
        /// StorniertAm, so up to two notes are updated. If none is found, only a warning is logged
        /// and the invoice import goes on.
        /// </summary>
        private void FetchSubStornoTageslieferschein(RechnungPoco r, ct_InvoiceOverviewResponsePosition pos)
        {
            bool storniert = false;
            foreach (TageslieferscheinTyp typ in new List<TageslieferscheinTyp> { TageslieferscheinTyp.Filler, TageslieferscheinTyp.Icr })
            {
                // Only the number is matched, with no date check, and FirstOrDefault takes
                // whichever record the DAO returns first.
                var tagesLiefenScheinPoco = _tageslieferscheinDao.FindByBelegnummer(pos.ReferenceDocCancellation, new[] { typ }).FirstOrDefault();
                if (tagesLiefenScheinPoco != null)
                {
                    tagesLiefenScheinPoco.StorniertAm = pos.InvoiceDate;
                    _tageslieferscheinDao.Update(tagesLiefenScheinPoco);
                    storniert = true;
                }
            }

            if (!storniert)
            {
                Logger.LogWarning(_unknownTlsPositionSRFuerStornoEvent, "Storno zu unbekannter Tageslieferschein-Position einer Sammelrechnung: " + pos.InvoiceNumber);
            }
        }

        #region Extractors

        /// <summary>
        /// Builds an unsaved delivery note from an overview row. A cancellation row is negated in
        /// place first and keeps the cancelled number. ICON_PRICE marks a Filler note; any other
        /// icon gives an Icr note.
        /// </summary>
        private TageslieferscheinPoco _GetTageslieferschein(ct_InvoiceOverviewResponseRow row)
        {
            var ergebnis = new TageslieferscheinPoco();

            if (!string.IsNullOrWhiteSpace(row.ReferenceDocCancellation))
            {
                TransferRowForStorno(row);
                ergebnis.IsStorno = true;
                // Trim is applied to the referenced number only; Belegnummer below is stored as
                // delivered.
                ergebnis.StornoVonTageslieferscheinBelegnummer = row.ReferenceDocCancellation.Trim();
            }

            switch (row.DetailIconName)
            {
                case "ICON_MESSAGE_INFORMATION_SMALL":
                    ergebnis.Typ = TageslieferscheinTyp.Icr;
                    break;
                case "ICON_PRICE":
                    ergebnis.Typ = TageslieferscheinTyp.Filler;
                    break;
                default:
                    ergebnis.Typ = TageslieferscheinTyp.Icr;
                    break;
            }

            ergebnis.Belegdatum = row.InvoiceDate;
            ergebnis.Belegnummer = row.InvoiceNumber;
            // DistributionChannel must be numeric and mapped in the archive tree; otherwise
            // int.Parse or the dictionary lookup throws, and the row fails before any transaction
            // starts.
            ergebnis.Vertriebsweg = new VertriebswegPoco { Id = int.Parse(row.DistributionChannel) };
            ergebnis.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[ergebnis.Vertriebsweg.Id], IsKeyOnly = true };
            ergebnis.Wert = row.NetValue;
            // TaxAmount arrives as text with a dot as decimal separator, hence en-US parsing, and
            // empty text counts as 0. Gross is derived here rather than read: net 100.00 and tax
            // '19.00' give 119.00.
            ergebnis.WertMWSt = Convert.ToDecimal(string.IsNullOrEmpty(row.TaxAmount) ? "0" : row.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
            ergebnis.WertBrutto = ergebnis.Wert + ergebnis.WertMWSt;

            // Enum.TryParse is case-sensitive and also accepts numeric strings; anything it
            // rejects becomes Nicht_gesetzt.
            if (Enum.TryParse(row.InvoiceType, out RechnungAuftragsartEnum eType))
            {
                ergebnis.Auftragsart = eType;
            }
            else
            {
                ergebnis.Auftragsart = RechnungAuftragsartEnum.Nicht_gesetzt;
            }

            return ergebnis;
        }

        /// <summary>
        /// Position variant used for sub delivery notes: always type Fsr, no cancellation handling,
        /// and no channel or supplier, which FetchSubTageslieferschein fills in from the invoice.
        /// </summary>
        private TageslieferscheinPoco _GetTageslieferschein(ct_InvoiceOverviewResponsePosition pos)
        {
            var ergebnis = new TageslieferscheinPoco();

            ergebnis.Typ = TageslieferscheinTyp.Fsr;
            ergebnis.Belegdatum = pos.InvoiceDate;
            ergebnis.Belegnummer = pos.InvoiceNumber;
            ergebnis.Wert = pos.NetValue;
            ergebnis.WertMWSt = Convert.ToDecimal(string.IsNullOrEmpty(pos.TaxAmount) ? "0" : pos.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
            ergebnis.WertBrutto = ergebnis.Wert + ergebnis.WertMWSt;
            if (Enum.TryParse(pos.InvoiceType, out RechnungAuftragsartEnum eType))
            {
                ergebnis.Auftragsart = eType;
            }
            else
            {
                ergebnis.Auftragsart = RechnungAuftragsartEnum.Nicht_gesetzt;
            }
            return ergebnis;
        }

        /// <summary>
        /// Builds an unsaved credit or debit note from an overview row; the caller sets Typ.
        /// ICON_PRICE marks it billed (Fakturiert), which later decides whether tax sums and export
        /// records are written. Any other icon means unbilled.
        /// </summary>
        private GutschriftPoco _GetGutschrift(ct_InvoiceOverviewResponseRow row)
        {
            var ergebnis = new GutschriftPoco();

            if (!string.IsNullOrWhiteSpace(row.ReferenceDocCancellation))
            {
                TransferRowForStorno(row);
                ergebnis.IsStorno = true;
                ergebnis.StornoVonGutschriftBelegnummer = row.ReferenceDocCancellation.Trim();
            }

            switch (row.DetailIconName)
            {
                case "ICON_MESSAGE_INFORMATION_SMALL":
                    ergebnis.Fakturiert = false;

                    break;
                case "ICON_PRICE":
                    ergebnis.Fakturiert = true;
                    break;
                default:
                    ergebnis.Fakturiert = false;
                    break;
            }
            ergebnis.Belegdatum = row.InvoiceDate;
            ergebnis.Belegnummer = row.InvoiceNumber;
            ergebnis.Vertriebsweg = new VertriebswegPoco { Id = int.Parse(row.DistributionChannel) };
            ergebnis.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[ergebnis.Vertriebsweg.Id], IsKeyOnly = true };
            ergebnis.Wert = row.NetValue;
            ergebnis.WertMWSt = Convert.ToDecimal(string.IsNullOrEmpty(row.TaxAmount) ? "0" : row.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
            ergebnis.WertBrutto = ergebnis.Wert + ergebnis.WertMWSt;

            if (Enum.TryParse(row.InvoiceType, out RechnungAuftragsartEnum eType))
            {
                ergebnis.Auftragsart = eType;
            }
            else
            {
                ergebnis.Auftragsart = RechnungAuftragsartEnum.Nicht_gesetzt;
            }

            return ergebnis;
        }

        /// <summary>
        /// Position variant for sub notes: same icon rule and amounts, no cancellation handling.
        /// The channel read from the position is replaced by the invoice's in FetchSubGutschrift,
        /// but the supplier lookup here still needs that channel to be mapped.
        /// </summary>
        private GutschriftPoco _GetGutschrift(ct_InvoiceOverviewResponsePosition pos)
        {
            var ergebnis = new GutschriftPoco();

            switch (pos.DetailIconName)
            {
                case "ICON_MESSAGE_INFORMATION_SMALL":
                    ergebnis.Fakturiert = false;
                    break;
                case "ICON_PRICE":
                    ergebnis.Fakturiert = true;
                    break;
                default:
                    ergebnis.Fakturiert = false;
                    break;
            }
            ergebnis.Belegdatum = pos.InvoiceDate;
            ergebnis.Belegnummer = pos.InvoiceNumber;
            ergebnis.Vertriebsweg = new VertriebswegPoco { Id = int.Parse(pos.DistributionChannel) };
            ergebnis.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[ergebnis.Vertriebsweg.Id], IsKeyOnly = true };
            ergebnis.Wert = pos.NetValue;
            ergebnis.WertMWSt = Convert.ToDecimal(string.IsNullOrEmpty(pos.TaxAmount) ? "0" : pos.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
            ergebnis.WertBrutto = ergebnis.Wert + ergebnis.WertMWSt;

            if (Enum.TryParse(pos.InvoiceType, out RechnungAuftragsartEnum eType))
            {
                ergebnis.Auftragsart = eType;
            }
            else
            {
                ergebnis.Auftragsart = RechnungAuftragsartEnum.Nicht_gesetzt;
            }

            return ergebnis;
        }

        /// <summary>
        /// Builds an unsaved collective invoice header from an overview row, always of type
        /// Sammelrechnung and without order type. A cancellation row is negated in place and keeps
        /// the cancelled number.
        /// </summary>
        private RechnungPoco _GetRechnung(ct_InvoiceOverviewResponseRow row)
        {
            RechnungPoco ergebnis = new RechnungPoco();

            if (!string.IsNullOrWhiteSpace(row.ReferenceDocCancellation))
            {
                TransferRowForStorno(row);
                ergebnis.IsStorno = true;
                ergebnis.StornoVonRechnungBelegnummer = row.ReferenceDocCancellation.Trim();
            }

            ergebnis.Typ = RechnungTyp.Sammelrechnung;
            ergebnis.Belegdatum = row.InvoiceDate;
            ergebnis.Belegnummer = row.InvoiceNumber;
            ergebnis.Vertriebsweg = new VertriebswegPoco { Id = int.Parse(row.DistributionChannel) };
            ergebnis.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[ergebnis.Vertriebsweg.Id], IsKeyOnly = true };
            ergebnis.Wert = row.NetValue;
            ergebnis.WertMWSt = Convert.ToDecimal(string.IsNullOrEmpty(row.TaxAmount) ? "0" : row.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
            ergebnis.WertBrutto = ergebnis.Wert + ergebnis.WertMWSt;

            return ergebnis;
        }

        /// <summary>
        /// Builds, inserts and returns alpha notes and their positions, with surcharges, for one
        /// detail row; setKopf links each new alpha note to its parent header. With
        /// tageslieferschein true, a new alpha note starts whenever a position's reference number
        /// differs from the current one, so one detail row can yield several. With false, all
        /// positions go into one alpha note numbered by invoice number. Each alpha note is inserted
        /// empty and updated with its totals once its positions are done.
        /// </summary>
        private (List<AlphascheinPoco>, List<AlphascheinPositionPoco>) _GetAlphascheinDetails(Action<AlphascheinPoco> setKopf, ct_InvoiceDetailResponseRow detrow, bool tageslieferschein, bool gutschriftPos = true)
        {
            List<AlphascheinPoco> alphaScheine = new List<AlphascheinPoco>();
            List<AlphascheinPositionPoco> posList = new List<AlphascheinPositionPoco>();
            if (detrow.Positions?.Position != null)
            {
                // Non-short-circuit OR: with gutschriftPos true every position passes, with false
                // positions of zero quantity are dropped.
                var detposs = detrow.Positions.Position.Where(p => p.InvoiceQuantity != 0 | gutschriftPos).ToList();

                if (detposs.Any())
                {
                    int posCounter = 1;
                    AlphascheinPoco alphaschein = null;

                    Action<AlphascheinPoco> updAlphaschein = (a) => _alphDao.Update(a);

                    foreach (var pos in detposs)
                    {
                        // && binds tighter than ||, so this reads alphaschein == null || (number
                        // differs && tageslieferschein).
                        if (alphaschein == null || alphaschein.Belegnummer != pos.ReferenceDocumentNumber && tageslieferschein)
                        {
                            // The previous alpha note is saved with its accumulated totals before
                            // a new one replaces it.
                            if (alphaschein != null)
                            {
                                updAlphaschein(alphaschein);
                            }

                            alphaschein = new AlphascheinPoco();
                            // PosNrSAP of the alpha note comes from its first position; a
                            // non-numeric value leaves the default.
                            if (int.TryParse(pos.InvoicePositionNumber, out int psn))
                            {
                                alphaschein.PosNrSAP = psn;
                            }

                            // Channel and supplier come from the detail row, not the position.
                            alphaschein.Vertriebsweg = new VertriebswegPoco { Id = int.Parse(detrow.DistributionChannel) };
                            alphaschein.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[alphaschein.Vertriebsweg.Id], IsKeyOnly = true };
                            alphaschein.Typ = AlphascheinTyp.Alphaschein;
                            // The reference number names the alpha note for delivery notes, the
                            // invoice number otherwise.
                            alphaschein.Belegnummer = tageslieferschein ? pos.ReferenceDocumentNumber : pos.InvoiceNumber;

                            // The order type is read only when gutschriftPos is false.
                            if (!gutschriftPos)
                            {
                                if (Enum.TryParse(detrow.InvoiceType, out AlphascheinAuftragsartEnum eType))
                                {
                                    alphaschein.Auftragsart = eType;
                                }
                                else
                                {
                                    alphaschein.Auftragsart = AlphascheinAuftragsartEnum.Nicht_gesetzt;
                                }
                            }

                            setKopf(alphaschein);
                            alphaschein.Wert = decimal.Zero;
                            alphaschein.Menge = decimal.Zero;
                            alphaschein.Pos = 0;
                            alphaScheine.Add(alphaschein);
                            // Inserted before its positions, which need its Id for Kopf; the
                            // totals start at zero and are written by the later update.
                            _alphDao.Insert(alphaschein);
                        }

                        var alphaPos = new AlphascheinPositionPoco();
                        if (!string.IsNullOrEmpty(pos.CentralPharmaNumber))
                        {
                            // A non-numeric CentralPharmaNumber throws here, while an empty one
                            // leaves PZN unset.
                            alphaPos.PZN = int.Parse(pos.CentralPharmaNumber);
                        }

                        // posCounter runs across all alpha notes of this call and restarts at 1
                        // for the next detail row.
                        alphaPos.PosNr = posCounter;
                        alphaPos.Bezeichnung = pos.ProductName;
                        // A zero quantity is stored as 1 on the position, but the alpha note's
                        // Menge below adds the raw quantity, so it still adds 0.
                        alphaPos.Menge = pos.InvoiceQuantity == decimal.Zero ? decimal.One : pos.InvoiceQuantity;
                        alphaPos.BestellDatum = pos.CustomerOrderDate;
                        alphaPos.BestellNummer = pos.CustomerOrderNumber;
                        alphaPos.NettoWert = pos.NetValue;

                        alphaPos.Code = pos.ProductCode;

                        // Alpha note totals add raw net values and quantities, and Pos counts its
                        // positions.
                        alphaschein.Wert += pos.NetValue;
                        alphaschein.Menge += pos.InvoiceQuantity;
                        alphaschein.Pos++;

                        // Only an empty pricing flag (NB) and B (NR) set a type; other values
                        // leave Typ unset.
                        switch (pos.CarryOutPricing)
                        {
                            case "":
                                alphaPos.Typ = "NB";
                                break;
                            case "B":
                                alphaPos.Typ = "NR";
                                break;
                        }

                        // Material groups SSW, SSD and SBW set IstBeigabe; all others leave it
                        // false.
                        switch (pos.MaterialGroup)
                        {
                            case "SSW":
                            case "SSD":
                            case "SBW":
                                alphaPos.IstBeigabe = true;
                                break;
                        }

                        var zuschlaege = new List<AlphascheinPositionZuschlagPoco>();
                        if (pos.Conditions?.Condition != null)
                        {
                            foreach (ct_InvoiceDetailResponseCondition condition in pos.Conditions.Condition)
                            {
                                AlphascheinPositionZuschlagPoco zuschlag = null;
                                // ZVBM and ZZ04 become applicable surcharges. ZZ02, ZZ22 and ZZ06
                                // are stored but not applicable, which keeps them out of sums that
                                // filter on IstAnwendbar. Every other type adds nothing, including
                                // the one listed with an empty body.
                                switch (condition.ConditionType)
                                {
                                    case "ZVBM":
                                        zuschlag = new AlphascheinPositionZuschlagPoco()
                                        {
                                            Bezeichnung = "Blitz-Service",
                                            TypZuschlag = ZuschlagTyp.Sonstiges,
                                            NettoWert = condition.ConditionValue,
                                            Position = alphaPos,
                                            IstAnwendbar = true
                                        };
                                        break;

                                    case "ZZ04":
                                        zuschlag = new AlphascheinPositionZuschlagPoco()
                                        {
                                            Bezeichnung = "Mindermengen-Zuschlag",
                                            TypZuschlag = ZuschlagTyp.Mindermengenzuschlag,
                                            NettoWert = condition.ConditionValue,
                                            Position = alphaPos,
                                            IstAnwendbar = true
                                        };
                                        break;

                                    case "ZZ02":
                                    case "ZZ22":
                                        zuschlag = new AlphascheinPositionZuschlagPoco()
                                        {
                                            Bezeichnung = "Import-Gebühr",
                                            TypZuschlag = ZuschlagTyp.BTM,
                                            NettoWert = condition.ConditionValue,
                                            Position = alphaPos,
                                            IstAnwendbar = false
                                        };
                                        break;
                                    case "ZZ06":
                                        zuschlag = new AlphascheinPositionZuschlagPoco()
                                        {
                                            Bezeichnung = "Beschaffungsspesen",
                                            TypZuschlag = ZuschlagTyp.Wegegeld,
                                            NettoWert = condition.ConditionValue,
                                            Position = alphaPos,
                                            IstAnwendbar = false
                                        };
                                        break;

                                    case "?????":
                                        break;
                                }
                                if (zuschlag != null)
                                {
                                    zuschlaege.Add(zuschlag);
                                }
                            }
                        }


                        int taxclass = 0;
                        //steuersatz=MwSt-Klassifizierung 1=19%, 2=7 %, 5=0%
                        if (int.TryParse(pos.TaxClassification, out taxclass))
                        {
                            int mwst;
                            // Codes 1, 2 and 5 map to the MWStEnum values 10, 20 and 13. A
                            // parsable code outside these logs a warning and yields value 0, while
                            // an unparsable classification leaves MWSt at its default.
                            switch (taxclass)
                            {
                                case 1: mwst = 10; break;
                                case 2: mwst = 20; break;
                                case 5: mwst = 13; break;
                                default:
                                    mwst = 0;
                                    Logger.LogWarning($"Ungültiger MwST-Code {taxclass}, setze auf 0.");
                                    break;
                            }
                            alphaPos.MWSt = (MWStEnum)mwst;
                        }

                        // Unlike the alpha note's number, the position number must be numeric;
                        // int.Parse throws otherwise and the caller's transaction rolls back.
                        alphaPos.PosNrSAP = int.Parse(pos.InvoicePositionNumber);

                        // Kopf is a key-only reference to the current alpha note, whose Id exists
                        // because it was inserted above.
                        alphaPos.Kopf = new AlphascheinPoco { Id = alphaschein.Id, IsKeyOnly = true };
                        posList.Add(alphaPos);
                        _alphPosDao.Insert(alphaPos);
                        posCounter++;
                        // Surcharges are inserted after their position so they can refer to it;
                        // the list is also attached to the position for callers that sum
                        // applicable surcharges.
                        _alphPosZuschlagDao.Insert(zuschlaege);
                        alphaPos.Zuschlaege = zuschlaege;
                    }

                    // Saves the totals of the last alpha note, which the loop leaves unsaved.
                    updAlphaschein(alphaschein);
                }
            }

            return (alphaScheine, posList);
        }

        #endregion Extractors

        /// <summary>
        /// Turns an overview row into a cancellation by negating net, gross and tax in place on the
        /// row, its positions and its tax segments. It must run exactly once per row, since a
        /// second call restores the original signs. TaxAmount is text, so it is parsed and written
        /// back with en-US formatting, e.g. '19.00' becomes '-19.00'; empty tax text stays as it
        /// is.
        /// </summary>
        private void TransferRowForStorno(ct_InvoiceOverviewResponseRow row)
        {
            row.NetValue *= -1;
            row.GrossValue *= -1;
            if (!string.IsNullOrEmpty(row.TaxAmount))
            {
                decimal mwst = Convert.ToDecimal(row.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
                mwst *= -1;
                row.TaxAmount = mwst.ToString(CultureInfo.GetCultureInfo("en-US"));
            }

            if (row?.Positions?.Position != null)
            {
                foreach (var pos in row.Positions.Position)
                {
                    pos.NetValue *= -1;
                    pos.GrossValue *= -1;
                    if (!string.IsNullOrEmpty(pos.TaxAmount))
                    {
                        decimal taxAmount = Convert.ToDecimal(pos.TaxAmount, CultureInfo.GetCultureInfo("en-US"));
                        taxAmount *= -1;
                        pos.TaxAmount = taxAmount.ToString(CultureInfo.GetCultureInfo("en-US"));
                    }
                }
            }

            // Tax segments are negated as well, so InsertBelegSummen writes cancellation sums with
            // negative values.
            if (row?.TaxSegmentations?.TaxSegmentation != null)
            {
                foreach (var tax in row.TaxSegmentations.TaxSegmentation)
                {
                    tax.NetValue *= -1;
                    tax.GrossValue *= -1;
                    tax.Amount *= -1;
                }
            }
        }

        /// <summary>
        /// Negates a detail row for cancellations: the header values, each position's amounts, its
        /// quantity, and every condition value. As a result, positions, alpha note totals and
        /// surcharges all come out negative.
        /// </summary>
        private void TransferRowForStorno(ct_InvoiceDetailResponseRow row)
        {
            row.NetValue *= -1;
            row.GrossValue *= -1;
            row.TaxAmount *= -1;

            if (row?.Positions?.Position != null)
            {
                foreach (var pos in row.Positions.Position)
                {
                    pos.NetValue *= -1;
                    pos.GrossValue *= -1;
                    pos.TaxAmount *= -1;

                    // A quantity that is not marked as specified is left untouched.
                    if (pos.InvoiceQuantitySpecified)
                    {
                        pos.InvoiceQuantity *= -1;
                    }

                    if (pos?.Conditions?.Condition != null)
                    {
                        foreach (var condition in pos.Conditions.Condition)
                        {
                            condition.ConditionValue *= -1;
                        }
                    }
                }
            }
        }
    }
}
