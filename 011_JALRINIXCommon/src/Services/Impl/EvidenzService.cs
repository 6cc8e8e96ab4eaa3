/*
 * Keeps Evidenz records, their EvidenzMatch rows and the Agenda entries tied to them consistent.
 * Read methods pass straight through to the DAOs. The write paths open a transaction on the shared
 * transaction manager, store the user's match decisions through UpdateEvidenzMatchingStatus, and
 * then call PerformBelegMatching, which rebuilds the automatic Vorschlag matches inside its own
 * Begin/Commit pair. The CalculateFolgeevidenz overloads derive a Folgeevidenz for any Menge or
 * Betrag left over, and SaveFolgeevidenz stores or removes it. The nested AgendaHelper creates,
 * updates and deletes Agenda entries through hook delegates and builds their texts.
 * RetoureGutschreiben entries are exported only after commit, and nothing waits for that export.
 */
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.Threading;
using QUAVABEX.Text;
using JALRINIX.Common.Model.Data;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// The nested AgendaHelper reads several of the private fields below directly through its
    /// forwarding properties, so renaming or removing one of these fields also affects that helper.
    /// </summary>
    public class EvidenzService : IEvidenzService
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IEvidenzMatchDao _evidenzMatchDao;
        private readonly IAgendaDao _agendaDao;
        /// <summary>
        /// This is the only dependency the constructor accepts as null. Every method that stamps
        /// ErledigtVon or AngelegtVon, or that passes an acting user to the retoure service,
        /// dereferences it.
        /// </summary>
        private readonly ILoginService _loginService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IRetoureService _retoureService;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IRetoureDao _retoureDao;
        private readonly IArtikelService _artikelService;
        /// <summary>
        /// This service is resolved only when FillBelegkette first reads Value. Constructing this
        /// service therefore never builds the Gutschrift service.
        /// </summary>
        private readonly Lazy<IGutschriftService> _gutschriftService;

        /// <summary>
        /// Every argument except loginService throws ArgumentNullException when it is null, so a
        /// misconfigured container fails here rather than on first use.
        /// </summary>
        public EvidenzService(IAlphascheinDao alphascheinDao, IAlphascheinPositionDao alphascheinPositionDao, IEvidenzDao evidenzDao, IAgendaDao agendaDao, ILogger logger, ITransactionManagerSingleDS txManager, IEvidenzMatchDao evidenzMatchDao, ILoginService loginService, IEinstellungenService einstellungenService, IGutschriftDao gutschriftDao, IRetoureService retoureService, ITageslieferscheinDao tageslieferscheinDao, IRechnungDao rechnungDao, IRetoureDao retoureDao, IArtikelService artikelService, Lazy<IGutschriftService> gutschriftService)
        {
            _alphascheinDao = alphascheinDao ?? throw new ArgumentNullException(nameof(alphascheinDao));
            _alphascheinPositionDao = alphascheinPositionDao ?? throw new ArgumentNullException(nameof(alphascheinPositionDao));
            _evidenzDao = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _evidenzMatchDao = evidenzMatchDao ?? throw new ArgumentNullException(nameof(evidenzMatchDao));
            _loginService = loginService;
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _gutschriftDao = gutschriftDao ?? throw new ArgumentNullException(nameof(gutschriftDao));
            _retoureService = retoureService ?? throw new ArgumentNullException(nameof(retoureService));
            _tageslieferscheinDao = tageslieferscheinDao ?? throw new ArgumentNullException(nameof(tageslieferscheinDao));
            _rechnungDao = rechnungDao ?? throw new ArgumentNullException(nameof(rechnungDao));
            _retoureDao = retoureDao ?? throw new ArgumentNullException(nameof(retoureDao));
            _artikelService = artikelService ?? throw new ArgumentNullException(nameof(artikelService));
            _gutschriftService = gutschriftService ?? throw new ArgumentNullException(nameof(gutschriftService));
        }

        public EvidenzPoco FindEvidenz(EvidenzPoco evidenzPoco)
        {
            return _evidenzDao.FindOneByKey(evidenzPoco, true);
        }

        /// <summary>
        /// Filtering by supplier node, release flag and date range is left to the DAO. The result
        /// is then ordered by descending Id, so the highest Ids come first. freigegeben defaults to
        /// false, so callers that omit it get only unreleased rows.
        /// </summary>
        public IEnumerable<EvidenzPoco> FindEvidenzen(ArchiveNodePoco rekoLieferant, bool? freigegeben = false, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null)
        {
            return _evidenzDao.FindEager(rekoLieferant, freigegeben, von, bis).OrderByDescending(a => a.Id);
        }

        /// <summary>
        /// Passes freigegeben false to the DAO and returns one (node, count) pair per ArchiveNode.
        /// A null rekoLieferant is forwarded unchanged.
        /// </summary>
        public ICollection<(ArchiveNodePoco, int)> CountOffene(ArchiveNodePoco rekoLieferant = null)
        {
            return _evidenzDao.Count(rekoLieferant, freigegeben: false);
        }

        #region Turbostreichen
        /// <summary>
        /// Returns true only for an Evidenz with no ErledigtAm, with Menge above 0 and with exactly
        /// one match. That match must reach either a position or a Retoure that no other match
        /// uses, and the quantities must agree. Example: Evidenz Menge 3, single match to a
        /// position with Menge 3 and no further match on that position gives true; the same case
        /// with position Menge 5 falls through to the Retoure test. An exception from any lookup is
        /// logged and yields false.
        /// </summary>
        public bool CanEvidenzTurboStreichen(EvidenzPoco evidenz)
        {
            if (evidenz.ErledigtAm == null && evidenz.Menge > 0)
            {
                try
                {
                    var matches = _evidenzMatchDao.FindByFKeyEvidenz(evidenz).ToList();
                    if (matches.Count == 1)
                    {
                        var match = matches.Single();
                        if (match.AlphascheinPosition != null)
                        {
                            var alphascheinPosition = _alphascheinPositionDao.FindOneByKey(match.AlphascheinPosition);
                            // Exactly one match on the position means no other Evidenz competes
                            // for it, so the lone Evidenz can take the whole position.
                            if (_evidenzMatchDao.FindByFKeyAlphascheinPosition(alphascheinPosition).Count == 1)
                            {
                                // For a position that is not an NL position, only Menge counts. An
                                // NL position also qualifies when its MengeApi equals the Evidenz
                                // Menge, or when MengeApi is 0, which accepts any Menge.
                                if (evidenz.Menge == alphascheinPosition.Menge ||
                                    (alphascheinPosition.IsNLPosition && (evidenz.Menge == alphascheinPosition.MengeApi || alphascheinPosition.MengeApi == 0M)))
                                {
                                    return true;
                                }
                            }
                        }
                        // This test runs even after the position test failed, so a match that
                        // carries both a position and an EvidenzRetoure can still qualify through
                        // its Retoure.
                        if (match.EvidenzRetoure?.ZuRetoure != null)
                        {
                            var retoure = _retoureDao.FindOneByKey(match.EvidenzRetoure.ZuRetoure);
                            // The uniqueness check counts matches keyed by the EvidenzRetoure. The
                            // quantity is then compared against the loaded Retoure record, not
                            // against the EvidenzRetoure itself.
                            if (_evidenzMatchDao.FindByFKeyEvidenzRetoure(match.EvidenzRetoure).Count == 1)
                            {
                                if (evidenz.Menge == retoure.Menge)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and reported as false, so a failing lookup makes the
                    // Evidenz look unsuitable instead of propagating.
                    _logger?.LogError(e, "Fehler beim Prüfen ob die Evidenz für das Turbostreichen geeignet ist.");
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region persist methods
        /// <summary>
        /// Reloads the stored row and copies only Bemerkung onto it, so any other field changed on
        /// poco is not written. When no row exists for the key, nothing happens and no error is
        /// raised.
        /// </summary>
        public void UpdateBemerkung(EvidenzPoco poco)
        {
            EvidenzPoco evidenz = _evidenzDao.FindOneByKey(poco, true);
            if (evidenz != null)
            {
                evidenz.Bemerkung = poco.Bemerkung;
                _evidenzDao.Update(evidenz);
            }
        }
        #endregion

        #region matching
        /// <summary>
        /// Vollstaendig rows are the markers that CheckMatchComplete inserts for a position without
        /// any Evidenz. Filtering them out leaves only rows that point at a real Evidenz.
        /// </summary>
        public IEnumerable<EvidenzMatchPoco> FindEvidenzMatchings(AlphascheinPositionPoco alphascheinPosition)
        {
            return _evidenzMatchDao.FindMatchesEager(alphascheinPosition)
                .Where(s => s.Status != EvidenzMatchStatus.Vollstaendig);
        }

        /// <summary>
        /// Same filter as the position overload; here the eager DAO lookup is keyed by the Evidenz.
        /// </summary>
        public IEnumerable<EvidenzMatchPoco> FindEvidenzMatchings(EvidenzPoco poco)
        {
            return _evidenzMatchDao.FindMatchesEager(poco)
                .Where(s => s.Status != EvidenzMatchStatus.Vollstaendig);
        }
        #endregion

        /// <summary>
        /// Applies the user's decision on the proposals of one Evidenz and returns the Folgeevidenz
        /// as saved; it is null when none applies. The proposals may hold at most one Akzeptiert
        /// entry: with two, SingleOrDefault throws and everything is rolled back. The order of the
        /// steps is fixed: reject the other proposals, save the Folgeevidenz, persist statuses,
        /// check completeness, handle manual positions, optionally set the Erledigt fields, and
        /// finally rerun automatic matching.
        /// </summary>
        public EvidenzPoco UpdateEvidenzVorschlaege(EvidenzPoco evidenz, IEnumerable<EvidenzMatchPoco> evidenzVorschlaege, EvidenzPoco folgeevidenz, bool streicheOhneBeleg = false)
        {
            // Holds the RetoureGutschreiben agenda entry created during the transaction. Its
            // export is started only after commit, so a rollback never leaves an exported entry
            // behind.
            AgendaPoco hasToExportReturnGutschreiben = null;
            try
            {
                // Helper methods called below (SaveFolgeevidenz through CreateUpdateDeleteEvidenz,
                // and PerformBelegMatching) issue their own BeginTransaction and Commit on the
                // same manager while this transaction is open.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // Einen manuell akzeptierten Beleg parken um ihn später manuell zu laden um die automatischen Belegzuordnungen vorher abzuarbeiten
                var manuallyAccceptedBeleg = evidenzVorschlaege.SingleOrDefault(m => (m.Status == EvidenzMatchStatus.Akzeptiert));
                // Receives the proposals that go into the completeness check; manual Evidenz
                // positions are left out of it.
                IList<EvidenzMatchPoco> evidenzBested;
                if (manuallyAccceptedBeleg != null)
                {
                    if (streicheOhneBeleg)
                    {
                        // An accepted Beleg and setting the Erledigt fields without a Beleg
                        // contradict each other. The exception reaches the catch below, which
                        // rolls back.
                        throw new InvalidOperationException();
                    }
                    // Only a match on an Alphaschein position can have a Folgeevidenz looked up
                    // here. A match on an EvidenzRetoure leaves existingFolgeevidenz null, and the
                    // caller's folgeevidenz is then used as given.
                    var existingFolgeevidenz = manuallyAccceptedBeleg.AlphascheinPosition != null ? FindFolgeevidenz(manuallyAccceptedBeleg.AlphascheinPosition) : null;

                    if (existingFolgeevidenz != null)
                    {
                        // When the caller sent no Folgeevidenz, a zero one bound to the existing
                        // position is built. Because it reuses the stored Id and has Menge 0 and
                        // Betrag 0, SaveFolgeevidenz takes its removal branch for it.
                        folgeevidenz = folgeevidenz ?? new EvidenzPoco { Menge = 0, Betrag = 0.0M, ZuPosition = existingFolgeevidenz.ZuPosition };
                        // Reusing the stored Id makes the later save update or remove that row
                        // instead of inserting a second Folgeevidenz for the same position.
                        folgeevidenz.Id = existingFolgeevidenz.Id;

                        /**
                         * Der bestehenden Folgeevidenz! darf in diesem Prozess keine Position zugeordnet werden.
                         * Das kann auftreten wenn der User die manuell akzeptierte Position in der Positionsliste selektiert und dann auf
                         * Akzeptieren klickt (ist IMO aber auch ein nicht gewünschtes Verhalten).
                         */
                        if (!folgeevidenz.ZuPosition.EqualsKey(existingFolgeevidenz.ZuPosition))
                        {
                            // A caller-supplied Folgeevidenz that points at another position than
                            // the stored one is refused, and the whole operation rolls back.
                            throw new InvalidOperationException();
                        }
                    }

                    // Every other proposal becomes Abgelehnt, except a Manuell proposal that is
                    // still Vorschlag. UpdateEvidenzMatchingStatus then deletes such a stored row,
                    // or skips it if it was never stored.
                    foreach (var match in evidenzVorschlaege)
                    {
                        if (!ReferenceEquals(match, manuallyAccceptedBeleg))
                        {
                            if (match.Art != EvidenzMatchArt.Manuell ||
                                match.Status != EvidenzMatchStatus.Vorschlag)
                            {
                                match.Status = EvidenzMatchStatus.Abgelehnt;
                            }
                        }
                    }
                    // Created for the Evidenz of the accepted match with the logged-in user. The
                    // entry may be null, which the export check after commit tolerates.
                    hasToExportReturnGutschreiben = _retoureService.CreateAgendaeintragForRetoureGutschreiben(manuallyAccceptedBeleg.Evidenz, _loginService.LoggedInUser);
                }

                // The Folgeevidenz is saved before match statuses are written, so its Id is in
                // place when CheckMatchComplete reads the position's matches.
                if (folgeevidenz != null)
                {
                    folgeevidenz = SaveFolgeevidenz(folgeevidenz);
                }

                /**
                 * Hier muss UpdateEvidenzMatchingStatus()vor CheckMatchComplete() aufgerufen werden um den relevanten Datenbankzustand (Akzeptanzm/Ablehnung)
                 * für die expilizit vom User durchgeführte Entscheidung im DB herzustellen.
                 */
                UpdateEvidenzMatchingStatus(evidenzVorschlaege);

                // Proposals whose position is a manual Evidenz position are excluded. Their
                // validity does not take part in deciding whether the position of the Folgeevidenz
                // is complete.
                evidenzBested = evidenzVorschlaege.Where(v => v.AlphascheinPosition == null || !v.AlphascheinPosition.IstManuelleEvidenzPosition).ToList();
                if (folgeevidenz != null)
                {
                    CheckMatchComplete(folgeevidenz, evidenzBested);
                }

                // This runs before the Erledigt fields are set and before PerformBelegMatching.
                // Manual positions left with no accepted match, and their match rows, are already
                // deleted when automatic matching queries the tables.
                VerarbeiteManuelleEvidenzPositionen(evidenzVorschlaege, false); // Vor dem PerformBelegMatching() ausführen (sonst ergibt die Query Evidenzmatchings zu gelöschten Positionen)
                // With streicheOhneBeleg, the Evidenz gets ErledigtAm and ErledigtVon with
                // ErledigtDurch null, meaning no Beleg stands behind it. A RetoureGutschreiben
                // entry is created here only if none was created for an accepted Beleg.
                if (streicheOhneBeleg)
                {
                    if (hasToExportReturnGutschreiben == null)
                    {
                        hasToExportReturnGutschreiben = _retoureService.CreateAgendaeintragForRetoureGutschreiben(evidenz, _loginService.LoggedInUser);
                    }

                    var now = DateTime.Now;
                    // The Evidenz is reloaded by key, so unsaved edits on the caller's object are
                    // not written together with the Erledigt fields.
                    evidenz = _evidenzDao.FindOneByKey(evidenz);
                    evidenz.ErledigtAm = now;
                    evidenz.ErledigtVon = _loginService.LoggedInUser;
                    evidenz.ErledigtDurch = null;
                    _evidenzDao.Update(evidenz);
                }

                // Bevor Akzeptierte Matches als erledigt -> GS erstellen
                PerformBelegMatching();

                // PerformBelegMatching has already committed its inner transaction by this point;
                // this commit closes the outer one.
                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                // Any failure, including the InvalidOperationException thrown above, is logged,
                // rolled back and rethrown to the caller.
                _logger?.LogWarning(e, "Fehler beim Aktualisieren des Evidenz-MatchingStatus.");
                _txManager.RollbackTransaction();
                throw;
            }

            // Export only makes sense for an entry whose status is not closed. It runs
            // fire-and-forget through TaskTools, so an export error is only logged and does not
            // undo the committed changes.
            if (hasToExportReturnGutschreiben != null && !hasToExportReturnGutschreiben.Status.IsClosed())
            {
                TaskTools.FireAndLogException(_retoureService.ExportRetoureGutschreibenToErp(new List<AgendaPoco> { hasToExportReturnGutschreiben }, _loginService.LoggedInUser), _logger, $"Fehler beim Exportieren des Retoure-Gutschreiben-Agendaeintrags mit ID {hasToExportReturnGutschreiben.Id}.");
            }

            // Returns the object handed to SaveFolgeevidenz. When that call removed it,
            // CreateUpdateDeleteEvidenz has reset its Id to 0, so callers can tell that no
            // Folgeevidenz remains.
            return folgeevidenz;
        }

        /// <summary>
        /// Handles each distinct manual Evidenz position referenced by the given matches. A
        /// position left with no Akzeptiert match is deleted together with all its match rows;
        /// otherwise its Bezeichnung is rewritten. When mustLoadPositionen is true, each position
        /// is reloaded by key before its IstManuelleEvidenzPosition flag is read.
        /// CreateUpdateDeleteEvidenz passes true for matches it read from the DAO.
        /// </summary>
        private void VerarbeiteManuelleEvidenzPositionen(IEnumerable<EvidenzMatchPoco> evidenzVorschlaege, bool mustLoadPositionen)
        {
            /**
             * Wird die einzige Evidenz einer manuellen Position entfernt oder (selbst wenn gemäß Matching die einzige) Evidenz
             * gestrichen, wird auch die Positon gelöscht.
             * !!! Der sonst übliche Weg von wäre ein Hook der beim Löschen der Evidenz ausgeführt wird. IMO ist das aber
             * eindeutig eine Verletzung der Model First Axiome da es die Evidenzmatchings in alle der Matching-Tabelle
             * referenzierenden Kandidatentabellen pollt. Es sollte sein, wie das ja auch richtiger Weise möglich wäre,
             * dass man die eingesetzten Relationen auch in umgekehrter Richtung referenzieren könnte.
             */
            foreach (var manuelleEvidenzPositon in evidenzVorschlaege.Where(e => e.AlphascheinPosition != null).Select(e => mustLoadPositionen ? _alphascheinPositionDao.FindOneByKey(e.AlphascheinPosition) : e.AlphascheinPosition).Where(p => p.IstManuelleEvidenzPosition).Distinct().ToList())
            {
                // The matches are read fresh from the DAO, so the rule below sees statuses already
                // written by UpdateEvidenzMatchingStatus earlier in the same transaction.
                var activeMatches = _evidenzMatchDao.FindByFKeyAlphascheinPosition(manuelleEvidenzPositon);
                // All on an empty collection is true, so a manual position with no match rows left
                // is deleted as well.
                if (activeMatches.All(m => m.Status != EvidenzMatchStatus.Akzeptiert))
                {
                    // Match rows go first because they reference the position that is deleted
                    // next.
                    _evidenzMatchDao.Delete(activeMatches);
                    _alphascheinPositionDao.Delete(manuelleEvidenzPositon);
                }
                else
                {
                    // Collects the stored Evidenzen of the Akzeptiert matches so their Ids can be
                    // put into the position's Bezeichnung.
                    var names = new List<EvidenzPoco>();
                    foreach (var matchToDelete in activeMatches.Where(m => m.Status == EvidenzMatchStatus.Akzeptiert))
                    {
                        var existent = _evidenzDao.FindOneByKey(matchToDelete.Evidenz);
                        names.Add(existent);
                    }
                    // The label starts with "Streichung von" followed by one "Evidenz <Id>" per
                    // accepted Evidenz, joined by StringTools.JoinEx with ", " and " und " as
                    // separators.
                    manuelleEvidenzPositon.Bezeichnung = "Streichung von " + StringTools.JoinEx(names.Select(e => string.Format("Evidenz {0}", e.Id)), ", ", ", ", " und ", " und ", out _);
                    _alphascheinPositionDao.Update(manuelleEvidenzPositon);
                }
            }
        }

        /// <summary>
        /// Same decision flow as the Evidenz overload, but from a position's point of view. A
        /// Folgeevidenz is required and is always bound to this position. For a manual Evidenz
        /// position no Folgeevidenz is saved and completeness is not checked. Each Evidenz accepted
        /// in this call gets a RetoureGutschreiben agenda entry, and the entries still open are
        /// exported after commit.
        /// </summary>
        public void UpdateEvidenzVorschlaege(AlphascheinPositionPoco position, IEnumerable<EvidenzMatchPoco> evidenzVorschlaege, EvidenzPoco folgeevidenz)
        {
            var releventAgendaPocos = new List<AgendaPoco>();
            // The null check runs before the transaction starts, so a missing Folgeevidenz fails
            // without touching the database.
            if (folgeevidenz == null)
            {
                throw new ArgumentNullException(nameof(folgeevidenz));
            }
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var existingFolgeevidenz = FindFolgeevidenz(position);
                if (existingFolgeevidenz != null)
                {
                    // Taking over the stored Id turns the later save into an update or removal of
                    // the existing Folgeevidenz rather than a second insert.
                    folgeevidenz.Id = existingFolgeevidenz.Id;
                }
                folgeevidenz.ZuPosition = position;

                // SaveFolgeevidenz works on the passed object in place and returns it, so its
                // return value can be ignored here.
                if (!position.IstManuelleEvidenzPosition)
                {
                    SaveFolgeevidenz(folgeevidenz);
                }

                // Statuses are persisted before CheckMatchComplete and PerformBelegMatching, since
                // both read match rows back from the DAO.
                UpdateEvidenzMatchingStatus(evidenzVorschlaege);
                if (!position.IstManuelleEvidenzPosition)
                {
                    CheckMatchComplete(folgeevidenz, evidenzVorschlaege);
                }

                VerarbeiteManuelleEvidenzPositionen(evidenzVorschlaege, false);
                PerformBelegMatching();

                // Runs after automatic matching. Each accepted Evidenz is reloaded, and its
                // Retoure loaded as well when it has one, before the agenda entry is built from
                // it.
                foreach (var evidenzMatch in evidenzVorschlaege.Where(e => e.Status == EvidenzMatchStatus.Akzeptiert))
                {
                    var evidenz = _evidenzDao.FindOneByKey(new EvidenzPoco { Id = evidenzMatch.Evidenz.Id }, true);
                    if (evidenz.ZuRetoure != null)
                    {
                        evidenz.ZuRetoure = _retoureDao.FindOneByKey(new RetourePoco { Id = evidenz.ZuRetoure.Id }, true);
                    }

                    releventAgendaPocos.Add(_retoureService.CreateAgendaeintragForRetoureGutschreiben(evidenz, _loginService.LoggedInUser));
                }
                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Fehler beim Aktualisieren des Evidenz-MatchingStatus.");
                _txManager.RollbackTransaction();

                throw;
            }

            // Null entries and entries whose status is already closed are dropped before the
            // export is started.
            var relevantAgendaPocosToExport = releventAgendaPocos.Where(a => a != null && !a.Status.IsClosed()).ToList();
            if (relevantAgendaPocosToExport.Any())
            {
                TaskTools.FireAndLogException(_retoureService.ExportRetoureGutschreibenToErp(relevantAgendaPocosToExport, _loginService.LoggedInUser), _logger, $"Fehler beim Exportieren der Retoure-Gutschreiben-Agendaeinträge mit ID {string.Join(", ", relevantAgendaPocosToExport.Select(a => a.Id))}.");
            }
        }
        /// <summary>
        /// Runs in two passes. The first pass writes each proposal's status and remembers the
        /// status previously stored; a proposal that is not stored and is not a Manuell
        /// non-Vorschlag entry is skipped entirely. The second pass acts only on transitions.
        /// Moving into Akzeptiert sets the Erledigt fields on the Evidenz, and for Evidenz–Evidenz
        /// matches on its partner too. Moving out of Akzeptiert clears them and deletes open
        /// RetoureGutschreiben agenda entries.
        /// </summary>
        private void UpdateEvidenzMatchingStatus(IEnumerable<EvidenzMatchPoco> evidenzVorschlaege)
        {
            // Pairs each processed proposal with its status before this call. That status is null
            // for rows inserted in this call, which the second pass treats as "was not
            // Akzeptiert".
            var changedEvidenzVorschlaege = new List<(EvidenzMatchPoco evidenzMatchStatus, EvidenzMatchStatus? originalStatus)>();

            foreach (var m in evidenzVorschlaege)
            {
                // Looked up by the proposal's key. A row deleted earlier in this transaction, or
                // one never stored, comes back null.
                var existent = _evidenzMatchDao.FindOneByKey(m);
                var originalStatus = existent?.Status;

                // A proposal with no stored row is inserted only when it is a Manuell entry with a
                // status other than Vorschlag. Any other unstored proposal is skipped, so it also
                // gets no second-pass handling.
                if (existent == null)
                {
                    // Manuell erstellter Beleg der gestrichen wird kann nicht laden / löschen: Muss neu eingefügt werden.
                    if (m.Art != EvidenzMatchArt.Manuell || m.Status == EvidenzMatchStatus.Vorschlag)
                    {
                        continue;
                    }
                    // An Id of 0 marks a manual position not yet stored; it must be inserted first
                    // so the match row can reference it.
                    if (m.AlphascheinPosition.IstManuelleEvidenzPosition && m.AlphascheinPosition.Id == 0)
                    {
                        _alphascheinPositionDao.Insert(m.AlphascheinPosition);
                    }
                    _evidenzMatchDao.Insert(m);
                }
                else
                {
                    // The decision below reads Art from the stored row but the new status from the
                    // proposal.
                    existent.Status = m.Status;

                    // A Manuell row set back to Vorschlag is removed instead of updated. Manual
                    // proposals therefore exist in storage only once decided.
                    if (existent.Art == EvidenzMatchArt.Manuell && existent.Status == EvidenzMatchStatus.Vorschlag)
                    {
                        _evidenzMatchDao.Delete(existent);
                    }
                    else if (existent.Art == EvidenzMatchArt.Manuell && existent.Status == EvidenzMatchStatus.Abgelehnt && m.AlphascheinPosition.IstManuelleEvidenzPosition)
                    {
                        // Resetting the in-memory status to Vorschlag makes the second pass and
                        // the caller's later steps treat this proposal as undecided, although it
                        // was marked Abgelehnt.
                        m.Status = EvidenzMatchStatus.Vorschlag;
                        _evidenzMatchDao.Delete(existent);
                    }
                    else
                    {
                        _evidenzMatchDao.Update(existent);
                    }
                }
                // Only proposals that were inserted, updated or deleted reach the second pass.
                changedEvidenzVorschlaege.Add((m, originalStatus));
            }
            // The second pass runs after all rows are written, so the Vorschlag cleanup inside it
            // sees the final status of every proposal in this call.
            foreach (var (m, originalStatus) in changedEvidenzVorschlaege)
            {
                // Always loads the Evidenz side of the match. For Evidenz–Evidenz matches the
                // EvidenzRetoure side is handled further down.
                var evidenz = _evidenzDao.FindOneByKey(m.Evidenz);
                // Only a change into Akzeptiert sets the Erledigt fields. An Akzeptiert proposal
                // that was already Akzeptiert in storage is left alone.
                if (m.Status == EvidenzMatchStatus.Akzeptiert && originalStatus != EvidenzMatchStatus.Akzeptiert)
                {
                    var now = DateTime.Now;
                    evidenz.ErledigtDurch = m.AlphascheinPosition;
                    // If the loaded object is the same instance as the match's EvidenzRetoure, the
                    // partner is m.Evidenz; otherwise it is m.EvidenzRetoure, which is null for a
                    // match on a position.
                    evidenz.ErledigtDurchEvidenz = ReferenceEquals(m.EvidenzRetoure, evidenz) ? m.Evidenz : m.EvidenzRetoure;
                    // Exactly one of the two references must be set. A position match without
                    // EvidenzRetoure passes; a match with both, or with neither, throws and rolls
                    // the caller back.
                    if ((evidenz.ErledigtDurch != null) == (evidenz.ErledigtDurchEvidenz != null))
                    {
                        throw new InvalidOperationException("Eine Evidenz kann nur entweder durch einen Alphaschein oder durch eine Retouren-Evidenz gestrichen werden");
                    }
                    evidenz.ErledigtVon = _loginService.LoggedInUser;
                    evidenz.ErledigtAm = now;
                    _evidenzDao.Update(evidenz);
                    // Uses the same timestamp as ErledigtAm, so the automatically closed agenda
                    // entries carry the same time as the Evidenz.
                    CloseReferencingAgendas(evidenz, now);

                    // Beide offenen Matchings löschen
                    foreach (var matching in _evidenzMatchDao.FindByFKeyEvidenz(evidenz).Where(e => !e.EqualsKey(m)))
                    {
                        // Only Vorschlag rows of this Evidenz other than the accepted one are
                        // deleted; Abgelehnt rows stay as a record of the decision.
                        if (matching.Status == EvidenzMatchStatus.Vorschlag)
                        {
                            _evidenzMatchDao.Delete(matching);
                        }
                    }

                    // A match on a position has no partner Evidenz, so processing of this proposal
                    // ends here.
                    if (evidenz.ErledigtDurchEvidenz == null) continue;
                    var ausgangsEvidenz = evidenz;
                    // The partner gets the mirror image: ErledigtDurchEvidenz points back at the
                    // first Evidenz and ErledigtDurch is cleared.
                    evidenz = _evidenzDao.FindOneByKey(ausgangsEvidenz.ErledigtDurchEvidenz);
                    evidenz.ErledigtDurch = null;
                    evidenz.ErledigtDurchEvidenz = ausgangsEvidenz;
                    evidenz.ErledigtVon = _loginService.LoggedInUser;
                    evidenz.ErledigtAm = DateTime.Now;
                    _evidenzDao.Update(evidenz);

                    // Beide offenen Matchings löschen
                    foreach (var matching in _evidenzMatchDao.FindByFKeyEvidenz(evidenz).Where(e => !e.EqualsKey(m)))
                    {
                        if (matching.Status == EvidenzMatchStatus.Vorschlag)
                        {
                            _evidenzMatchDao.Delete(matching);
                        }
                    }
                }
                else if (m.Status != EvidenzMatchStatus.Akzeptiert && originalStatus == EvidenzMatchStatus.Akzeptiert)
                {
                    // Leaving Akzeptiert clears ErledigtDurch, ErledigtVon and ErledigtAm on the
                    // Evidenz side.
                    evidenz.ErledigtDurch = null;
                    evidenz.ErledigtVon = null;
                    evidenz.ErledigtAm = null;
                    _evidenzDao.Update(evidenz);

                    // Only open RetoureGutschreiben entries are removed. Closed ones keep their
                    // record even though the Evidenz no longer carries Erledigt fields.
                    var list = _agendaDao.FindByFKeyZuEvidenz(evidenz).Where(a => a.Art == AgendaArt.RetoureGutschreiben && a.Status.IsOpen()).ToList();
                    _agendaDao.Delete(list); //alte öffnen ist nicht mehr möglich

                    // For an Evidenz–Evidenz match the partner is reopened the same way, and its
                    // open RetoureGutschreiben entries are deleted too.
                    if (m.EvidenzRetoure != null)
                    {
                        evidenz = _evidenzDao.FindOneByKey(m.EvidenzRetoure);
                        evidenz.ErledigtDurch = null;
                        evidenz.ErledigtVon = null;
                        evidenz.ErledigtAm = null;
                        _evidenzDao.Update(evidenz);
                        list = _agendaDao.FindByFKeyZuEvidenz(evidenz).Where(a => a.Art == AgendaArt.RetoureGutschreiben && a.Status.IsOpen()).ToList();
                        _agendaDao.Delete(list); //alte öffnen ist nicht mehr möglich
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the position of the Folgeevidenz counts as complete. The test requires
        /// Menge and Betrag not negative (null counts as 0), at least one valid Akzeptiert proposal
        /// and no invalid Akzeptiert proposal. Example from CalculateFolgeevidenz: position Menge
        /// 10 with accepted Evidenzen totalling 10 gives a null Menge and passes; totalling 8 gives
        /// Menge -2 and fails. On success a Vollstaendig marker is inserted and the position's
        /// Vorschlag rows are deleted; otherwise existing Vollstaendig markers are deleted.
        /// </summary>
        private void CheckMatchComplete(EvidenzPoco folgeevidenz, IEnumerable<EvidenzMatchPoco> evidenzVorschlaege)
        {
            // Read before the insert below, so the marker inserted now is never part of this list
            // and cannot be deleted in the same call.
            var evidenzMatches = _evidenzMatchDao.FindByFKeyAlphascheinPosition(folgeevidenz.ZuPosition).ToList();
            if ((folgeevidenz.Menge ?? 0) >= 0 && (folgeevidenz.Betrag ?? 0) >= 0 && evidenzVorschlaege.Any(e => e.IsValidMatch && e.Status == EvidenzMatchStatus.Akzeptiert) &&
                !evidenzVorschlaege.Any(e => !e.IsValidMatch && e.Status == EvidenzMatchStatus.Akzeptiert))
            {
                // The marker has no Evidenz. The matchers skip positions that carry it, and
                // FindEvidenzMatchings filters it out.
                _evidenzMatchDao.Insert(new EvidenzMatchPoco { AlphascheinPosition = folgeevidenz.ZuPosition, Art = EvidenzMatchArt.Automatisch, Status = EvidenzMatchStatus.Vollstaendig });
                _evidenzMatchDao.Delete(evidenzMatches.Where(m => m.Status == EvidenzMatchStatus.Vorschlag));
            }
            else
            {
                _evidenzMatchDao.Delete(evidenzMatches.Where(m => m.Status == EvidenzMatchStatus.Vollstaendig));
            }
        }

        /// <summary>
        /// Runs the automatic matchers in a fixed order inside one Serializable transaction.
        /// Supplier assignment comes first because the later matchers group by RekoLieferant. The
        /// pass that sets Erledigt fields on Retouren runs before the pass that only proposes
        /// Retoure matches, so the proposal pass sees what the first pass wrote. Returns true when
        /// any matcher inserted or deleted match rows or set Erledigt fields; supplier reassignment
        /// does not count.
        /// </summary>
        public bool PerformBelegMatching()
        {
            var modified = false;
            var agendasGutschreiben = new List<AgendaPoco>();
            try
            {
                // Serializable keeps concurrent runs from building matches on rows another run is
                // changing.
                _txManager.BeginTransaction(IsolationLevel.Serializable);
                PerformRetoureMatching();
                // The non-short-circuit |= evaluates every matcher, so later matchers still run
                // when an earlier one already reported a change.
                modified |= MatchNachlieferungen();
                modified |= MatchUndStreicheRetouren(agendasGutschreiben);
                modified |= MatchRetouren();
                modified |= MatchGutschriften(EvidenzArt.Gutschrift, GutschriftTyp.GutschriftReceived);
                modified |= MatchGutschriften(EvidenzArt.Lastschrift, GutschriftTyp.LastschriftReceived);
                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Machting-Transaktion wird zurückgenommen da es während des Matchings einen Fehler gab.");
                _txManager.RollbackTransaction();

                throw;
            }

            // The agenda entries collected while matching Retouren are exported only after commit.
            // The acting user here is GetWawiUser, not the logged-in user, because this step also
            // runs outside a user action.
            if (agendasGutschreiben.Any(a => a != null))
            {
                var relevantAgendaPocosToExport = agendasGutschreiben.Where(a => a != null && !a.Status.IsClosed()).ToList();
                TaskTools.FireAndLogException(_retoureService.ExportRetoureGutschreibenToErp(relevantAgendaPocosToExport, _loginService.GetWawiUser()), _logger, $"Fehler beim Exportieren der Retoure-Gutschreiben-Agendaeinträge mit ID {string.Join(", ", relevantAgendaPocosToExport.Select(a => a.Id))}.");
            }

            return modified;
        }

        /// <summary>
        /// Looks at open Gutschrift Evidenzen with a Retoure that sit under the node found by
        /// ArchiveTreeService.SonstLiefGuid. It asks LieferantenFinder for a supplier from the
        /// Retoure's GHKennung and LieferantenName. Whenever the finder returns another node, both
        /// the Evidenz and its Retoure are moved to that node.
        /// </summary>
        private void PerformRetoureMatching()
        {
            _logger.LogInformation($"Enter method {nameof(PerformRetoureMatching)}");
            var lieferantenFinder = new AlphascheinServiceDetail.LieferantenFinder(_logger, _einstellungenService);
            var rekoLieferant = _einstellungenService.GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.SonstLiefGuid);
            var evidenzen = _evidenzDao.FindEager(rekoLieferant, false).Where(e => e.Art == EvidenzArt.Gutschrift && e.ZuRetoure != null).ToList();
            _logger.LogInformation("Suche Lieferanten für {count} Retouren bzw. Evidenzen", evidenzen.Count().ToString());
            var found = 0;
            foreach (var evidenz in evidenzen)
            {
                var f = lieferantenFinder.FindLieferantFor(evidenz.ZuRetoure.GHKennung, evidenz.ZuRetoure.LieferantenName, rekoLieferant);
                // A result whose key equals the starting node leaves both records untouched, so
                // only real reassignments are written and counted.
                if (!f.EqualsKey(rekoLieferant))
                {
                    evidenz.RekoLieferant = f;
                    evidenz.ZuRetoure.RekoLieferant = f;
                    _evidenzDao.Update(evidenz);
                    _retoureDao.Update(evidenz.ZuRetoure);
                    found++;
                }
            }
            _logger.LogInformation("Lieferanten für {found} Retouren bzw. Evidenzen gefunden", found.ToString());
            _logger.LogInformation($"Return from method {nameof(PerformRetoureMatching)}");
        }

        /// <summary>
        /// Proposes matches between open positions of one Gutschrift type and open Evidenzen of the
        /// given art. For GutschriftReceived, the NL positions of Received Alphascheine are added
        /// to the candidates. Positions are grouped by supplier; each position without a
        /// Vollstaendig marker gets candidates by PZN, by canonical Bezeichnung and, for Evidenzen
        /// without a Beleg, by exact Betrag. The candidates are filtered by date, ranked, and
        /// synced as Vorschlag rows.
        /// </summary>
        private bool MatchGutschriften(EvidenzArt evidenzArt, GutschriftTyp gutschriftTyp)
        {
            _logger.LogInformation($"Enter method {nameof(MatchGutschriften)}");
            var evidenzen = _gutschriftDao.FindEager(null, false, new[] { gutschriftTyp });
            foreach (var g in evidenzen)
            {
                // Sets the back links from positions to their Alphaschein and from that to the
                // Gutschrift. The grouping key and the date filter below walk Kopf.Gutschrift.
                foreach (var ap in g.Positionen)
                {
                    ap.Kopf = g.Alphaschein;
                    ap.Kopf.Gutschrift = g;
                }
            }
            // Only positions without FreigegebenAm are considered. The query is deferred and is
            // extended by Concat before anything enumerates it.
            var gutschriftenNLPositionen = from g in evidenzen from p in g.Positionen where !p.FreigegebenAm.HasValue select p;
            if (gutschriftTyp == GutschriftTyp.GutschriftReceived)
            {
                var nlAlpheinscheine = _alphascheinDao.FindEager(null, new[] { AlphascheinTyp.Received }, false, (list, poco) => null);
                foreach (var a in nlAlpheinscheine)
                {
                    foreach (var p in a.AlphascheinPositionen)
                    {
                        p.Kopf = a;
                    }
                }

                // Appends the NL positions of Received Alphascheine, so they are grouped and
                // matched together with the Gutschrift positions.
                gutschriftenNLPositionen = gutschriftenNLPositionen.Concat(from a in nlAlpheinscheine from p in a.AlphascheinPositionen where p.IsNLPosition select p);
            }
            // The supplier comes from the Gutschrift first, then from the Alphaschein. Positions
            // with neither share one group keyed by a node with Id -1. Keys are compared with
            // ArchiveNodePoco.KeyEqComparer.
            var gutschriftenPositionen = gutschriftenNLPositionen.GroupBy(g => g.Kopf?.Gutschrift?.RekoLieferant ?? g.Kopf?.RekoLieferant ?? new ArchiveNodePoco { Id = -1 }, ArchiveNodePoco.KeyEqComparer);
            var matchingGefunden = false;
            foreach (var grp in gutschriftenPositionen)
            {
                // Candidate Evidenzen are loaded once per supplier group and reused for every
                // position in it.
                var evidenz = _evidenzDao.FindEager(grp.Key, false).Where(e => e.Art == evidenzArt).ToList();
                // Keyed by the PZN of the Evidenz's position, or of its Retoure when it has no
                // position.
                var retourenEvidenz = evidenz.Where(e => e.ZuPosition != null || e.ZuRetoure != null).GroupBy(a => a.ZuPosition?.PZN ?? a.ZuRetoure?.PZN).ToList(); //Evidenz zu Position oder Retoure
                // Same Evidenzen keyed by canonical Bezeichnung, so an article without a PZN can
                // still be matched by name.
                var retourenEvidenzBezeichnung = evidenz.Where(e => e.ZuPosition != null || e.ZuRetoure != null).GroupBy(a => AlphascheinService.MatchAlgorithm.BezeichnungCanonical(a.ZuPosition?.Bezeichnung ?? a.ZuRetoure?.Bezeichnung)).ToList(); //Evidenz zu Position oder Retoure
                //fehlende müssen zuerst kommen und deshalb sauber in eigene Gruppe gemacht werden
                var evidenzNL = evidenz.Where(e => e.ZuPosition == null && e.ZuRetoure == null);

                foreach (var alphaPos in grp)
                {
                    var matchings = _evidenzMatchDao.FindByFKeyAlphascheinPosition(alphaPos);
                    // A position already marked complete is skipped, and its existing match rows
                    // are left as they are.
                    if (matchings.Any(e => e.Status == EvidenzMatchStatus.Vollstaendig))
                    {
                        continue;
                    }

                    var newMatch = new List<EvidenzPoco>();
                    // An Evidenz that already points at this position through ZuPosition or
                    // ZuUeberlieferung is excluded, so a position is not proposed to itself.
                    if (alphaPos.PZN != null)
                    {
                        newMatch.AddRange(
                            (retourenEvidenz.FirstOrDefault(e => e.Key == alphaPos.PZN)?.ToList() ??
                             new List<EvidenzPoco>())
                            .Where(e => e.ZuPosition?.Id != alphaPos.Id && e.ZuUeberlieferung?.Id != alphaPos.Id));
                    }
                    newMatch.AddRange(
                        (retourenEvidenzBezeichnung.FirstOrDefault(e => e.Key == AlphascheinService.MatchAlgorithm.BezeichnungCanonical(alphaPos.Bezeichnung))
                             ?.ToList() ??
                         new List<EvidenzPoco>()).Where(e =>
                                  e.ZuPosition?.Id != alphaPos.Id && e.ZuUeberlieferung?.Id != alphaPos.Id));
                    // Evidenzen without a position or Retoure are proposed only when their Betrag
                    // equals the position's NettoWert exactly.
                    newMatch.AddRange(evidenzNL.Where(e => e.Betrag == alphaPos.NettoWert));
                    // Distinct by key removes candidates found by both PZN and Bezeichnung. The
                    // date filter keeps an Evidenz whose Beleg date is on or before the Gutschrift
                    // date; the Beleg date is the first available of a chain ending at the
                    // Evidenz's own Datum. Ranking: equal Betrag is 0, otherwise equal Menge is 1,
                    // otherwise 2. Ties go by PZN hit 0, Bezeichnung hit 1, no position 2, then by
                    // a Retoure whose Vorgangsnummer or ExterneNummer equals BestellNummer.
                    newMatch = newMatch.Distinct(EvidenzPoco.KeyEqComparer).Where(e => (e.ZuPosition?.Kopf.Belegdatum ?? e.ZuAlphaschein?.Tageslieferschein.Belegdatum ?? e.ZuEvidenz?.Datum ?? e.ZuGutschrift?.Kopf.Belegdatum ?? e.ZuRetoure?.DatumErstellt ?? e.ZuTageslieferschein?.Kopf.Belegdatum ?? e.Datum).Date <= (alphaPos.Kopf.Gutschrift?.Belegdatum.Date ?? alphaPos.Kopf.Belegdatum.Date)).OrderBy(c => c.Betrag == alphaPos.NettoWert ? 0 : c.Menge == alphaPos.Menge ? 1 : 2).ThenBy(c => c.ZuPosition == null ? 2 : alphaPos.PZN != null && c.ZuPosition.PZN == alphaPos.PZN ? 0 : AlphascheinService.MatchAlgorithm.BezeichnungEq(alphaPos, c.ZuPosition) ? 1 : 2).ThenBy(c => c.ZuRetoure != null && alphaPos.BestellNummer != null && (c.ZuRetoure.Vorgangsnummer == alphaPos.BestellNummer || c.ZuRetoure.ExterneNummer == alphaPos.BestellNummer) ? 0 : 1).ToList();

                    // The setter binds each new Vorschlag row to this position; existing rows come
                    // from the lookup above.
                    UpdateEvidenzMatchings(e => { e.AlphascheinPosition = alphaPos; }, matchings, newMatch, ref matchingGefunden);
                }
            }

            _logger.LogInformation($"Return from method {nameof(MatchGutschriften)}");
            return matchingGefunden;
        }

        /// <summary>
        /// Proposes matches between open, not yet invoiced positions and open Nachlieferung
        /// Evidenzen that have a position. The positions are grouped by the supplier of their
        /// Alphaschein. Each position without a Vollstaendig marker gets candidates by PZN and
        /// canonical Bezeichnung, and those are filtered by date and ranked before the Vorschlag
        /// rows are synced.
        /// </summary>
        private bool MatchNachlieferungen()
        {
            _logger.LogInformation($"Enter method {nameof(MatchNachlieferungen)}");
            var positions = _alphascheinPositionDao.FindOffeneNichtBerechnetePositionen();
            foreach (var alphaPos in positions)
            {
                // The supplier grouping and the date filter both read Kopf, so every position's
                // Alphaschein is loaded before grouping.
                alphaPos.Kopf = _alphascheinDao.FindOneByKey(alphaPos.Kopf, true); //nachladen
            }

            var positionPerLieferant = positions.GroupBy(a => a.Kopf.RekoLieferant ?? new ArchiveNodePoco { Id = -1 }, ArchiveNodePoco.KeyEqComparer);
            var matchingGefunden = false;
            foreach (var lieferantInd in positionPerLieferant)
            {
                // Only Evidenzen with ZuPosition are loaded here, which the groupings below rely
                // on when they dereference ZuPosition.
                var evidenz = _evidenzDao.FindEager(lieferantInd.Key, false).Where(e => e.Art == EvidenzArt.Nachlieferung && e.ZuPosition != null).ToList();
                var evidenzPositionenNLPzn = evidenz?.GroupBy(a => a.ZuPosition.PZN).ToList();
                var evidenzPositionenNLByBezeichnung = evidenz?.GroupBy(a => AlphascheinService.MatchAlgorithm.BezeichnungCanonical(a.ZuPosition.Bezeichnung)).ToList(); //falls noch kein Lieferant da ist nach bezeichnung machen

                foreach (var alphaPos in lieferantInd)
                {
                    // Read once per position and reused as the existing set in
                    // UpdateEvidenzMatchings.
                    var matchings = _evidenzMatchDao.FindByFKeyAlphascheinPosition(alphaPos);
                    if (matchings.Any(e => e.Status == EvidenzMatchStatus.Vollstaendig))
                    {
                        continue;
                    }

                    var newMatch = new List<EvidenzPoco>();
                    if (alphaPos.PZN != null)
                    {
                        newMatch.AddRange((evidenzPositionenNLPzn.FirstOrDefault(e => e.Key == alphaPos.PZN)?.ToList() ?? new List<EvidenzPoco>()).Where(e => e.ZuPosition.Id != alphaPos.Id && e.ZuUeberlieferung?.Id != alphaPos.Id));
                    }
                    newMatch.AddRange((evidenzPositionenNLByBezeichnung.FirstOrDefault(e => e.Key == AlphascheinService.MatchAlgorithm.BezeichnungCanonical(alphaPos.Bezeichnung))?.ToList() ?? new List<EvidenzPoco>()).Where(e => e.ZuPosition.Id != alphaPos.Id && e.ZuUeberlieferung?.Id != alphaPos.Id));
                    // Both groupings come from the same list, so an Evidenz found by PZN and by
                    // Bezeichnung is the same object twice before Distinct. An Evidenz from a
                    // later Beleg date than this Alphaschein is dropped. Ranking puts equal Menge
                    // first, then equal PZN.
                    newMatch = newMatch.Distinct().Where(e => (e.ZuPosition?.Kopf.Belegdatum ?? e.Datum).Date <= alphaPos.Kopf.Belegdatum.Date).OrderBy((c => c.Menge == alphaPos.Menge ? 0 : 1)).ThenBy(c => c.ZuPosition.PZN == alphaPos.PZN ? 0 : 1).ToList();
                    UpdateEvidenzMatchings(e => { e.AlphascheinPosition = alphaPos; }, matchings, newMatch, ref matchingGefunden);
                }
            }
            _logger.LogInformation($"Return from method {nameof(MatchNachlieferungen)}");
            return matchingGefunden;
        }

        /// <summary>
        /// The strict variant: only Retoure Evidenzen with a position are considered, and the first
        /// open candidate with equal Menge gets its Erledigt fields set together with the Retoure.
        /// Created agenda entries are added to the caller's list for export after commit.
        /// </summary>
        private bool MatchUndStreicheRetouren(List<AgendaPoco> listToAddCreatedAgendasGutschreiben)
        {
            _logger.LogInformation($"Enter method {nameof(MatchUndStreicheRetouren)}");
            bool modified = false;
            // modified is a local, so the lambda can pass it by ref to StreichePerfectMatch, and
            // its value after the call reflects every candidate processed.
            MatchRetouren_Internal((e, l) => StreichePerfectMatch(e, l, ref modified, listToAddCreatedAgendasGutschreiben), artikelMustMatch: true);
            _logger.LogInformation($"Return from method {nameof(MatchUndStreicheRetouren)}");
            return modified;
        }

        /// <summary>
        /// Uses the same candidate search as MatchUndStreicheRetouren, also covering Retoure
        /// Evidenzen without a position, but only syncs Vorschlag rows keyed by the EvidenzRetoure.
        /// </summary>
        private bool MatchRetouren()
        {
            _logger.LogInformation($"Enter method {nameof(MatchRetouren)}");

            bool modified = false;
            MatchRetouren_Internal((e, l) => UpdateEvidenzMatchings(e, l, ref modified), artikelMustMatch: false);
            _logger.LogInformation($"Return from method {nameof(MatchRetouren)}");
            return modified;
        }

        /// <summary>
        /// Loads the open Evidenzen once. Gutschrift Evidenzen with a Retoure are the candidates,
        /// and Retoure Evidenzen are grouped by supplier. For a Retoure Evidenz with a position,
        /// candidates share its PZN or canonical Bezeichnung, were created on or after the
        /// position's Belegdatum, and are ranked by equal Menge, then equal PZN. Without a
        /// position, and only when artikelMustMatch is false, every candidate of the same supplier
        /// with equal Menge is taken.
        /// </summary>
        private void MatchRetouren_Internal(Action<EvidenzPoco, List<EvidenzPoco>> processMatches, bool artikelMustMatch)
        {
            var evidenzen = _evidenzDao.FindEager(null, false);
            var evidenzInfo = evidenzen.Where(e => e.Art == EvidenzArt.Gutschrift && e.ZuRetoure != null).ToList();
            // Retoure Evidenzen without a supplier fall into one group keyed by a node with Id -1.
            foreach (var gutschriftAufRetouren in evidenzen.Where(e => e.Art == EvidenzArt.Retoure).ToList().GroupBy(a => a.RekoLieferant ?? new ArchiveNodePoco { Id = -1 }, ArchiveNodePoco.KeyEqComparer))
            {
                // Candidates are limited to the supplier of the current group, compared by key.
                var evidenzenPassend = evidenzInfo.Where(e => e.RekoLieferant.EqualsKey(gutschriftAufRetouren.Key));
                var evidenzenById = evidenzenPassend.GroupBy(a => a.ZuRetoure.PZN).ToList();
                var evidenzenByBezeichnung = evidenzenPassend.GroupBy(a => AlphascheinService.MatchAlgorithm.BezeichnungCanonical(a.ZuRetoure.Bezeichnung)).ToList();

                foreach (var evidenzRetoure in gutschriftAufRetouren)
                {
                    if (evidenzRetoure.ZuPosition != null)
                    {
                        var newMatch = new List<EvidenzPoco>();
                        newMatch.AddRange(evidenzenById.FirstOrDefault(e => e.Key == evidenzRetoure.ZuPosition?.PZN)?.ToList() ?? new List<EvidenzPoco>());
                        newMatch.AddRange(evidenzenByBezeichnung.FirstOrDefault(e => e.Key == AlphascheinService.MatchAlgorithm.BezeichnungCanonical(evidenzRetoure.ZuPosition?.Bezeichnung))?.ToList() ?? new List<EvidenzPoco>());
                        // The Retoure must have been created on or after the Belegdatum of the
                        // position the Retoure Evidenz refers to.
                        newMatch = newMatch.Distinct().Where(e => e.ZuRetoure.DatumErstellt >= evidenzRetoure.ZuPosition.Kopf.Belegdatum)
                                                                               .OrderBy(c => c.Menge == evidenzRetoure.Menge ? 0 : 1)
                                                                               .ThenBy(e => e.ZuRetoure.PZN == evidenzRetoure.ZuPosition?.PZN ? 0 : 1).ToList();
                        processMatches(evidenzRetoure, newMatch);
                    }
                    else if (!artikelMustMatch)
                    {
                        // The Evidenzen without a position are matched on Menge alone; no article
                        // comparison is possible.
                        var newMatch = new List<EvidenzPoco>();
                        newMatch.AddRange(evidenzenPassend.Where(e => e.Menge == evidenzRetoure.Menge));
                        processMatches(evidenzRetoure, newMatch);
                    }
                }
            }
        }

        /// <summary>
        /// Matches keyed by an EvidenzRetoure are synced the same way as position matches; the
        /// setter binds new rows to the EvidenzRetoure instead of a position.
        /// </summary>
        private void UpdateEvidenzMatchings(EvidenzPoco evidenzRetoure, List<EvidenzPoco> create, ref bool modified)
        {
            var existing = _evidenzMatchDao.FindByFKeyEvidenzRetoure(evidenzRetoure);
            UpdateEvidenzMatchings(e => { e.EvidenzRetoure = evidenzRetoure; }, existing, create, ref modified);
        }

        /// <summary>
        /// Syncs stored rows with the wanted candidate list. A stored row whose Evidenz Id is in
        /// create stays, and that Evidenz is removed from create. A stored row whose Evidenz is no
        /// longer wanted is deleted only if it is Vorschlag, so Akzeptiert and Abgelehnt rows
        /// survive. Example: stored E1 Vorschlag and E2 Abgelehnt, wanted E1 and E3: E1 stays, E2
        /// stays, E3 is inserted, modified becomes true. Note that create is changed in place.
        /// </summary>
        private void UpdateEvidenzMatchings(Action<EvidenzMatchPoco> setPos, ICollection<EvidenzMatchPoco> existing, ICollection<EvidenzPoco> create, ref bool modified)
        {
            var evidenzToRemove = new List<EvidenzMatchPoco>();

            foreach (var existingPos in existing)
            {
                // Matched by Evidenz Id, so a different object instance of the same Evidenz still
                // counts as already present.
                var toCreate = create.FirstOrDefault(a => a.Id == existingPos.Evidenz.Id);
                if (toCreate != null)
                {
                    create.Remove(toCreate);
                }
                else if (existingPos.Status == EvidenzMatchStatus.Vorschlag)
                {
                    evidenzToRemove.Add(existingPos);
                }
            }

            // Every remaining candidate gets a new Vorschlag row; setPos supplies the position or
            // EvidenzRetoure side.
            foreach (var pocoToCreate in create)
            {
                var pos = new EvidenzMatchPoco
                {
                    Status = EvidenzMatchStatus.Vorschlag,
                    Evidenz = pocoToCreate
                };
                setPos(pos);
                _evidenzMatchDao.Insert(pos);
                modified = true;
            }
            foreach (var pocoToRemove in evidenzToRemove)
            {
                _evidenzMatchDao.Delete(pocoToRemove);
                modified = true;
            }
        }

        /// <summary>
        /// Takes the first candidate with no ErledigtAm and equal Menge; the caller's ordering
        /// already puts equal Menge first. Both Evidenzen get the same ErledigtAm and point at each
        /// other through ErledigtDurchEvidenz. Their Vorschlag rows are deleted and one Akzeptiert
        /// row is inserted for the pair. A RetoureGutschreiben entry is created for the candidate
        /// with the WaWi user. With no qualifying candidate, nothing changes.
        /// </summary>
        private void StreichePerfectMatch(EvidenzPoco evidenzRetoure, List<EvidenzPoco> create, ref bool modified, List<AgendaPoco> listToAddCreatedAgendasGutschreiben)
        {
            var evidenzZuStreichen = create.FirstOrDefault(e => !e.ErledigtAm.HasValue && e.Menge == evidenzRetoure.Menge);
            if (evidenzZuStreichen != null)
            {
                var now = DateTime.Now;
                evidenzRetoure.ErledigtAm = now;
                evidenzZuStreichen.ErledigtAm = now;

                evidenzRetoure.ErledigtDurchEvidenz = evidenzZuStreichen;
                evidenzZuStreichen.ErledigtDurchEvidenz = evidenzRetoure;

                _evidenzDao.Update(evidenzRetoure);
                _evidenzDao.Update(evidenzZuStreichen);

                // Only agenda entries of the Retoure Evidenz are closed here.
                CloseReferencingAgendas(evidenzRetoure, now);
                // remove Match if exists
                foreach (var evidenz in new[] { evidenzRetoure, evidenzZuStreichen })
                {
                    var remove = _evidenzMatchDao.FindByFKeyEvidenz(evidenz);
                    foreach (var r in remove)
                    {
                        if (r.Status == EvidenzMatchStatus.Vorschlag)
                        {
                            _evidenzMatchDao.Delete(r);
                        }
                    }
                }

                // The Akzeptiert row records the pairing. StreichungAufheben later finds it by
                // either Evidenz and uses it to reverse the pairing.
                var m = new EvidenzMatchPoco
                {
                    Status = EvidenzMatchStatus.Akzeptiert,
                    Evidenz = evidenzZuStreichen,
                    EvidenzRetoure = evidenzRetoure
                };

                _evidenzMatchDao.Insert(m);

                // A null result is not added, so the export list in PerformBelegMatching holds
                // only created entries.
                var createdAgenda = _retoureService.CreateAgendaeintragForRetoureGutschreiben(evidenzZuStreichen, _loginService.GetWawiUser());
                if (createdAgenda != null)
                {
                    listToAddCreatedAgendasGutschreiben.Add(createdAgenda);
                }

                modified = true;
            }
        }

        /// <summary>
        /// Closes every agenda entry of the Evidenz that has no ErledigtAm and whose Art is in the
        /// list. Status is changed and ErledigtAm set, but ErledigtVon is left empty, which is how
        /// StreichungAufheben recognises these entries for reopening. RetoureGutschreiben is not in
        /// the list, so those entries stay open for export.
        /// </summary>
        private void CloseReferencingAgendas(EvidenzPoco evidenzRetoure, DateTime now)
        {
            var autoErledigenArten = new[] { AgendaArt.Gutschrift, AgendaArt.Lastschrift, AgendaArt.Nachlieferung, AgendaArt.Retoure, AgendaArt.RetoureAnlegen };
            foreach (var retoureAg in _agendaDao.FindByFKeyZuEvidenz(evidenzRetoure).Where(ag => !ag.ErledigtAm.HasValue).Where(ag => autoErledigenArten.Contains(ag.Art)))
            {
                retoureAg.ErledigtAm = now;
                retoureAg.Status = retoureAg.Status.ChangeToClosed();
                _agendaDao.Update(retoureAg);
            }
        }

        /// <summary>
        /// Returns the DAO result unsorted with freigegeben false; unlike FindEvidenzen it applies
        /// no date range.
        /// </summary>
        public IEnumerable<EvidenzPoco> FindOffene(ArchiveNodePoco poco)
        {
            return _evidenzDao.FindEager(poco, false);
        }

        /// <summary>
        /// Stamps the Folgeevidenz with Datum today, Termin today plus EvidenzTage, the current
        /// user and IstFolgeevidenz. Example: with EvidenzTage 14, Termin is 14 days ahead.
        /// Positive Menge or Betrag is created or updated. Otherwise a stored one has its match
        /// rows deleted and is passed on for removal, while an unstored empty one is not written at
        /// all. A null or negative Menge counts as not positive here.
        /// </summary>
        private EvidenzPoco SaveFolgeevidenz(EvidenzPoco folgeevidenz)
        {
            var today = DateTime.Now.Date;

            var folgeEvidenzDate = today.AddDays(_einstellungenService.GetEinstellungen().EvidenzTage);
            folgeevidenz.Termin = folgeEvidenzDate;
            folgeevidenz.Datum = today;
            folgeevidenz.AngelegtVon = _loginService.LoggedInUser;
            folgeevidenz.IstFolgeevidenz = true;
            if (folgeevidenz.Menge > 0 || folgeevidenz.Betrag > 0)
            {
                CreateUpdateDeleteEvidenz(folgeevidenz);
            }
            else if (folgeevidenz.Id != 0)
            {
                // A Retoure Folgeevidenz is referenced by matches through EvidenzRetoure, any
                // other art through Evidenz, so the lookup must follow the art.
                var evidenzMatches = folgeevidenz.Art == EvidenzArt.Retoure
                    ? _evidenzMatchDao.FindByFKeyEvidenzRetoure(folgeevidenz)
                    : _evidenzMatchDao.FindByFKeyEvidenz(folgeevidenz);
                _evidenzMatchDao.Delete(evidenzMatches);
                CreateUpdateDeleteEvidenz(folgeevidenz);
            }
            return folgeevidenz;
        }

        /// <summary>
        /// Only Folgeevidenzen without ZuEvidenz count, which keeps the ones created from
        /// Evidenz–Evidenz matches apart. More than one hit makes SingleOrDefault throw.
        /// </summary>
        public EvidenzPoco FindFolgeevidenz(AlphascheinPositionPoco poco)
        {
            return _evidenzDao.FindByFKeyZuPosition(poco).Where(e => e.IstFolgeevidenz && e.ZuEvidenz == null).SingleOrDefault();
        }

        /// <summary>
        /// Finds the Folgeevidenz created for an Evidenz–Evidenz match. More than one hit makes
        /// SingleOrDefault throw.
        /// </summary>
        public EvidenzPoco FindFolgeevidenz(EvidenzPoco poco)
        {
            return _evidenzDao.FindByFKeyZuEvidenz(poco).Where(e => e.IstFolgeevidenz).SingleOrDefault();
        }

        /// <summary>
        /// Looks up the Akzeptiert match from the side the Evidenz holds in it: EvidenzRetoure for
        /// a Retoure, Evidenz otherwise. More than one Akzeptiert row throws.
        /// </summary>
        public EvidenzPoco FindFolgeevidenzBeleg(EvidenzPoco evidenzPoco)
        {
            EvidenzMatchPoco matchAkzeptiert;
            if (evidenzPoco.Art == EvidenzArt.Retoure)
            {
                matchAkzeptiert = _evidenzMatchDao.FindByFKeyEvidenzRetoure(evidenzPoco).SingleOrDefault(m => m.Status == EvidenzMatchStatus.Akzeptiert);
            }
            else
            {
                matchAkzeptiert = _evidenzMatchDao.FindByFKeyEvidenz(evidenzPoco).SingleOrDefault(m => m.Status == EvidenzMatchStatus.Akzeptiert);
            }
            return FindFolgeevidenzBeleg(evidenzPoco, matchAkzeptiert);
        }

        /// <summary>
        /// For a Retoure, the Folgeevidenz belongs to the partner on the Evidenz side. Otherwise it
        /// is looked up by the EvidenzRetoure partner first, then by the matched position. An
        /// accepted match with neither reference throws NotSupportedException.
        /// </summary>
        private EvidenzPoco FindFolgeevidenzBeleg(EvidenzPoco evidenzPoco, EvidenzMatchPoco matchAkzeptiert)
        {
            if (evidenzPoco.Art == EvidenzArt.Retoure)
            {
                return matchAkzeptiert == null ? null : FindFolgeevidenz(matchAkzeptiert.Evidenz);
            }
            if (matchAkzeptiert == null)
            {
                return null;
            }
            if (matchAkzeptiert.EvidenzRetoure != null)
            {
                return FindFolgeevidenz(matchAkzeptiert.EvidenzRetoure);
            }
            if (matchAkzeptiert.AlphascheinPosition != null)
            {
                return FindFolgeevidenz(matchAkzeptiert.AlphascheinPosition);
            }

            throw new NotSupportedException();
        }

        public EvidenzPoco FindByPkEager(EvidenzPoco position)
        {
            return _evidenzDao.FindByPkEager(position);
        }

        /// <summary>
        /// Only a match found from the Evidenz side that points at a position yields a result; a
        /// match with an EvidenzRetoure returns null.
        /// </summary>
        public AlphascheinPositionPoco FindBelegPosition(EvidenzPoco poco)
        {
            var matchAkzeptiert = _evidenzMatchDao.FindByFKeyEvidenz(poco).SingleOrDefault(m => m.Status == EvidenzMatchStatus.Akzeptiert);
            if (matchAkzeptiert != null && matchAkzeptiert.AlphascheinPosition != null)
            {
                return _alphascheinPositionDao.FindOneByKey(matchAkzeptiert.AlphascheinPosition, true);
            }
            return null;
        }

        /// <summary>
        /// Reverses the Erledigt fields of an Evidenz and returns the removed Folgeevidenz and the
        /// partner Evidenz, either of which may be null. With an Akzeptiert match, the Folgeevidenz
        /// is deleted unless one of its agenda entries is closed. The position's completeness is
        /// recomputed, and the match is set back to Vorschlag so UpdateEvidenzMatchingStatus clears
        /// the fields on both sides. Without one, the Evidenz is reopened directly. Automatically
        /// closed agenda entries are then reopened and automatic matching is rerun.
        /// </summary>
        public (EvidenzPoco, EvidenzPoco) StreichungAufheben(EvidenzPoco poco)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                EvidenzPoco refreshedNonStornoEvidenz = null;
                EvidenzPoco folgeevidenz = null;
                // Matches are read from the side the Evidenz holds: EvidenzRetoure for a Retoure,
                // Evidenz otherwise. The same list is later passed to UpdateEvidenzMatchingStatus.
                var matchings = poco.Art == EvidenzArt.Retoure ? _evidenzMatchDao.FindByFKeyEvidenzRetoure(poco) : _evidenzMatchDao.FindByFKeyEvidenz(poco);
                var matchAkzeptiert = matchings.SingleOrDefault(m => m.Status == EvidenzMatchStatus.Akzeptiert);
                if (matchAkzeptiert != null)
                {
                    // First the Folgeevidenz created for this Evidenz directly, then the one
                    // reached through its accepted Beleg.
                    folgeevidenz = FindFolgeevidenz(poco) ?? FindFolgeevidenzBeleg(poco);
                    if (folgeevidenz != null)
                    {
                        var agendaToStatus = _agendaDao.FindByFKeyZuEvidenz(folgeevidenz);
                        // A Folgeevidenz whose agenda entries were already closed cannot be
                        // removed. The exception aborts the whole operation through the catch
                        // below.
                        if (agendaToStatus.Any(a => a.Status.IsClosed()))
                        {
                            throw new InvalidOperationException($"Die Streichung der Evidenz {poco.Id} kann nicht aufgehoben werden, weil die Folgeevidenz {folgeevidenz.Id} bereits bearbeitet wurde.");
                        }
                        // Agenda entries and match rows go before the Folgeevidenz itself, since
                        // both reference it.
                        _agendaDao.Delete(agendaToStatus);

                        var folgeevidenzMatches = folgeevidenz.Art == EvidenzArt.Retoure ? _evidenzMatchDao.FindByFKeyEvidenzRetoure(folgeevidenz) : _evidenzMatchDao.FindByFKeyEvidenz(folgeevidenz);
                        _evidenzMatchDao.Delete(folgeevidenzMatches);

                        _evidenzDao.Delete(folgeevidenz);
                    }

                    // The position, its Alphaschein and any Gutschrift are reloaded so
                    // CalculateFolgeevidenz can pick the Evidenz art and supplier from them.
                    if (matchAkzeptiert.AlphascheinPosition != null)
                    {
                        var position = _alphascheinPositionDao.FindOneByKey(matchAkzeptiert.AlphascheinPosition);
                        position.Kopf = _alphascheinDao.FindOneByKey(position.Kopf);
                        if (position.Kopf.Gutschrift != null)
                        {
                            position.Kopf.Gutschrift = _gutschriftDao.FindOneByKey(position.Kopf.Gutschrift); 
                        }
                        if (!position.IstManuelleEvidenzPosition)
                        {
                            var matches = _evidenzMatchDao.FindByFKeyAlphascheinPosition(position).ToList();
                            // The matches still include the one being reversed as Akzeptiert,
                            // because its status change is written only by
                            // UpdateEvidenzMatchingStatus further down.
                            var calculated = CalculateFolgeevidenz(position, matches.Where(m => m.Status == EvidenzMatchStatus.Akzeptiert).ToList());
                            if (folgeevidenz != null)
                            {
                                SaveFolgeevidenz(calculated); //würde nur updaten wenn noch nicht gestreicht. deshalb nur wenn manuell gestrichen
                            }
                            CheckMatchComplete(calculated, matches);
                        }
                        matchAkzeptiert.AlphascheinPosition = position;
                    }

                    // The partner is whichever side of the match is not the given Evidenz; for a
                    // position match that is null.
                    refreshedNonStornoEvidenz = matchAkzeptiert.Evidenz.EqualsKey(poco) ? matchAkzeptiert.EvidenzRetoure : matchAkzeptiert.Evidenz;
                    // Changed only in memory. UpdateEvidenzMatchingStatus sees the move from
                    // Akzeptiert and clears the Erledigt fields; a Manuell row is deleted there
                    // instead of updated.
                    matchAkzeptiert.Status = EvidenzMatchStatus.Vorschlag;
                }
                else
                {
                    // Without an accepted match, the Erledigt fields are cleared on the stored row
                    // and open RetoureGutschreiben entries are removed.
                    poco = _evidenzDao.FindOneByKey(poco, true);
                    poco.ErledigtAm = null;
                    poco.ErledigtVon = null;
                    poco.ErledigtDurch = null;
                    _evidenzDao.Update(poco);
                    if (poco != null)
                    {
                        try
                        {
                            // An error in this inner block is rolled back there and not rethrown,
                            // so the outer work continues.
                            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                            var agendas = _agendaDao.FindByFKeyZuEvidenz(poco).Where(a => a.Art == AgendaArt.RetoureGutschreiben && a.Status.IsOpen()).ToList();
                            _agendaDao.Delete(agendas);
                            _txManager.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            _txManager.RollbackTransaction();
                        }
                    }
                }

                // Only entries closed without ErledigtVon are reopened, which matches those closed
                // by CloseReferencingAgendas; entries with ErledigtVon keep their state.
                foreach (var agend in _agendaDao.FindByFKeyZuEvidenz(poco).Where(ag => ag.Status.IsClosed() && ag.ErledigtVon == null))
                {
                    agend.ErledigtAm = null;
                    agend.Status = agend.Status.ChangeToOpen();
                    _agendaDao.Update(agend);
                }

                // The status changes, the manual position cleanup and the rerun of automatic
                // matching all happen before the outer commit.
                UpdateEvidenzMatchingStatus(matchings);
                VerarbeiteManuelleEvidenzPositionen(matchings, false);
                PerformBelegMatching();
                _txManager.CommitTransaction();

                return (folgeevidenz, refreshedNonStornoEvidenz);
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Fehler beim Aufheben der Evidenz-Freigabe.");
                _txManager.RollbackTransaction();
                throw;
            }
        }



        /// <summary>
        /// True as soon as any agenda entry linked to the Evidenz has a closed status.
        /// </summary>
        public bool EvidenzHatErledigteAgenda(EvidenzPoco poco)
        {
            return _agendaDao.FindByFKeyZuEvidenz(poco).Any(a => a.Status.IsClosed());
        }

        /// <summary>
        /// Picks the Evidenz art from the position. An NL position gives Gutschrift; an Alphaschein
        /// without Gutschrift gives Nachlieferung; Gutschrift types give Gutschrift and Lastschrift
        /// types give Lastschrift; any other type throws. A supplier from the Alphaschein or its
        /// Gutschrift is required, otherwise ArgumentException.
        /// </summary>
        public EvidenzPoco CalculateFolgeevidenz(AlphascheinPositionPoco poco, List<EvidenzMatchPoco> selectedMatches)
        {
            EvidenzArt evidenzArt;
            if (poco.IsNLPosition)
            {
                evidenzArt = EvidenzArt.Gutschrift;
            }
            else if (poco.Kopf.Gutschrift == null)
            {
                evidenzArt = EvidenzArt.Nachlieferung;
            }
            else if (poco.Kopf.Gutschrift.Typ == GutschriftTyp.GutschriftReceived || poco.Kopf.Gutschrift.Typ == GutschriftTyp.GutschriftManual)
            {
                evidenzArt = EvidenzArt.Gutschrift;
            }
            else if (poco.Kopf.Gutschrift.Typ == GutschriftTyp.LastschriftReceived || poco.Kopf.Gutschrift.Typ == GutschriftTyp.LastschriftManual)
            {
                evidenzArt = EvidenzArt.Lastschrift;
            }
            else
            {
                throw new NotSupportedException();
            }
            var result = CalculateFolgeevidenz(evidenzArt, poco, selectedMatches);
            // The Alphaschein's supplier is preferred; the Gutschrift's is used only when the
            // Alphaschein has none.
            var rekoLieferant = poco.Kopf.RekoLieferant ?? poco.Kopf.Gutschrift?.RekoLieferant;
            if (rekoLieferant == null)
            {
                throw new ArgumentException();
            }
            //Retoureninformation in Folgeevidenz einbauen
            var retoure = selectedMatches.All(m => m.Evidenz.ZuRetoure != null) ? selectedMatches.FirstOrDefault()?.Evidenz.ZuRetoure : null;
            // ZuRetoure is taken from the first match only when every selected match's Evidenz has
            // one. An empty selection passes All but yields null from FirstOrDefault. With a
            // Retoure set, Betrag is left null and only Menge is carried.
            return new EvidenzPoco { IstFolgeevidenz = true, ZuPosition = poco, ZuRetoure = retoure, RekoLieferant = rekoLieferant, Art = evidenzArt, Menge = result.menge, Betrag = retoure == null ? result.brutto : (decimal?)null };
        }

        /// <summary>
        /// Derives a Folgeevidenz from an Evidenz–Evidenz match as the Retoure Menge minus the
        /// Evidenz Menge, with null counting as 0. Example: Retoure 5 and Evidenz 3 give 2, a
        /// Retoure Folgeevidenz of Menge 2 tied to the EvidenzRetoure and its position. Retoure 3
        /// and Evidenz 5 give -2, a Gutschrift Folgeevidenz of Menge 2 tied to the Evidenz and its
        /// Retoure.
        /// </summary>
        public EvidenzPoco CalculateFolgeevidenz(EvidenzMatchPoco selectedMatch)
        {
            if (selectedMatch.EvidenzRetoure == null)
            {
                throw new NotSupportedException("Nur für Evidenz-Evidenz Matches");
            }

            decimal menge = (selectedMatch.EvidenzRetoure.Menge ?? 0) - (selectedMatch.Evidenz.Menge ?? 0);
            EvidenzArt evidenzArt;
            if (menge < 0)
            {
                evidenzArt = EvidenzArt.Gutschrift;
            }
            else if (menge > 0)
            {
                evidenzArt = EvidenzArt.Retoure;
            }
            else
            {
                // Equal quantities yield an empty object. SaveFolgeevidenz neither stores nor
                // deletes it, because Menge and Betrag are null and Id is 0.
                return new EvidenzPoco { };
            }


            return new EvidenzPoco
            {
                IstFolgeevidenz = true,
                ZuEvidenz = evidenzArt == EvidenzArt.Retoure ? selectedMatch.EvidenzRetoure : selectedMatch.Evidenz,
                ZuRetoure = evidenzArt == EvidenzArt.Gutschrift ? selectedMatch.Evidenz.ZuRetoure : null, //den einzigen "eindeutigen" beleg speichern
                ZuPosition = evidenzArt == EvidenzArt.Retoure ? selectedMatch.EvidenzRetoure.ZuPosition : null,
                RekoLieferant = selectedMatch.Evidenz.RekoLieferant,
                Art = evidenzArt,
                Menge = Math.Abs(menge),
                Betrag = null
            };
        }

        /// <summary>
        /// Uses the position of the first Akzeptiert match and the art, Retoure and supplier of the
        /// given Evidenz. With no accepted match, or with both results 0, an empty EvidenzPoco
        /// comes back.
        /// </summary>
        public EvidenzPoco CalculateFolgeevidenz(EvidenzPoco poco, List<EvidenzMatchPoco> selectedBelegMatches)
        {
            var match = selectedBelegMatches.FirstOrDefault(p => p.Status == EvidenzMatchStatus.Akzeptiert);
            if (match != null)
            {
                var pos = match.AlphascheinPosition;
                var result = CalculateFolgeevidenz(poco.Art, pos, selectedBelegMatches.ToList());
                // A (null, null) result also passes this test, because a lifted != against null
                // yields true. The returned Folgeevidenz then carries null Menge and Betrag.
                if (result.menge != 0 || result.brutto != 0)
                {
                    return new EvidenzPoco { IstFolgeevidenz = true, ZuPosition = pos, ZuRetoure = poco.ZuRetoure, RekoLieferant = poco.RekoLieferant, Art = poco.Art, Menge = result.menge, Betrag = poco.ZuRetoure == null ? result.brutto : (decimal?)null };
                }
            }
            return new EvidenzPoco();
        }

        /// <summary>
        /// Computes what is left between a position and the selected Evidenzen. Both results are
        /// negated through zeichen. Any selected match failing ArtMatches, ArtikelMatches,
        /// IsMengeBetragOffenOk, or being IsNonNB, returns (null, null). The quantity arts compare
        /// Menge; the money arts compare Betrag and derive a Menge when it comes out whole.
        /// </summary>
        private (decimal? menge, decimal? brutto) CalculateFolgeevidenz(EvidenzArt evidenzArtDefault, AlphascheinPositionPoco belegPosition, List<EvidenzMatchPoco> selectedPos)
        {
            // The results are negated, so a position that still has more than the Evidenzen cover
            // yields negative values. CheckMatchComplete refuses those, and SaveFolgeevidenz does
            // not store them.
            int zeichen = -1;
            if (selectedPos.Any(p => !p.ArtMatches || !p.ArtikelMatches || p.IsNonNB || !p.IsMengeBetragOffenOk))
            {
                return (null, null);
            }
            // Example: position Menge 10 with selected Evidenz Mengen 3 and 4 leaves 3, returned
            // as (-3, null). A total of exactly 10 leaves 0 and falls through to (null, null).
            if (evidenzArtDefault == EvidenzArt.Nachlieferung || evidenzArtDefault == EvidenzArt.Retoure)
            {
                decimal gesamtMenge = 0;
                foreach (var selectedItem in selectedPos)
                {
                    gesamtMenge += selectedItem.Evidenz.Menge ?? 0;
                }
                var resultMenge = belegPosition.Menge - gesamtMenge;
                if (resultMenge != 0)
                {
                    return (resultMenge * zeichen, null);
                }
            }
            else if (evidenzArtDefault == EvidenzArt.Gutschrift || evidenzArtDefault == EvidenzArt.Lastschrift)
            {
                decimal gesamtBetrag = 0;
                decimal gesamtMenge = 0;
                decimal? resultBetrag;
                decimal? resultmenge;
                var belegposBetrag = belegPosition.NettoWert;
                var belegposMenge = belegPosition.Menge;
                var belegPosBetragIst0 = belegposBetrag == 0;
                bool hasNoReklaOnBetrag = true;
                // For NL positions the quantity is MengeApi and the amount is |MengeApi ×
                // NettoPreis|. A MengeApi of 0 gives no result at all.
                if (belegPosition.IsNLPosition)
                {
                    belegposMenge = belegPosition.MengeApi;
                    belegposBetrag = Math.Abs(belegposMenge * belegPosition.NettoPreis);
                    if (belegPosition.MengeApi == 0)
                    {
                        return (null, null);
                    }
                }
                // An Evidenz with Menge counts toward the quantity total; only one without Menge
                // adds its Betrag directly.
                foreach (var selectedItem in selectedPos)
                {
                    if (selectedItem.Evidenz.Menge != null)
                    {
                        gesamtMenge += selectedItem.Evidenz.Menge.Value;
                    }
                    else if (selectedItem.Evidenz.Betrag != null)
                    {
                        // When the position's NettoWert is 0 and an Evidenz brings only a Betrag,
                        // no result is produced in the end.
                        if (belegPosBetragIst0) hasNoReklaOnBetrag = false;
                        gesamtBetrag += selectedItem.Evidenz.Betrag.Value;
                    }
                }
                // Quantities are converted into an amount at the position's unit value. Example:
                // NettoWert 50, Menge 10, an Evidenz of Menge 4 adds 4 × 50 / 10 = 20.
                if (gesamtMenge > 0 && belegposMenge > 0)
                {
                    gesamtBetrag += gesamtMenge * belegposBetrag / belegposMenge; //umrechnen in Belegbetrag wenn nicht komplettmenge evidenziert wurde
                }

                // Continuing the example: 50 − 20 leaves 30. A position worth 0 instead takes the
                // plain quantity difference below.
                resultBetrag = belegposBetrag - gesamtBetrag;
                if (belegposBetrag == 0)
                {
                    resultmenge = belegposMenge - gesamtMenge;
                }
                else if (belegposBetrag != 0 && belegposMenge != 0 && resultBetrag.HasValue && decimal.Round(resultBetrag.Value / belegposBetrag * belegposMenge, 0) == decimal.Round(resultBetrag.Value / belegposBetrag * belegposMenge, 2))
                {
                    // A Menge is kept only when rounding to 0 and to 2 decimals agrees. Example:
                    // 30 / 50 × 10 = 6.00 gives Menge 6 and the result (-6, -30). A leftover of 43
                    // gives 8.6, so Menge becomes null and the result (null, -43).
                    resultmenge = decimal.Round(resultBetrag.Value / belegposBetrag * belegposMenge);
                }
                else
                {
                    resultmenge = null;
                }

                // Both leftovers 0 means nothing is open, and the method then falls through to
                // (null, null).
                if (resultBetrag.HasValue && (resultBetrag != 0 || resultmenge != 0) && hasNoReklaOnBetrag)
                {
                    return (resultmenge * zeichen, resultBetrag * zeichen);
                }
            }
            return (null, null);
        }

        /// <summary>
        /// Sucht nach allen Evidenzen welche zu Bestandteilen der Belegkette zugeordnet sind
        /// </summary>
        public IEnumerable<EvidenzPoco> FindByBelegkette(IEnumerable<AlphascheinPoco> alphascheine, IEnumerable<TageslieferscheinPoco> tageslieferscheine, IEnumerable<GutschriftPoco> gutschriften, IEnumerable<RechnungPoco> rechnungen)
        {
            return _evidenzDao.FindEager(alphascheine, tageslieferscheine, gutschriften, rechnungen);
        }

        [Obsolete("See EvidenzPoco.IsZeroEvidenz")]
        public bool IsEmptyEvidenz(EvidenzPoco evidenz)
        {
            return evidenz.IsZeroEvidenz;
        }

        /// <summary>
        /// Inserts, updates or deletes an Evidenz and keeps its agenda entries in step, inside its
        /// own transaction. An empty Evidenz is removed when stored and otherwise only gets Id 0. A
        /// new one is inserted, and an existing one is updated after the agenda hooks compare its
        /// old and new state. Returns the non-null agenda entries created or updated; the delete
        /// path returns an empty list.
        /// </summary>
        public List<AgendaPoco> CreateUpdateDeleteEvidenz(EvidenzPoco evidenz)
        {
            // Only a non-empty Evidenz with an Id is a candidate for an update; everything else is
            // an insert or a removal.
            var updateId = !IsEmptyEvidenz(evidenz) && evidenz.Id != 0;
            var agendaPocos = new List<AgendaPoco>();
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var isRetoure = evidenz.Art == EvidenzArt.Retoure;
                EvidenzPoco oldEvidenz = null;
                if (updateId)
                {
                    oldEvidenz = _evidenzDao.FindOneByKey(evidenz, true);
                    // An Id that matches no stored row is treated as new and inserted.
                    if (oldEvidenz == null)
                    {
                        updateId = false;
                    }
                    else
                    {
                        // The Retoure hooks are used when either the stored or the new art is
                        // Retoure, so a change away from Retoure still runs the Retoure cleanup.
                        isRetoure = isRetoure || oldEvidenz.Art == EvidenzArt.Retoure;
                    }
                }

                // Two helpers differ only in handleRetoureAsMail. For a Retoure Evidenz, one maps
                // to AgendaArt.RetoureAnlegen and the other to AgendaArt.Retoure, so both agenda
                // kinds are maintained. For other arts, GetArtFor ignores the flag and only the
                // second helper is called.
                var agendaHelperFactory = AgendaHelperFactory(isRetoure);
                var agendaHelperLockFactory = AgendaHelperFactory(isRetoure, true);

                if (!IsEmptyEvidenz(evidenz))
                {
                    if (!updateId)
                    {
                        // The row is inserted before the hooks run, so the new agenda entries
                        // reference an Evidenz that already has its Id.
                        _evidenzDao.Insert(evidenz);
                        agendaPocos.Add(agendaHelperLockFactory.EvidenzCreatedHook(evidenz));
                        if (isRetoure == true)
                        {
                            agendaPocos.Add(agendaHelperFactory.EvidenzCreatedHook(evidenz));
                        }
                    }
                    else
                    {
                        agendaPocos.Add(agendaHelperLockFactory.EvidenzUpdatedHook(oldEvidenz, evidenz)); //in diesem Fall ist die oldEvidenz das alte Poco. Nachdem das Update gemacht wurde wär ja nicht nachvollziehbar was sich geändert hat
                        if (isRetoure == true)
                        {
                            agendaPocos.Add(agendaHelperFactory.EvidenzUpdatedHook(oldEvidenz, evidenz));
                        }
                        // The update runs after the hooks, so those hooks could still read the
                        // stored row as it was.
                        _evidenzDao.Update(evidenz);
                    }
                }
                else
                {
                    // An empty Evidenz with an Id is removed: match rows first, then agenda
                    // entries through the delete hooks, then the row, and finally any manual
                    // positions left without an accepted match.
                    if (evidenz.Id != 0)
                    {
                        var evidenzMatches = evidenz.Art == EvidenzArt.Retoure
                            ? _evidenzMatchDao.FindByFKeyEvidenzRetoure(evidenz)
                            : _evidenzMatchDao.FindByFKeyEvidenz(evidenz);
                        _evidenzMatchDao.Delete(evidenzMatches);
                        agendaHelperLockFactory.EvidenzDeletedHook(evidenz);
                        if (isRetoure == true)
                        {
                            agendaHelperFactory.EvidenzDeletedHook(evidenz);
                        }
                        _evidenzDao.Delete(evidenz);
                        // Passes true because these matches come from the DAO and their positions
                        // must be reloaded before the manual flag is read.
                        VerarbeiteManuelleEvidenzPositionen(evidenzMatches, mustLoadPositionen: true);
                    }
                    // Resetting Id tells callers that the Evidenz no longer exists;
                    // UpdateEvidenzVorschlaege relies on this in its return value.
                    evidenz.Id = 0;
                }
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return agendaPocos.Where(e => e != null).ToList();

            // For non-Retoure Evidenzen only the retoure service's pre-create check is wired. For
            // Retoure Evidenzen, creation and update also notify the retoure service. Deletion
            // asks it whether an agenda entry may be deleted.
            AgendaHelper AgendaHelperFactory(bool oldOrNewIsRetoure, bool handleRetoureAsMail = false)
            {
                return !oldOrNewIsRetoure ? new AgendaHelper(this, handleRetoureAsMail, preCreateHook: _retoureService.RetourenEvidenzPreCreateHook) :
                                            new AgendaHelper(this, handleRetoureAsMail, postCreateHook: (evi, ag) => //Post hooks müssen nicht behandelt werden, da der bool darauf nie angewendet wird
                                            {
                                                _retoureService.RetourenEvidenzCreatedHook(evi, ag);
                                            },
                                            preUpdateHook: (oldEvi, newEvi, ag) =>
                                            {
                                                // The tuple is (update the existing open entry,
                                                // create a new one otherwise). Changes from a
                                                // non-Retoure art, or between Retoure states, allow
                                                // both.
                                                if (oldEvi.Art != EvidenzArt.Retoure)
                                                {
                                                    return (true, true);
                                                }
                                                else if (newEvi.Art != EvidenzArt.Retoure)
                                                {
                                                    // When a Retoure turns into another art with no
                                                    // entry found, nothing is updated, and a new entry
                                                    // is created only by the helper with
                                                    // handleRetoureAsMail. With an entry found, the
                                                    // retoure service's delete hook decides about
                                                    // updating, and only an entry of Art Retoure may
                                                    // lead to a new one.
                                                    return ag == null ? (false, handleRetoureAsMail) : (_retoureService.RetourenEvidenzDeletedHook(oldEvi, ag), ag.Art == AgendaArt.Retoure);
                                                }
                                                return (true, true);
                                            },
                                            postUpdateHook: (_, newEvi, ag) => //Post hooks müssen nicht behandelt werden, da der bool darauf nie angewendet wird
                                            {
                                                if (newEvi.Art == EvidenzArt.Retoure)
                                                {
                                                    _retoureService.RetourenEvidenzCreatedHook(newEvi, ag);
                                                }
                                            },
                                            preDeleteHook: (evi, ag) => _retoureService.RetourenEvidenzDeletedHook(evi, ag), preCreateHook: _retoureService.RetourenEvidenzPreCreateHook);
            }
        }

        /// <summary>
        /// Creates, updates and deletes the agenda entries of one Evidenz. Optional hook delegates
        /// can veto or extend each step, and the same helper builds the Beleg label, description
        /// and request texts used in those entries. It holds no state of its own beyond the hooks
        /// and the flag; the DAOs are borrowed from the enclosing service.
        /// </summary>
        private class AgendaHelper
        {
            /// <summary>
            /// Item1 allows updating the latest existing entry when it is open; Item2 allows
            /// creating a new entry when no update happened.
            /// </summary>
            public delegate (bool, bool) PreUpdateHook(EvidenzPoco oldEvidenz, EvidenzPoco newEvidenz, AgendaPoco agenda);
            /// <summary>
            /// True lets an open entry be deleted together with the Evidenz; false keeps the entry
            /// and only detaches it.
            /// </summary>
            public delegate bool PreDeleteHook(EvidenzPoco evidenz, AgendaPoco agenda);
            /// <summary>
            /// Returning false suppresses the agenda entry; EvidenzCreatedHook then returns null.
            /// </summary>
            public delegate bool PreCreateHook(EvidenzPoco evidenz);
            public delegate void PostUpdateHook(EvidenzPoco oldEvidenz, EvidenzPoco newEvidenz, AgendaPoco agenda);
            public delegate void PostCreateHook(EvidenzPoco evidenz, AgendaPoco agenda);

            private readonly EvidenzService _evidenzService;
            /// <summary>
            /// Decides whether a Retoure Evidenz maps to AgendaArt.Retoure or
            /// AgendaArt.RetoureAnlegen in GetArtFor, and through that which Aufgabe text is used.
            /// </summary>
            private readonly bool _handleRetoureAsMail;
            private readonly PreCreateHook _preCreateHook;
            private readonly PostCreateHook _postCreateHook;
            private readonly PreUpdateHook _preUpdateHook;
            private readonly PostUpdateHook _postUpdateHook;
            private readonly PreDeleteHook _preDeleteHook;
            /// <summary>
            /// These properties read the enclosing service's fields on every access.
            /// </summary>
            private IAgendaDao _agendaDao => _evidenzService._agendaDao;
            private ILoginService _loginService => _evidenzService._loginService;
            private IEinstellungenService _einstellungenService => _evidenzService._einstellungenService;
            private IAlphascheinDao _alphascheinDao => _evidenzService._alphascheinDao;
            private IAlphascheinPositionDao _alphascheinPositionDao => _evidenzService._alphascheinPositionDao;
            private ITageslieferscheinDao _tageslieferscheinDao => _evidenzService._tageslieferscheinDao;
            private IRechnungDao _rechnungDao => _evidenzService._rechnungDao;
            private IRetoureService _retoureService => _evidenzService._retoureService;
            private IGutschriftDao _gutschriftDao => _evidenzService._gutschriftDao;

            public AgendaHelper(EvidenzService evidenzService, bool handleRetoureAsMail, PostCreateHook postCreateHook = null, PreUpdateHook preUpdateHook = null, PostUpdateHook postUpdateHook = null, PreDeleteHook preDeleteHook = null, PreCreateHook preCreateHook = null)
            {
                _evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
                _handleRetoureAsMail = handleRetoureAsMail;
                _preCreateHook = preCreateHook;
                _postCreateHook = postCreateHook;
                _preUpdateHook = preUpdateHook;
                _postUpdateHook = postUpdateHook;
                _preDeleteHook = preDeleteHook;
            }

            /// <summary>
            /// The pre-create check is read as "!hook(evidenz) ?? false". No hook gives null, hence
            /// false, and creation goes ahead; a hook returning false gives true and stops it.
            /// </summary>
            public AgendaPoco EvidenzCreatedHook(EvidenzPoco evidenz)
            {
                if (!_preCreateHook?.Invoke(evidenz) ?? false)
                {
                    return null;
                }
                var config = _einstellungenService.GetEinstellungen();

                var agenda = new AgendaPoco();
                agenda.ArchiveNode = evidenz.RekoLieferant; // Damit man das unrestricted lesen kann
                agenda.ZuEvidenz = evidenz;
                agenda.Datum = DateTime.Now;

                // The agenda Termin is the earlier of the Evidenz's Termin and today plus
                // AgendaTage. Example: AgendaTage 7 and an Evidenz Termin in 3 days give 3 days.
                // Without an Evidenz Termin the entry is due today.
                var planTermin = DateTime.Today.AddDays(config.AgendaTage);
                if (evidenz.Termin.HasValue) //die evidenz hat nen termin
                {
                    agenda.Termin = (DateTime.Compare(planTermin, evidenz.Termin.Value) > 0) ? evidenz.Termin.Value : planTermin; //Vergleich ob evidenztermin größer oder kleiner ist, je nach dem Termin setzen
                }
                else
                {
                    agenda.Termin = DateTime.Today;
                }
                SetBezeichnungArt(agenda, evidenz);
                agenda.Systembemerkung = null;

                // Only these four arts get both action flags; RetoureAnlegen entries keep their
                // initial status.
                if (agenda.Art == AgendaArt.Gutschrift || agenda.Art == AgendaArt.Lastschrift || agenda.Art == AgendaArt.Nachlieferung || agenda.Art == AgendaArt.Retoure)
                {
                    agenda.Status = agenda.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction(); //Bestellsperre deaktiviert autoSend + automatisch "versendung"
                }

                agenda.AngelegtVon = evidenz.AngelegtVon; // ds muss die funktion zu beginn des matchens aufgerufen werden, nach dem aufheben/löschen werden die evis gelöscht, nach der eigentlichen änderung änderts sich der user und dann schlägt das fehl -> kein eintrag in db
                _agendaDao.Insert(agenda);

                _postCreateHook?.Invoke(evidenz, agenda);
                return agenda;
            }

            /// <summary>
            /// Decides whether an Evidenz change is relevant to its agenda entries, and then either
            /// updates the latest entry of the expected art, creates a new one, or does nothing.
            /// </summary>
            public AgendaPoco EvidenzUpdatedHook(EvidenzPoco oldEvidenz, EvidenzPoco newEvidenz)
            {
                var changed = false;

                decimal? menge = null;
                decimal? betrag = null;
                // Differences are counted only when both values are present; a change from or to
                // null does not count here.
                if (newEvidenz.Menge != null && oldEvidenz.Menge != null)
                {
                    menge = Math.Abs(newEvidenz.Menge.Value - oldEvidenz.Menge.Value);
                }

                if (newEvidenz.Betrag != null && oldEvidenz.Betrag != null)
                {
                    betrag = Math.Abs(newEvidenz.Betrag.Value - oldEvidenz.Betrag.Value);
                }

                if (menge != null)
                {
                    changed = menge.Value > 0;
                }
                // When both Betrag values exist, this result replaces the Menge result. Example:
                // Menge 5 → 6 with an unchanged Betrag leaves changed false at this point, and
                // only Bemerkung or Termin can still set it.
                if (betrag != null)
                {
                    changed = betrag.Value > 0;
                }

                if (oldEvidenz.Bemerkung != newEvidenz.Bemerkung)
                {
                    changed = true;
                }

                if (oldEvidenz.Termin != newEvidenz.Termin)
                {
                    changed = true;
                }

                if (changed)
                {
                    // The art is taken from the old Evidenz, so an entry created before an art
                    // change is still found.
                    var expectedAgendaArt = GetArtFor(oldEvidenz);

                    // Sorted by Datum so LastOrDefault picks the most recent entry of that art.
                    var openCreatedAgendas = _agendaDao.FindByFKeyZuEvidenz(newEvidenz).Where(a => a.Art == expectedAgendaArt).OrderBy(a => a.Datum);
                    var agenda = openCreatedAgendas.LastOrDefault();

                    bool preUpdate;
                    bool preUpdateCreateIfOkUpdate;
                    // With an entry, both flags come from the hook, or default to true without
                    // one.
                    if (agenda != null)
                    {
                        (preUpdate, preUpdateCreateIfOkUpdate) = _preUpdateHook?.Invoke(oldEvidenz, newEvidenz, agenda) ?? (true, true);
                    }
                    else
                    {
                        // Without an entry there is nothing to update, but the hook still decides
                        // whether a new entry may be created, and it receives a null agenda.
                        preUpdateCreateIfOkUpdate = _preUpdateHook?.Invoke(oldEvidenz, newEvidenz, agenda).Item2 ?? true;
                        preUpdate = false;
                    }
                    // Only an open entry is rewritten; a closed one leads to the create branch
                    // when Item2 allows it.
                    if (preUpdate && agenda.Status.IsOpen())
                    {
                        SetBezeichnungArt(agenda, newEvidenz);
                        agenda.Systembemerkung = null;
                        _agendaDao.Update(agenda);
                        _postUpdateHook?.Invoke(oldEvidenz, newEvidenz, agenda);
                        return agenda;
                    }
                    else if (preUpdateCreateIfOkUpdate)
                    {
                        return EvidenzCreatedHook(newEvidenz);
                    }
                }
                return null;
            }

            /// <summary>
            /// Every entry of the expected art linked to the Evidenz is handled. It is deleted when
            /// the hook allows it (no hook counts as allowed) and it is open. Otherwise its
            /// ZuEvidenz is cleared and it is updated, so it survives the removal of the Evidenz.
            /// </summary>
            public void EvidenzDeletedHook(EvidenzPoco evidenz)
            {
                if (evidenz != null)
                {
                    var expectedAgendaArt = GetArtFor(evidenz);
                    var openCreatedAgendas = _agendaDao.FindByFKeyZuEvidenz(evidenz).Where(a => a.Art == expectedAgendaArt).OrderBy(a => a.Datum);
                    if (openCreatedAgendas != null)
                    {
                        foreach (var agenda in openCreatedAgendas)
                        {
                            if ((_preDeleteHook?.Invoke(evidenz, agenda) ?? true) && agenda.Status.IsOpen())
                            {
                                _agendaDao.Delete(agenda);
                            }
                            else
                            {
                                agenda.ZuEvidenz = null;
                                _agendaDao.Update(agenda);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the text naming the Beleg behind an Evidenz. The branches are checked in
            /// order: position without Gutschrift, Alphaschein, Tageslieferschein, Gutschrift,
            /// Retoure. The referenced records are reloaded and written back onto the Evidenz, so
            /// the caller's object ends up with loaded references. GetForderung compares the result
            /// with "nicht angegeben", so that text must stay unchanged.
            /// </summary>
            public string GetBelegnummer(EvidenzPoco evidenz)
            {
                // A position on a Gutschrift is described through that Gutschrift only when
                // ZuGutschrift is not set; otherwise the ZuGutschrift branch below is used.
                if (evidenz.ZuPosition != null && evidenz.ZuGutschrift == null)
                {
                    evidenz.ZuPosition = _alphascheinPositionDao.FindOneByKey(evidenz.ZuPosition);
                    if (evidenz.ZuPosition.Kopf != null)
                    {
                        evidenz.ZuPosition.Kopf = _alphascheinDao.FindOneByKey(evidenz.ZuPosition.Kopf, true);
                    }
                    if (evidenz.ZuPosition.Kopf?.Gutschrift != null)
                    {
                        switch (evidenz.ZuPosition.Kopf.Gutschrift.Typ)
                        {
                            case GutschriftTyp.GutschriftReceived:
                            case GutschriftTyp.GutschriftManual:
                                return "Gutschrift " + evidenz.ZuPosition.Kopf?.Belegnummer + " vom " + (evidenz.ZuPosition.Kopf?.Belegdatum).Value.ToString("dd.MM.yyyy");
                            case GutschriftTyp.LastschriftReceived:
                            case GutschriftTyp.LastschriftManual:
                                return "Lastschrift " + evidenz.ZuPosition.Kopf?.Belegnummer + " vom " + (evidenz.ZuPosition.Kopf?.Belegdatum).Value.ToString("dd.MM.yyyy");
                        }
                        // Gutschrift types other than the four listed get "???".
                        return "???";
                    }
                    if (evidenz.ZuPosition.Kopf.Typ == AlphascheinTyp.Received)
                    {
                        return "Wareneingang " + evidenz.ZuPosition.Kopf?.Belegnummer;
                    }
                    return "Lieferschein " + evidenz.ZuPosition.Kopf?.Belegnummer + " vom " + evidenz.ZuPosition.Kopf?.Belegdatum.ToString("dd.MM.yyyy");
                }
                else if (evidenz.ZuAlphaschein != null)
                {
                    evidenz.ZuAlphaschein = _alphascheinDao.FindOneByKey(evidenz.ZuAlphaschein, true);
                    // A directly referenced Tageslieferschein takes precedence over the one
                    // attached to the Alphaschein.
                    if (evidenz.ZuTageslieferschein != null)
                    {
                        evidenz.ZuTageslieferschein = _tageslieferscheinDao.FindOneByKey(evidenz.ZuTageslieferschein, true);
                        return "Sammellieferschein " + evidenz.ZuTageslieferschein.Belegnummer + " vom " + evidenz.ZuTageslieferschein.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else if (evidenz.ZuAlphaschein.Tageslieferschein != null)
                    {
                        evidenz.ZuAlphaschein.Tageslieferschein = _tageslieferscheinDao.FindOneByKey(evidenz.ZuAlphaschein.Tageslieferschein, true);
                        // The label follows the Tageslieferschein type: Invoiced names a Rechnung,
                        // Received gives "???", any other type a Sammellieferschein.
                        if (evidenz.ZuAlphaschein.Tageslieferschein.Typ == TageslieferscheinTyp.Invoiced)
                        {
                            return "Rechnung " + evidenz.ZuAlphaschein.Tageslieferschein.Belegnummer + " vom " + evidenz.ZuAlphaschein.Tageslieferschein.Belegdatum.ToString("dd.MM.yyyy");
                        }
                        else if (evidenz.ZuAlphaschein.Tageslieferschein.Typ == TageslieferscheinTyp.Received)
                        {
                            return "???";
                        }
                        return "Sammellieferschein " + evidenz.ZuAlphaschein.Tageslieferschein.Belegnummer + " vom " + evidenz.ZuAlphaschein.Tageslieferschein.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        return "???";
                    }
                }
                else if (evidenz.ZuTageslieferschein != null)
                {
                    // An Invoiced Tageslieferschein is named itself; otherwise its Rechnung Kopf
                    // is used when present, and only the Mindermenge case adds a date without one.
                    evidenz.ZuTageslieferschein = _tageslieferscheinDao.FindOneByKey(evidenz.ZuTageslieferschein, true);
                    if (evidenz.ZuTageslieferschein.Typ == TageslieferscheinTyp.Invoiced)
                    {
                        return "Rechnung " + evidenz.ZuTageslieferschein.Belegnummer + " vom " + evidenz.ZuTageslieferschein.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else if (evidenz.ZuTageslieferschein.Kopf != null)
                    {
                        evidenz.ZuTageslieferschein.Kopf = _rechnungDao.FindOneByKey(evidenz.ZuTageslieferschein.Kopf, true);
                        return "Rechnung " + evidenz.ZuTageslieferschein.Kopf.Belegnummer + " vom " + evidenz.ZuTageslieferschein.Kopf.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else if (evidenz.ZuschlagTyp == ZuschlagTyp.Mindermenge)
                    {
                        return "Sammellieferschein " + evidenz.ZuTageslieferschein.Belegnummer + " vom " + evidenz.ZuTageslieferschein.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        return "Sammellieferschein " + evidenz.ZuTageslieferschein.Belegnummer;
                    }
                }
                else if (evidenz.ZuGutschrift != null)
                {
                    // Without a position the Gutschrift's Rechnung names the Beleg; with one, the
                    // Gutschrift itself named by its type.
                    evidenz.ZuGutschrift = _gutschriftDao.FindOneByKey(evidenz.ZuGutschrift);
                    if (evidenz.ZuPosition == null)
                    {
                        evidenz.ZuGutschrift.Kopf = _rechnungDao.FindOneByKey(evidenz.ZuGutschrift.Kopf, true);
                        return "Rechnung " + evidenz.ZuGutschrift.Kopf?.Belegnummer + " vom " + evidenz.ZuGutschrift.Kopf?.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    else if (evidenz.ZuPosition != null)
                    {
                        evidenz.ZuPosition = _alphascheinPositionDao.FindOneByKey(evidenz.ZuPosition);
                        var typInWort = evidenz.ZuGutschrift.Typ == GutschriftTyp.GutschriftReceived ||
                                        evidenz.ZuGutschrift.Typ == GutschriftTyp.GutschriftManual
                            ? "Gutschrift"
                            : "Lastschrift";
                        return typInWort + " " + evidenz.ZuGutschrift.Belegnummer + " vom " + evidenz.ZuGutschrift.Belegdatum.ToString("dd.MM.yyyy");
                    }
                    return "???";
                }
                else if (evidenz.ZuRetoure != null)
                {
                    // Retoure references are resolved through the retoure service, not a DAO.
                    evidenz.ZuRetoure = _retoureService.FindOneByKey(evidenz.ZuRetoure);
                    return "Retoure " + evidenz.ZuRetoure.Vorgangsnummer + (evidenz.ZuRetoure.ExterneNummer != null ? " (Ext.Nr. " + evidenz.ZuRetoure.ExterneNummer + ")" : "") + " vom " + evidenz.ZuRetoure.DatumErstellt.ToString("dd.MM.yyyy");
                }
                // Returned when the Evidenz references no Beleg at all.
                return "nicht angegeben";
            }

            /// <summary>
            /// Builds the description of what an Evidenz refers to. fromBemerkung is true only in
            /// the last branch, where no reference exists and Bemerkung stands in for the article.
            /// GetTextualSummary then skips printing Bemerkung a second time. Manual positions also
            /// use Bemerkung but keep fromBemerkung false. A null description ends up as an empty
            /// string.
            /// </summary>
            public string GetBezeichnung(EvidenzPoco evidenz, out bool fromBemerkung)
            {
                string bsposName = null;
                fromBemerkung = false;
                if (evidenz.ZuPosition != null)
                {
                    if (evidenz.ZuPosition.IstManuelleEvidenzPosition)
                    {
                        bsposName = evidenz.Bemerkung;
                    }
                    else
                    {
                        bsposName = evidenz.ZuPosition.Bezeichnung;
                    }

                    // With a null name, += starts the text at the comma of the PZN suffix.
                    if (evidenz.ZuPosition.PZN.HasValue)
                    {
                        bsposName += string.Format(", PZN {0}", evidenz.ZuPosition.PZN);
                    }

                    if (!string.IsNullOrEmpty(evidenz.ZuPosition.Charge))
                    {
                        // The charge is appended except for that one fixed value and for values
                        // starting with "@"; in those cases only a null name is turned into an
                        // empty string.
                        switch (evidenz.ZuPosition.Charge)
                        {
                            case "0000000001":
                                bsposName = bsposName ?? "";
                                break;
                            default:
                                if (evidenz.ZuPosition.Charge.StartsWith("@")) //Altdaten mit falsch umgewandelter Charge
                                {
                                    bsposName = bsposName ?? "";
                                }
                                else
                                {
                                    bsposName += ", Charge " + evidenz.ZuPosition.Charge;
                                }

                                break;
                        }
                    }
                }
                else if (evidenz.ZuAlphaschein != null && evidenz.ZuTageslieferschein != null)
                {
                    // Shows ZuschlagTyp and the last three characters of the Alphaschein
                    // Belegnummer; example: Belegnummer 12345 gives "LS ...345". Shorter numbers
                    // are shown whole.
                    bsposName = evidenz.ZuschlagTyp + "  LS ..." + (evidenz.ZuAlphaschein.Belegnummer?.Length >= 3 ? evidenz.ZuAlphaschein.Belegnummer.Substring(evidenz.ZuAlphaschein.Belegnummer.Length - 3) : evidenz.ZuAlphaschein.Belegnummer);
                }
                else if (evidenz.ZuAlphaschein != null)
                {
                    if (evidenz.ZuAlphaschein.IstManuelleEvidenzPosition)
                    {
                        bsposName = evidenz.Bemerkung;
                    }
                    else
                    {
                        bsposName = "Lieferschein " + evidenz.ZuAlphaschein.Belegnummer;
                    }
                }
                else if (evidenz.ZuTageslieferschein != null)
                {
                    if (evidenz.ZuTageslieferschein.IstManuelleEvidenzPosition)
                    {
                        bsposName = evidenz.Bemerkung;
                    }
                    else
                    {
                        bsposName = "Sammellieferschein " + evidenz.ZuTageslieferschein.Belegnummer;
                        if (evidenz.ZuschlagTyp == ZuschlagTyp.Mindermenge)
                        {
                            bsposName = "Mindermengenzuschlag";
                        }
                    }
                }
                else if (evidenz.ZuGutschrift != null)
                {
                    if (evidenz.ZuGutschrift.IstManuelleEvidenzPosition)
                    {
                        bsposName = evidenz.Bemerkung;
                    }
                    else if (evidenz.ZuGutschrift.Typ == GutschriftTyp.GutschriftInvoicePosition)
                    {
                        bsposName = "Gutschrift " + evidenz.ZuGutschrift.Belegnummer;
                    }
                    else if (evidenz.ZuGutschrift.Typ == GutschriftTyp.LastschriftInvoicePosition)
                    {
                        bsposName = "Lastschrift " + evidenz.ZuGutschrift.Belegnummer;
                    }
                }
                else
                {
                    bsposName = evidenz.Bemerkung ?? "(unbekannter Artikel)";
                    fromBemerkung = true;
                }
                return bsposName ?? "";
            }

            /// <summary>
            /// Builds the request sentence for the art of the Evidenz. A missing Beleg ("nicht
            /// angegeben") appends a request to call. A position for which IsSuchtgift returns true
            /// replaces the whole sentence with a call request. For Gutschrift and Lastschrift, a
            /// Wertdifferenz reason changes the wording. Nachlieferung without Menge and Gutschrift
            /// or Lastschrift without Betrag give null; other arts give an empty string.
            /// </summary>
            public string GetForderung(EvidenzPoco evidenz, Func<AlphascheinPositionPoco,bool> IsSuchtgift)
            {
                string requestMessage = null;
                switch (evidenz.Art)
                {
                    case EvidenzArt.Nachlieferung:
                    {
                        // IsSuchtgift is called only when a Beleg exists, and it receives
                        // ZuPosition, which may be null.
                        if (evidenz.Menge != null)
                        {
                            requestMessage = $"Wir ersuchen daher um eine kostenlose Nachlieferung von {evidenz.Menge:#,#} Stk.";
                            if (GetBelegnummer(evidenz) == "nicht angegeben")
                            {
                                requestMessage += "\n\nBitte nehmen Sie telefonisch Kontakt mit uns auf!";
                            }
                            else if (IsSuchtgift(evidenz.ZuPosition))
                            {
                                requestMessage = "Bitte nehmen Sie wegen der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                            }
                        }
                    }
                    break;
                    case EvidenzArt.Gutschrift:
                    {
                        // A Gutschrift tied to a Retoure gets no request text.
                        if (evidenz.ZuRetoure == null)
                        {
                            if (evidenz.Betrag != null)
                            {
                                if (evidenz.Menge != null)
                                {
                                    requestMessage = $"Wir ersuchen daher um eine Gutschrift über € {evidenz.Betrag:#,0.00} ({evidenz.Menge:#,#} Stk).";
                                }
                                else
                                {
                                    requestMessage = $"Wir ersuchen daher um eine Gutschrift über € {evidenz.Betrag:#,0.00}.";
                                }

                                // Wertdifferenz holds when Reklamationsgrund equals the
                                // Description of a reason flagged IsWertdifferenz in the list for
                                // hatArtikel false.
                                var wertdifferenz = _evidenzService.ReklamationsgruendeFor(EvidenzArt.Gutschrift, false).Where(r => r.IsWertdifferenz).Any(r => r.Description == evidenz.Reklamationsgrund);
                                if (GetBelegnummer(evidenz) == "nicht angegeben")
                                {
                                    requestMessage += "\n\nBitte nehmen Sie telefonisch Kontakt mit uns auf!";
                                }
                                else
                                {
                                    // For a Suchtgift position with a Wertdifferenz, the sentence
                                    // is replaced by a call request naming both; without one, it
                                    // names only the Suchtgift position.
                                    var suchtie = IsSuchtgift(evidenz.ZuPosition);
                                    if (wertdifferenz)
                                    {
                                        if (suchtie)
                                        {
                                            requestMessage = "Bitte nehmen Sie wegen der Wertdifferenz an der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                                        }
                                        else
                                        {
                                            requestMessage += "\n\nBitte nehmen Sie wegen der Wertdifferenz telefonisch Kontakt mit uns auf!";
                                        }
                                    }
                                    else
                                    {
                                        if (suchtie)
                                        {
                                            requestMessage = "Bitte nehmen Sie wegen der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                    case EvidenzArt.Retoure:
                    {
                        // A Retoure always produces a sentence, even when Menge is null.
                        requestMessage = $"Wir senden Ihnen daher {evidenz.Menge:#,#.#} Stk retour (Retourenanmeldung).";
                        if (GetBelegnummer(evidenz) == "nicht angegeben")
                        {
                            requestMessage += "\n\nBitte nehmen Sie telefonisch Kontakt mit uns auf!";
                        }
                        else if (IsSuchtgift(evidenz.ZuPosition))
                        {
                            requestMessage = "Bitte nehmen Sie wegen der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                        }
                    }
                    break;
                    case EvidenzArt.Lastschrift:
                    {
                        if (evidenz.Betrag != null)
                        {
                            if (evidenz.Menge != null)
                            {
                                requestMessage = $"Wir ersuchen daher um eine Lastschrift über € {evidenz.Betrag:#,0.00} ({evidenz.Menge:#,#} Stk).";
                            }
                            else
                            {
                                requestMessage = $"Wir ersuchen daher um eine Lastschrift über € {evidenz.Betrag:#,0.00}.";
                            }

                            var wertdifferenz = _evidenzService.ReklamationsgruendeFor(EvidenzArt.Lastschrift, false).Where(r => r.IsWertdifferenz).Any(r => r.Description == evidenz.Reklamationsgrund);
                            if (GetBelegnummer(evidenz) == "nicht angegeben")
                            {
                                requestMessage += "\n\nBitte nehmen Sie telefonisch Kontakt mit uns auf!";
                            }
                            else
                            {
                                var suchtie = IsSuchtgift(evidenz.ZuPosition);
                                if (wertdifferenz)
                                {
                                    if (suchtie)
                                    {
                                        requestMessage = "Bitte nehmen Sie wegen der Wertdifferenz an der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                                    }
                                    else
                                    {
                                        requestMessage += "\n\nBitte nehmen Sie wegen der Wertdifferenz telefonisch Kontakt mit uns auf!";
                                    }
                                }
                                else
                                {
                                    if (suchtie)
                                    {
                                        requestMessage = "Bitte nehmen Sie wegen der Suchtgiftposition telefonisch Kontakt mit uns auf!";
                                    }
                                }
                            }
                        }
                    }
                    break;
                    default:
                        return "";
                }
                return requestMessage;
            }

            private AgendaArt GetArtFor(EvidenzPoco evidenz)
            {
                switch (evidenz.Art)
                {
                    case EvidenzArt.Nachlieferung:
                        return AgendaArt.Nachlieferung;
                    case EvidenzArt.Gutschrift:
                        return AgendaArt.Gutschrift;
                    case EvidenzArt.Retoure:
                        // This flag is the only way a Retoure Evidenz maps to different agenda
                        // arts.
                        return _handleRetoureAsMail ? AgendaArt.Retoure : AgendaArt.RetoureAnlegen;
                    case EvidenzArt.Lastschrift:
                        return AgendaArt.Lastschrift;
                    default:
                        throw new ArgumentException("Unbekannte Evidenzart.");
                }
            }

            /// <summary>
            /// Sets the agenda Art and writes its Aufgabe text from the Evidenz art, description,
            /// Menge or Betrag, Reklamationsgrund and Id.
            /// </summary>
            private void SetBezeichnungArt(AgendaPoco agenda, EvidenzPoco evidenz)
            {
                // The prefix uses the enum member names through ToString, so renaming an
                // EvidenzArt member changes these texts.
                var artS = "";
                if (evidenz.Art == EvidenzArt.Nachlieferung)
                {
                    artS = "Kostenlose " + evidenz.Art;
                }
                else if (evidenz.Art == EvidenzArt.Gutschrift)
                {
                    artS = evidenz.Art.ToString();
                }
                else if (evidenz.Art == EvidenzArt.Retoure)
                {
                    artS = evidenz.Art + " ohne Entgelt";
                }
                else if (evidenz.Art == EvidenzArt.Lastschrift)
                {
                    artS = evidenz.Art.ToString();
                }
                agenda.Art = GetArtFor(evidenz);

                var body = GetBezeichnung(evidenz, out var fromBemerkung);
                var rekl = !string.IsNullOrWhiteSpace(evidenz.Reklamationsgrund) ? $"\nReklamationsgrund: {evidenz.Reklamationsgrund}" : "";

                if (evidenz.Art == EvidenzArt.Nachlieferung)
                {
                    agenda.Aufgabe = $"{artS} über {evidenz.Menge:N0}x {body} anfordern.{rekl}\n" +
                        $"Evidenz: {evidenz.Id}";
                }
                else if (evidenz.Art == EvidenzArt.Gutschrift || evidenz.Art == EvidenzArt.Lastschrift)
                {
                    // For a Gutschrift or Lastschrift tied to a Retoure, the Menge comes from the
                    // Evidenz, or from the Retoure when the Evidenz has none, and the text asks to
                    // register it.
                    if (evidenz.ZuRetoure != null)
                    {
                        var menge = evidenz.Menge != null ? $" {evidenz.Menge:N0}x " : $" {evidenz.ZuRetoure.Menge:N0}x ";
                        agenda.Aufgabe = $"{artS} über {menge} {body} anmelden.{rekl}\n" +
                            $"Evidenz: {evidenz.Id}";
                    }
                    else
                    {
                        if (evidenz.ZuPosition == null)
                        {
                            var menge = "";
                            agenda.Aufgabe = $"{artS} über € {evidenz.Betrag:N2} für {menge}{body} anfordern.{rekl}\n" +
                                $"Evidenz: {evidenz.Id}";
                        }
                        else
                        {
                            // Menge comes from the Evidenz, then from a non-zero position Menge,
                            // otherwise it is left out.
                            var menge = evidenz.Menge != null ? $" {evidenz.Menge:N0}x " :
                                evidenz.ZuPosition.Menge != 0 ? $" {evidenz.ZuPosition.Menge:N0}x " :
                                " ";
                            agenda.Aufgabe = $"{artS} über € {evidenz.Betrag:N2} für{menge}{body} anfordern.{rekl}\n" +
                                $"Evidenz: {evidenz.Id}";
                        }
                    }
                }
                else if (evidenz.Art == EvidenzArt.Retoure)
                {
                    // The Art set above from _handleRetoureAsMail chooses between the text for
                    // registering the return and the text for creating it in the WaWi.
                    if (agenda.Art == AgendaArt.Retoure)
                    {
                        agenda.Aufgabe = $"{artS} von {evidenz.Menge:N0}x {body} anmelden.{rekl}\n" +
                            $"Evidenz: {evidenz.Id}";
                    }
                    else
                    {
                        agenda.Aufgabe = $"{artS} von {evidenz.Menge:N0}x {body} in der WaWi anlegen.{rekl}\n" +
                            $"Evidenz: {evidenz.Id}";
                    }
                }
            }
        }

        /// <summary>
        /// Returns fixed reason lists per art. hatArtikel matters only for Gutschrift and
        /// Lastschrift: without an article only the Wertdifferenz reason remains. GetForderung
        /// relies on the IsWertdifferenz flag set here. An unknown art gives an empty list.
        /// </summary>
        public List<ReklamationsGrund> ReklamationsgruendeFor(EvidenzArt evidenzArt, bool hatArtikel)
        {
            switch (evidenzArt)
            {
                case EvidenzArt.Nachlieferung:
                    return new List<ReklamationsGrund>
                           {
                               new ReklamationsGrund("Artikel fehlt"),
                               new ReklamationsGrund {Name = "falscher Artikel", Description="falscher Artikel geliefert"}
                           };
                case EvidenzArt.Gutschrift:
                    if (hatArtikel)
                    {
                        return new List<ReklamationsGrund>
                               {
                                   new ReklamationsGrund("Artikel beschädigt"),
                                   new ReklamationsGrund("Artikel fehlt"),
                                   new ReklamationsGrund {Name = "falscher Artikel", Description="falscher Artikel geliefert"},
                                   new ReklamationsGrund("Wertdifferenz") {IsWertdifferenz = true}
                               };
                    }
                    else
                    {
                        return new List<ReklamationsGrund>
                               {
                                   new ReklamationsGrund("Wertdifferenz") {IsWertdifferenz = true}
                               };
                    }
                case EvidenzArt.Retoure:
                    return new List<ReklamationsGrund>
                           {
                               new ReklamationsGrund {Name="falscher Artikel", Description= "falscher Artikel geliefert"},
                               new ReklamationsGrund("Überlieferung"),
                           };
                case EvidenzArt.Lastschrift:
                    if (hatArtikel)
                    {
                        return new List<ReklamationsGrund>
                               {
                                   new ReklamationsGrund {Name = "falscher Artikel", Description="falscher Artikel geliefert"},
                                   new ReklamationsGrund("Überlieferung"),
                                   new ReklamationsGrund("Wertdifferenz") {IsWertdifferenz = true}
                               };
                    }
                    else
                    {
                        return new List<ReklamationsGrund>
                               {
                                   new ReklamationsGrund("Wertdifferenz") {IsWertdifferenz = true}
                               };
                    }
                default:
                    return new List<ReklamationsGrund>();
            }
        }

        /// <summary>
        /// When the stored art differs from the new one, the old match rows are deleted first,
        /// looked up by EvidenzRetoure if the old art was Retoure. Those rows were built for the
        /// old art. The rest goes through CreateUpdateDeleteEvidenz. ArgumentException and
        /// InvalidOperationException are rethrown as they are; any other exception is wrapped in a
        /// new Exception with the same message as the log entry.
        /// </summary>
        public List<AgendaPoco> UpdateEvidenz(EvidenzPoco evidenz)
        {
            // The transaction starts before the try, so a failure in BeginTransaction itself is
            // not rolled back here.
            _txManager.BeginTransaction(IsolationLevel.ReadCommitted);
            List<AgendaPoco> ergebnis;
            try
            {
                var evenzAlt = _evidenzDao.FindOneByKey(evidenz, true);
                if (evenzAlt != null && evidenz.Art != evenzAlt.Art)
                {
                    var evidenzMatches = evenzAlt.Art == EvidenzArt.Retoure
                        ? _evidenzMatchDao.FindByFKeyEvidenzRetoure(evenzAlt)
                        : _evidenzMatchDao.FindByFKeyEvidenz(evenzAlt);
                    _evidenzMatchDao.Delete(evidenzMatches);
                }

                ergebnis = CreateUpdateDeleteEvidenz(evidenz);
                _txManager.CommitTransaction();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                _logger?.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw;
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw new Exception("Fehler beim Aktualisieren der Evidenzen", e);
            }

            return ergebnis;
        }

        /// <summary>
        /// Builds the plain text for an agenda entry: Beleg label, position description,
        /// Reklamationsgrund, a Bemerkung and the request sentence. An entry without ZuEvidenz
        /// throws ArgumentException. A helper without hooks is enough because only its text methods
        /// are used. Those methods reload references onto agendaPoco.ZuEvidenz.
        /// </summary>
        public string GetTextualSummary(AgendaPoco agendaPoco, bool useEvidenzBemerkung)
        {
            if (agendaPoco.ZuEvidenz == null)
            {
                throw new ArgumentException();
            }

            var aghelper = new AgendaHelper(this, false);
            var sb = new System.Text.StringBuilder();

            // GetBelegnummer runs first and replaces the Evidenz's references with loaded records
            // that the later text calls then read.
            var belegnr = aghelper.GetBelegnummer(agendaPoco.ZuEvidenz);
            sb.AppendLine("Beleg: " + belegnr);
            sb.AppendLine();
            var namePos = aghelper.GetBezeichnung(agendaPoco.ZuEvidenz, out var artikelnameFromBemerkung);
            if (agendaPoco.ZuEvidenz.ZuPosition == null)
            {
                sb.AppendLine("Position: " + namePos);
            }
            else if (agendaPoco.ZuEvidenz.ZuPosition.IstManuelleEvidenzPosition)
            {
                sb.AppendLine("Manuelle Position: " + namePos);
            }
            else if (agendaPoco.ZuEvidenz.ZuPosition.Menge == 0.00M)
            {
                sb.AppendLine("Position: " + namePos);
            }
            else
            {
                sb.AppendLine("Position: " + namePos);
            }
            sb.AppendLine();

            if (!string.IsNullOrWhiteSpace(agendaPoco.ZuEvidenz.Reklamationsgrund))
            {
                sb.AppendLine("Reklamationsgrund: " + agendaPoco.ZuEvidenz.Reklamationsgrund);
            }

            // The Evidenz Bemerkung is printed only when requested and not already used as the
            // description. The agenda's own Bemerkung is printed only when the Evidenz Bemerkung
            // is not requested.
            if (artikelnameFromBemerkung == false && useEvidenzBemerkung && !string.IsNullOrEmpty(agendaPoco.ZuEvidenz.Bemerkung))
            {
                sb.AppendLine("Bemerkung: " + agendaPoco.ZuEvidenz.Bemerkung);
            }
            else if (!useEvidenzBemerkung && !string.IsNullOrEmpty(agendaPoco.Bemerkung))
            {
                sb.AppendLine("Bemerkung: " + agendaPoco.Bemerkung);
            }

            sb.AppendLine();
            var forderung = aghelper.GetForderung(agendaPoco.ZuEvidenz,_artikelService.IsSuchtgiftPos);
            sb.Append(forderung);

            return sb.ToString();
        }

        /// <summary>
        /// Adds the Belege reachable from the start Evidenzen to the sets of belegkette. An
        /// Alphaschein contributes its Tageslieferschein; a Received one also goes to
        /// EinzelRechnungIds while unreleased, and an ExpectedInvoice one goes there directly.
        /// Tageslieferschein and Gutschrift references add their Kopf to SammelRechnungIds.
        /// Positions add their Gutschrift or Alphaschein. Gutschriften are split into Gutschrift
        /// and Lastschrift sets through the lazily resolved service.
        /// </summary>
        public void FillBelegkette(BelegketteCache belegkette, EvidenzPoco[] startBelege)
        {
            // A position on a Gutschrift adds that Gutschrift to the pending set; any other
            // position adds its Alphaschein head. A null position is ignored.
            void ProcessAlphascheinPositionRelation(AlphascheinPositionPoco pos, HashSet<GutschriftPoco> gutschriftPocos, BelegketteCache belegketteInfo)
            {
                if (pos != null)
                {
                    var foundPos = _alphascheinPositionDao.FindOneByKey(pos);
                    var foundKopf = _alphascheinDao.FindOneByKey(foundPos.Kopf);
                    if (foundKopf.Gutschrift != null)
                    {
                        gutschriftPocos.Add(foundKopf.Gutschrift);
                    }
                    else
                    {
                        belegketteInfo.AlphascheinIds.Add(foundPos.Kopf);
                    }
                }
            }
            // Collects Gutschriften across all start Evidenzen; the set keeps growing over the
            // loop.
            var gutschriftPOcos = new HashSet<GutschriftPoco>();
            foreach (var evidenz in startBelege)
            {
                if (evidenz.ZuAlphaschein != null)
                {
                    var foundAlphaschein = _alphascheinDao.FindOneByKey(evidenz.ZuAlphaschein);
                    var foundTsKopf = _tageslieferscheinDao.FindOneByKey(foundAlphaschein.Tageslieferschein, true);
                    if (foundTsKopf.Typ == Model.TageslieferscheinTyp.Received)
                    {
                        belegkette.TageslieferscheinIds.Add(foundTsKopf);
                        if (!foundTsKopf.FreigegebenAm.HasValue)
                        {
                            belegkette.EinzelRechnungIds.Add(foundTsKopf);
                        }
                    }
                    else if (foundTsKopf.Typ == Model.TageslieferscheinTyp.ExpectedInvoice)
                    {
                        belegkette.EinzelRechnungIds.Add(foundTsKopf);
                    }
                }

                if (evidenz.ZuTageslieferschein != null)
                {
                    var foundTl = _tageslieferscheinDao.FindOneByKey(evidenz.ZuTageslieferschein);
                    belegkette.SammelRechnungIds.Add(foundTl.Kopf);
                }

                if (evidenz.ZuGutschrift != null)
                {
                    var foundGs = _gutschriftDao.FindOneByKey(evidenz.ZuGutschrift);
                    belegkette.SammelRechnungIds.Add(foundGs.Kopf);
                }

                // The referenced position, the ErledigtDurch position and the ZuUeberlieferung
                // position are all followed the same way.
                ProcessAlphascheinPositionRelation(evidenz.ZuPosition, gutschriftPOcos, belegkette);
                ProcessAlphascheinPositionRelation(evidenz.ErledigtDurch, gutschriftPOcos, belegkette);
                ProcessAlphascheinPositionRelation(evidenz.ZuUeberlieferung, gutschriftPOcos, belegkette);

                // The split runs after each Evidenz over the whole accumulated set. UnionWith
                // makes entries that were split again have no further effect.
                var splitted = _gutschriftService.Value.SplitGutschriftenLastschriften(gutschriftPOcos);
                belegkette.GutschriftIds.UnionWith(splitted.Item1);
                belegkette.LastschriftIds.UnionWith(splitted.Item2);
            }
        }
    }
}
