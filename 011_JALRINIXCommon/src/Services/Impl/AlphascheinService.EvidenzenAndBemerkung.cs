/*
 * Persists evidence entries (Evidenzen) either on an Alphaschein position or on the Alphaschein
 * header, and writes release remarks (FreigabeBemerkung) directly onto stored records. The
 * position-level UpdateEvidenzen first makes sure a stored target position exists, through
 * EnsureSingleErwartetePosInDb or PersistPosBelow, both of which insert a copied expected position
 * and move matches onto it. It then links each evidence to that position and passes it to the
 * evidence service, collecting the agenda entries it returns. The header-level UpdateEvidenzen
 * links evidences to the Alphaschein, a Tageslieferschein or both, depending on the surcharge or
 * difference kind. Every public method runs in one transaction on _txManager that is committed at
 * the end and rolled back on any exception before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Exceptions;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        /// <summary>
        /// Update Evidenzen zu Alphaschein
        /// </summary>
        /// <param name="evidenzen">die zu aktualisierenden Evidenzen; übergebene Evidenzen dürfen keine Positionseigenschaften gesetzt haben (außer, wenn es eine zentrale Evidenz ist)</param>
        /// <param name="alphascheinPosition">Alphascheinposition zu der die Evidenzen hinzugefügt werden sollen</param>
        /// <param name="rekoLieferant">RekoLieferant zu dem die Evidenzen hinzugefügt werden soll, falls noch nicht angelegt</param>
        /// <param name="AgendaErstellt">Liste der Evidenzen in der Übergebenen Liste von Evidenzen bei denen ein Agendaeintrag erstellt wurde</param>
        /// <returns>Alphascheinpositionspoco falls gerade aus einer persistierten Evidenzen eine neue Posten-Position angelegt wurde und diese Position in der weiteren Verarbeitung beachtet werden sollte</returns>
        public AlphascheinPositionPoco UpdateEvidenzen(ArchiveNodePoco rekoLieferant, AlphascheinPositionPoco alphascheinPosition, List<EvidenzPoco> evidenzen, out bool newPositionsEligibleForMatching, out IEnumerable<AgendaPoco> AgendaErstellt)
        {
            // Callers get null rather than an empty sequence when no agenda entry was created,
            // including on the early-return paths.
            AgendaErstellt = null;
            // Only EnsureSingleErwartetePosInDb sets this, and only when it inserted a new
            // expected position; on every other path the method returns null.
            AlphascheinPositionPoco returnPosition = null;
            newPositionsEligibleForMatching = false;
            var positionAgendaErstellt = new List<AgendaPoco>();
            try
            {
                // All inserts, evidence changes and the final matching share this transaction, so
                // any failure undoes the whole update, including positions inserted along the way.
                _txManager.BeginTransaction(IsolationLevel.ReadCommitted);
                // A manual evidence position that is not yet stored is inserted first, so the
                // evidences below point at a row with a real Id.
                if (alphascheinPosition.IstManuelleEvidenzPosition && alphascheinPosition.Id == 0)
                {
                    _alphascheinPositionDao.Insert(alphascheinPosition);
                }

                // Ob die Evidenzen auf eine (Alphaschein-)Position oder Überlieferung geht macht die Verarbeitung extrem kompliziert.
                // Deshalb gehen wir immer von einer Alphascheinposition als Hauptziel für persistierte Evidenzen aus.
                if (alphascheinPosition.Ueberlieferungen == null || !alphascheinPosition.Ueberlieferungen.Any())
                {
                    // This is the position the evidences are attached to; the branches below may
                    // replace it with a freshly inserted expected position.
                    var posErwartet = alphascheinPosition;
                    // An unsaved expected position is only materialized when there is at least one
                    // non-empty evidence to store on it.
                    if (posErwartet.IstErwarteteAlphaPos && posErwartet.Id == 0)
                    {
                        if (evidenzen.Any(e => !_evidenzService.IsEmptyEvidenz(e)))
                        {
                            (_, posErwartet, returnPosition) = EnsureSingleErwartetePosInDb(posErwartet);
                        }
                        else
                        {
                            // Nothing to persist: the empty transaction is committed and the
                            // method returns null, with newPositionsEligibleForMatching still
                            // false.
                            _txManager.CommitTransaction();
                            return null;
                        }
                    }
                    else if (posErwartet.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow && !posErwartet.IstErwarteteAlphaPos && evidenzen.Any(e => !_evidenzService.IsEmptyEvidenz(e)))
                    {
                        // A non-expected position shown below another one is turned into a new
                        // stored expected position. This happens only when real evidence exists.
                        // returnPosition stays null on this path.
                        posErwartet = PersistPosBelow(posErwartet);
                    }

                    foreach (var e in evidenzen)
                    {
                        // A stored evidence whose Überlieferung differs from its position belongs
                        // to the Überlieferung branch below. Because this throws
                        // InvalidOperationException, the catch block rethrows it unchanged after
                        // rollback.
                        if (e.Id != 0 && e.ZuUeberlieferung != null && e.ZuUeberlieferung.Id != e.ZuPosition.Id)
                        {
                            throw new InvalidOperationException("Für diese Evidenz existieren bereits Evidenzen mit Überlieferung. Die Überlieferungspositionen müssen beim Aktualisieren/Löschen der Evidenzen mitübergeben werden.");
                        }
                        e.ZuAlphaschein = null; // Evidenz erst mal eindeutig als Positionsevidenz kennzeichnen; Eigenschaften werden im Service ggf. aktualisiert
                        e.ZuPosition = posErwartet;
                        e.ZuUeberlieferung = null;
                        e.RekoLieferant = rekoLieferant; // Evidenz kann erst hier gesetzt werden, weil beim Anlegen eines Alphascheins nicht schon ein Reko-Lieferant vorhanden ist
                        // The evidence service decides whether the evidence is created, updated or
                        // deleted, and returns the agenda entries it produced; they are gathered
                        // for the out parameter.
                        var agenda = _evidenzService.CreateUpdateDeleteEvidenz(e);
                        positionAgendaErstellt.AddRange(agenda);

                        // Es ist der Fall möglich, dass Evidenzen an einer manuellen Position bearbeitet wurden (z.B. Evidenz gelöscht über API)
                        if (alphascheinPosition.IstManuelleEvidenzPosition && !e.IsZeroEvidenz)
                        {
                            // The label is built after the service call. When several non-zero
                            // evidences are passed, the position is updated once per evidence and
                            // the last one's text remains, e.g. Id 17, Bemerkung "Bruch",
                            // Forderung 5 gives "Evidenz 17 Bruch (5)".
                            alphascheinPosition.Bezeichnung = $"Evidenz {e.Id} {e.Bemerkung} ({e.Forderung})";
                            _alphascheinPositionDao.Update(alphascheinPosition); // Positionsbezeichnung aktualisieren
                        }
                    }

                    // Ausnahmefall: Position wird (wieder) in Evidenzen entfernt
                    var posEvidenzen = _evidenzDao.FindByFKeyZuPosition(posErwartet, false);
                    // The check runs after the loop, so it sees the state after all deletions and
                    // additions in this call.
                    if (!posEvidenzen.Any())
                    {
                        // erwartete Positionen müssen nach dem Löschen umgewandelt werden
                        if (posErwartet.IstErwarteteAlphaPos)
                        {
                            ExplicitErwartetePosToImplied(posErwartet);
                        }

                        // Tells the caller that the position no longer carries evidences and may
                        // take part in matching again.
                        newPositionsEligibleForMatching = true;
                        if (alphascheinPosition.IstManuelleEvidenzPosition && alphascheinPosition.Id != 0)
                        {
                            // A manual evidence position has no purpose without evidences, so the
                            // stored row is removed; an unsaved one needs no deletion.
                            _alphascheinPositionDao.Delete(alphascheinPosition);
                        }
                    }
                }
                else // Überlieferungen bearbeiten
                {
                    // Every Überlieferung unsaved and every evidence empty means there is nothing
                    // to store, so this exits like the empty case above.
                    if (alphascheinPosition.Ueberlieferungen.All(ap => ap.Id == 0) && evidenzen.All(e => _evidenzService.IsEmptyEvidenz(e)))
                    {
                        _txManager.CommitTransaction();
                        return null;
                    }

                    (var posEvidenz, var posFinal, returnPosition) = EnsureSingleErwartetePosInDb(alphascheinPosition);
                    // Each evidence is linked to the evidence-carrying position and to the
                    // expected position that stands for the Überlieferungen.
                    foreach (var e in evidenzen)
                    {
                        // A stored evidence without Überlieferung belongs to the plain position
                        // branch; this throws InvalidOperationException, which is rethrown
                        // unchanged.
                        if (e.Id != 0 && e.ZuUeberlieferung == null)
                        {
                            throw new InvalidOperationException("Für diese Evidenz existieren bereits Evidenzen ohne Überlieferung. Diese Situation sollte nicht auftreten dürfen, da in dem Fall Überlieferungen nicht mehr zum Alphaschein gematcht werden dürfen.");
                        }
                        e.ZuPosition = posEvidenz ?? posFinal; // CreateUpdateDeleteEvidenz braucht eine Position weil der Zeitpunkt bestimmt werden muss für den eine potentielle Nebenbuchung gemacht wird
                        e.ZuUeberlieferung = posFinal; // auf diese Alphascheinposition muss für's Matching gezeigt werden
                        e.RekoLieferant = rekoLieferant; // Evidenz kann erst hier gesetzt werden, weil beim Anlegen eines Alphascheins nicht schon ein Reko-Lieferant vorhanden ist
                        var agenda = _evidenzService.CreateUpdateDeleteEvidenz(e);
                        positionAgendaErstellt.AddRange(agenda);
                    }
                    // The same position used for ZuPosition above is checked, so the test matches
                    // where the evidences were attached.
                    var posEvidenzen = _evidenzDao.FindByFKeyZuPosition(posEvidenz ?? posFinal, false);
                    if (!posEvidenzen.Any())
                    {
                        // With no evidences left, the expected position is converted and the
                        // caller is told it is free for matching again.
                        ExplicitErwartetePosToImplied(posFinal);
                        newPositionsEligibleForMatching = true;
                    }
                }
                // Matching runs once after all evidence changes and still inside the transaction,
                // so its effects are rolled back too on failure.
                _evidenzService.PerformBelegMatching();
                _txManager.CommitTransaction();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                // Argument and invalid-operation errors are logged, rolled back and rethrown with
                // their original type so callers can tell input problems apart.
                _logger.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw;
            }
            catch (Exception e)
            {
                // Any other error is rolled back and wrapped in a plain Exception that keeps the
                // original as inner exception.
                _logger.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw new Exception("Fehler beim Aktualisieren der Evidenzen", e);
            }

            // The agenda result is only handed out after a successful commit; on failure the out
            // parameter stays null.
            if (positionAgendaErstellt.Count > 0)
            {
                AgendaErstellt = positionAgendaErstellt;
            }

            return returnPosition;
        }

        /// <summary>
        /// Persistiert eine unterhalb angezeigte Position als erwartete Alphascheinposition und hängt die zugehörigen DisplayBelow-Matches an diese um.
        /// </summary>
        /// <param name="alphaPos"></param>
        /// <returns>Neuer AlphascheinPositionPoco</returns>
        private AlphascheinPositionPoco PersistPosBelow(AlphascheinPositionPoco alphaPos)
        {
            // Id is reset to 0 so Insert creates a new row; the passed position object itself is
            // left as it was.
            var newAlphaPos = alphaPos.Copy();
            newAlphaPos.Id = 0;
            newAlphaPos.IstErwarteteAlphaPos = true;
            _alphascheinPositionDao.Insert(newAlphaPos);

            // Selects matches of the original position that refer to the goods receipt position
            // recorded in ErwarteteAlphaPosWepId and whose Art includes the DisplayBelow flag.
            // ToList fixes the set before the matches are modified.
            var displayBelowMatches = _alphascheinMatchDao.FindByFKeyAlphascheinPosition(alphaPos, true)
                .Where(m =>
                    m.WareneingangPosition?.Id == alphaPos.ErwarteteAlphaPosWepId &&
                    m.Art.HasFlag(AlphascheinMatchArt.DisplayBelow))
                .ToList();

            var i = 0;

            foreach (var match in displayBelowMatches)
            {
                // Each selected match now points to the new stored expected position instead of
                // the original one.
                match.AlphascheinPosition = newAlphaPos;
                _alphascheinMatchDao.Update(match);

                // When the original position has a remark, the goods receipt position's own remark
                // is cleared, but only if this match covers its full quantity. For example, match
                // Menge 10 against goods receipt Menge 10 clears it, while 4 of 10 keeps it.
                if (!string.IsNullOrWhiteSpace(alphaPos.FreigabeBemerkung))
                {
                    var newWep = _wareneingangPositionDao.FindOneByKey(match.WareneingangPosition, true);
                    if (match.Menge == newWep.Menge)
                    {
                        newWep.FreigabeBemerkung = null;
                        _wareneingangPositionDao.Update(newWep);
                    }
                }

                i++;
            }

            // The new position must take over at least one match. This plain Exception is wrapped
            // by UpdateEvidenzen, and its rollback also removes the inserted copy.
            if (i == 0)
            {
                throw new Exception("Keine Matches für erwartete Alphascheinposition gefunden!");
            }

            return newAlphaPos;
        }

        /// <summary>
        /// Update Evidenzen zu Alphaschein
        /// </summary>
        /// <param name="evidenzen">die zu aktualisierenden Evidenzen; übergebene Evidenzen dürfen keine Positionseigenschaften gesetzt haben (außer, wenn es eine zentrale Evidenz ist)</param>
        /// <param name="alphaschein">Alphaschein oder Belegnummer eines Alphascheins zu dem die Evidenzen hinzugefügt werden soll</param>
        /// <param name="AgendaErstellt">Liste der Evidenzen in der Übergebenen Liste von Evidenzen bei denen ein Agendaeintrag erstellt wurde</param>
        public void UpdateEvidenzen(AlphascheinPoco alphaschein, List<EvidenzPoco> evidenzen, out IEnumerable<AgendaPoco> AgendaErstellt)
        {
            AgendaErstellt = null;
            var positionAgendaErstellt = new List<AgendaPoco>();
            try
            {
                _txManager.BeginTransaction(IsolationLevel.ReadCommitted);
                // A manual header that is not yet stored is inserted first, so evidences can
                // reference it.
                if (alphaschein.IstManuelleEvidenzPosition && alphaschein.Id == 0)
                {
                    _alphascheinDao.Insert(alphaschein);
                }
                foreach (var e in evidenzen)
                {
                    // For surcharges the surcharge kind decides which records the evidence is
                    // attached to.
                    if (alphaschein.IstZuschlag)
                    {
                        switch (alphaschein.ZuschlagTyp)
                        {
                            // A minimum-quantity surcharge evidence hangs on the Tageslieferschein
                            // only. A missing Tageslieferschein throws ArgumentException, which is
                            // rethrown after rollback.
                            case ZuschlagTyp.Mindermenge:
                            {
                                e.ZuTageslieferschein = alphaschein.Tageslieferschein ??
                                                        throw new ArgumentException(
                                                            "Verweis auf Tageslieferschein fehlt");
                                e.ZuschlagTyp = ZuschlagTyp.Mindermenge;
                                break;
                            }
                            // An express-service evidence is linked to the Received Alphaschein
                            // with the same Belegnummer and to the Tageslieferschein. Single
                            // throws InvalidOperationException if there is none or more than one.
                            case ZuschlagTyp.Blitzservice:
                            {
                                e.ZuAlphaschein = _alphascheinDao
                                    .FindByBelegnummer(alphaschein.Belegnummer,
                                        new[] {AlphascheinTyp.Received}).Single();
                                e.ZuTageslieferschein = alphaschein.Tageslieferschein ??
                                                        throw new ArgumentException(
                                                            "Verweis auf Tageslieferschein fehlt");
                                e.ZuschlagTyp = ZuschlagTyp.Blitzservice;
                                break;
                            }
                            // Any other surcharge kind is rejected, which rolls back everything
                            // done for earlier evidences in the list.
                            default:
                            {
                                throw new ArgumentException("Ungültiger Zuschlagstyp");
                            }
                        }
                    }
                    else if (alphaschein.IstDifferenz)
                    {
                        // Difference documents attach their evidences to the Tageslieferschein
                        // only.
                        e.ZuTageslieferschein = alphaschein.Tageslieferschein ??
                                                throw new ArgumentException("Verweis auf Tageslieferschein fehlt");
                    }
                    else
                    {
                        // In every other case the evidence hangs on the Alphaschein itself.
                        e.ZuAlphaschein = alphaschein;
                    }

                    // Evidenz ist und bleibt eine (schwebende) Kopfevidenz, da die Position nur temporär auf diese verweist und das normale matching regeln soll
                    e.ZuPosition = null;
                    e.ZuUeberlieferung = null;
                    // RekoLieferant is checked per evidence, so an empty list never triggers this
                    // check.
                    e.RekoLieferant = alphaschein.RekoLieferant ?? throw new ArgumentException("RekoLieferant in AlphascheinPoco von muss gesetzt sein.");
                    var agenda = _evidenzService.CreateUpdateDeleteEvidenz(e);
                    positionAgendaErstellt.AddRange(agenda);
                    // The manual header's Belegnummer is overwritten with the evidence text; with
                    // several evidences the last non-zero one remains.
                    if (alphaschein.IstManuelleEvidenzPosition && !e.IsZeroEvidenz)
                    {
                        alphaschein.Belegnummer = $"Evidenz {e.Id} {e.Bemerkung} ({e.Forderung})";
                        _alphascheinDao.Update(alphaschein); // Kopfbezeichnung aktualisieren
                    }
                }

                // The header's evidences are read after the loop, so deletions made in this call
                // are already reflected.
                var kopfEvidenzen = _evidenzDao.FindByFKeyZuAlphaschein(alphaschein, false);

                // Manuelle Kopfpositionen löschen wenn keine Evidenzen mehr vorhanden
                if (!kopfEvidenzen.Any() && alphaschein.IstManuelleEvidenzPosition && alphaschein.Id != 0)
                {
                    // A stored manual header without evidences is deleted; an unsaved one needs no
                    // deletion.
                    _alphascheinDao.Delete(alphaschein);
                }

                // The agenda result below is only assigned after this commit succeeds.
                _txManager.CommitTransaction();
            }
            catch (Exception e) when(e is ArgumentException || e is InvalidOperationException)
            {
                // Same handling as the position overload: input errors keep their type, and
                // anything else is wrapped after rollback.
                _logger.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Aktualisieren der Evidenzen");
                _txManager.RollbackTransaction();
                throw new Exception("Fehler beim Aktualisieren der Evidenzen", e);
            }
            if (positionAgendaErstellt.Count > 0)
            {
                AgendaErstellt = positionAgendaErstellt;
            }
        }

        /// <summary>
        /// Bemerkung zu Alphaschein aktualisieren. Wir aktualisieren direkt am persistierten Objekt, um unabhängig vom User-Laststand zu bleiben.
        /// </summary>
        /// <param name="alphaschein"></param>
        public void UpdateBemerkung(AlphascheinPoco alphaschein)
        {
            try
            {
                // The stored record is reloaded and only FreigabeBemerkung is copied onto it, so
                // other possibly stale fields of the passed object are not written back.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                if (alphaschein.IstZuschlag)
                {
	                const string errorText = "Beim Aktualisieren der Bemerkung wurde der AlphascheinPositionZuschlagPoco nicht mehr in der Datenbank gefunden.";
                    // For a surcharge the remark lives on the one surcharge of the one position.
                    // Single throws if there is not exactly one, and that error ends in the
                    // UserFriendlyErrorException below.
                    var targetPoco = alphaschein.AlphascheinPositionen.Single().Zuschlaege.Single();
                    var persistedpoco = _alphascheinPositionZuschlagDao.FindOneByKey(targetPoco, true);
                    if (persistedpoco != null)
                    {
                        persistedpoco.FreigabeBemerkung = alphaschein.FreigabeBemerkung;
                        _alphascheinPositionZuschlagDao.Update(persistedpoco);
                    }
                    else
                    {
                        throw new Exception(errorText).
							SetToStringAsData(alphaschein).
							SetKeyAsData(targetPoco);
                    }
                }
                else
                {
	                const string errorText = "Beim Aktualisieren der Bemerkung wurde der Alphaschein nicht mehr in der Datenbank gefunden.";
                    // For all other Alphascheine the remark is stored on the header record.
                    var persistedpoco = _alphascheinDao.FindOneByKey(alphaschein, true);
                    if (persistedpoco != null)
                    {
                        persistedpoco.FreigabeBemerkung = alphaschein.FreigabeBemerkung;
                        _alphascheinDao.Update(persistedpoco);
                    }
                    else
                    {
						throw new Exception(errorText).
							SetToStringAsData(alphaschein);
                    }
                }
                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                // Every failure, including the not-found cases above, is rolled back and surfaced
                // as a UserFriendlyErrorException that keeps the original as inner exception.
                _txManager.RollbackTransaction();
				throw new UserFriendlyErrorException("Beim Speichern der Bemerkung trat ein Fehler auf.", true, e, LogLevel.Error, LogLevel.Error);            }
        }

        /// <summary>
        /// Bemerkung zu AlphascheinPosition aktualisieren. Wir aktualisieren direkt am persistierten Objekt, um unabhängig vom User-Laststand zu bleiben.
        /// </summary>
        /// <param name="position"></param>
        public void UpdateBemerkung(AlphascheinPositionPoco position)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // An unsaved position has no row of its own, so its remark is stored on the goods
                // receipt position referenced by ErwarteteAlphaPosWepId. A key-only poco is enough
                // for the lookup.
                if (position.NotPersisted)
                {
                    var persistedpoco = _wareneingangPositionDao.FindOneByKey(new WareneingangPositionPoco() { Id = position.ErwarteteAlphaPosWepId }, false);
                    if (persistedpoco != null)
                    {
                        persistedpoco.FreigabeBemerkung = position.FreigabeBemerkung;
                        _wareneingangPositionDao.Update(persistedpoco);
                    }
                    else
                    {
                        var e = new Exception("Beim Aktualisieren der Bemerkung wurde die WareneingangPosition nicht mehr in der Datenbank gefunden.");
                        // The goods receipt Id is put into the exception data so the missing
                        // record can be identified.
                        e.Data.Add("WareneingangPositionPoco", position.ErwarteteAlphaPosWepId.ToString());
                        throw e;
                    }
                }
                else
                {
                    // A stored position gets the remark written onto its reloaded database record.
                    var persistedpoco = _alphascheinPositionDao.FindOneByKey(position, true);
                    if (persistedpoco != null)
                    {
                        persistedpoco.FreigabeBemerkung = position.FreigabeBemerkung;
                        _alphascheinPositionDao.Update(persistedpoco);
                    }
                    else
                    {
                        throw new Exception("Beim Aktualisieren der Bemerkung wurde die AlphascheinPosition nicht mehr in der Datenbank gefunden.").
                            SetToStringAsData(position);
                    }
                }

                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                // Same handling as the header overload: rollback, then wrap into a user-facing
                // error.
                _txManager.RollbackTransaction();
                throw new UserFriendlyErrorException("Beim Speichern der Bemerkung trat ein Fehler auf.", true, e, LogLevel.Error, LogLevel.Error); 
            }
        }

        /// <summary>
        /// Returns the stored position that carries the evidences (or null), the expected position
        /// that represents the stack in the database, and that same position again only if it was
        /// newly inserted here.
        /// </summary>
        private (AlphascheinPositionPoco posEvidenzen, AlphascheinPositionPoco posFinal, AlphascheinPositionPoco returnPosition) EnsureSingleErwartetePosInDb(
            AlphascheinPositionPoco alphascheinPosition)
        {
            AlphascheinPositionPoco posEvidenzen;
            IEnumerable<AlphascheinPositionPoco> posStapel;
            // An unsaved or already expected position forms a one-element stack by itself.
            // Otherwise the stored position carries the evidences and its Überlieferungen form the
            // stack.
            if (alphascheinPosition.Id == 0 || alphascheinPosition.IstErwarteteAlphaPos)
            {
                posEvidenzen = null;
                posStapel = new List<AlphascheinPositionPoco>() { alphascheinPosition };
            }
            else
            {
                posEvidenzen = alphascheinPosition;
                posStapel = alphascheinPosition.Ueberlieferungen;
            }

            if (!posStapel.All(a => a.IstErwarteteAlphaPos))
            {
                throw new ArgumentException("Alle Positionen, bis auf die erste Position müssen erwartete Alphascheinpositionen sein.");
            }

            // Ids {0,0} pass and {5,0} fail. A pair such as {5,7} also fails here, so the count
            // check below can only be hit by repeats of one Id, such as {5,5}.
            if (posStapel.Select(a => a.Id).Distinct().Count() > 1)
            {
                throw new ArgumentException("Bis auf die erste Position müssen entweder alle Positionen persistiert oder alle nicht persistiert sein.");
            }

            AlphascheinPositionPoco posErwarteteAlphaPos = null;
            AlphascheinPositionPoco posFinal;
            // An already stored expected position is reused as it is, without insert, so the third
            // tuple value stays null.
            if (posStapel.All(a => a.Id != 0))
            {
                if (posStapel.Count() > 1)
                {
                    throw new ArgumentException("Es darf maximal eine persistierte, erwartete Alphascheinposition geben.");
                }
                posFinal = posStapel.Single();
            }
            else
            {
                // The first stack entry serves as template for the new expected position. PosNr
                // comes from the evidence-carrying position when there is one.
                posErwarteteAlphaPos = posStapel.First().Copy();
                posErwarteteAlphaPos.IstErwarteteAlphaPos = true;
                
                if (posEvidenzen != null)
                {
	                posErwarteteAlphaPos.PosNr = posEvidenzen.PosNr;
                }
                
                // Several stacked positions are merged. For example, Menge 2 at Preis 10 plus
                // Menge 3 at Preis 20 gives Menge 5, Wert 80 and Preis 16, and charges A and B
                // give "mehrere". The Menge > 0 test avoids division by zero.
                if (posStapel.Skip(1).Any())
                {
                    posErwarteteAlphaPos.Matches_Menge = posStapel.Sum(a => a.Matches_Menge);
                    posErwarteteAlphaPos.Matches_Wert = posStapel.Sum(a => a.Matches_Menge * a.Matches_Preis);
                    posErwarteteAlphaPos.Matches_Preis = posErwarteteAlphaPos.Matches_Menge > 0 ? (posErwarteteAlphaPos.Matches_Wert / posErwarteteAlphaPos.Matches_Menge) ?? 0 : 0;
                    var charges = posStapel.Select(a => a.Charge).Distinct();
                    posErwarteteAlphaPos.Matches_Charge = charges.Count() == 1 ? charges.Single() : "mehrere";
                }
                else if (!string.IsNullOrWhiteSpace(posErwarteteAlphaPos.FreigabeBemerkung))
                {
                    var wep = _wareneingangPositionDao.FindOneByKey(new WareneingangPositionPoco() { Id = posErwarteteAlphaPos.ErwarteteAlphaPosWepId }, false);
                    wep.FreigabeBemerkung = null;
                    _wareneingangPositionDao.Update(wep);
                }
                _alphascheinPositionDao.Insert(posErwarteteAlphaPos);
                posFinal = posErwarteteAlphaPos;

                foreach (var singlePosition in posStapel)
                {
                    // The matches of each stacked entry's goods receipt position that still hang
                    // on its header without a position are moved from the header to the new
                    // expected position.
                    var wepMatches = _alphascheinMatchDao.FindByFKeyWareneingangPosition(new WareneingangPositionPoco() { Id = singlePosition.ErwarteteAlphaPosWepId }, false);
                    var i = 0;
                    foreach (var match in wepMatches)
                    {
                        if (match.AlphascheinPosition == null && match.Alphaschein != null && match.Alphaschein.Id == singlePosition.Kopf.Id)
                        {
                            match.Alphaschein = null;
                            match.AlphascheinPosition = posErwarteteAlphaPos;
                            _alphascheinMatchDao.Update(match);
                            i++;
                        }
                    }

                    // Each stacked entry must give up at least one header match; otherwise the
                    // insert is rolled back through the caller's transaction.
                    if (i == 0)
                    {
                        throw new Exception("Keine Matches für erwartete Alphascheinposition gefunden!");
                    }
                }
            }

            return (posEvidenzen, posFinal, posErwarteteAlphaPos);
        }
    }
}
