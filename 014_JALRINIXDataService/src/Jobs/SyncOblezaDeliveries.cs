/*
 * Pulls delivery notes for a date span from the SAP delivery overview and detail web services and
 * stores them as Alphascheine with positions, surcharges, customer orders, match rows and attached
 * documents. FetchSpan drives the work: for each shipped delivery it either rechecks a known note
 * for new documents or, inside a transaction, creates the note through _GetAlphascheinDetails.
 * That method builds the positions, applies surcharges through UpdateKopfWertByZuschlagWert and
 * passes documents to ProcessOblezaDocuments. FetchSpan then reconciles the header value with the
 * summed positions. A second overview query for open deliveries decides whether the span may be
 * reported as done. OblezaInit must create the SAP clients before FetchSpan runs, and the archive
 * tree model and the duplicate-number set are shared across rows and calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AutoMapper;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.DataService.Modules.SAP.DeliveryOverview;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using Sentry;

namespace JALRINIX.DataService.Jobs
{
    public class SyncOblezaDeliveries : SyncOblezaJob
    {
        /// <summary>
        /// FetchSpan opens and commits or rolls back this manager's transactions explicitly, once
        /// around each new note and once around the final release step.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;

        #region Services
        private readonly IAlphascheinDao _alphDao;
        private readonly IDataAccess<AlphascheinPositionPoco> _alphPosDao;
        private readonly IDataAccess<AlphascheinMatchPoco> _alphMatchDao;
        private readonly IBelegDao _belegDao;
        private readonly IAlphascheinPositionZuschlagDao _alphPosZuschlagDao;
        private readonly IAlphascheinBestellungDao _alphBestDao;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly ITageslieferscheinMatchDao _tageslieferscheinMatchDao;
        private readonly ISAPRechnungskontrolleImportService _sapRechnungskontrolleImportService;
        private readonly IUserManagementService _userManagementService;
        private readonly IRechnungskontrolleService _rechnungskontrolleService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IBelegService _belegService;
        private readonly IArchiveNodeDao _archiveNodeDao;
        #endregion

        /// <summary>
        /// Loaded in the constructor and reloaded after a supplier node is reactivated, so later
        /// lookups in RekoLiefNodes and VertriebswegMappingDict see the changed status.
        /// </summary>
        private ArchiveTreeModel _archiveTreeModel;

        /// <summary>
        /// Holds Belegnummern already reported as having a stored note with another date. It lives
        /// as long as the instance, so each such number is logged once, even across several
        /// FetchSpan calls.
        /// </summary>
        private readonly ISet<string> _belegnummerDuplicateSet = new HashSet<string>();

        public SyncOblezaDeliveries(
            ITransactionManagerSingleDS txManager,
            IAlphascheinDao alphDao,
            IDataAccess<AlphascheinPositionPoco> alphPosDao,
            IDataAccess<AlphascheinMatchPoco> alphMatchDao,
            IBelegDao belegDao,
            IAlphascheinPositionZuschlagDao alphPosZuschlagDao,
            ISAPRechnungskontrolleImportService sapRechnungskontrolleImportService,
            IAlphascheinBestellungDao alphBestDao,
            IUserManagementService userManagementService,
            IRechnungskontrolleService rechnungskontrolleService,
            ITageslieferscheinService tageslieferscheinService,
            ITageslieferscheinMatchDao tageslieferscheinMatchDao,
            IEinstellungenService einstellungenService,
            IBelegService belegService,
            IArchiveNodeDao archiveNodeDao)
        {
            _txManager = txManager;

            _alphDao = alphDao;
            _alphPosDao = alphPosDao;
            _alphMatchDao = alphMatchDao;
            _belegDao = belegDao;
            _alphPosZuschlagDao = alphPosZuschlagDao;
            _alphBestDao = alphBestDao;
            _sapRechnungskontrolleImportService = sapRechnungskontrolleImportService;
            _userManagementService = userManagementService;
            _rechnungskontrolleService = rechnungskontrolleService;
            _tageslieferscheinService = tageslieferscheinService;
            _tageslieferscheinMatchDao = tageslieferscheinMatchDao;
            _einstellungenService = einstellungenService;
            _belegService = belegService;
            _archiveNodeDao = archiveNodeDao;

            _archiveTreeModel = _einstellungenService.GetArchiveTreeModel(false);
        }

        /// <summary>
        /// These two overrides tell the base job which sync kind and which sync-state type this job
        /// stands for.
        /// </summary>
        protected override OblezaSyncTypeEnum OblezaSyncType => OblezaSyncTypeEnum.Deliveries;
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.SapWsDelivery;

        /// <summary>
        /// The SAP clients stay null until OblezaInit runs, and Dispose closes whichever of them
        /// exist.
        /// </summary>
        private JALRINIX.DataService.Modules.SAP.DeliveryOverviewClient _delOverview;
        private JALRINIX.DataService.Modules.SAP.DeliveryDetailClient _delDetail;

        /// <summary>
        /// FetchSpan uses both clients without a null check, so this must run before it.
        /// </summary>
        protected override void OblezaInit()
        {
            // Für den Abruf der einzelnen Lieferscheine
            _delOverview = new JALRINIX.DataService.Modules.SAP.DeliveryOverviewClient(this.Einstellungen);
            _delDetail = new JALRINIX.DataService.Modules.SAP.DeliveryDetailClient(this.Einstellungen);
        }

        /// <summary>
        /// Closes the SAP clients if OblezaInit created them.
        /// </summary>
        public override void Dispose()
        {
            // turn off the client
            if (_delOverview != null)
            {
                _delOverview.Close();
            }
            if (_delDetail != null)
            {
                _delDetail.Close();
            }
        }

        /// <summary>
        /// Returns true only when every shipped delivery in the span was processed without a data
        /// error and SAP reports no open delivery for the span. Otherwise it returns false, or
        /// throws on an abort or a failed release.
        /// </summary>
        protected override bool FetchSpan(DateTime from, DateTime to)
        {
            // Clamps the start to the configured start date. For example, a span starting on day 1
            // with StartDatum on day 10 is queried from day 10.
            if (from < Einstellungen.StartDatum.Date)
            {
                from = Einstellungen.StartDatum.Date;
            }

            // Known notes that are rechecked for documents are collected here only for the summary
            // log after the loop.
            List<AlphascheinPoco> bekannteAlphascheine = new List<AlphascheinPoco>();

            // ------ 1. Hole alle Alphascheine im Zeitbereich von-bis-von ------
            var req = new JALRINIX.DataService.Modules.SAP.DeliveryOverview.ct_DeliveryOverviewRequest_V1()
            {
                CustomerId = Einstellungen.WebserviceIDF,
                FromDate = from,
                ToDate = to,
                DelivCategoryFilter = ct_DeliveryOverviewRequest_V1DelivCategoryFilter.D, // D – Delivery (Already shipped, we want these)
                DelivCategoryFilterSpecified = true,
            };

            // This DoRetry call is keyed by the from date. A null result ends the span with false
            // before anything is written.
            var res = DoRetry(req.FromDate, () =>
            {
                Logger.LogInformation("Alphascheine Frage Alphascheine im Zeitraum " + req.FromDate.ToString("dd.MM.yyyy") + " - " + req.ToDate.ToString("dd.MM.yyyy") + " ab...");
                return _delOverview.DeliveryOverview_O(req);
            });

            if (res == null)
            {
                return false;
            }

            bool dataHasErrors = false;

            // A response without rows goes straight to the open-deliveries check.
            if (res.Rows?.Row != null)
            {
                foreach (var row in res.Rows.Row)
                {
                    // ------ 2. Collect data to create new Alphascheine ------
                    AlphascheinPoco alph;
                    // A header parse error skips this row but marks the span as failed.
                    // FetchOblezaAbortedException is rethrown so that an abort stops the whole
                    // fetch.
                    try
                    {
                        alph = _GetAlphaschein(row);
                    }
                    catch (FetchOblezaAbortedException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Fehler beim Auslesen der Kopfdaten aus dem DeliveryOverviewResponse für {DeliveryNumber} vom {DeliveryDate}.", row?.DeliveryNumber, row?.DeliveryDate.ToShortDateString());
                        dataHasErrors = true;
                        continue;
                    }

                    // Looks up stored original notes with the same Belegnummer and supplier. The
                    // delivery date then decides whether this row is already known.
                    var matchAlphData = _alphDao.FindByBelegnummer(alph.Belegnummer, [AlphascheinTyp.Original], [alph.RekoLieferant]);

                    var hasExistingAlphMatch = matchAlphData.Any(x => x.Belegdatum == alph.Belegdatum);

                    // True when a stored note has the same number but another date and the number
                    // has not been reported yet. For example, a number stored for day A and
                    // fetched for day B is logged once, and the set then suppresses repeats.
                    var belegnummerHasDuplicate = matchAlphData.Any(x => x.Belegdatum != alph.Belegdatum) && !_belegnummerDuplicateSet.Contains(alph.Belegnummer);

                    if (hasExistingAlphMatch)
                    {
                        try
                        {
                            // First cannot fail here, because hasExistingAlphMatch proved that a
                            // same-date entry exists.
                            var existingAlphMirror = matchAlphData.First(x => x.Belegdatum == alph.Belegdatum);

                            if (belegnummerHasDuplicate)
                            {
                                _belegnummerDuplicateSet.Add(alph.Belegnummer);
                                Logger.LogInformation("Die Suche nach Belegnummer " + alph.Belegnummer + " und Datum " + alph.Belegdatum.ToShortDateString() + " hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                            }

                            Logger.LogTrace($"Alphascheine Alphaschein {alph.Belegnummer} ist bereits bekannt, prüfe auf neue Dokumente.");
                            // The stored note, not the freshly built alph, is recorded and used
                            // below, so header values from this overview row are not applied to
                            // known notes.
                            bekannteAlphascheine.Add(existingAlphMirror);
                            var reqDet = new JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailRequest_V1
                            {
                                CustomerId = Einstellungen.WebserviceIDF,
                                DeliveryNumber = row.DeliveryNumber,
                            };
                            // bSuccess becomes true only after DeliveryDetail_O has returned
                            // inside the lambda, so it tells whether DoRetry got a detail response
                            // at all.
                            bool bSuccess = false;
                            var resDet = DoRetry(reqDet.DeliveryNumber, () =>
                            {
                                var delDetail = _delDetail.DeliveryDetail_O(reqDet);
                                bSuccess = true;
                                return delDetail;
                            });

                            if (bSuccess)
                            {
                                // Single throws unless exactly one Beleg belongs to the note. That
                                // error, like any other here, is only logged as a warning below
                                // and does not set dataHasErrors.
                                var docOfBelegAlpha = _belegDao.FindByFKeyAlphaschein(existingAlphMirror, false).Single();
                                // Only the first detail row is checked for documents. An empty row
                                // array yields null, which ProcessOblezaDocuments logs and skips.
                                ProcessOblezaDocuments(existingAlphMirror, resDet.Rows.Row.FirstOrDefault(), docOfBelegAlpha);
                            }
                            else
                            {
                                Logger.LogWarning("Alphascheine Fehler beim Abruf der Dokumente für " + existingAlphMirror.Belegnummer + ".");
                            }

                        }
                        catch (FetchOblezaAbortedException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // A failure while rechecking a known note is only a warning, so the
                            // span can still succeed.
                            Logger.LogWarning(ex, "Fehler beim überprüfen ob ein bereits abgerufener Alphaschein weitere Dokumente bekommen hat.");
                        }
                    }
                    else
                    {
                        if (belegnummerHasDuplicate)
                        {
                            _belegnummerDuplicateSet.Add(alph.Belegnummer);
                            Logger.LogInformation("Die Suche nach Belegnummer " + alph.Belegnummer + " und Datum " + alph.Belegdatum.ToShortDateString() + " hat in der Datenbank mindestens einen weiteren Eintrag mit der gleichen Belegnummer und anderem Datum gefunden.");
                        }

                        // ------ 3. Create Alphascheine with Vertriebsweg ------
                        var reqDet = new JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailRequest_V1
                        {
                            CustomerId = Einstellungen.WebserviceIDF,
                            DeliveryNumber = row.DeliveryNumber,
                        };
                        bool bSuccess = false;
                        var resDet = DoRetry(reqDet.DeliveryNumber, () =>
                        {
                            Logger.LogInformation("AlphascheinDetail Frage Alphascheindetails zu neuem Alphaschein " + reqDet.DeliveryNumber + " ab...");
                            var conDetail = _delDetail.DeliveryDetail_O(reqDet);
                            bSuccess = true;
                            return conDetail;
                        });

                        // A failed detail fetch for a new note ends the span with false at once.
                        // Notes already committed for earlier rows stay stored.
                        if (!bSuccess)
                        {
                            return false;
                        }

                        // Counts positions with nonzero quantity over all detail rows, the same
                        // filter _GetAlphascheinDetails applies; a null response counts as 0. For
                        // example, a header PositionCounter of 5 with one zero-quantity line gives
                        // 4, and Pos is set to 4.
                        var countPositionsReceived = resDet?.Rows.Row
                            .Where((r) => r.Positions?.Position != null)
                            .SelectMany((r) => r.Positions.Position)
                            .Where((p) => p.Quantity != 0)
                            .Count() ?? 0;

                        if (alph.Pos != countPositionsReceived)
                        {
                            Logger.LogWarning("Fehler die Anzahl der empfangenen Positionen {countPositionsRetrieved} des Alphascheins {alphaschein} stimmt nicht mit der angegeben Anzahl im Alphaschein {positionCount} überein. Es wird die Anzahl der Empfangenen Positionen für Alphaschein übernommen.", countPositionsReceived, alph.DataToString(), alph.Pos);
                            alph.Pos = countPositionsReceived;
                        }

                        // This RepeatableRead transaction covers the writes made for this note, so
                        // a failure below rolls all of them back together.
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                        try
                        {
                            List<AlphascheinPositionPoco> alphPositionslist = new();
                            if (resDet?.Rows?.Row != null)
                            {
                                foreach (var detrow in resDet.Rows.Row)
                                {
                                    // The first detail row with nonzero positions inserts the
                                    // header. A later such row finds Id already set and takes that
                                    // method's multiple-processing branch.
                                    alphPositionslist.AddRange(_GetAlphascheinDetails(alph, row, detrow));
                                }
                            }

                            // Id stays 0 when no detail row had a nonzero position, so nothing was
                            // inserted. The empty transaction is committed and the value checks
                            // are skipped.
                            if (alph.Id == 0)
                            {
                                _txManager.CommitTransaction();
                                continue;
                            }

                            // Prüfe berechnete Werte ggü. Kopfwert
                            var posWert = alphPositionslist.Sum((p) => p.NettoWert);
                            decimal zuschlagWert = 0;
                            foreach (var pos in alphPositionslist)
                            {
                                zuschlagWert += pos.Zuschlaege.Where((z) => z.IstAnwendbar).Sum((z) => z.NettoWert);
                            }
                            var belegWert = posWert + zuschlagWert;

                            var hasAlphUpdates = false;
                            var hasTlsUpdates = false;

                            if (alph.Wert != belegWert)
                            {
                                Logger.LogDebug("Kopfwert für Alphaschein {belegnummer} wird angepasst von {wert} auf {kopfWertBerechnet}", alph.Belegnummer, alph.Wert, belegWert);
                                alph.Wert = belegWert;
                                alph.WertRechnung = alph.Wert;
                                hasAlphUpdates = true;
                                hasTlsUpdates = true;
                            }

                            // The supplier lookup decides both the automatic release and the
                            // reactivation. A note whose supplier is not in the tree skips both.
                            if (_archiveTreeModel.RekoLiefNodes.TryGetValue(alph.RekoLieferant, out var rekoLieferantNode))
                            {
                                // Notes of the GhOblezaGuid10 supplier node are released right
                                // away under the SAP user.
                                if (rekoLieferantNode.SystemGuid == ArchiveTreeService.GhOblezaGuid10.Guid)
                                {
                                    alph.FreigegebenDurch = _userManagementService.GetSapUser();
                                    alph.FreigegebenAm = DateTime.Now;
                                    hasAlphUpdates = true;
                                }

                                // A hidden or inactive supplier that receives a note is set to
                                // active. The tree is then reloaded so that later rows see the new
                                // status.
                                if (new[] { ArchiveNodeAktivStatus.Ausgeblendet, ArchiveNodeAktivStatus.Inaktiv }.Contains(rekoLieferantNode.AktivStatusCoerced))
                                {
                                    Logger.LogWarning("Beleg für deaktivierten RekoLieferanten {rekoLieferantNode} aus SAP erhalten. Lieferant wird aktiviert!", rekoLieferantNode.ToString());
                                    rekoLieferantNode.AktivStatus = ArchiveNodeAktivStatus.Aktiv;
                                    _archiveNodeDao.Update(rekoLieferantNode);
                                    _archiveTreeModel = _einstellungenService.GetArchiveTreeModel(false);
                                }
                            }

                            // Even when belegWert matched, WertRechnung must equal Wert. Any
                            // difference is copied over and also pushed to the daily-delivery
                            // match.
                            if (alph.Wert != alph.WertRechnung)
                            {
                                alph.WertRechnung = alph.Wert;
                                hasAlphUpdates = true;
                                hasTlsUpdates = true; // Wert muss an allen Tageslieferscheinen gesetzt werden
                            }

                            if (hasAlphUpdates)
                            {
                                _alphDao.Update(alph);
                            }

                            if (hasTlsUpdates)
                            {
                                // Single expects exactly one daily-delivery match for the note.
                                // Any other count throws, and the note's writes are rolled back.
                                var tlsMatch = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(alph, false).Single();
                                tlsMatch.Wert = alph.WertRechnung;
                                _tageslieferscheinMatchDao.Update(tlsMatch);
                            }

                            _txManager.CommitTransaction();
                        }
                        catch (FetchOblezaAbortedException)
                        {
                            // An abort undoes this note's writes before it propagates.
                            _txManager.RollbackTransaction();
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Any other error undoes this note's writes and marks the span as
                            // failed, while the loop goes on with the next row.
                            _txManager.RollbackTransaction();
                            Logger.LogWarning(ex, "Fehler beim Abrufen und Verarbeiten der Details des Alphascheins {alphaschein}.", alph?.DataToString());
                            dataHasErrors = true;
                        }
                    }
                }

                if (bekannteAlphascheine.Any())
                {
                    Logger.LogInformation($"{bekannteAlphascheine.Count} Alphascheine wurden erneut auf Dokumente geprüft: {string.Join(", ", bekannteAlphascheine.Select(a => string.Format("{0} ({1:d})", a.Belegnummer, a.Belegdatum)))}");
                }
            }

            // ------ 4. Hole alle offenen Alphascheine im Zeitbereich von-bis-heute ------
            req = new JALRINIX.DataService.Modules.SAP.DeliveryOverview.ct_DeliveryOverviewRequest_V1()
            {
                CustomerId = Einstellungen.WebserviceIDF,
                FromDate = from,
                ToDate = to,
                DelivCategoryFilter = ct_DeliveryOverviewRequest_V1DelivCategoryFilter.O,
                DelivCategoryFilterSpecified = true,
            };

            // The open-delivery query uses a DoRetry key prefixed with O, so its key differs from
            // the shipped query for the same date.
            res = DoRetry("O" + req.FromDate.ToString("yyyy-MM-dd"), () =>
            {
                Logger.LogInformation("Alphascheine Frage offene Alphascheine im Zeitraum " + req.FromDate.ToString("dd.MM.yyyy") + " - " + req.ToDate.ToString("dd.MM.yyyy") + " ab...");
                return _delOverview.DeliveryOverview_O(req);
            });

            // The span stays open when the query fails, returns no Rows object or lists any open
            // delivery. A null Row array makes the lifted comparison false, so that case counts as
            // no open delivery and processing continues.
            if (res == null || res.Rows == null || res.Rows.Row?.Length > 0)
            {
                Logger.LogInformation("Alphascheine Offene Alphascheine gefunden, Tag offen halten.");
                return false;
            }

            // Reached only when nothing is open. When Rechnungskontrolle is inactive, Belege are
            // released in their own transaction, and a failure rolls back and rethrows instead of
            // returning false.
            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

            try
            {
                if (!Einstellungen.RechnungskontrolleAktiv)
                {
                    _rechnungskontrolleService.BelegeFreigeben();
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Das Freigeben der Belege bei inaktiver Rechnungskontrolle konnte nicht durchgeführt werden.");
                _txManager.RollbackTransaction();
                throw;
            }

            // Row-level data errors still block success, but only after the release step above has
            // run.
            if (dataHasErrors)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an unsaved header with Id 0 from an overview row. Menge and Pos both start as the
        /// position counter, and Menge is recomputed from the positions later. int.Parse and the
        /// dictionary indexer throw for a non-numeric or unmapped channel, which FetchSpan logs as
        /// a data error.
        /// </summary>
        private AlphascheinPoco _GetAlphaschein(ct_DeliveryOverviewResponseRow row)
        {
            AlphascheinPoco alph = new AlphascheinPoco();
            alph.Typ = AlphascheinTyp.Original;
            alph.Belegnummer = row.DeliveryNumber;
            alph.ExternalSystemRef = row.DeliveryNumber;
            alph.Belegdatum = row.DeliveryDate;
            alph.Menge = row.PositionCounter;
            alph.Wert = row.ValueOfGoods;
            alph.WertRechnung = alph.Wert;
            alph.Pos = row.PositionCounter;
            alph.Vertriebsweg = new VertriebswegPoco
            {
                Id = int.Parse(row.DistributionChannel),
            };

            // The supplier is a key-only node reference resolved from the distribution channel.
            alph.RekoLieferant = new ArchiveNodePoco { Id = _archiveTreeModel.VertriebswegMappingDict[alph.Vertriebsweg.Id], IsKeyOnly = true };
            return alph;
        }


        /// <summary>
        /// Turns one detail row into positions for alph, inserting the header, its customer orders
        /// and its documents the first time a row with positions is seen. It must run inside
        /// FetchSpan's transaction. It changes alph's Wert, WertRechnung, Menge and Auftragsart in
        /// place and returns the created positions, or an empty list when the row has no nonzero
        /// position.
        /// </summary>
        private List<AlphascheinPositionPoco> _GetAlphascheinDetails(AlphascheinPoco alph, ct_DeliveryOverviewResponse_V1RowsRow row, JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailResponseRow detrow)
        {
            List<AlphascheinPositionPoco> alphas = new();
            List<OblezaDokumentPoco> hps = null;

            if (detrow.Positions?.Position == null)
            {
                return alphas;
            }

            var positions = detrow.Positions.Position.Where((p) => p.Quantity != 0).ToList(); // Nullmengen zuerst abfangen
            // A row with only zero quantities returns before Auftragsart is set or the header is
            // inserted.
            if (!positions.Any())
            {
                return alphas;
            }

            // AuftragsArt mappen
            if (Enum.TryParse(detrow.OrderType, out AlphascheinAuftragsartEnum result))
            {
                alph.Auftragsart = result;
            }
            else
            {
                // An order type that does not parse into the enum becomes Undefined instead of
                // failing the note.
                alph.Auftragsart = AlphascheinAuftragsartEnum.Undefined;
            }

            // Id 0 means the header is new. The positions below take alph.Id as their key, so this
            // insert must come first.
            if (alph.Id == 0)
            {
                _alphDao.Insert(alph);

                // Customer orders are numbered from 0 in the order SAP lists them, while positions
                // start at 1.
                var apos = 0;
                if (row.CustomerOrders.CustomerOrder != null)
                {
                    foreach (var co in row.CustomerOrders.CustomerOrder)
                    {
                        var cos = new AlphascheinBestellungPoco
                        {
                            Kopf = alph,
                            PosNr = apos,
                            Bestellnummer = co.CustomerOrderNumber,
                            Datum = co.CustomerOrderDate,
                        };
                        _alphBestDao.Insert(cos);
                        apos++;
                    }
                }

                // ----------- Sonderbelege als Beleg anlegen -----------
                var belegAlpha = _belegService.CreateBelegForLieferschein(_archiveTreeModel, alph);
                hps = ProcessOblezaDocuments(alph, detrow, belegAlpha);
            }
            else
            {
                // Reached when a second detail row of the same note has positions. The header is
                // not inserted again, but the row's positions are still added below.
                SentrySdk.CaptureMessage("Ein Alphaschein wurde mehrfach beim einem SAP Abruf verarbeitet.", SentryLevel.Warning);
                Logger.LogError("Der Alphaschein mit Id {0} wurde mehrfach beim einem SAP Abruf verarbeitet und hat daher unter anderem ggf. einen falschen erwarteten Tageslieferschein.", alph.Id);
            }

            // posNr counts only the positions that are kept, so the numbering has no gaps. SAP's
            // own number is stored separately in PosNrSAP.
            int posNr = 1;
            foreach (var pos in positions)
            {
                AlphascheinPositionPoco alphPos = new AlphascheinPositionPoco();
                if (pos.Quantity == 0)
                {
                    continue; // Leere Positionen im Beleg überspringen...
                }

                if (!String.IsNullOrEmpty(pos.CentralPharmaNumber))
                {
                    // PZN is set only when a number is given. A non-numeric value makes int.Parse
                    // throw, which rolls back the whole note.
                    alphPos.PZN = int.Parse(pos.CentralPharmaNumber);
                }

                alphPos.PosNr = posNr;
                alphPos.Bezeichnung = pos.ProductName;
                alphPos.Menge = pos.Quantity;
                alphPos.MengeApi = alphPos.Menge;
                alphPos.MengeEffektivApi = alphPos.Menge;
                alphPos.BestellDatum = pos.CustomerOrderDate;
                alphPos.BestellNummer = pos.CustomerOrderNumber;
                alphPos.NettoPreis = pos.NetPrice;
                alphPos.NettoWert = pos.NetValue;
                alphPos.Code = pos.ProductCode;
                alphPos.Charge = pos.Batch;
                alphPos.Kiste = pos.HandlingUnitId;

                // Pricing flag B removes the position's value from the header. For example, a
                // NetValue of 12.50 on a header of 100 leaves 87.50, and the position's price and
                // value become 0 with type NR. An empty or missing flag with a zero value gives
                // type NB, and X or any other flag keeps the defaults.
                switch (pos.CarryOutPricing)
                {
                    case "B":
                        alphPos.Typ = "NR";
                        alph.Wert -= alphPos.NettoWert;
                        alph.WertRechnung -= alphPos.NettoWert;
                        alphPos.NettoWert = 0;
                        alphPos.NettoPreis = 0;
                        break;
                    case "":
                    case null:
                        if (alphPos.NettoWert == 0)
                        {
                            alphPos.Typ = "NB";
                        }
                        break;
                    case "X":
                    default:
                        break;
                }

                // This order type sets the type to NR over anything set above, while the value
                // changes from the pricing switch stay in place.
                if (alph.Auftragsart == AlphascheinAuftragsartEnum.OblezaBelastung) // OblezaBelastung?
                {
                    alphPos.Typ = "NR";
                }

                // These material groups mark the position as IstBeigabe, and all other groups keep
                // the standard type.
                switch (pos.MaterialGroup)
                {
                    case "SSW":
                    case "SSD":
                    case "SBW":
                        alphPos.IstBeigabe = true;
                        break;

                    default:
                        // Standard Positionstyp
                        break;
                }

                // ----- Zuschläge ermitteln -----
                var zuschlaeg = new List<AlphascheinPositionZuschlagPoco>();
                // Only conditions with a specified percentage or value are read, and only positive
                // values create surcharges. ZL02 and ZL22 both create a non-applicable import fee,
                // TypeS and Import respectively, for UpdateKopfWertByZuschlagWert to choose
                // between. ZL06 fees are applicable from the start.
                if (pos.Conditions?.Condition != null)
                {
                    if (pos.Conditions.Condition != null)
                    {
                        foreach (var condition in pos.Conditions.Condition)
                        {
                            if (condition.ConditionPercentageSpecified || condition.ConditionValueSpecified)
                            {
                                switch (condition.ConditionType)
                                {
                                    case "ZL25": // "Prozentbasiert"
                                    case "ZLMW":
                                    case "ZLSK":
                                    case "ZLVB":
                                    case "ZZ04":
                                        // Not handled
                                        break;
                                    case "ZL02":
                                        if (condition.ConditionValue > 0)
                                        {
                                            var newZuschlag = new AlphascheinPositionZuschlagPoco()
                                            {
                                                Bezeichnung = "Import-Gebühr",
                                                TypZuschlag = ZuschlagTyp.TypeS,
                                                NettoWert = condition.ConditionValue,
                                                Position = alphPos,
                                            };
                                            zuschlaeg.Add(newZuschlag);
                                        }
                                        break;
                                    case "ZL22":
                                        if (condition.ConditionValue > 0)
                                        {
                                            var newZuschlag = new AlphascheinPositionZuschlagPoco()
                                            {
                                                Bezeichnung = "Import-Gebühr",
                                                TypZuschlag = ZuschlagTyp.Import,
                                                NettoWert = condition.ConditionValue,
                                                Position = alphPos,
                                            };
                                            zuschlaeg.Add(newZuschlag);
                                        }
                                        break;
                                    case "ZL06":
                                        if (condition.ConditionValue > 0)
                                        {
                                            var newZuschlag = new AlphascheinPositionZuschlagPoco()
                                            {
                                                Bezeichnung = "Beschaffungsspesen",
                                                TypZuschlag = ZuschlagTyp.Spesen,
                                                NettoWert = condition.ConditionValue,
                                                Position = alphPos,
                                                IstAnwendbar = true,
                                            };
                                            zuschlaeg.Add(newZuschlag);
                                        }
                                        break;
                                    default:
                                        // An unknown condition type is logged each time it occurs
                                        // and is otherwise ignored.
                                        Logger.LogWarning("Unbekannte Konditionsart am Alphaschein: " + condition.ConditionType);
                                        break;
                                }
                            }
                        }
                    }
                }

                // Adds this position's surcharges to the header value before the position is
                // stored.
                UpdateKopfWertByZuschlagWert(alph, zuschlaeg);

                // #File:ticket_11061.md, "Alphaschein endlos: Temporäre Kulanzlösung"
                ProcessBeigabeArtikel(alph, alphPos);

                var taxClassInt = 0;
                // An unparsable TaxClassification leaves MWSt unset. A parsed code maps to a rate,
                // for example 2 gives 20, and codes outside 0 to 5 are logged and treated as 0.
                if (int.TryParse(pos.TaxClassification, out taxClassInt))
                {
                    int mwst = 0;
                    switch (taxClassInt)
                    {
                        case 0: // steuerfrei – Gratisproben oder Skonto
                            mwst = 0;
                            break;
                        case 1:
                            mwst = 10;
                            break;
                        case 2:
                            mwst = 20;
                            break;
                        case 3:
                            mwst = 20;
                            break;
                        case 4: // apothekenpflichtig steuerfrei §6 Abs 1 Z 7/8 UStG für human Seren und Impfstoffe
                            mwst = 0;
                            break;
                        case 5: // apothekenpflichtig 13% §10 Abs 2 Z3 UStG
                            mwst = 13;
                            break;
                        default:
                            mwst = 0;
                            Logger.LogWarning($"Ungültiger MwST-Code {taxClassInt}, setze auf 0.");
                            break;
                    }
                    // The cast keeps the rate number as it is, so the enum values must equal these
                    // rates.
                    alphPos.MWSt = (MWStEnum)mwst;
                }

                if ((alphPos.Code ?? "").Contains("I"))
                {
                    alphPos.AVPAusland = pos.RetailPrice;
                }
                else
                {
                    alphPos.AVP = pos.RetailPrice;
                }

                // int.Parse throws on a non-numeric SAP position number, which rolls back the
                // whole note in FetchSpan.
                alphPos.PosNrSAP = int.Parse(pos.PositionNumber);

                // The header is referenced by key only, using the Id from the insert above.
                alphPos.Kopf = new AlphascheinPoco { Id = alph.Id, IsKeyOnly = true };
                alphas.Add(alphPos);

                // The position is inserted before its surcharges and its match row, because both
                // refer to it and the match reads alphPos.Id after this insert.
                _alphPosDao.Insert(alphPos);
                posNr++;

                alphPos.Zuschlaege = zuschlaeg;
                _alphPosZuschlagDao.Insert(zuschlaeg);

                // Save match data
                var match = new AlphascheinMatchPoco()
                {
                    Alphaschein = alphPos.Kopf,
                    AlphascheinPosition = new AlphascheinPositionPoco() { Id = alphPos.Id, IsKeyOnly = true },
                    Menge = alphPos.Menge, // Wird beim Öffnen der TLS neu gesetzt und reserviert...
                };
                _alphMatchDao.Insert(match);
            }

            Logger.LogInformation($"Alphaschein {alph.Belegnummer} mit {hps?.Count ?? 0} Dokument(en) empfangen.");
            // Header Menge becomes the sum of the kept positions' quantities, replacing the
            // position-counter value. Gift items zeroed by ProcessBeigabeArtikel count as 0.
            alph.Menge = alphas.Sum((p) => p.Menge);
            _alphDao.Update(alph);

            // hps is null only when this call did not insert the header, so daily-delivery
            // handling runs only for the call that inserted the note.
            if (hps == null)
            {
                return alphas;
            }

            // Zero-value notes of the supplier node with the GhOblezaGuid10 system guid are
            // skipped from daily-delivery matching. Any other note, or one whose supplier node is
            // unknown, is handed over.
            if (alph.Wert != 0 || !_archiveTreeModel.RekoLiefNodes.TryGetValue(alph.RekoLieferant, out var rekoLieferantNode) || rekoLieferantNode.SystemGuid != ArchiveTreeService.GhOblezaGuid10.Guid)
            {
                _tageslieferscheinService.HandleReceivedAlphaschein(alph);
            }

            return alphas;
        }

        #region Alphapositionsbehandlungen

        /// <summary>
        /// #File:ticket_11061.md, "Alphaschein endlos: Temporäre Kulanzlösung"
        /// </summary>
        /// <param name="apos"></param>
        /// <returns></returns>
        private bool ProcessBeigabeArtikel(AlphascheinPoco alph, AlphascheinPositionPoco apos)
        {
            // Only a single item with zero value and a matching description is zeroed, and its
            // quantity is taken off the header, which returns true. MengeApi and MengeEffektivApi
            // keep the value 1 set before the call.
            if (apos.Menge == 1 && apos.NettoWert == 0)
            {
                if (
                    apos.Bezeichnung.Equals("TEAMINFO HC 1 ST") ||
                    apos.Bezeichnung.Equals("CHEFINFO HC MARKETING 1 ST") ||
                    apos.Bezeichnung.StartsWith("INFOPACK ") ||
                    apos.Bezeichnung.StartsWith("-KUNDENGESCHENK ")
                )
                {
                    Logger.LogDebug(
                        $"Setzte Positionsmenge für PosNr {apos.PosNr} {apos.Bezeichnung} von {apos.Menge} auf 0"
                    );
                    // Header Menge is reduced here too, although _GetAlphascheinDetails later
                    // recomputes it from the positions.
                    alph.Menge -= apos.Menge;
                    apos.Menge = 0;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Dokumentverarbeitung

        /// <summary>
        /// Delivery-note documents go to the given Beleg, while each ZOD_001 to ZOD_003 document
        /// gets a newly created additional Beleg of the matching node type. Returns the documents
        /// found, or an empty list for a null row. FetchSpan ignores the result, while
        /// _GetAlphascheinDetails uses it to decide on daily-delivery handling.
        /// </summary>
        private List<OblezaDokumentPoco> ProcessOblezaDocuments(AlphascheinPoco alphaPoco, JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailResponseRow detrow, BelegPoco belegAlpha)
        {
            if (detrow == null)
            {
                Logger.LogWarning("Alphascheine Keine Dokumente für " + alphaPoco.Belegnummer + " gefunden.");
                return [];
            }

            var dokumentPocos = new List<OblezaDokumentPoco>();

            // With an ArchiveDocuments block, the listed documents are taken; otherwise the row
            // itself is passed to AddNewDocument.
            if (detrow.ArchiveDocuments != null)
            {
                dokumentPocos = AddNewDocuments(detrow.ArchiveDocuments?.ArchiveDocument);
            }
            else
            {
                dokumentPocos = AddNewDocument(detrow);
            }

            // An empty result returns without touching any Beleg.
            if (!dokumentPocos.Any())
            {
                Logger.LogTrace("Alphascheine Keine neuen Dokumente für " + alphaPoco.Belegnummer + " gefunden.");
                return dokumentPocos;
            }

            foreach (var hp in dokumentPocos)
            {
                switch (hp.ArchiveObjectTyp)
                {
                    case "ZLE_001":
                        Logger.LogInformation("Füge Lieferschein für Alphaschein " + alphaPoco.Belegnummer + " hinzu.");
                        _belegService.AddOblezaDokumentToBeleg(belegAlpha, hp);
                        break;
                    case "ZOD_001":
                        Logger.LogInformation("Erstelle neuen Suchtgiftschein-Beleg mit Belegnummer " + alphaPoco.Belegnummer + ".");
                        var sgsBeleg = _belegService.CreateBelegForLieferscheinZusatzbeleg(_archiveTreeModel, alphaPoco, ArchiveNodeTyp.Suchtgiftschein);
                        _belegService.AddOblezaDokumentToBeleg(sgsBeleg, hp);
                        break;
                    case "ZOD_002":
                        Logger.LogInformation("Erstelle neuen Giftschein-Beleg mit Belegnummer " + alphaPoco.Belegnummer + ".");
                        var gsBeleg = _belegService.CreateBelegForLieferscheinZusatzbeleg(_archiveTreeModel, alphaPoco, ArchiveNodeTyp.Giftschein);
                        _belegService.AddOblezaDokumentToBeleg(gsBeleg, hp);
                        break;
                    case "ZOD_003":
                        Logger.LogInformation("Erstelle neuen Alkoholschein-Beleg mit Belegnummer " + alphaPoco.Belegnummer + ".");
                        var asBeleg = _belegService.CreateBelegForLieferscheinZusatzbeleg(_archiveTreeModel, alphaPoco, ArchiveNodeTyp.Alkoholschein);
                        _belegService.AddOblezaDokumentToBeleg(asBeleg, hp);
                        break;
                    // ZOD_004 documents are returned but not attached to any Beleg.
                    case "ZOD_004":
                        // Rote Liste
                        break;
                    default:
                        Common.Module.Logging.LoggerHelper.LogUnhandledValue(hp.ArchiveDocumentTyp, "", LogLevel.Warning, logger: Logger);
                        break;
                }
            }

            return dokumentPocos;
        }

        #endregion

        #region Wertkalkulation

        /// <summary>
        /// Applicable surcharges other than the two import fees are added to the header directly.
        /// Of the import fees only one is applied: the TypeS fee alone, or, when both exist, the
        /// cheaper one, with a tie going to Import. For example, TypeS 3 and Import 5 apply 3. An
        /// Import fee without a TypeS fee is neither marked nor added.
        /// </summary>
        private static void UpdateKopfWertByZuschlagWert(AlphascheinPoco alph, List<AlphascheinPositionZuschlagPoco> zuschlaege)
        {
            var zuschlagAll = zuschlaege.Where((z) => z.TypZuschlag != ZuschlagTyp.Import && z.TypZuschlag != ZuschlagTyp.TypeS);
            var zuschlagAllPositive = zuschlagAll.Where((z) => z.IstAnwendbar).Sum((z) => z.NettoWert);
            alph.Wert += zuschlagAllPositive;
            alph.WertRechnung += zuschlagAllPositive;

            // SingleOrDefault expects at most one fee of each kind per position and throws when a
            // position carries two.
            var zuTypeS = zuschlaege.SingleOrDefault((z) => z.TypZuschlag == ZuschlagTyp.TypeS);
            var zuTypeManu = zuschlaege.SingleOrDefault((z) => z.TypZuschlag == ZuschlagTyp.Import);

            // Alternative Importgebühr ermitteln...
            if (zuTypeS != null)
            {
                if (zuTypeManu != null)
                {
                    if (zuTypeS.NettoWert < zuTypeManu.NettoWert)
                    {
                        zuTypeS.IstAnwendbar = true;
                        alph.Wert += zuTypeS.NettoWert;
                        alph.WertRechnung += zuTypeS.NettoWert;
                    }
                    else
                    {
                        zuTypeManu.IstAnwendbar = true;
                        alph.Wert += zuTypeManu.NettoWert;
                        alph.WertRechnung += zuTypeManu.NettoWert;
                    }
                }
                else
                {
                    zuTypeS.IstAnwendbar = true;
                    alph.Wert += zuTypeS.NettoWert;
                    alph.WertRechnung += zuTypeS.NettoWert;
                }
            }
        }
        #endregion
    }
}
