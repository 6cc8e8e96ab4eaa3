/*
 * Completes a session in Prepared state with data from the ERP system. It takes the newest
 * prepared session and collects the PZNs of all its contract positions, their predecessors and the
 * members of their alternative groups. It then asks the ERP for article stock, sales statistics
 * and order information. In memory, order infos are marked as unfavourable or outdated,
 * predecessor stock, orders and sales are folded into their successor, and alternatives without
 * stock, sales or orders are dropped. Stock updates, inserts and the Ekf calculation run in one
 * RepeatableRead transaction, and a second transaction then sets the session to Active.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Data;
using static JALRINIX.DataService.Jobs.PeriodicJobWithPrecondition;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    [SyncMustBeActiveErp]
    [IDFMustBeValid]
    [NotInNachtmodus]
    [RequiresGHKennung]
    public class SyncAktionenERP : PeriodicJobOptionalWithPrecondition
    {
        /// <summary>
        /// All dependencies are injected and checked for null in the constructor, so a missing one
        /// fails at construction rather than during a run; Dispose releases none of them.
        /// </summary>
        private readonly IErpService _erpService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IKontraktPositionDao _kontraktPositionDao;
        private readonly IAktionenService _aktionenService;
        private readonly IAbsatzstatistikService _absatzstatistikService;
        private readonly IEinstellungenAktionenService _einstellungenAktionenService;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IAktionenBestellInfoDao _aktionenBestellInfoDao;
        private readonly IAlternativenService _alternativenService;
        private readonly IAktionenAlternativeInSessionDao _alternativeSessionDao;

        public SyncAktionenERP(IErpService erpService, ITransactionManagerSingleDS txManager, IAktionenSessionDao aktionenSessionDao, IKontraktPositionDao kontraktPositionDao, IAktionenService aktionenService, IAbsatzstatistikService absatzstatistikService, IEinstellungenAktionenService einstellungenAktionenService, IAbsatzstatistikDao absatzstatistikDao, IAktionenBestellInfoDao aktionenBestellInfoDao, IAlternativenService alternativenService, IAktionenAlternativeInSessionDao alternativeSessionDao)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _aktionenSessionDao = aktionenSessionDao ?? throw new ArgumentNullException(nameof(aktionenSessionDao));
            _kontraktPositionDao = kontraktPositionDao ?? throw new ArgumentNullException(nameof(kontraktPositionDao));
            _aktionenService = aktionenService ?? throw new ArgumentNullException(nameof(aktionenService));
            _absatzstatistikService = absatzstatistikService ?? throw new ArgumentNullException(nameof(absatzstatistikService));
            _einstellungenAktionenService = einstellungenAktionenService ?? throw new ArgumentNullException(nameof(einstellungenAktionenService));
            _absatzstatistikDao = absatzstatistikDao ?? throw new ArgumentNullException(nameof(absatzstatistikDao));
            _aktionenBestellInfoDao = aktionenBestellInfoDao ?? throw new ArgumentNullException(nameof(aktionenBestellInfoDao));
            _alternativenService = alternativenService ?? throw new ArgumentNullException(nameof(alternativenService));
            _alternativeSessionDao = alternativeSessionDao ?? throw new ArgumentNullException(nameof(alternativeSessionDao));
        }

        protected override JALRINIX.Common.Model.Poco.SyncStatePoco.SyncTypeEnum? SyncType => null;

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // Only the newest prepared session is processed per run; with none, the error is
            // logged and the run fails before the try block, so nothing is closed or rolled back.
            var prepSession = _aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Prepared);
            if (prepSession == null)
            {
                Logger.LogError("Keine prepared-Session gefunden.");
                throw new InvalidOperationException("Keine prepared-Session gefunden.");
            }
            try
            {
                // The session's Ladeschritt is advanced after each phase, so a failed run shows
                // how far loading got.
                _aktionenService.UpdateSessionLadeschritt(prepSession, SessionLadeschritt.ResponseFromErpErhalten);

                var alternativenFromDb = _alternativenService.GetAlternativen();
                // Single throws when one PZN appears in more than one alternative row; such data
                // aborts the whole run through the catch block, which then closes the session.
                var alternativenDict = alternativenFromDb.GroupBy(a => a.PZN).ToImmutableDictionary(a => a.Key, a => a.Single());
                var alternativenByGroupDict = alternativenFromDb.GroupBy(a => a.Gruppe).ToImmutableDictionary(a => a.Key, a => a.ToList());
                // Collects every member of each alternative group touched by a position, keyed by
                // PZN so a group shared by several positions is added once; the position's own PZN
                // is included too.
                var alternativenDictForSession = new Dictionary<int, AktionenAlternativeInSessionPoco>();

                // One entry per PZN holds the earliest GueltigVon of any position that needs it,
                // the end of the query window and the key sent to the ERP.
                IDictionary<int, (DateTime VonDate, DateTime BisDate, ArtikelKeyDtoV1 artikelKey)> pznToFetch = new Dictionary<int, (DateTime, DateTime, ArtikelKeyDtoV1)>();

                var aktionsModel = _aktionenService.GetFullDataFor(prepSession);

                // Positions of all contracts of the session are gathered here, whatever their
                // period; ProcessBestellInfos later looks only at the Planungsperiode contracts.
                var allKps = aktionsModel.Kontrakte.SelectMany(k => k.KontraktPositionen).ToImmutableList();
                foreach (var kp in allKps)
                {
                    AddToFetchDict(kp, kp.PZN);

                    // Predecessor PZNs are fetched with the window of the position that lists
                    // them, so their data can later be merged into that position.
                    kp.Vorgaenger?.ForEach(v => AddToFetchDict(kp, v.RefPZN));

                    // Alle Alternativ-Pzn aus der Alternativgruppe der KontraktPosition holen.
                    if (alternativenDict.TryGetValue(kp.PZN, out var alternative) && alternativenByGroupDict.TryGetValue(alternative.Gruppe, out var alternativenGruppe))
                    {
                        foreach (var alternativArtikel in alternativenGruppe)
                        {
                            if (!alternativenDictForSession.ContainsKey(alternativArtikel.PZN))
                            {
                                alternativenDictForSession.Add(alternativArtikel.PZN, new AktionenAlternativeInSessionPoco
                                {
                                    PZN = alternativArtikel.PZN,
                                    Gruppe = alternativArtikel.Gruppe,
                                    Bezeichnung = alternativArtikel.Bezeichnung,
                                    ZuAktionenSession = prepSession,
                                    InPlanungVerwenden = false
                                });
                            }
                            // The position's own PZN was already added above.
                            if (alternativArtikel.PZN != kp.PZN)
                            {
                                AddToFetchDict(kp, alternativArtikel.PZN);
                            }
                        }
                    }
                }

                // A new entry starts with VonDate at DateTime.MaxValue, so the first position
                // always lowers it, and BisDate at the session start. Example: a PZN used by
                // positions valid from March 1 and February 1 ends with VonDate February 1.
                void AddToFetchDict(KontraktPositionPoco kp, int pzn)
                {
                    var fetchValue = pznToFetch.GetValueOrAddDefault(pzn, (VonDate: DateTime.MaxValue, BisDate: prepSession.Start, artikelKey: new ArtikelKeyDtoV1 { PZN = pzn }));
                    if (kp.GueltigVon < fetchValue.VonDate)
                    {
                        fetchValue.VonDate = kp.GueltigVon;
                    }
                    // The tuple is a value type, so the lowered VonDate only reaches the
                    // dictionary through this assignment.
                    pznToFetch[pzn] = fetchValue;
                }

                Logger.LogInformation($"{pznToFetch.Count} Artikel für ERP Abfrage vorhanden");

                // Each PZN appears once in pznToFetch, so this set holds one key per article; it
                // is the article list for all ERP queries below.
                var keysFetched = pznToFetch.Select(p => p.Value.artikelKey).ToImmutableHashSet();

                // This one support flag gates both the sales-statistics and the order-info
                // queries, while article lookup has its own flag and yields an empty list when
                // unsupported, so the stock loop later does nothing.
                var operationSupported = _erpService.AktionsInfos_IsSupported();
                var artikelInfos = _erpService.FindArtikelByKey_IsSupported() == OperationSupportedEnum.Yes ? _erpService.FindArtikelByKey(keysFetched.ToList()) : new List<ArtikelDtoV2>();
                Logger.LogInformation($"{artikelInfos.Count} Artikelinfos von ERP erhalten");

                _aktionenService.UpdateSessionLadeschritt(prepSession, SessionLadeschritt.ArtikelInformationenAbgefragt);

                var absatzstatistikPocos = new List<AbsatzstatistikPoco>();
                if (operationSupported == OperationSupportedEnum.Yes)
                {
                    // The window runs from January 1 two years before the session start up to the
                    // start itself; a start in year Y covers Y-2, Y-1 and Y.
                    var absatzstatistikDict = _erpService.GetAbsatzstatistik(keysFetched.ToList(), new DateTime(prepSession.Start.Year - 2, 1, 1), prepSession.Start);
                    Logger.LogInformation($"{absatzstatistikDict.Count} Absatzstatistikzeilen von ERP erhalten");

                    absatzstatistikPocos = BuildFullAbsatzstatistik(prepSession, keysFetched, absatzstatistikDict);
                }

                _aktionenService.UpdateSessionLadeschritt(prepSession, SessionLadeschritt.AbsatzstatistikAbgefragt);

                var bestellInfos = new List<AktionenBestellInfoPoco>();
                if (operationSupported == OperationSupportedEnum.Yes)
                {
                    // Articles sharing the same window are queried together, one ERP call per
                    // distinct window; BisDate is always the session start, so the groups differ
                    // only by VonDate.
                    var pznsByPeriode = pznToFetch.Values.GroupBy(g => (g.VonDate, g.BisDate)).ToDictionary(g => g.Key, g => g.Select(m => m.artikelKey).ToList());
                    foreach (var dateRange in pznsByPeriode)
                    {
                        Logger.LogInformation($"Hole für {dateRange.Value.Count} Artikel Bestellinformationen von {dateRange.Key.VonDate} bis {dateRange.Key.BisDate}...");
                        bestellInfos.AddRange(_erpService.GetBestellInfo(dateRange.Value, dateRange.Key.VonDate, dateRange.Key.BisDate));
                    }
                    Logger.LogInformation($"{bestellInfos.Count} Bestellinfos von ERP erhalten");
                }

                // Marking runs before ProcessInfos, so the predecessor order infos that
                // ProcessInfos copies onto successors are copied from records already marked here.
                ProcessBestellInfos(prepSession, aktionsModel.Kontrakte, bestellInfos);

                // Works in place on artikelInfos, bestellInfos, absatzstatistikPocos and
                // alternativenDictForSession, so it must finish before anything below writes them.
                ProcessInfos(allKps, artikelInfos, bestellInfos, absatzstatistikPocos, alternativenDictForSession);

                _aktionenService.UpdateSessionLadeschritt(prepSession, SessionLadeschritt.DatenfilterungAbgeschlossen);

                // Everything up to the commit runs in one transaction; an exception rolls back all
                // stock updates, inserts and the Ekf result together.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                foreach (var artikel in artikelInfos)
                {
                    // Articles that ProcessInfos created for positions without their own ERP data
                    // are in this list too, so they get stock from their predecessors; a missing
                    // Lagerstand is stored as 0.
                    _kontraktPositionDao.UpdateLagerInfoForPzn(prepSession, artikel.PZN, artikel.Lagerstand.GetValueOrDefault(), artikel.IsLagerartikel);

                    // Only alternatives that survived filtering in ProcessInfos are still in the
                    // dictionary and receive stock values.
                    if (alternativenDictForSession.TryGetValue(artikel.PZN, out var alternativPoco))
                    {
                        alternativPoco.Lagerstand = artikel.Lagerstand.GetValueOrDefault();
                        alternativPoco.LagerKennzeichen = artikel.IsLagerartikel;
                    }
                }
                Logger.LogInformation($"Lagerstand für {artikelInfos.Count} Artikel aktualisiert");

                // These rows are saved before CalculateEkf, which reads sales and order infos back
                // by session inside the same transaction.
                _absatzstatistikDao.Insert(absatzstatistikPocos);
                _aktionenBestellInfoDao.Insert(bestellInfos);
                if (alternativenDictForSession.Any())
                {
                    _alternativeSessionDao.Insert(alternativenDictForSession.Values);
                }

                Logger.LogInformation("Ekf-Berechnung...");
                // The model is read again after the writes above, inside the same transaction,
                // instead of reusing the one read before them.
                aktionsModel = _aktionenService.GetFullDataFor(prepSession);
                CalculateEkf(prepSession, aktionsModel);

                _txManager.CommitTransaction();

                // Activation runs in its own transaction after the commit; if it fails, the data
                // written above stays committed and the catch block still closes the session.
                AktiviereSession(prepSession);
            }
            catch (Exception exception)
            {
                // Failures before the transaction began, or after it ended, leave no open
                // transaction, so rollback is only attempted when one exists.
                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }
                Logger.LogError(exception, "Fehler beim Synchronisieren der Informationen für Aktionen aus dem ERP-System");

                if (prepSession != null)
                {
                    // On any failure the prepared session is closed, then the exception is
                    // rethrown so the job run ends as failed.
                    _aktionenService.CloseSession(prepSession);
                }
                throw;
            }
            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Iteriert über jede KontraktPosition mit Vorgängern, verrechnet die Lagerinfo der Vorgänger mit denen des Artikels selbst.
        /// Ferner wird die Bestellinfo des Artikels um seine Vorgänger erweitert und der Absatz zusammengerechnet.
        /// Alternativen ohne Lagerstand, Absatz und Bestellinfo sowie Alternativen, die Vorgänger einer Position sind, werden entfernt.
        /// </summary>
        /// <param name="kps">Die KontraktPositionen</param>
        /// <param name="artikelInfos">Die Artikelinformationen aus dem ERP-System</param>
        /// <param name="bestellInfos">Die Bestellinfos</param>
        /// <param name="absatzstatistikPocos">Die Absatzstatistik</param>
        /// <param name="alternativenDict">Die Alternativ-Verknüpfungen</param>
        private void ProcessInfos(ImmutableList<KontraktPositionPoco> kps, 
            List<ArtikelDtoV2> artikelInfos,
            List<AktionenBestellInfoPoco> bestellInfos, 
            List<AbsatzstatistikPoco> absatzstatistikPocos,
            Dictionary<int, AktionenAlternativeInSessionPoco> alternativenDict)
        {
            // ToDictionary throws if the ERP returns one PZN twice. The dictionary is built before
            // any article is added below, so articles created in this method are not found through
            // it.
            var artikelDict = artikelInfos.ToDictionary(a => a.PZN, a => a);
            var bestellInfoPocosDict = bestellInfos.GroupBy(b => b.PZN).ToImmutableDictionary(b => b.Key, b => b.ToList());   
            // Each PZN's list is its own mutable List, so rows added through absatzStatistikKp
            // also show up in this dictionary.
            var absatzstatistikPocosDict = absatzstatistikPocos.GroupBy(a => a.PZN).ToImmutableDictionary(a => a.Key, a => a.OrderBy(o => o.Jahr).ToList());
            // Copies are gathered here and appended only after the loop, so a copy made for one
            // successor is never picked up again as a predecessor's order info.
            var bestellInfoPocosOld = new List<AktionenBestellInfoPoco>();
            var pznsHandled = new HashSet<int>();
            // Several positions can share a PZN; the (position PZN, predecessor PZN) pairs make
            // sure each predecessor's stock, orders and sales are added into a successor only
            // once.
            var vorgaengerHandled = new HashSet<(int, int)>();
            
            foreach (var kp in kps.Where(k => k.Vorgaenger != null))
            {
                var artikelKp = artikelDict.GetValueOrDefault(kp.PZN);
                var absatzStatistikKp = ImmutableDictionary.GetValueOrDefault(absatzstatistikPocosDict, kp.PZN) ?? new List<AbsatzstatistikPoco>();

                foreach (var vorgaenger in kp.Vorgaenger)
                {
                    if (!vorgaengerHandled.Add((kp.PZN, vorgaenger.RefPZN)))
                    {
                        continue;
                    }
                    var artikelVorgaenger = artikelDict.GetValueOrDefault(vorgaenger.RefPZN);
                    // If only the predecessor is known to the ERP, an article with stock 0 is
                    // created for the position and appended to the caller's list, so its summed
                    // stock is later saved.
                    if (artikelKp == null && artikelVorgaenger != null)
                    {
                        artikelKp = new ArtikelDtoV2 { PZN = kp.PZN, Lagerstand = 0 };
                        artikelInfos.Add(artikelKp);
                    }
                    if (artikelKp != null && artikelVorgaenger != null)
                    {
                        artikelKp.Lagerstand ??= 0;
                        // Example: position stock 5 with predecessors at 3 and null gives 5 + 3 +
                        // 0 = 8.
                        artikelKp.Lagerstand += artikelVorgaenger.Lagerstand.GetValueOrDefault();
                    }
                    if (bestellInfoPocosDict.ContainsKey(vorgaenger.RefPZN))
                    {
                        // VereinbarterPreis entries are not carried over to the successor; every
                        // other type is copied with the successor's PZN.
                        foreach (var bestellInfoPoco in bestellInfoPocosDict[vorgaenger.RefPZN].Where(i => i.Typ != AktionenBestellInfoTyp.VereinbarterPreis))
                        {
                            var bestellInfoPocoCopy = bestellInfoPoco.Copy();
                            bestellInfoPocoCopy.PZN = kp.PZN;
                            bestellInfoPocosOld.Add(bestellInfoPocoCopy);
                        }
                    }
                    if (absatzstatistikPocosDict.ContainsKey(vorgaenger.RefPZN))
                    {
                        foreach (var absatzVorg in absatzstatistikPocosDict[vorgaenger.RefPZN])
                        {
                            // Predecessor sales are matched to the successor row of the same year
                            // and added month by month.
                            var absatzstatistikPoco = absatzStatistikKp.FirstOrDefault(a => a.Jahr == absatzVorg.Jahr);
                            if (absatzstatistikPoco == null)
                            {
                                absatzstatistikPoco = new AbsatzstatistikPoco { Jahr = absatzVorg.Jahr, PZN = absatzVorg.PZN };
                                absatzstatistikPocos.Add(absatzstatistikPoco);
                                absatzStatistikKp.Add(absatzstatistikPoco);
                            }
                            absatzstatistikPoco.Monat01 = CombineAbsatzMonat(absatzstatistikPoco.Monat01, absatzVorg.Monat01);
                            absatzstatistikPoco.Monat02 = CombineAbsatzMonat(absatzstatistikPoco.Monat02, absatzVorg.Monat02);
                            absatzstatistikPoco.Monat03 = CombineAbsatzMonat(absatzstatistikPoco.Monat03, absatzVorg.Monat03);
                            absatzstatistikPoco.Monat04 = CombineAbsatzMonat(absatzstatistikPoco.Monat04, absatzVorg.Monat04);
                            absatzstatistikPoco.Monat05 = CombineAbsatzMonat(absatzstatistikPoco.Monat05, absatzVorg.Monat05);
                            absatzstatistikPoco.Monat06 = CombineAbsatzMonat(absatzstatistikPoco.Monat06, absatzVorg.Monat06);
                            absatzstatistikPoco.Monat07 = CombineAbsatzMonat(absatzstatistikPoco.Monat07, absatzVorg.Monat07);
                            absatzstatistikPoco.Monat08 = CombineAbsatzMonat(absatzstatistikPoco.Monat08, absatzVorg.Monat08);
                            absatzstatistikPoco.Monat09 = CombineAbsatzMonat(absatzstatistikPoco.Monat09, absatzVorg.Monat09);
                            absatzstatistikPoco.Monat10 = CombineAbsatzMonat(absatzstatistikPoco.Monat10, absatzVorg.Monat10);
                            absatzstatistikPoco.Monat11 = CombineAbsatzMonat(absatzstatistikPoco.Monat11, absatzVorg.Monat11);
                            absatzstatistikPoco.Monat12 = CombineAbsatzMonat(absatzstatistikPoco.Monat12, absatzVorg.Monat12);
                        }
                    }
                    // Every predecessor PZN is recorded so that an alternative that is also a
                    // predecessor is removed below.
                    pznsHandled.Add(vorgaenger.RefPZN);
                }
            }

            bestellInfos.AddRange(bestellInfoPocosOld);

            var keysToRemove = new List<int>();
            // Keys are only collected here and removed afterwards, since a Dictionary cannot be
            // changed while its keys are enumerated. Removing entries changes the caller's
            // dictionary, so dropped alternatives are neither updated nor inserted.
            foreach (var pzn in alternativenDict.Keys)
            {
                var lagerstand = 0;
                var lagerKennzeichen = false;
                if (artikelDict.TryGetValue(pzn, out var artikel))
                {
                    // Stock is read from the ERP data after the predecessor sums above, so an
                    // alternative that is itself a position with predecessors counts the combined
                    // stock.
                    lagerstand = artikel.Lagerstand ?? 0;
                }
                if (absatzstatistikPocosDict.TryGetValue(pzn, out var absatz))
                {
                    // Despite its name, this flag here means that any year of the article's sales
                    // statistics shows sales.
                    lagerKennzeichen = absatz.Any(a => a.IsAbsatzVorhanden());
                }

                // Menge im Lager = 0, Absatz statistisch gesehen gleich 0, keine Bestellung an Lieferanten bekannt oder ist Vorgänger einer Position => Alternative nicht für die Sesssion verfügbar.
                if ((lagerstand == 0 && !lagerKennzeichen && !bestellInfoPocosDict.ContainsKey(pzn)) || pznsHandled.Contains(pzn))
                {
                    keysToRemove.Add(pzn);
                }
            }
            foreach (var pznToRemove in keysToRemove)
            {
                alternativenDict.Remove(pznToRemove);
            }
        }

        /// <summary>
        /// Summiert zwei Monatsabgaben auf. Beide Null: Null liefern (kein Wert vorhanden).
        /// </summary>
        /// <param name="a1">Monatsabgabe 1</param>
        /// <param name="a2">Monatsabgbae 2</param>
        private int? CombineAbsatzMonat(int? a1, int? a2)
        {
            // Null stands for no value and only results when both are null; 4 and null give 4, 4
            // and 6 give 10.
            if (a1.HasValue || a2.HasValue)
            {
                return a1.GetValueOrDefault() + a2.GetValueOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Aktiviert die übergebene Session. Die Session muss dazu im Status <see cref="AktionenSessionStatus.Prepared"/> sein, ansonsten wird eine Ausnahme geworfen.
        /// </summary>
        /// <param name="session">Die zu aktivierenede Session</param>
        private void AktiviereSession(AktionenSessionPoco session)
        {
            try
            {
                // The session is read again inside the transaction, so the status check uses the
                // stored state and not the in-memory object.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                session = _aktionenSessionDao.FindOneByKey(session);
                if (session.Status != AktionenSessionStatus.Prepared)
                {
                    throw new InvalidOperationException($"Das Aktivieren der Session {session.Id} kann nicht durchgeführt werden, da die Session den Status {session.Status} hat!");
                }
                session.SessionLadeschritt = SessionLadeschritt.SessionErzeugungAbgeschlossen;
                // LadeEnde records the end of loading in local time.
                session.LadeEnde = DateTime.Now;
                session.Status = AktionenSessionStatus.Active;
                _aktionenSessionDao.Update(session);
                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                // Any failure in this method rolls back its own transaction before rethrowing, so
                // the caller's catch finds no open transaction.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Führt die Ekf-Berechnung für die übergebene Session und das Aktions-Model aus.
        /// </summary>
        /// <param name="prepSession">Die zu berechnende Session</param>
        /// <param name="aktionsModel">Das Aktionsmodel</param>
        private void CalculateEkf(AktionenSessionPoco prepSession, AktionsModel aktionsModel)
        {
            // Sales rows are read back from the database for the session, which includes the rows
            // inserted earlier in the open transaction; each PZN's years are sorted newest first.
            var absatzstatistikDict = _absatzstatistikService.GetAbsatzstatistikBySession(prepSession).GroupBy(a => a.PZN).ToImmutableDictionary(p => p.Key, p => p.OrderByDescending(x => x.Jahr).ToList());
            var bestellInfoDict = _aktionenService.GetBestellInfosBySession(prepSession).GroupBy(i => i.PZN).ToImmutableDictionary(i => i.Key, i => i.ToList());
            var alternativenDict = _alternativenService.GetAlternativenInSession(prepSession);
            var einstellungenAktionen = _einstellungenAktionenService.GetEinstellungen();
            _aktionenService.CalculateEkf(prepSession, aktionsModel, einstellungenAktionen, absatzstatistikDict, bestellInfoDict, alternativenDict);
        }

        /// <summary>
        /// Erzeugt für alle abgefragten Artikel und die Jahre der Absatzstatistik eine AbsatzstatistikPoco-Repräsentation,
        /// fehlende Einträge werden leer angelegt.
        /// </summary>
        /// <param name="prepSession">Die Session</param>
        /// <param name="keysFetched">Die verwendeten Schlüssel</param>
        /// <param name="absatzstatistikDict">Die Dict mit bereits bekannter Absatzstatistik vom ERP-System</param>
        private List<AbsatzstatistikPoco> BuildFullAbsatzstatistik(AktionenSessionPoco prepSession, ImmutableHashSet<ArtikelKeyDtoV1> keysFetched, IDictionary<(int PZN, int Jahr), AbsatzstatistikPoco> absatzstatistikDict)
        {
            // Yields exactly three rows per fetched article, for the session's start year and the
            // two before it; 5 articles give 15 rows.
            var listAbsatzstatistikPoco = new List<AbsatzstatistikPoco>();
            foreach (var selected in keysFetched)
            {
                for (var jahr = prepSession.Start.Year - 2; jahr <= prepSession.Start.Year; jahr++)
                {
                    // A missing (PZN, year) pair gets an empty row, so every article has a row for
                    // every year even without ERP sales.
                    var element = absatzstatistikDict.GetValueOrDefault((selected.PZN, jahr), new AbsatzstatistikPoco { PZN = selected.PZN, Jahr = jahr });
                    // Rows taken from the ERP and the empty ones alike are tied to the session
                    // before they are inserted.
                    element.ZuAktionenSession = prepSession;
                    listAbsatzstatistikPoco.Add(element);
                }
            }
            return listAbsatzstatistikPoco;
        }

        /// <summary>
        /// Bestellinfos ohne passende GH-Kennung werden als ungünstig markiert. Für die übrigen wird die Staffelmenge im Kontrakt verwendet, um festzustellen, ob die Bestellmenge unterhalb der Staffelmengen liegt.
        /// Ist dies der Fall, wird der Eintrag als ungünstig markiert und in der Lieferantenbezeichnung mit dem Hinweis auf einen Auftragsrabatt versehen.
        /// Desweiteren werden Bestellungen, die vor der SAP-Berechnungszeit liegen, als veraltet bestellt gekennzeichnet.
        /// </summary>
        /// <param name="prepSession">Die zu verwendende Session</param>
        /// <param name="kontrakte">Die zu betrachteten Kontrakte</param>
        /// <param name="bestellInfos">Die zu betrachtenden Bestellinfos</param>
        private void ProcessBestellInfos(AktionenSessionPoco prepSession, ImmutableList<KontraktPoco> kontrakte, List<AktionenBestellInfoPoco> bestellInfos)
        {
            // Only positions of Planungsperiode contracts are used for the tier check; order infos
            // for other PZNs skip it.
            var kontraktPositions = kontrakte
                .Where(k => k.Periode == KontraktPeriodeEnum.Planungsperiode)
                .SelectMany(k => k.KontraktPositionen)
                .GroupBy(k => k.PZN)
                .ToImmutableDictionary(k => k.Key, k => k.ToList());

            foreach (var bestellInfoPoco in bestellInfos)
            {
                // Order infos whose GHKennung is missing or lacks the fixed prefix are marked
                // unfavourable and skip both the tier and the age check.
                if (bestellInfoPoco.GHKennung == null || !bestellInfoPoco.GHKennung.StartsWith("HER"))
                {
                    bestellInfoPoco.Unguenstig = true;
                }
                else
                {
                    if (kontraktPositions.ContainsKey(bestellInfoPoco.PZN))
                    {
                        // The lowest tier quantity across all plan positions of the PZN is the
                        // threshold; tiers without a quantity are ignored. Example: tiers 10 and
                        // 20 with an order of 6 mark the entry, an order of 10 does not.
                        var staffelmengen = kontraktPositions[bestellInfoPoco.PZN].SelectMany(i => i.Staffeln).Where(s => s.Staffelmenge != null).Select(s => s.Staffelmenge!.Value).ToList();
                        if (staffelmengen.Any() && bestellInfoPoco.Menge < staffelmengen.Min())
                        {
                            // Artikel etwas günstiger, aber muss zu viel bestellt werden, um den Staffelrabattbereich zu erreichen => als ungünstig markieren + am Artikelnamen den Hinweis auf den Auftragsrabatt mitgeben.
                            bestellInfoPoco.Unguenstig = true;
                            bestellInfoPoco.LieferantName += " (Auftragsrabatt!)";
                        }
                    }
                    // Only actual orders are relabelled; an order placed before the session's
                    // SAPCalculationTime becomes VeraltetBestellt.
                    if (bestellInfoPoco.Typ == AktionenBestellInfoTyp.TatsaechlichBestellt && bestellInfoPoco.BestellZeitpunkt < prepSession.SAPCalculationTime)
                    {
                        bestellInfoPoco.Typ = AktionenBestellInfoTyp.VeraltetBestellt;
                    }
                }
                // Every order info, marked or not, is tied to the session so the later insert
                // stores it with it.
                bestellInfoPoco.ZuAktionenSession = prepSession;
            }
        }

        public override void Dispose()
        {
        }

        protected override (bool, CannotExecuteReasonEnum) CanExecuteUnchecked()
        {
            // Whether the job may run depends on the ERP's support for article lookup, turned into
            // a result and reason by CanExecuteConverter.
            return CanExecuteConverter(_erpService.FindArtikelByKey_IsSupported(), Logger);
        }
    }
}
