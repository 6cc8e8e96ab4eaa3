/*
 * Keeps Tageslieferschein records, their Alphaschein positions and the match rows that link them
 * consistent with each other and with linked Rechnung records. PerformMatching first links storno
 * documents to their originals, then turns expected documents into value-carrying matches on
 * received positions. The Freigeben, SammelFreigeben and FreigabeAufheben paths set or lift the
 * release stamp: positions and surcharges first, then the head, then the following invoices, which
 * are handled through the lazily resolved Rechnung service. The write methods wrap their work in a
 * transaction on the shared transaction manager and commit or roll back before returning, and
 * helpers open further transactions inside the caller's. It also creates, edits and deletes manual
 * Sammellieferscheine for a Beleg and proposes Evidenz entries from value differences.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Stateless apart from the injected collaborators, so every call works only on what the DAOs
    /// return at that moment.
    /// </summary>
    public class TageslieferscheinService : ITageslieferscheinService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Shared by all methods; each BeginTransaction here is paired with a CommitTransaction on
        /// success and a RollbackTransaction in the catch block, including in helpers that run
        /// inside an outer transaction.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly ITageslieferscheinMatchDao _tageslieferscheinMatchDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IEinstellungenService _einstellungenService;
        /// <summary>
        /// Source of Today and Now for the storno search window, Freigabe stamps and Evidenz due
        /// dates.
        /// </summary>
        private readonly IDateService _systemClock;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IRechnungMatchDao _rechnungMatchDao;
        /// <summary>
        /// Lazy defers resolving the Rechnung service until .Value is first read, which happens
        /// only in the Freigabe, lift and Sammellieferschein paths.
        /// </summary>
        private readonly Lazy<IRechnungService> _rechnungService;
        private readonly Lazy<IGutschriftService> _gutschriftService;
        private readonly IAlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao;
        private readonly IEvidenzService _evidenzService;
        private readonly IGutschriftDao _gutschriftDao;

        /// <summary>
        /// Stores the collaborators; a null argument makes construction fail with an exception for
        /// all of them except the Gutschrift DAO, which is stored as given.
        /// </summary>
        public TageslieferscheinService(ILogger logger, ITransactionManagerSingleDS txManager,
            ITageslieferscheinDao tageslieferscheinDao, ITageslieferscheinMatchDao tageslieferscheinMatchDao,
            IEvidenzDao evidenzDao, IEinstellungenService einstellungenService, IDateService systemClock,
            IAlphascheinDao alphascheinDao, IRechnungDao rechnungDao, IRechnungMatchDao rechnungMatchDao,
            Lazy<IRechnungService> rechnungService, IAlphascheinPositionZuschlagDao alphascheinPositionZuschlagDao,
            IEvidenzService evidenzService, Lazy<IGutschriftService> gutschriftService, IGutschriftDao gutschriftDao
        )
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _tageslieferscheinDao =
                tageslieferscheinDao ?? throw new ArgumentNullException(nameof(tageslieferscheinDao));
            _tageslieferscheinMatchDao = tageslieferscheinMatchDao ??
                                         throw new ArgumentNullException(nameof(tageslieferscheinMatchDao));
            _evidenzDao = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));
            _einstellungenService =
                einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _systemClock = systemClock ?? throw new ArgumentException(nameof(systemClock));
            _alphascheinDao = alphascheinDao ?? throw new ArgumentNullException(nameof(alphascheinDao));
            _rechnungDao = rechnungDao ?? throw new ArgumentNullException(nameof(rechnungDao));
            _rechnungMatchDao = rechnungMatchDao ?? throw new ArgumentNullException(nameof(rechnungMatchDao));
            _rechnungService = rechnungService ?? throw new ArgumentNullException(nameof(rechnungService));
            _alphascheinPositionZuschlagDao = alphascheinPositionZuschlagDao ??
                                              throw new ArgumentNullException(nameof(alphascheinPositionZuschlagDao));
            _evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
            _gutschriftService = gutschriftService ?? throw new ArgumentNullException(nameof(gutschriftService));
            _gutschriftDao = gutschriftDao;
        }

        /// <summary>
        /// Both passes always run, because each result is stored in a variable before the || is
        /// evaluated. Storno matching goes first: it sets StorniertAm on originals, which the
        /// normal pass then filters out, and it may create new expected documents that the normal
        /// pass can match in the same run.
        /// </summary>
        public bool PerformMatching()
        {
            var stornoMatches = PerformMatchingStorno();
            var normalMatches = PerformMatchingNormal();
            // True when either pass created, moved or changed at least one match.
            return stornoMatches || normalMatches;
        }

        /// <summary>
        /// Loads storno documents of type Received or Invoiced from the last 14 days (Today minus
        /// 14 as the lower date bound) that are not yet linked to an original. Each storno is
        /// handled in its own serializable transaction, so stornos committed before a failure stay
        /// linked, while the failing one is rolled back and the exception stops the rest of the
        /// run.
        /// </summary>
        private bool PerformMatchingStorno()
        {
            var offeneStornos = _tageslieferscheinDao.FindEager(null,
                new[] {TageslieferscheinTyp.Received, TageslieferscheinTyp.Invoiced},
                default, _systemClock.Today.AddDays(-14), default, default)
                .Where(tl => tl.IsStorno && tl.StornoVonTageslieferschein == null).ToList();

            var haveMatch = false;
            // Grouping by RekoLieferant only makes the stornos be processed supplier by supplier;
            // the group key itself is not used further.
            foreach (var stornoGrouping in offeneStornos.GroupBy(t => t.RekoLieferant,
                ArchiveNodePoco.KeyEqComparer))
            foreach (var stornoTl in stornoGrouping)
                try
                {
                    _txManager.BeginTransaction(IsolationLevel.Serializable);
                    // The original is searched by the Belegnummer the storno refers to, among
                    // Received and Invoiced documents of the same supplier dated at most 14 days
                    // before the storno. Example: a storno dated on day 20 looks at originals from
                    // day 6 on.
                    var stornoForTl = _tageslieferscheinDao.FindByBelegnummer(
                        stornoTl.StornoVonTageslieferscheinBelegnummer,
                        new[] {TageslieferscheinTyp.Received, TageslieferscheinTyp.Invoiced},
                        stornoTl.RekoLieferant, stornoTl.Belegdatum.AddDays(-14));
                    // Only an unambiguous hit is linked. With zero or several hits a warning is
                    // logged and the empty transaction is committed; StornoVonTageslieferschein
                    // stays null, so the storno is picked up again on the next run as long as it
                    // is inside the 14-day window.
                    if (stornoForTl.Count == 1)
                    {
                        haveMatch = true;
                        // Stamping StorniertAm with the storno's date keeps the original out of
                        // PerformMatchingNormal, which skips documents with StorniertAm set.
                        stornoForTl.Single().StorniertAm = stornoTl.Belegdatum;
                        _tageslieferscheinDao.Update(stornoForTl.Single());
                        // Once this link is set, the storno no longer passes the
                        // StornoVonTageslieferschein == null filter and is not processed again.
                        stornoTl.StornoVonTageslieferschein = stornoForTl.Single();
                        _tageslieferscheinDao.Update(stornoTl);

                        // Zugehöriges Matching mit mitlöschen
                        var orgTlMatches = _tageslieferscheinMatchDao.FindByFKeyTageslieferschein(
                            stornoForTl.Single(), false);
                        // The matches are deleted first, but the loaded list stays in memory and
                        // is still walked below to repair what each deleted match pointed to.
                        _tageslieferscheinMatchDao.Delete(orgTlMatches);
                        foreach (var orgTlMatch in orgTlMatches)
                        {
                            // Wenn der Beleg komplett aufgelöst wird (keine Positionen mehr vorhanden, wird ein neuer TL angelegt
                            var otherPositions =
                                _tageslieferscheinMatchDao.FindByFKeyAlphaschein(orgTlMatch.Alphaschein, false);
                            // No match is left, so the Alphaschein has no counterpart at all;
                            // CreateErwartetePosition rebuilds an expected document, position and
                            // value-carrying match for it, in a transaction nested inside this
                            // one.
                            if (otherPositions.Count == 0)
                            {
                                var alph = _alphascheinDao.FindOneByKey(orgTlMatch.Alphaschein, true);
                                CreateErwartetePosition(alph);
                            }
                            else
                            {
                                // Loads the original's own position of the deleted match so that
                                // its ReceivedAlphMatchesWertAlreadyUsed flag can be checked.
                                var alph = _alphascheinDao.FindOneByKey(orgTlMatch.TageslieferscheinPosition,
                                    true);
                                // A set flag means the deleted match held 0 because another match
                                // already carries the value (see PerformMatchingNormal), so only
                                // the flag is reset and the value-carrying match is left alone.
                                if (alph.ReceivedAlphMatchesWertAlreadyUsed)
                                {
                                    alph.ReceivedAlphMatchesWertAlreadyUsed = false;
                                    _alphascheinDao.Update(alph);
                                }
                                else
                                {
                                    // Wenn es noch andere Positionen gibt, muss der Received Wert überschrieben werden
                                    var otherMatch = otherPositions
                                        .OrderBy(a => a.Alphaschein.Id)
                                        .First();
                                    var otherPosition =
                                        _alphascheinDao.FindOneByKey(otherMatch.TageslieferscheinPosition, true);

                                    // Example: the deleted match held 150.00 and the remaining
                                    // match 0, so the remaining match now holds 150.00 and its
                                    // position's flag is cleared, because it carries the value
                                    // itself now.
                                    otherMatch.Wert = orgTlMatch.Wert;
                                    otherPosition.ReceivedAlphMatchesWertAlreadyUsed = false;
                                    _alphascheinDao.Update(otherPosition);
                                    _tageslieferscheinMatchDao.Update(otherMatch);
                                }
                            }
                        }
                    }
                    else if (stornoForTl.Count == 0)
                    {
                        _logger.LogWarning(new EventId(9, "Storno zu unbekanntem Tageslieferschein"),
                            "Storno " + stornoTl.Belegnummer + " zu unbekanntem Tageslieferschein: " +
                            stornoTl.StornoVonTageslieferscheinBelegnummer);
                    }
                    else
                    {
                        _logger.LogWarning(new EventId(9, "Storno zu mehrdeutigem Tageslieferschein"),
                            "Storno " + stornoTl.Belegnummer + " zu mehrdeutigem Tageslieferschein: " +
                            stornoTl.StornoVonTageslieferscheinBelegnummer);
                    }

                    // Also committed after the warning branches, which change nothing.
                    _txManager.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Only the current storno's transaction is rolled back; the wrapped exception
                    // ends the loop and reaches PerformMatching's caller.
                    _logger.LogError(ex, "Fehler beim Storno-Matching von Tageslieferscheinen.");
                    _txManager.RollbackTransaction();
                    throw new Exception("Fehler beim Storno-Matching von Tageslieferscheinen.", ex);
                }

            return haveMatch;
        }

        /// <summary>
        /// Matches received positions to expected documents by trimmed Belegnummer, supplier by
        /// supplier, in one serializable transaction. Any exception, including one from a Single()
        /// call below, rolls back the changes of all suppliers from this run.
        /// </summary>
        private bool PerformMatchingNormal()
        {
            var hasMatch = false;
            try
            {
                // Unlike the storno pass, this pass uses one transaction for the whole run, so
                // matches of different suppliers are committed together or not at all.
                _txManager.BeginTransaction(IsolationLevel.Serializable);
                // Sammle erwartete, empfangene Tageslieferscheine nach Lieferant
                foreach (var tlGrouping in _tageslieferscheinDao
                    .FindEager(null,
                        new[] {TageslieferscheinTyp.Expected, TageslieferscheinTyp.Received, TageslieferscheinTyp.Invoiced},
                        false)
                    .Where(t => !t.IsStorno && !t.StorniertAm.HasValue)
                    .GroupBy(t => t.RekoLieferant, ArchiveNodePoco.KeyEqComparer))
                {
                    // The supplier's group is split by the Expected predicate into expected
                    // documents and the received or invoiced ones.
                    var (erwarteteTLs, empfangeneTLByLieferschein) = tlGrouping.SplitBy(t =>
                        t.Typ == TageslieferscheinTyp.Expected);
                    // Für jede Position, die empfangen wurde, aber noch ohne Wert ist, speicher die Belegnummer des Lieferscheines
                    var unmatchedPositionen = empfangeneTLByLieferschein
                        .SelectMany(t => t.TageslieferscheinPositionen
                            .Where(tlPos =>
                            {
                                // A received position is a candidate when it has a Belegnummer,
                                // its Matches_Wert is null or 0, it is not released, and it is not
                                // a difference position.
                                if (!string.IsNullOrWhiteSpace(tlPos.Belegnummer) &&
                                    tlPos.Matches_Wert.GetValueOrDefault() == 0 &&
                                    !tlPos.FreigegebenAm.HasValue && !tlPos.IstDifferenz)
                                {
                                    return true;
                                }

                                return false;
                            }).Select(tlPos => (t, tlPos))
                        ).Where(x => x.tlPos.ReceivedAlphMatchesWertAlreadyUsed || _tageslieferscheinMatchDao
                            .FindByFKeyTageslieferscheinPosition(x.tlPos, false).Count == 0)
                        .ToLookup(x => x.tlPos.Belegnummer.Trim());

                    // Sammle erwartete Tageslieferscheine, deren Match nicht auf einen manuellen Alphaschein verweist
                    var tlsMitErwManualPosition = erwarteteTLs
                        .Where(tl => _alphascheinDao.FindOneByKey(_tageslieferscheinMatchDao
                            .FindByFKeyTageslieferschein(tl, false).Single()
                            .Alphaschein, false).Typ != AlphascheinTyp.Manual)
                        .ToList()
                        .ToLookup(tl => tl.TageslieferscheinPositionen
                            .Single(a => a.Typ == AlphascheinTyp.InvoicePosition).Belegnummer.Trim(), tl => (tl,
                            tl.TageslieferscheinPositionen.Single(a => a.Typ == AlphascheinTyp.InvoicePosition)));

                    // One group per trimmed Belegnummer among the unmatched received positions of
                    // this supplier.
                    foreach (var empfangenePositionen in unmatchedPositionen)
                    {
                        // The earliest received position, by Belegdatum and then Belegnummer, is
                        // the one that gets the value.
                        var sortierteEmpfangene = empfangenePositionen
                            .OrderBy(x => x.t.Belegdatum)
                            .ThenBy(x => x.t.Belegnummer);
                        var listErwarteteTl = tlsMitErwManualPosition[empfangenePositionen.Key].ToList();
                        // Several expected documents with the same number are ambiguous; the
                        // received positions stay unmatched and are retried on the next run.
                        if (listErwarteteTl.Count > 1)
                        {
                            _logger.LogError(
                                "Für die Alphascheinnummer {0} wurden mehrere erwartete Tageslieferscheinpositionen gefunden, daher wird kein Matching gemacht.",
                                empfangenePositionen.Key);
                        }
                        else if (listErwarteteTl.Count == 1)
                        {
                            // Zusammenhängendes Matching zwischen Alphascheinposition (der erwarteten und empfangenen) und der Wert
                            var erwarteteMatch = _tageslieferscheinMatchDao
                                .FindByFKeyTageslieferscheinPosition(listErwarteteTl[0].Item2, false).Single();

                            // Zugehöriges Matching mit löschen
                            _tageslieferscheinMatchDao.Delete(erwarteteMatch);

                            // Erwartete Position löschen
                            _alphascheinDao.Delete(listErwarteteTl[0].Item2);

                            // Erwartetenbeleg löschen
                            _tageslieferscheinDao.Delete(listErwarteteTl[0].Item1);

                            hasMatch = true;
                            // Only the first received position in sort order receives the expected
                            // value; every later one gets 0, so the value is counted exactly once.
                            var canUpdateMatch = true;
                            foreach (var empfangen in sortierteEmpfangene)
                            {
                                var tl = empfangen.t;
                                var tlPos = empfangen.tlPos;
                                // A flagged position already has a 0-valued match to a received
                                // Alphaschein from an earlier run, so that row is reused and
                                // overwritten instead of inserting a second one.
                                if (tlPos.ReceivedAlphMatchesWertAlreadyUsed)
                                {
                                    // Update Wert.
                                    var match = _tageslieferscheinMatchDao.FindByFKeyTageslieferscheinPosition(
                                        tlPos, false).Single();
                                    // Example: the expected match holds 120.00 and three received
                                    // positions are dated days 1, 2 and 3; their matches become
                                    // 120.00, 0 and 0.
                                    match.Wert = canUpdateMatch ? erwarteteMatch.Wert : 0;
                                    _tageslieferscheinMatchDao.Update(match);
                                }
                                else
                                {
                                    // Sonst neuen Match anlegen
                                    var updatedMatch = new TageslieferscheinMatchPoco
                                    {
                                        Alphaschein = erwarteteMatch.Alphaschein,
                                        Tageslieferschein = tl,
                                        TageslieferscheinPosition = tlPos,
                                        Wert = canUpdateMatch ? erwarteteMatch.Wert : 0
                                    };
                                    _tageslieferscheinMatchDao.Insert(updatedMatch);
                                }

                                // After the first pass through the loop the flag becomes true,
                                // marking the positions whose match holds 0 because the value went
                                // to an earlier one.
                                tlPos.ReceivedAlphMatchesWertAlreadyUsed = !canUpdateMatch;
                                var alph = _alphascheinDao.FindOneByKey(erwarteteMatch.Alphaschein, true);
                                // True when the matched Alphaschein's Pos is larger than this
                                // position's Pos, e.g. 3 against 2.
                                tlPos.ReceivedAlphHasMorePositions = alph.Pos > tlPos.Pos;
                                // Writes only the two match-related flags of the position.
                                _alphascheinDao.UpdateTlPosMatchFields(tlPos);

                                canUpdateMatch = false;
                            }
                        }
                        else
                        {
                            // Empfangenen Alphaschein zur Belegnummer suchen
                            var minDate = empfangenePositionen.Min(x => x.t.Belegdatum) - TimeSpan.FromDays(32);
                            var maxDate = empfangenePositionen.Max(x => x.t.Belegdatum) + TimeSpan.FromDays(1);

                            var received = _alphascheinDao.FindByBelegnummer(
                                empfangenePositionen.Key,
                                new[] {AlphascheinTyp.Received},
                                new[] {tlGrouping.Key},
                                minDate, maxDate
                            ).ToList();
                            // More than one candidate is ambiguous, so nothing is matched and only
                            // the primary keys are logged.
                            if (received.Count > 1)
                            {
                                _logger.LogWarning("Es wurden mehr als 1 empfangener Alphaschein mit der Belegnummer {0} gefunden. Die gefunden Alphascheine hatten die PKs: {1}.", empfangenePositionen.Key, string.Join(", ", received.Select(a => a.Id)));
                            }
                            else if (received.Count == 1)
                            {
                                var rcv = received[0];
                                foreach (var empfangen in sortierteEmpfangene)
                                {
                                    var tl = empfangen.t;
                                    var tlPos = empfangen.tlPos;
                                    // A flagged position already has its match, so it is not
                                    // inserted twice.
                                    if (tlPos.ReceivedAlphMatchesWertAlreadyUsed)
                                    {
                                        continue;
                                    }
                                    hasMatch = true;
                                    // Match mit Wert 0 zum empfangenen Alphaschein anlegen
                                    var updatedMatch = new TageslieferscheinMatchPoco
                                    {
                                        Alphaschein = rcv,
                                        Tageslieferschein = tl,
                                        TageslieferscheinPosition = tlPos,
                                        Wert = 0
                                    };
                                    _tageslieferscheinMatchDao.Insert(updatedMatch);
                                    tlPos.ReceivedAlphMatchesWertAlreadyUsed = true;
                                    tlPos.ReceivedAlphHasMorePositions = rcv.Pos > tlPos.Pos;
                                    _alphascheinDao.UpdateTlPosMatchFields(tlPos);
                                }
                            }
                        }
                    }
                }

                // Reached only when every supplier group has been processed without an exception.
                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Everything this pass wrote is rolled back, and the exception is wrapped with a
                // fixed message.
                _logger.LogError(ex, "Fehler beim Matching von Tageslieferscheinen.");
                _txManager.RollbackTransaction();
                throw new Exception("Fehler beim Matching von Tageslieferscheinen.", ex);
            }

            return hasMatch;
        }

        /// <summary>
        /// Passes every filter through to the DAO unchanged; freigegeben defaults to false. The
        /// result is materialized so the caller gets a loaded list.
        /// </summary>
        public IEnumerable<TageslieferscheinPoco> Find(
            ArchiveNodePoco rekoLieferant,
            TageslieferscheinTyp[] typen = null,
            bool? freigegeben = false, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null)
        {
            return _tageslieferscheinDao.FindEager(rekoLieferant, typen, freigegeben, von, bis, nurMitDifferenzen).ToList();
        }

        /// <summary>
        /// Received and Manual documents are counted for the given supplier with false as the
        /// freigegeben filter. Expected documents are counted for all suppliers, since null is
        /// passed, with GetBommelFilterDate as date bound. Both count lists are returned together
        /// in one collection.
        /// </summary>
        public ICollection<(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp typ, int anzahl)> CountOffene(ArchiveNodePoco rekoLieferant)
        {
            var typen = new[] {TageslieferscheinTyp.Received, TageslieferscheinTyp.Manual};
            var counts = _tageslieferscheinDao.Count(rekoLieferant, typen, false);

            var typenMitArchivfrist = new[] { TageslieferscheinTyp.Expected };
            var countsMitArchivfrist =
                _tageslieferscheinDao.Count(null, typenMitArchivfrist, false, default, GetBommelFilterDate());

            return counts.Concat(countsMitArchivfrist).ToList();
        }
        
        /// <summary>
        /// Returns one second before the start of today on the local clock, i.e. 23:59:59 of the
        /// previous day.
        /// </summary>
        public static DateTime GetBommelFilterDate()
        {
            return DateTime.Today.AddSeconds(-1);
        }

        /// <summary>
        /// Grows the cache step by step, and each step feeds the next: the start documents plus
        /// every document in the same Sammelfreigabe, then their Alphaschein predecessors plus
        /// those in the same Alphaschein Sammelfreigabe, then the following invoices and their
        /// Sammelfreigabe. The last step adds the documents found for the single invoice numbers.
        /// UnionWith merges duplicates, so repeated calls only add to the cache.
        /// </summary>
        public void FillBelegkette(BelegketteCache belegkette, TageslieferscheinPoco[] startBelege)
        {
            belegkette.TageslieferscheinIds.UnionWith(_tageslieferscheinDao.FindKeysSammelfreigabe(startBelege, true).Item1);
            belegkette.AlphascheinIds.UnionWith(FindVorgaenger(belegkette.TageslieferscheinIds));
            belegkette.AlphascheinIds.UnionWith(_alphascheinDao.FindKeysSammelfreigabe(belegkette.AlphascheinIds));
            belegkette.SammelRechnungIds.UnionWith(FindNachfolger(belegkette.TageslieferscheinIds));

            var (sammelRechnungenKeys, einzelRechnungsNummern) =
                _rechnungDao.FindKeysSammelfreigabe(belegkette.SammelRechnungIds, true);
            belegkette.SammelRechnungIds.UnionWith(sammelRechnungenKeys);
            belegkette.EinzelRechnungIds.UnionWith(_tageslieferscheinDao.FindKeysFreigegebenNummern(einzelRechnungsNummern));
        }

        /// <summary>
        /// Collects the Rechnung of every RechnungMatch that points to one of the given documents;
        /// an empty input gives an empty set, and the HashSet drops entries that are equal by
        /// RechnungPoco's own equality.
        /// </summary>
        public ICollection<RechnungPoco> FindNachfolger(ICollection<TageslieferscheinPoco> primaryKeys)
        {
            var result = new HashSet<RechnungPoco>();
            foreach (var primaryKey in primaryKeys)
            {
                foreach (var match in _rechnungMatchDao.FindByFKeyTageslieferschein(primaryKey, false))
                {
                    result.Add(match.Rechnung);
                }
            }

            return result;
        }

        /// <summary>
        /// Same walk as FindNachfolger, but through the Tageslieferschein match rows, collecting
        /// each match's Alphaschein.
        /// </summary>
        public ICollection<AlphascheinPoco> FindVorgaenger(ICollection<TageslieferscheinPoco> primaryKeys)
        {
            var result = new HashSet<AlphascheinPoco>();
            foreach (var primaryKey in primaryKeys)
            {

                foreach (var match in _tageslieferscheinMatchDao.FindByFKeyTageslieferschein(primaryKey, false))
                {
                    result.Add(match.Alphaschein);
                }
            }

            return result;
        }

        public TageslieferscheinPoco FindByPkEager(TageslieferscheinPoco primaryKey) => _tageslieferscheinDao.FindEager(primaryKey);

        public ICollection<TageslieferscheinPoco> FindByPkEager(ICollection<TageslieferscheinPoco> primaryKeys) => _tageslieferscheinDao.FindEager(primaryKeys);

        /// <summary>
        /// Reloads the row and copies only FreigabeBemerkung onto it, so no other field of the
        /// passed object is written. If the row no longer exists, nothing changes and the empty
        /// transaction is committed.
        /// </summary>
        public void UpdateBemerkung(TageslieferscheinPoco poco)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var freigabe = _tageslieferscheinDao.FindOneByKey(poco, true);
                if (freigabe != null)
                {
                    freigabe.FreigabeBemerkung = poco.FreigabeBemerkung;
                    _tageslieferscheinDao.Update(freigabe);
                }

                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Returns the stored Evidenzen that are not follow-up Evidenzen. Only when there are none,
        /// an unsaved proposal is added, due EvidenzTage days from today; e.g. with EvidenzTage =
        /// 10 the Termin is today plus 10 days.
        /// </summary>
        public IEnumerable<EvidenzPoco> GetEvidenzen(TageslieferscheinPoco poco)
        {
            var evidenzen = _evidenzDao.FindByFKeyZuTageslieferschein(poco, false)
                .Where(e => !e.IstFolgeevidenz).ToList();
            if (evidenzen.Count == 0)
            {
                var evidenzVorschlag = GetEvidenzVorschlag(poco);
                if (evidenzVorschlag != null)
                {
                    evidenzVorschlag.Termin = _systemClock.Today.AddDays(_einstellungenService
                        .GetEinstellungen().EvidenzTage);
                    evidenzen.Add(evidenzVorschlag);
                }
            }

            return evidenzen;
        }

        /// <summary>
        /// Compares Wert with Matches_Wert: a smaller Wert proposes a Lastschrift for the
        /// difference and a larger one a Gutschrift. When Matches_Wert is null, both lifted
        /// comparisons are false and null is returned.
        /// </summary>
        public EvidenzPoco GetEvidenzVorschlag(TageslieferscheinPoco poco)
        {
            EvidenzPoco evidenz = null;
            if (poco.Wert < poco.Matches_Wert)
            {
                // Example: Wert 100.00 and Matches_Wert 112.50 give a Lastschrift of 12.50.
                var evidenzBetrag = Math.Round(poco.Matches_Wert.Value - poco.Wert, 2);
                // A difference that rounds to 0 at two decimals, e.g. 100.00 against 99.999,
                // yields no proposal.
                if (evidenzBetrag != 0)
                {
                    evidenz = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Lastschrift,
                        Betrag = evidenzBetrag
                    };
                }
            }
            else if (poco.Wert > poco.Matches_Wert)
            {
                var evidenzBetrag = Math.Round(poco.Wert - poco.Matches_Wert.Value, 2);
                if (evidenzBetrag != 0)
                {
                    evidenz = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Gutschrift,
                        Betrag = evidenzBetrag
                    };
                }
            }

            if (evidenz != null)
            {
                evidenz.ZuTageslieferschein = poco;
            }

            return evidenz;
        }

        /// <summary>
        /// Saves the given Evidenzen for one document in a single transaction and hands back any
        /// agenda entries the Evidenz service created. A manual Evidenz position that is new (Id 0)
        /// is inserted first so the Evidenzen can point to it, and it is deleted at the end if no
        /// Evidenz refers to it any more.
        /// </summary>
        public void UpdateEvidenzen(TageslieferscheinPoco poco, List<EvidenzPoco> evidenzen,
            out IEnumerable<AgendaPoco> AgendaErstellt)
        {
            AgendaErstellt = null;
            var agendaErstellt = new List<AgendaPoco>();
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                if (poco.IstManuelleEvidenzPosition && poco.Id == 0)
                {
                    _tageslieferscheinDao.Insert(poco);
                }

                foreach (var evidenz in evidenzen)
                {
                    // Every Evidenz is re-pointed to exactly this document and its other links are
                    // cleared, whatever they held before.
                    evidenz.ZuAlphaschein = null;
                    evidenz.ZuPosition = null;
                    evidenz.ZuTageslieferschein = poco;
                    evidenz.ZuGutschrift = null;
                    evidenz.ZuUeberlieferung = null;
                    // A missing RekoLieferant throws inside the transaction, so the Evidenzen
                    // already processed in this call are rolled back too.
                    evidenz.RekoLieferant = poco.RekoLieferant ??
                                            throw new ArgumentException(
                                                "RekoLieferant in TageslieferscheinPoco muss gesetzt sein.");
                    var agenda = _evidenzService.CreateUpdateDeleteEvidenz(evidenz);
                    agendaErstellt.AddRange(agenda);
                    if (poco.IstManuelleEvidenzPosition && !evidenz.IsZeroEvidenz)
                    {
                        // Built after the Evidenz service call, so it uses the Id the Evidenz has
                        // after that call; the manual position's Belegnummer then names its
                        // Evidenz.
                        poco.Belegnummer = $"Evidenz {evidenz.Id} {evidenz.Bemerkung} ({evidenz.Forderung})";
                        _tageslieferscheinDao.Update(poco);
                    }
                }

                // Example: the user removes the last Evidenz of a manual position; no Evidenz
                // refers to it any more, so the position row is deleted.
                if (!_evidenzDao.FindByFKeyZuTageslieferschein(poco, false).Any() &&
                    poco.IstManuelleEvidenzPosition && poco.Id != 0)
                {
                    _tageslieferscheinDao.Delete(poco);
                }

                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }

            // The out value stays null unless at least one agenda entry was created, and it is
            // assigned only after a successful commit.
            if (agendaErstellt.Count > 0) AgendaErstellt = agendaErstellt;
        }

        /// <summary>
        /// Releases one document now for the given user, without a Sammelfreigabe number.
        /// </summary>
        public TageslieferscheinPoco Freigeben(TageslieferscheinPoco poco, UserPoco user, bool forErwRechnung,
            ref MatchingRequiredInfo matchInfo)
        {
            return UpdateFreigabe(poco, _systemClock.Now, user, forErwRechnung, default, ref matchInfo);
        }

        /// <summary>
        /// Releases the given positions, then checks each distinct head. A head is released
        /// automatically only when all its positions, all their surcharges and its own surcharge
        /// are released and it is not Expected. Returns the positions as reloaded by UpdateFreigabe
        /// and the automatically released heads through the out parameter.
        /// </summary>
        public IEnumerable<AlphascheinPoco> Freigeben(IEnumerable<AlphascheinPoco> alphascheine, UserPoco user, out IEnumerable<TageslieferscheinPoco> autoFreigegeben, ref MatchingRequiredInfo matchInfo)
        {
            var freigabeDatum = _systemClock.Now;
            var retVal = new List<TageslieferscheinPoco>();
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var freigegebenePositionen = UpdateFreigabe(alphascheine, freigabeDatum, user, ref matchInfo);
                // freigeben, welche Köpfe
                foreach (var kopf in _tageslieferscheinDao.FindByKey(alphascheine
                    .Select(ap => ap.Tageslieferschein).Distinct(TageslieferscheinPoco.KeyEqComparer), true))
                {
                    // The head is reloaded with its children so the check below sees the Freigabe
                    // stamps just written; heads that are already released are skipped.
                    var dbKopf = _tageslieferscheinDao.FindEager(kopf);
                    if (dbKopf != null && dbKopf.FreigegebenAm == null)
                    {
                        // The fresh children are copied onto the head because the UpdateFreigabe
                        // overload for documents throws when positions are missing or key-only.
                        kopf.TageslieferscheinPositionen = dbKopf.TageslieferscheinPositionen;
                        kopf.TageslieferscheinPositionZuschlag = dbKopf.TageslieferscheinPositionZuschlag;

                        var alleFreigegeben = kopf.TageslieferscheinPositionen.All(ap => ap.FreigegebenAm != null);
                        var zuschlagFreigegeben = kopf.TageslieferscheinPositionen.Select(tl => tl.TageslieferscheinPositionZuschlag)
                            .All(tlz => tlz == null || tlz.FreigegebenAm != null);
                        var kopfzuschlagFreigegeben = kopf.TageslieferscheinPositionZuschlag == null || kopf.TageslieferscheinPositionZuschlag.FreigegebenAm != null;
                        // Erwartete Belege werden nicht automatisch freigegeben
                        if (alleFreigegeben && zuschlagFreigegeben && kopfzuschlagFreigegeben && (kopf.Typ != TageslieferscheinTyp.Expected))
                        {
                            UpdateFreigabe(kopf, freigabeDatum, user, default, default, ref matchInfo);
                            retVal.Add(kopf);
                        }
                    }
                }

                _txManager.CommitTransaction();
                autoFreigegeben = retVal;
                return freigegebenePositionen;
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// All documents share one Sammelfreigabe number and one timestamp. This method opens no
        /// transaction of its own, so unless the caller has one, documents released before a
        /// failure keep their Freigabe.
        /// </summary>
        public void SammelFreigeben(IEnumerable<TageslieferscheinPoco> pocos, UserPoco user,
            ref MatchingRequiredInfo matchInfo)
        {
            var nextNr = _alphascheinDao.GetNextFreigegebenNummer();
            var freigabeDatum = _systemClock.Now;
            foreach (var poco in pocos) UpdateFreigabe(poco, freigabeDatum, user, false, nextNr, ref matchInfo);
        }

        /// <summary>
        /// Public entry point to the central UpdateFreigabe; a null freigabeDatum lifts the
        /// Freigabe instead of setting it.
        /// </summary>
        public TageslieferscheinPoco UpdateFreigabeInternal(TageslieferscheinPoco tageslieferschein,
            DateTime? freigabeDatum,
            UserPoco freigegebenDurch, bool forErwRechnung, int? sammelFreigabeNummer, ref MatchingRequiredInfo matchInfo)
        {
            return UpdateFreigabe(tageslieferschein, freigabeDatum, freigegebenDurch, forErwRechnung,
                sammelFreigabeNummer, ref matchInfo);
        }

        /// <summary>
        /// Sets (non-null freigabeDatum) or lifts (null) the Freigabe of one document, cascading to
        /// its positions, its surcharges and the following invoices. The positions must be loaded
        /// and none may be key-only; otherwise it throws before any transaction is opened. Returns
        /// the head as reloaded after its update.
        /// </summary>
        private TageslieferscheinPoco UpdateFreigabe(TageslieferscheinPoco tageslieferschein, DateTime? freigabeDatum,
            UserPoco freigegebenDurch, bool forErwRechnung, int? sammelFreigabeNummer, ref MatchingRequiredInfo matchInfo)
        {
            if (tageslieferschein.TageslieferscheinPositionen == null ||
                tageslieferschein.TageslieferscheinPositionen.Any(m => m.IsKeyOnly))
            {
                throw new ArgumentException("Die Alphascheine müssen gesetzt sein.");
            }

            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                // sammle freizugebende Alphascheine & Alphaschein-Positionszuschläge
                var posAlphascheine = tageslieferschein.TageslieferscheinPositionen
                    .Where(ap => ap.FreigegebenDurch == null)
                    .ToList();
                // Collects the surcharge positions of the document's positions plus the head's own
                // surcharge, again only those without a user.
                var posAlphscheinPosZuschlags = tageslieferschein.TageslieferscheinPositionen
                    .Where(p => p.TageslieferscheinPositionZuschlag != null)
                    .Select(p => p.TageslieferscheinPositionZuschlag.Position)
                    .Where(p => p.FreigegebenDurch == null)
                    .ToList();
                if (tageslieferschein.TageslieferscheinPositionZuschlag != null &&
                    tageslieferschein.TageslieferscheinPositionZuschlag.Position.FreigegebenDurch == null)
                {
                    posAlphscheinPosZuschlags.Add(tageslieferschein.TageslieferscheinPositionZuschlag.Position);
                }

                // Alphascheinpositionen müssen zuerst freigegeben werden, wegen Abhängigkeit Matching UpdateFreigabeInternal
                UpdateFreigabe(posAlphascheine.Concat(posAlphscheinPosZuschlags), freigabeDatum, null, ref matchInfo);

                // The copy is what gets written, so the caller's object keeps its old values. With
                // forErwRechnung set, a release turns the type into ExpectedInvoice and lifting
                // turns it back into Expected.
                var updatedTl = tageslieferschein.Copy();
                if (forErwRechnung)
                {
                    if (freigabeDatum != null)
                        updatedTl.Typ = TageslieferscheinTyp.ExpectedInvoice;
                    else
                        updatedTl.Typ = TageslieferscheinTyp.Expected;
                }
                updatedTl.FreigegebenAm = freigabeDatum;
                updatedTl.FreigegebenDurch = freigegebenDurch;
                // Null on a single release or on lifting, so lifting always clears the
                // Sammelfreigabe number.
                updatedTl.FreigegebenNummer = sammelFreigabeNummer;
                if (freigabeDatum != null)
                {
                    // Wenn der LS wieder freigegeben wird, falls eine zugehörige Rechnung 
                    // abgewählt wurde, die Nummer der Rechnung wieder löschen
                    updatedTl.AlphascheinFreigabeAufgehoben = null;
                    updatedTl.TageslieferscheinFreigabeAufgehoben = null;
                }

                _tageslieferscheinDao.Update(updatedTl);


                // The old number is kept before the reload because the invoice handling below
                // decides on it whether a marker is set.
                var alteFreigegebenNummer = tageslieferschein.FreigegebenNummer;
                tageslieferschein = _tageslieferscheinDao.FindOneByKey(tageslieferschein, true);
                
                var tageslieferscheinList = new List<TageslieferscheinPoco>();
                tageslieferscheinList.Add(updatedTl);
                
                // Each invoice that follows this document is re-evaluated; invoices that can no
                // longer be loaded are skipped.
                foreach (var rechnung in FindNachfolger(tageslieferscheinList))
                {
                    var re = _rechnungDao.FindOneByKey(rechnung, true);
                    if (re != null)
                    {
                        // tlByLink is the Tageslieferschein on the first RechnungMatch found for
                        // this document, loaded twice, the second time with false. When there is
                        // none, this invoice is skipped.
                        var tlByLink = _tageslieferscheinDao
                            .FindOneByKey(_rechnungMatchDao.FindByFKeyTageslieferschein(updatedTl, false)
                                .FirstOrDefault()?.Tageslieferschein, true);
                        if (tlByLink != null) tlByLink = _tageslieferscheinDao.FindOneByKey(tlByLink, false);
                        if (tlByLink == null)
                        {
                            continue;
                        }

                        if (freigabeDatum != null)
                        {
                            // Freigabe Aufheben von zugehörigen Belegen
                            if (updatedTl.EqualsKey(tlByLink.TageslieferscheinFreigabeAufgehoben))
                            {
                                // Tageslieferscheinstatus von verknüpfter Rechnung hat geändert, d.h. Beleg wurde wieder freigegeben 
                                // Rechnung wird auch automatisch freigegeben
                                // da nur beide auswählbar waren und einfach umzusetzen
                                // Alle Reko Updates anstoßen
                                _rechnungService.Value.Freigeben(new[] {tlByLink}, freigegebenDurch, ref matchInfo);
                            }

                            // The invoice is released again only when its predecessor documents
                            // and every Gutschrift and Lastschrift predecessor are released. Empty
                            // predecessor sets count as released, because All() on an empty
                            // sequence is true.
                            if (re.GutschriftFreigabeAufgehoben != null || re.TageslieferscheinFreigabeAufgehoben != null)
                            {
                                // Wenn Bom freigeben, aber Gutschriften 
                                // nicht vorhanden oder noch nicht wieder freigegeben sind, so ist Freigabe NICHT möglich
                                var bomBelege = _tageslieferscheinDao
                                    .FindByKey(_rechnungService.Value.FindVorgaenger(new[] {re}).tageslieferscheinPocos,
                                        true);
                                var gutschriften = _gutschriftDao.FindByKey(
                                    _rechnungService.Value.FindVorgaenger(new[] { re }).gutschriftPocos,
                                    true);
                                var gutschriftenTypGutschrift = _gutschriftDao.FindEager(
                                    gutschriften.Where(x => x.IsGutschriftTyp).ToArray());
                                var gutschriftenTypLastschrift = _gutschriftDao.FindEager(
                                    gutschriften.Where(x => x.IsLastschriftTyp).ToArray());
                                if (gutschriftenTypGutschrift.All(g => g.FreigegebenAm != null) && gutschriftenTypLastschrift.All(l => l.FreigegebenAm != null) &&
                                    bomBelege.All(a => a.FreigegebenAm != null))
                                {
                                    var fullRe = _rechnungService.Value.FindByPkEager(re);
                                    _rechnungService.Value.Freigeben(fullRe, freigegebenDurch, ref matchInfo);
                                }
                            }
                        }
                        else
                        {
                            // Freigabe verknüpfter Belege aufheben
                            var nummerAufheben = tlByLink.FreigegebenNummer != null || alteFreigegebenNummer != null;

                            // When tlByLink was released by a user, its Freigabe is lifted through
                            // the Rechnung service after the marker is written, and a released
                            // invoice gets the same marker.
                            if (tlByLink.FreigegebenDurch != null)
                            {                                                                
                                tlByLink.TageslieferscheinFreigabeAufgehoben = nummerAufheben ? null : updatedTl;
                                _tageslieferscheinDao.Update(tlByLink);
                                _rechnungService.Value.FreigabeAufheben(new IRechnungPoco[] {tlByLink}, ref matchInfo);
                                if (re.FreigegebenAm != null)
                                {
                                    re = _rechnungDao.FindOneByKey(re, false);
                                    re.TageslieferscheinFreigabeAufgehoben = nummerAufheben ? null : updatedTl;
                                    _rechnungDao.Update(re);
                                }
                            }
                            else if (re.FreigegebenAm != null)
                            {
                                re = _rechnungService.Value.FindByPkEager(re);
                                re.TageslieferscheinFreigabeAufgehoben = nummerAufheben ? null : updatedTl;
                                _rechnungService.Value.FreigabeAufheben(re, ref matchInfo);
                            }
                        }
                    }
                }

                // Uses the reloaded type, which already reflects a change made above such as
                // ExpectedInvoice back to Expected. When an expected document is lifted, any other
                // position on the same Alphaschein that is not released sets TlMatch.
                // SingleOrDefault throws if the document has several matches, and that rolls
                // everything back.
                if (tageslieferschein.Typ == TageslieferscheinTyp.Expected ||
                    tageslieferschein.Typ == TageslieferscheinTyp.ExpectedInvoice)
                {
                    if (freigabeDatum == null)
                    {
                        var currentMatch = _tageslieferscheinMatchDao
                            .FindByFKeyTageslieferschein(tageslieferschein, false)
                            .SingleOrDefault();
                        if (currentMatch != null)
                        {
                            foreach (var match in _tageslieferscheinMatchDao
                                .FindByFKeyAlphaschein(currentMatch.Alphaschein, false)
                                .Where(m => !m.EqualsKey(currentMatch)).ToList())
                            {
                                var alph = _alphascheinDao.FindOneByKey(match.TageslieferscheinPosition, true);
                                if (alph.FreigegebenAm == null)
                                {
                                    // TlMatch is only ever set to true here and in the position
                                    // overload, never reset, so the caller sees whether any step
                                    // asked for rematching.
                                    matchInfo.TlMatch = true;
                                }
                            }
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

            return tageslieferschein;
        }

        /// <summary>
        /// Writes the Freigabe stamp for plain positions and their surcharges in one transaction
        /// and returns the plain positions reloaded.
        /// </summary>
        private IEnumerable<AlphascheinPoco> UpdateFreigabe(
            IEnumerable<AlphascheinPoco> alphascheinPositionen, DateTime? freigabeDatum,
            UserPoco freigegebenDurch, ref MatchingRequiredInfo matchInfo)
        {
            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                var positionen = new List<AlphascheinPoco>();
                var zuschlaege = new List<AlphascheinPositionZuschlagPoco>();
                // Grouping by head only reorders the list so that positions of the same head are
                // next to each other before they are copied.
                foreach (var grouppedPositionen in alphascheinPositionen.GroupBy(ap => ap.Tageslieferschein,
                    TageslieferscheinPoco.KeyEqComparer))
                    positionen = positionen.Concat(grouppedPositionen).ToList();

                positionen = positionen.Where(x => x != null).Select(x => x.Copy()).ToList();
                // A surcharge entry's single position must hold exactly one Zuschlag, otherwise
                // Single() throws; that Zuschlag goes to the surcharge DAO and the entry is
                // removed from the position list.
                foreach (var ap in alphascheinPositionen.Where(a => a.IstZuschlag))
                {
                    zuschlaege.Add(ap.AlphascheinPositionen.Single().Zuschlaege.Single());
                    positionen.Remove(ap);
                }

                // Lifting the Freigabe of a non-surcharge position whose match holds 0 because the
                // value went elsewhere means the matching has to be redone, which is reported
                // through TlMatch.
                if (freigabeDatum == null && alphascheinPositionen.Any(a =>
                        !a.IstZuschlag && a.ReceivedAlphMatchesWertAlreadyUsed))
                {
                    matchInfo.TlMatch = true;
                }

                _alphascheinDao.UpdateFreigabe(positionen, freigabeDatum, freigegebenDurch);
                _alphascheinPositionZuschlagDao.UpdateFreigabe(zuschlaege, freigabeDatum, freigegebenDurch);

                _txManager.CommitTransaction();
                // Reloaded after the commit so the caller sees the stored Freigabe stamps.
                return _alphascheinDao.FindByKeyFast(positionen, false);
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public TageslieferscheinPoco FreigabeAufheben(TageslieferscheinPoco tageslieferscheinPoco,
            ref MatchingRequiredInfo matchInfo)
        {
            // Lifts the Freigabe; passing forErwRechnung for an ExpectedInvoice makes
            // UpdateFreigabe turn it back into Expected.
            return UpdateFreigabe(tageslieferscheinPoco, default, default,
                tageslieferscheinPoco.Typ == TageslieferscheinTyp.ExpectedInvoice, default, ref matchInfo);
        }

        /// <summary>
        /// Lifts the Freigabe of the given documents, everything released together with them, and
        /// the linked invoices and sub-documents. Returns the documents whose Freigabe was lifted.
        /// </summary>
        public ISet<TageslieferscheinPoco> FreigabeAufheben(ICollection<TageslieferscheinPoco> sammelLieferscheine,
            ref MatchingRequiredInfo matchInfo)
        {
            var (tageslieferscheinPocos, rechnungPocos, unterTageslieferscheinPocos) =
                FindZusammenhaengendeBelegeFreigabeAufheben(sammelLieferscheine, true);
            // The outer transaction is opened only when linked invoices or sub-documents have to
            // be lifted as well; the per-group transactions below are always opened.
            var freigabeAufhebung = rechnungPocos.Any() || unterTageslieferscheinPocos.Any();

            try
            {
                if (freigabeAufhebung)
                {
                    _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                }

                var freigabeAufgehoben =
                    new HashSet<TageslieferscheinPoco>(RechnungPoco.KeyTypeEqComparer);
                freigabeAufgehoben.UnionWith(tageslieferscheinPocos);


                // Gruppiere nach Nummer, da wir immer als ganzen Beleg freigeben, d.h. halbe Sammellieferscheine sind nicht freigegeben
                // durch die griff-genaue Aufhebung setzen wir oft NULL in die Nummer, daher schützen wir über den Wert "Nummer" an erster Stelle
                foreach (var freigabeAufhebungPerNummer in freigabeAufgehoben.GroupBy(x => (x.FreigegebenNummer, x.FreigegebenNummer == null ? x : null)))
                {
                    try
                    {
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                        foreach (var tageslieferscheinPoco in freigabeAufhebungPerNummer)
                        {
                            UpdateFreigabe(tageslieferscheinPoco, default, default,
                                tageslieferscheinPoco.Typ == TageslieferscheinTyp.ExpectedInvoice, default, ref matchInfo);
                        }

                        _txManager.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        _txManager.RollbackTransaction();
                        throw;
                    }
                }

                if (freigabeAufhebung)
                {
                    // Only invoices and sub-documents that are still released after the groups
                    // above are passed to the Rechnung service, in one call.
                    var rechnungen = _rechnungService.Value.FindByPkEager(rechnungPocos)
                        .Where(x => x.FreigegebenAm != null).ToList();
                    var tageslieferscheine = _tageslieferscheinDao.FindEager(unterTageslieferscheinPocos)
                        .Where(x => x.FreigegebenAm != null).ToList();
                    _rechnungService.Value.FreigabeAufheben(rechnungen.Concat<IRechnungPoco>(tageslieferscheine).ToArray(), ref matchInfo);
                    _txManager.CommitTransaction();
                }

                return freigabeAufgehoben;
            }
            catch (Exception)
            {
                if (freigabeAufhebung)
                {
                    _txManager.RollbackTransaction();
                }
                throw;
            }
        }

        /// <summary>
        /// Lifts the Freigabe of positions that all belong to the same head, then lifts the head
        /// and everything linked to it if the head is still released. An empty input returns an
        /// empty set without opening a transaction.
        /// </summary>
        public ISet<TageslieferscheinPoco> FreigabeAufheben(
            ICollection<AlphascheinPoco> positionen, ref MatchingRequiredInfo matchInfo)
        {
            if (positionen.Count == 0)
            {
                return new HashSet<TageslieferscheinPoco>(RechnungPoco.KeyTypeEqComparer);
            }

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                var kopfs = positionen.Select(x => x.Tageslieferschein).Distinct(TageslieferscheinPoco.KeyEqComparer)
                    .ToArray();

                // Positions of several heads raise NotSupportedException inside the transaction,
                // so nothing is changed.
                if (kopfs.Length > 1)
                {
                    throw new NotSupportedException(
                        "Das Aufheben von unterschiedlichen Sammellieferscheinköpfen über die Positionen wird nicht unterstützt.");
                }

                UpdateFreigabe(positionen, default, default, ref matchInfo);

                var sammelLieferscheine = new List<TageslieferscheinPoco>();
                // The head is reloaded after the positions were lifted, and it is passed on only
                // if its FreigegebenAm is still set.
                var tageslieferscheins = _tageslieferscheinDao.FindByKey(kopfs, true)
                    .Where(a => a.FreigegebenAm != null);
                sammelLieferscheine.AddRange(
                    _tageslieferscheinDao.FindEager(tageslieferscheins.ToArray()));

                var retVal = FreigabeAufheben(sammelLieferscheine, ref matchInfo);

                _txManager.CommitTransaction();
                return retVal;
            }
            catch (Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Findet alle Rechnung die ABHÄNGIG von Belegen deren Freigabe aufgehoben werden soll
        /// </summary>
        /// <param name="tageslieferscheine"></param>
        /// <returns>
        ///  Rechnungen über den Belegen, deren übrige Vorgänger freigegeben sind
        /// </returns>
        public List<RechnungPoco> FindFolgebelegeFreigabe(List<TageslieferscheinPoco> tageslieferscheine)
        {
            var rechnungsbelegeFreigabeAufheben = new List<RechnungPoco>();
            // Expected documents never lead to invoices here; for the others, every following
            // invoice that carries a Gutschrift or Tageslieferschein marker is a candidate.
            foreach (var beleg in tageslieferscheine.Where(x => x.Typ != TageslieferscheinTyp.Expected))
            {
                var tempLs = new List<TageslieferscheinPoco>();
                tempLs.Add(beleg);
                foreach (var rechnung in FindNachfolger(tempLs))
                {
                    var loadedRechnung = _rechnungDao.FindOneByKey(rechnung, true);
                    if (loadedRechnung != null)
                    {
                        if (loadedRechnung.GutschriftFreigabeAufgehoben != null ||
                            loadedRechnung.TageslieferscheinFreigabeAufgehoben != null)
                        {
                            rechnungsbelegeFreigabeAufheben.Add(loadedRechnung);
                        }
                    }
                }
            }

            if (!rechnungsbelegeFreigabeAufheben.Any())
            {
                return rechnungsbelegeFreigabeAufheben;
            }

            // Nur Rechnungen behalten, deren übrige Vorgänger freigegeben sind
            foreach (var rechnung in rechnungsbelegeFreigabeAufheben.ToList())
            {
                var tageslieferscheinPocos = _tageslieferscheinDao
                    .FindByKey(_rechnungService.Value.FindVorgaenger(new[] {rechnung}).tageslieferscheinPocos, true).ToList();
                var gutschriftPocos =
                    _gutschriftDao.FindEager(_rechnungService.Value.FindVorgaenger(new[] { rechnung }).gutschriftPocos);

                if (tageslieferscheinPocos.Except(tageslieferscheine.ToList(), TageslieferscheinPoco.KeyEqComparer)
                    .All(g => g.FreigegebenAm != null) &&
                    gutschriftPocos.All(a => a.FreigegebenAm != null))
                {
                    continue;
                }

                // hier raus, da Rechnung nicht Freigabe aufgehoben werden muss
                rechnungsbelegeFreigabeAufheben.Remove(rechnung);
            }

            // The same invoice can be reached from several documents, so duplicates are removed by
            // key.
            return rechnungsbelegeFreigabeAufheben
                .Distinct(RechnungPoco.KeyEqComparer)
                .ToList();
        }


        /// <summary>
        /// Collects everything whose Freigabe must be lifted with the given documents: the
        /// documents in the same Sammelfreigabe, the released following invoices, and what the
        /// Rechnung service finds connected to them. includePositionen loads eagerly instead of by
        /// key.
        /// </summary>
        public (
            ISet<TageslieferscheinPoco> warenbegleitbelege,
            ISet<RechnungPoco> folgebelege,
            ISet<TageslieferscheinPoco> eingangsbelege) FindZusammenhaengendeBelegeFreigabeAufheben(
                ICollection<TageslieferscheinPoco> tageslieferscheine, bool includePositionen = false)
        {
            var (tageslieferscheinPocos, tageslieferscheinSammelfreigabeNummern)
                = _tageslieferscheinDao.FindKeysSammelfreigabe(tageslieferscheine, false);

            // wird für Speicherung eines Beleg benötigt
            var tageslieferscheine2 = includePositionen
                ? _tageslieferscheinDao.FindEager(tageslieferscheinPocos)
                : _tageslieferscheinDao.FindByKey(tageslieferscheinPocos, true);


            // Only released successors are passed on, and they are added to the service's result
            // lists afterwards; each one is put into the list that matches its runtime type.
            var models = FindNachfolger(tageslieferscheine2).Select(r =>
                    includePositionen ? _rechnungDao.FindEager(r) : _rechnungDao.FindOneByKey(r, true))
                .Where(r => r.FreigegebenAm != null)
                .Cast<IRechnungPoco>()
                .ToList();
            var (targetRechnungenFreigabeAufheben, tageslieferscheineFreigabeAufheben) =
                _rechnungService.Value.FindZusammenhaengendeBelegeFreigabeAufheben(models,
                    includePositionen);

            targetRechnungenFreigabeAufheben.AddRange(models.OfType<RechnungPoco>());
            tageslieferscheineFreigabeAufheben.AddRange(models.OfType<TageslieferscheinPoco>());

            // Every set is deduplicated by key, so the same row reached along different paths
            // appears once.
            return (
                new HashSet<TageslieferscheinPoco>(tageslieferscheine2, TageslieferscheinPoco.KeyEqComparer),
                new HashSet<RechnungPoco>(targetRechnungenFreigabeAufheben, RechnungPoco.KeyEqComparer),
                new HashSet<TageslieferscheinPoco>(tageslieferscheineFreigabeAufheben,
                    TageslieferscheinPoco.KeyEqComparer)
            );
        }

        public TageslieferscheinPoco GetStornoBelegZu(TageslieferscheinPoco tageslieferschein)
        {
            // Returns the storno document that points to this one, or null when none exists.
            return _tageslieferscheinDao.FindByFKeyStornoVonTageslieferschein(tageslieferschein, false)
                .FirstOrDefault();
        }

        public void HandleReceivedAlphaschein(AlphascheinPoco alph)
        {
            CreateErwartetePosition(alph);
        }

        /// <summary>
        /// Creates three rows for an Alphaschein without a counterpart: an expected document with
        /// Wert 0, a copy of the Alphaschein as InvoicePosition with Wert 0, and a match carrying
        /// the Alphaschein's WertRechnung. PerformMatchingNormal later moves that match value onto
        /// the received positions with the same number and deletes these rows.
        /// </summary>
        private void CreateErwartetePosition(AlphascheinPoco alph)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var erwartet = new TageslieferscheinPoco
                {
                    Typ = TageslieferscheinTyp.Expected,
                    Belegdatum = alph.Belegdatum,
                    Belegnummer = alph.Belegnummer,
                    Wert = 0,
                    RekoLieferant = alph.RekoLieferant
                };
                // The document is inserted first because the position and the match both point to
                // it.
                _tageslieferscheinDao.Insert(erwartet);

                var erwartetPos = alph.Copy();
                erwartetPos.Wert = 0;
                erwartetPos.Typ = AlphascheinTyp.InvoicePosition;
                erwartetPos.Tageslieferschein = erwartet;
                _alphascheinDao.Insert(erwartetPos);

                var theMatch = new TageslieferscheinMatchPoco
                {
                    Tageslieferschein = erwartet,
                    TageslieferscheinPosition = erwartetPos,
                    Alphaschein = alph,
                    Wert = alph.WertRechnung
                };
                _tageslieferscheinMatchDao.Insert(theMatch);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Fehler beim Anlegen des erwarteten Tageslieferscheins für Alphaschein {0}.",
                    alph.Belegnummer);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Puts the Alphaschein's current WertRechnung on its highest-valued match, which is the
        /// first after the descending sort; the other matches are left unchanged. Example: matches
        /// 80, 0 and 0 with a new WertRechnung of 50 become 50, 0 and 0. Without matches nothing
        /// changes.
        /// </summary>
        public void HandleAlphascheinSplit(AlphascheinPoco alph)
        {
            void updateMatch(TageslieferscheinMatchPoco match)
            {
                match.Wert = alph.WertRechnung;
                _tageslieferscheinMatchDao.Update(match);
            }

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var matches = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(alph, false)
                    .OrderByDescending(m => m.Wert)
                    .ToList();
                if (matches.Any())
                {
                    if (matches.Count == 1)
                    {
                        updateMatch(matches.First());
                    }
                    else
                    {
                        updateMatch(matches.First());
                        // andere Matches nur zur Info
                        if (matches.Count(m => m.Wert != 0) > 1)
                        {
                            _logger.LogWarning("Mehrere Matches mit Werten für Lieferschein {lieferschein} beim Lieferscheinsplit gefunden.", alph.ToString());
                        }
                    }
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Fehler beim Anpassen des erwarteten Tageslieferscheins für Alphaschein {0}.",
                    alph.ToString());
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Creates a Manual document and one InvoicePosition Alphaschein from the Beleg, with the
        /// parent of the Beleg's archive node as supplier and a missing BelegWert taken as 0. The
        /// Rechnung service then handles it inside the same transaction, so a failure there also
        /// removes both new rows.
        /// </summary>
        public TageslieferscheinPoco CreateSammellieferscheinForBeleg(BelegPoco beleg)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // TL / Alphaschein 
                var tl = new TageslieferscheinPoco
                {
                    Typ = TageslieferscheinTyp.Manual,
                    Belegdatum = beleg.Belegdatum,
                    Wert = beleg.BelegWert.GetValueOrDefault(),
                    Belegnummer = beleg.Bezeichnung,
                    FreigabeBemerkung = beleg.Bemerkung,
                    RekoLieferant = beleg.ArchiveNode.Parent
                };

                _tageslieferscheinDao.Insert(tl);

                var alph = new AlphascheinPoco()
                {
                    Typ = AlphascheinTyp.InvoicePosition,
                    Belegdatum = tl.Belegdatum,
                    Belegnummer = tl.Belegnummer,
                    RekoLieferant = tl.RekoLieferant,

                    Tageslieferschein = tl,
                };

                _alphascheinDao.Insert(alph);

                _rechnungService.Value.HandleReceivedTageslieferschein(tl);

                _txManager.CommitTransaction();
                return tl;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Fehler beim Anlegen eines Sammellieferscheines für Beleg {0}.",
                    (object) beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Copies number, date, value, remark and supplier from the Beleg onto its document, then
        /// follows up the single RechnungMatch if any of number, date, value or supplier changed; a
        /// change of the remark alone touches nothing else. Single() throws when the document has
        /// no RechnungMatch or several.
        /// </summary>
        public void UpdateSammellieferscheinForBeleg(BelegPoco beleg)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var belegGeaendert = false;
                beleg.Tageslieferschein = _tageslieferscheinDao.FindOneByKey(beleg.Tageslieferschein, false);
                var oldTl = beleg.Tageslieferschein.Copy();
                beleg.Tageslieferschein.Belegnummer = beleg.Bezeichnung;
                beleg.Tageslieferschein.Belegdatum = beleg.Belegdatum;
                beleg.Tageslieferschein.Wert = beleg.BelegWert.GetValueOrDefault();
                beleg.Tageslieferschein.FreigabeBemerkung = beleg.Bemerkung;
                beleg.Tageslieferschein.RekoLieferant = beleg.ArchiveNode.Parent;
                _tageslieferscheinDao.Update(beleg.Tageslieferschein);

                if (oldTl.Belegnummer != beleg.Tageslieferschein.Belegnummer ||
                    oldTl.Belegdatum != beleg.Tageslieferschein.Belegdatum ||
                    oldTl.Wert != beleg.Tageslieferschein.Wert ||
                    !oldTl.RekoLieferant.EqualsKey(beleg.Tageslieferschein.RekoLieferant))
                {
                    var rMatch = _rechnungMatchDao.FindByFKeyTageslieferschein(beleg.Tageslieferschein, false).Single();
                    var rechnung = _rechnungDao.FindOneByKey(rMatch.Rechnung, true);
                    // For a manual invoice a change of number, date or supplier is copied onto its
                    // invoice position and invoice head.
                    if (rechnung.Typ == RechnungTyp.Manual)
                    {
                        if (oldTl.Belegnummer != beleg.Tageslieferschein.Belegnummer ||
                            oldTl.Belegdatum != beleg.Tageslieferschein.Belegdatum ||
                            !oldTl.RekoLieferant.EqualsKey(beleg.Tageslieferschein.RekoLieferant))
                        {
                            var rPosition =
                                _tageslieferscheinDao.FindOneByKey(rMatch.RechnungPositionTl, true);
                            rPosition.Belegnummer = beleg.Tageslieferschein.Belegnummer;
                            rPosition.Belegdatum = beleg.Tageslieferschein.Belegdatum;
                            rPosition.RekoLieferant = beleg.Tageslieferschein.RekoLieferant;
                            _tageslieferscheinDao.Update(rPosition);
                            rechnung.Belegnummer = beleg.Tageslieferschein.Belegnummer;
                            rechnung.Belegdatum = beleg.Tageslieferschein.Belegdatum;
                            rechnung.RekoLieferant = beleg.Tageslieferschein.RekoLieferant;
                            _rechnungDao.Update(rechnung);
                        }
                    }
                    else
                    {
                        // For any other invoice type the match is deleted and rebuilt by the
                        // Rechnung service, so the document is attached to whatever invoice now
                        // fits its data.
                        if (oldTl.Belegnummer != beleg.Tageslieferschein.Belegnummer ||
                            oldTl.Belegdatum != beleg.Tageslieferschein.Belegdatum ||
                            !oldTl.RekoLieferant.EqualsKey(beleg.Tageslieferschein.RekoLieferant))
                        {
                            // Fall: Fehlerkorrektur von Rechnungsnummer, d.h. Match muss an neue Rechnung gehängt werden
                            _rechnungMatchDao.Delete(rMatch);
                            _rechnungService.Value.HandleReceivedTageslieferschein(beleg.Tageslieferschein);
                            belegGeaendert = true;
                        }
                    }

                    // belegGeaendert prevents writing the value onto the match that was just
                    // deleted. Example: a change of value only, from 90 to 95, just sets the
                    // match's Wert to 95.
                    if (!belegGeaendert && oldTl.Wert != beleg.Tageslieferschein.Wert)
                    {
                        rMatch.Wert = beleg.Tageslieferschein.Wert;
                        _rechnungMatchDao.Update(rMatch);
                    }
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Fehler beim Ändern eines Sammellieferscheines für Beleg {0}.",
                    (object) beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Only Manual documents may be deleted; any other type throws before anything is written.
        /// Without relocation the document and its single Alphaschein are moved to the node found
        /// by ArchiveTreeService.PapierkorbGuid and stamped as released; with relocation both rows
        /// are deleted at the end instead.
        /// </summary>
        public void DeleteSammellieferscheinForBeleg(BelegPoco beleg, bool forBelegRelocation)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                beleg.Tageslieferschein = _tageslieferscheinDao.FindOneByKey(beleg.Tageslieferschein, true);
                if (beleg.Tageslieferschein.Typ != TageslieferscheinTyp.Manual)
                    throw new InvalidOperationException(
                        $"Sammellieferschein mit Id {beleg.Tageslieferschein.Id} kann nicht gelöscht werden, da Typ ({beleg.Tageslieferschein.Typ}) nicht {nameof(TageslieferscheinTyp.Manual)} ist!");
                var loesch = _einstellungenService.GetArchiveTreeModel(false)
                    .GetRekoWithGuid(ArchiveTreeService.PapierkorbGuid);
                if (!forBelegRelocation)
                {
                    beleg.Tageslieferschein.RekoLieferant = loesch;
                    beleg.Tageslieferschein.FreigegebenAm = DateTime.Now;
                    _tageslieferscheinDao.Update(beleg.Tageslieferschein);
                }

                var alph = _alphascheinDao.FindByFKeyTageslieferschein(beleg.Tageslieferschein, false).Single();
                if (!forBelegRelocation)
                {
                    alph.RekoLieferant = loesch;
                    alph.FreigegebenAm = DateTime.Now;
                    _alphascheinDao.Update(alph);
                }

                // Each following invoice position must be an InvoicePosition, otherwise the whole
                // deletion is rolled back. The match is always deleted, and a manual invoice loses
                // its position and head as well.
                foreach (var rm in _rechnungMatchDao.FindByFKeyTageslieferschein(beleg.Tageslieferschein, false))
                {
                    var correspondingTLPos = _tageslieferscheinDao
                        .FindOneByKey(rm.RechnungPositionTl, true);
                    var reKopf = _rechnungDao.FindOneByKey(rm.Rechnung, true);
                    if (correspondingTLPos.Typ != TageslieferscheinTyp.InvoicePosition)
                        throw new InvalidOperationException(
                            $"Positionstyp für Folgebeleg von Sammellieferschein mit Id {beleg.Tageslieferschein.Id} sind nicht korrekt. rePosition.Id={correspondingTLPos.Id} rePosition.Typ={correspondingTLPos.Typ} | reKopf.Id={reKopf.Id}");

                    _rechnungMatchDao.Delete(rm);
                    if (reKopf.Typ == RechnungTyp.Manual)
                    {
                        _tageslieferscheinDao.Delete(correspondingTLPos);
                        _rechnungDao.Delete(reKopf);
                    }
                }
                // The rows are deleted only after all the matches pointing to them are gone.
                if (forBelegRelocation)
                {
                    _alphascheinDao.Delete(alph);
                    _tageslieferscheinDao.Delete(beleg.Tageslieferschein);
                }                

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Fehler beim Löschen eines Sammellieferscheines für Beleg {0} (ID: {1}).",
                    beleg.Bezeichnung, beleg.Id);
                _txManager.RollbackTransaction();
                throw;
            }
        }
    }
}
