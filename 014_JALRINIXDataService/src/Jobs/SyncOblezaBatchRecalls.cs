/*
 * Pulls product and batch recalls from a remote recall service, merges them into stored recall
 * headers and their batch rows, and enriches them with stock data from the ERP system. FetchData
 * picks the start date from the last successful sync, calls the client that OblezaInit created,
 * and drops the recalls of one fixed manufacturer before anything is persisted. Inside one
 * RepeatableRead transaction, MergeReceivedWithExistingAndPersist inserts or updates rows and
 * returns the recalls it touched, and EnhanceWithErpInfo then fills those with ERP stock figures.
 * Stored recalls that never received ERP data are added to that set, so they are queried again on
 * every run until an answer arrives.
 */
using QUAVABEX.Tools;
using JALRINIX.Common;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.SAP;
using JALRINIX.DataService.Modules.SAP.BatchRecall;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Runs as a SyncOblezaJob of type BatchRecalls and uses the inherited Einstellungen, Logger
    /// and DoRetry members.
    /// </summary>
    public class SyncOblezaBatchRecalls : SyncOblezaJob
    {
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly ISyncStateDao _syncStateDao;
        private readonly IRueckrufDao _rueckrufDao;
        private readonly IRueckrufChargeDao _rueckrufChargeDao;
        private readonly IErpService _erpService;

        /// <summary>
        /// Created in OblezaInit rather than in the constructor because it needs Einstellungen;
        /// FetchData relies on OblezaInit having run first.
        /// </summary>
        private BatchRecallClient _batchRecallClient;


        public SyncOblezaBatchRecalls(
            ITransactionManagerSingleDS txManager,
            ISyncStateDao syncStateDao,
            IRueckrufDao rueckrufDao,
            IRueckrufChargeDao rueckrufChargeDao,
            IErpService erpService)
        {
            _txManager = txManager;
            _syncStateDao = syncStateDao;
            _rueckrufDao = rueckrufDao;
            _rueckrufChargeDao = rueckrufChargeDao;
            _erpService = erpService;
        }

        protected override OblezaSyncTypeEnum OblezaSyncType => OblezaSyncTypeEnum.BatchRecalls;
        /// <summary>
        /// FetchData uses this as the key for reading the last successful run, so it must stay
        /// non-null for the .Value call there.
        /// </summary>
        protected override SyncStatePoco.SyncTypeEnum? SyncType 
            => SyncStatePoco.SyncTypeEnum.SyncBatchRecalls;
        protected override void OblezaInit()
        {
            _batchRecallClient = new BatchRecallClient(Einstellungen);
        }

        public override void Dispose()
        {
            // The null check covers a job that is disposed before OblezaInit has created the
            // client.
            _batchRecallClient?.Close();
        }

        protected override JobResult FetchData()
        {
            // Serves both as the overlap window for the service request and as the window passed
            // when loading stored recalls to merge against.
            const int RueckrufDaysLookback = 14;

            var req = new BatchRecallRequest()
            {
                CustomerId = Einstellungen.WebserviceIDF,
                UserName = Einstellungen.WebserviceUser,
            };

            // Null when no state row exists for this sync type or when that row has no success
            // date.
            var newestSyncSuccessful = _syncStateDao.FindOneByKey(new SyncStatePoco { Typ = SyncType.Value }, true)?.DatumErfolgreich;

            // Example with a last success 20 days ago: the request starts at that moment. With a
            // success 3 days ago, it starts 14 days ago, so a short gap still re-reads two weeks.
            // With no success, or one on or before StartDatum, it starts 14 days before
            // StartDatum.
            if (!newestSyncSuccessful.HasValue || newestSyncSuccessful <= Einstellungen.StartDatum)
                req.RecallsSince = Einstellungen.StartDatum.AddDays(-RueckrufDaysLookback);
            else if (newestSyncSuccessful >= DateService.Now.AddDays(-RueckrufDaysLookback))
                req.RecallsSince = DateService.Now.AddDays(-RueckrufDaysLookback);
            else
                req.RecallsSince = newestSyncSuccessful.Value;

            // Marks RecallsSince as present in the request; the Specified flag pairs with the
            // optional date field.
            req.RecallsSinceSpecified = true;

            // Set only inside the retried delegate after BatchRecall_O returns, so it stays false
            // if the call never completes normally, and that selects the failure result at the
            // end.
            var bSuccess = false;
            var response = DoRetry<BatchRecallReponse>(req.RecallsSince, () =>
            {
                Logger.LogInformation($"Frage Rückrufe beginnend mit {req.RecallsSince:dd.MM.yyyy} ab ...");
                var r = _batchRecallClient.BatchRecall_O(req);
                bSuccess = true;
                return r;
            });

            if (bSuccess)
            {
                Logger.LogInformation("{0} Rückrufe empfangen", response?.BatchRecallList?.Length ?? 0);

                // A missing list ends the run as a success with the service status text and leaves
                // the database untouched.
                if (response?.BatchRecallList == null) return JobResult.CreateSuccess(response?.Status?.MessageText);

                // Filter out Rückrufe from GEHE
                var rückrufe = response?.BatchRecallList?.Where(r => r.ManufactName.ToLower() != "gehe pharma handel gmbh").ToList();

                Logger.LogInformation($"{rückrufe.Count} Rückrufe (ohne GEHE) werden verarbeitet");
                try
                {
                    // RepeatableRead keeps the rows read for matching stable while the merge
                    // decides between insert and update.
                    _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);

                    // Loads the stored recalls that incoming rows are matched against, passing the
                    // same lookback value.
                    var rueckrufeBefore = _rueckrufDao.FindAktuelle(null, RueckrufDaysLookback);

                    var updateableRueckrufe = MergeReceivedWithExistingAndPersist(rückrufe, rueckrufeBefore);

                    // Failures inside this block are logged and swallowed, so the merged recalls
                    // are still committed, only without ERP stock data.
                    try
                    {
                        // Adds stored recalls that have no ERP query time yet; recalls that are
                        // equal under RueckrufPoco.KeyEqComparer are kept once in the set.
                        updateableRueckrufe.UnionWith(rueckrufeBefore.Where(r => r.WaWiQueryTime == null));

                        // Only recalls and batches that received ERP data come back. The rest keep
                        // a null query time and are picked up again on the next run.
                        var (updatedRueckrufe, updatedChargen) = EnhanceWithErpInfo(updateableRueckrufe);
                        if (updatedRueckrufe.Any())
                            _rueckrufDao.Update(updatedRueckrufe);
                        if (updatedChargen.Any())
                            _rueckrufChargeDao.Update(updatedChargen);
                    }

                    catch (Exception x)
                    {
                        Logger.LogError(x, "Fehler beim Abruf der Artikellagerinformationen aus dem ERP-System für die Rückrufe. Daher haben diese keine Information aus dem ERP-System.");
                    }

                    _txManager.CommitTransaction();
                }
                catch (Exception e)
                {
                    // Any failure while loading or merging, including SingleOrDefault finding two
                    // stored matches, rolls back every insert and update of this run; the method
                    // then still returns the success result below.
                    Logger.LogError(e, "Fehler beim Abruf der Rückrufe.");
                    _txManager.RollbackTransaction();
                }

                return JobResult.CreateSuccess(response?.Status?.MessageText);
            }

            // Reached only when the service call never completed; it reports the failure and sets
            // MarkAsCompleted to false.
            return new JobResult()
            {
                ActionResult = false,
                MarkAsCompleted = false,
                BeSilent = false,
                Status = "Fehler beim Herunterladen der Rückrufe."
            };
        }

        /// <summary>
        /// Upserts each received row by the key of article, start date, end date and type, and
        /// returns every recall header that was matched or inserted. It works on a copy of the
        /// existing list and adds each inserted header to it, so a later row with the same key
        /// merges into that header instead of inserting a second one. Example: two CR rows for one
        /// article and date range with batches A and B first insert the header with A, then find
        /// that header and insert B.
        /// </summary>
        private ISet<RueckrufPoco> MergeReceivedWithExistingAndPersist(IEnumerable<ct_BatchRecallListItem> @new, List<RueckrufPoco> existing)
        {
            var updateableRueckrufe = new HashSet<RueckrufPoco>(RueckrufPoco.KeyEqComparer);
            var list = existing.ToList();
            foreach (var row in @new)
            {
                var rueckrufNeu = _GetRueckruf(row);
                var allowedRueckrufeTyps = new HashSet<RueckrufTyp>
                {
                    RueckrufTyp.Produkt,
                    RueckrufTyp.Charge
                };
                // Rows that _GetRueckruf marked as Unbekannt are skipped with a warning; they are
                // neither persisted nor returned.
                if (!allowedRueckrufeTyps.Contains(rueckrufNeu.Typ))
                {
                    Logger.LogWarning("Unbekannter Rückruf-Typ");
                    continue;
                }

                // SingleOrDefault throws when two stored recalls share the key, which sends the
                // run to the outer rollback.
                var rueckrufDb = list.SingleOrDefault(r =>
                    r.Artikel == rueckrufNeu.Artikel &&
                    r.DatumVon == rueckrufNeu.DatumVon &&
                    r.DatumBis == rueckrufNeu.DatumBis &&
                    r.Typ == rueckrufNeu.Typ);
                if (rueckrufDb != null)
                {
                    updateableRueckrufe.Add(rueckrufDb);
                    switch (rueckrufDb.Typ)
                    {
                        case RueckrufTyp.Charge:
                            // Single holds because _GetRueckruf builds a CR row with exactly one
                            // batch.
                            var chargeNeu = rueckrufNeu.Chargen.Single();
                            // Batches of a matched header are matched by name alone; Chargen may
                            // be null on headers loaded from the database.
                            var chargeDb = rueckrufDb.Chargen?.SingleOrDefault(c => c.Bezeichnung == chargeNeu.Bezeichnung);
                            if (chargeDb != null)
                            {
                                UpdateFields(chargeDb, chargeNeu);
                                _rueckrufChargeDao.Update(chargeDb);
                                Logger.LogInformation("Charge aktualisiert.");
                            }
                            else
                            {
                                // Links the new batch to the stored header and appends it to the
                                // in-memory list, so a later row with the same batch name updates
                                // it instead of inserting it again.
                                chargeNeu.Kopf = rueckrufDb;
                                _rueckrufChargeDao.Insert(chargeNeu);
                                if (rueckrufDb.Chargen == null)
                                    rueckrufDb.Chargen = new List<RueckrufChargePoco>();

                                rueckrufDb.Chargen.Add(chargeNeu);
                                Logger.LogInformation("Charge hinzugefügt.");
                            }

                            break;
                        case RueckrufTyp.Produkt:
                            // Product recalls keep their key fields; only the manufacturer and
                            // reason are refreshed.
                            UpdateFields(rueckrufDb, rueckrufNeu);
                            _rueckrufDao.Update(rueckrufDb);
                            Logger.LogInformation("Rückruf aktualisiert.");
                            break;
                    }
                }
                else
                {
                    // Inserted headers join both the lookup copy and the returned set.
                    _rueckrufDao.Insert(rueckrufNeu);
                    list.Add(rueckrufNeu);
                    updateableRueckrufe.Add(rueckrufNeu);
                    Logger.LogInformation("Rückruf hinzugefügt.");

                    // The header is inserted before its single batch, whose Kopf is then pointed
                    // at that header.
                    if (rueckrufNeu.Typ == RueckrufTyp.Charge)
                    {
                        var charge = rueckrufNeu.Chargen.Single();
                        charge.Kopf = rueckrufNeu;
                        _rueckrufChargeDao.Insert(charge);
                        Logger.LogInformation("Charge hinzugefügt.");
                    }
                }
            }

            return updateableRueckrufe;
        }

        /// <summary>
        /// Copies the manufacturer name, manufacturer code and reason; the key fields, PZN and
        /// approval number stay as first stored.
        /// </summary>
        private void UpdateFields(RueckrufPoco db, RueckrufPoco sap)
        {
            db.HerstellerBezeichnung = sap.HerstellerBezeichnung;
            db.HerstellerCode = sap.HerstellerCode;
            db.Grund = sap.Grund;
        }

        /// <summary>
        /// Copies the expiry date and reason; the batch name is the match key, and the ERP fields
        /// are left to EnhanceWithErpInfo.
        /// </summary>
        private void UpdateFields(RueckrufChargePoco db, RueckrufChargePoco sap)
        {
            db.Verfalldatum = sap.Verfalldatum;
            db.Grund = sap.Grund;
        }

        /// <summary>
        /// Maps one service row to an unsaved recall whose type follows ProductInfoCode; a CR row
        /// carries exactly one batch built from the row's batch fields.
        /// </summary>
        private RueckrufPoco _GetRueckruf(ct_BatchRecallListItem row)
        {           
            RueckrufPoco rückruf = new RueckrufPoco();

            rückruf.Artikel = row.ProductInfo;
            rückruf.DatumVon = row.ValidDateFromSpecified ? row.ValidDateFrom : (DateTime?)null;           

            if (row.ValidDateFromSpecified)
            {
                // With a start date, DatumBis is set only when RetAccTo is specified and is then
                // the RetAccTo date, the end of the return acceptance.
                rückruf.DatumBis = row.RetAccToSpecified ? row.RetAccTo : (DateTime?)null;
            }
            else
            {
                // Without a start date, the end is a week after the day the row is read, e.g. a
                // row read on day 0 gets day 7.
                rückruf.DatumBis = DateTime.Today.AddDays(7);
            }
                       
            rückruf.HerstellerCode = row.ManufactCode;

            rückruf.HerstellerBezeichnung = row.ManufactName;
            // A CentralPharmaNumber that is not an integer leaves PZN unset, and
            // EnhanceWithErpInfo then skips the recall.
            if (int.TryParse(row.CentralPharmaNumber, out var pzn))
            {
                rückruf.PZN = pzn;
            }

            rückruf.Zulassungsnummer = row.RegistNumber;
            
            // CR gives a batch recall with the reason on its batch, and PR gives a product recall
            // with the reason on the header. Any other code gives Unbekannt.
            switch (row.ProductInfoCode)
            {
                case "CR":
                    rückruf.Typ = RueckrufTyp.Charge;
                    rückruf.Chargen = new List<RueckrufChargePoco>
                    {
                        new RueckrufChargePoco
                        {
                            Bezeichnung = row.BatchNumber,
                            Grund = row.BatchText,
                            Verfalldatum = row.ExpiryDate
                        }
                    };
                    break;
                case "PR":
                    rückruf.Typ = RueckrufTyp.Produkt;
                    rückruf.Grund = row.BatchText;
                    break;
                default:
                    rückruf.Typ = RueckrufTyp.Unbekannt;
                    Logger.LogWarning($"Unbekannter ProductInfoCode {row.ProductInfoCode}!");
                    break;
            }

            return rückruf;
        }

        protected override bool FetchSpan(DateTime from, DateTime to)
        {
            // Span-based fetching is not offered by this job; calling it throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks the ERP once, in a single call, for stock data on every recall with a PZN and on
        /// each of its named batches, then writes the answers onto those objects. It returns only
        /// the objects that received data and leaves the database writes to the caller. It returns
        /// two empty lists without contacting the ERP when no recall has a PZN or when the ERP
        /// reports the operation as anything but Yes.
        /// </summary>
        private (List<RueckrufPoco>, List<RueckrufChargePoco>) EnhanceWithErpInfo(ISet<RueckrufPoco> rueckrufeToUpdate)
        {
            // Batches without a name are skipped both when building keys and when applying
            // results, since they cannot be matched by Charge.
            IEnumerable<RueckrufChargePoco> GetChargenToProcess(RueckrufPoco db) => db.Chargen?.Where(x => x.Bezeichnung is not null)
                                                                                    ?? Enumerable.Empty<RueckrufChargePoco>();

            var rueckrufeWithPzn = rueckrufeToUpdate.Where(x => x.PZN != null).ToList();
            if (!rueckrufeWithPzn.Any())
                return (new List<RueckrufPoco>(), new List<RueckrufChargePoco>());

            using (new TimeMeasure("EnhanceWithErpInfo", false))
            {
                var operationSupported = _erpService.InventoryInfoForArtikel_IsSupported();
                if (operationSupported != OperationSupportedEnum.Yes)
                {
                    Logger.LogInformation($"Da das Abrufen von Artikellagerinformationen nicht unterstützt wird ({operationSupported}) wird zu den Rückrufen keine WaWi Daten abgefragt.");
                    return (new List<RueckrufPoco>(), new List<RueckrufChargePoco>());
                }
                else
                {
                    Logger.LogInformation("Abrufen von Artikellagerinformationen wird unterstützt und für alte Rückrufe ohne Information und neue Rückrufe durchgeführt.");

                    var chargeKeys = new HashSet<ArtikelChargeKeyDtoV1>();
                    foreach (var rueckruf in rueckrufeWithPzn)
                    {
                        // A key with a null Charge requests article-level stock; one more key per
                        // named batch requests batch-level stock.
                        chargeKeys.Add(new ArtikelChargeKeyDtoV1 { PZN = rueckruf.PZN.Value, Charge = null });

                        foreach (var rueckrufCharge in GetChargenToProcess(rueckruf))
                        {
                            chargeKeys.Add(new ArtikelChargeKeyDtoV1
                            {
                                PZN = rueckruf.PZN.Value,
                                Charge = rueckrufCharge.Bezeichnung
                            });
                        }
                    }

                    // One timestamp marks every recall and batch updated by this call.
                    var queryTime = DateTime.Now;

                    // Article-level results carry a null Charge and batch-level results carry a
                    // batch name, which splits the answer into the two groups.
                    var (pznResults, chargenResults) = _erpService
                                                        .InventoryInfoForArtikel(chargeKeys.ToList())
                                                        .SplitBy(x => x.Artikel.Charge is null);

                    // If the ERP returns several article results for one PZN, only the first is
                    // used.
                    var pznQueryResults = pznResults
                                            .GroupBy(x => x.Artikel.PZN)
                                            .ToDictionary(g => g.Key, g => g.First());

                    // Indexed by PZN and then by batch name, again keeping the first result for
                    // each pair.
                    var chargenQueryResults = chargenResults
                                                .GroupBy(x => x.Artikel.PZN)
                                                .ToDictionary(pznGroup => pznGroup.Key,
                                                              pznGroup => pznGroup.GroupBy(x => x.Artikel.Charge)
                                                                                  .ToDictionary(chargeGroup => chargeGroup.Key,
                                                                                                chargeGroup => chargeGroup.First()));

                    var updatedRueckrufe = new List<RueckrufPoco>();
                    var updatedChargen = new List<RueckrufChargePoco>();
                    foreach (var rueckruf in rueckrufeWithPzn)
                    {
                        if (pznQueryResults.TryGetValue(rueckruf.PZN.Value, out var pznInfo))
                        {
                            rueckruf.LetzteBewegung = pznInfo.LetzteBewegung;
                            rueckruf.LetzterBezug = pznInfo.LetzterBezug;
                            rueckruf.LetzterLieferant = pznInfo.LetzterLieferant;
                            // A missing stock level is stored as zero.
                            rueckruf.Lagerstand = pznInfo.Lagerstand.GetValueOrDefault();
                            rueckruf.WaWiQueryTime = queryTime;

                            // Example: locations A1, B2 and C3 give primary A1 and further
                            // locations "B2, C3"; no locations give two empty strings.
                            rueckruf.PrimaerLagerort = pznInfo.Lagerorte.FirstOrDefault() ?? "";
                            rueckruf.WeitereLagerorte = String.Join(", ", pznInfo.Lagerorte.Skip(1));

                            updatedRueckrufe.Add(rueckruf);
                        }

                        if (chargenQueryResults.TryGetValue(rueckruf.PZN.Value, out var chargenInfo))
                        {
                            foreach (var rueckrufCharge in GetChargenToProcess(rueckruf))
                            {
                                if (chargenInfo.TryGetValue(rueckrufCharge.Bezeichnung, out var chargenDetails))
                                {
                                    rueckrufCharge.LetzteBewegung = chargenDetails.LetzteBewegung;
                                    rueckrufCharge.LetzterBezug = chargenDetails.LetzterBezug;
                                    // Unlike the header, a batch keeps the stock level exactly as
                                    // returned, including a missing value.
                                    rueckrufCharge.Lagerstand = chargenDetails.Lagerstand;
                                    rueckrufCharge.WaWiQueryTime = queryTime;

                                    updatedChargen.Add(rueckrufCharge);
                                }
                            }
                        }
                    }

                    return (updatedRueckrufe, updatedChargen);
                }
            }
        }
    }
}
