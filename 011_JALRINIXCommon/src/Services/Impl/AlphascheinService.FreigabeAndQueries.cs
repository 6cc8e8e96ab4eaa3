/*
 * Releases an Alphaschein, or revokes its release, and carries that change on to the documents
 * that follow it; the file also holds a few lookups. The header overload of UpdateFreigabe first
 * stamps the still unreleased positions through the position overload. It then writes the header
 * fields and reloads the Alphaschein. After that it walks either the invoices that follow its
 * Gutschrift or the Tageslieferscheine that follow it, releasing or revoking them. Writes run
 * inside RepeatableRead transactions from _txManager. Each one is rolled back on an exception,
 * which is then rethrown, except in the inner invoice-creation block of
 * PerformLieferscheinIstRechnung.
 */
using JALRINIX.Clients.SyncService;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Contracts.SyncService;
using JALRINIX.Services;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ICSharpCode.SharpZipLib;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        /// <summary>
        /// A non-null freigabeDatum means release and null means revoke. The same matchInfo is
        /// passed by ref into every release and revoke call on the invoice and Tageslieferschein
        /// services, so their results build up in the caller's instance. The return value is the
        /// Alphaschein reloaded after the header update, not the object passed in.
        /// </summary>
        private AlphascheinPoco UpdateFreigabe(AlphascheinPoco alphaschein, DateTime? freigabeDatum, UserPoco freigegebenDurch, int? freigabeNummer,
            List<string> lieferanten, ref MatchingRequiredInfo matchInfo)
        {
            // Positions must be fully loaded. A null list or any key-only position throws before a
            // transaction is opened.
            if (alphaschein.AlphascheinPositionen == null || alphaschein.AlphascheinPositionen.Any(m => m.IsKeyOnly))
                throw new ArgumentException("Die Positionen müssen gesetzt sein.");

            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                // Only positions without FreigegebenDurch are stamped, and the user passed here is
                // null whatever freigegebenDurch is, so positions get the date but no user.
                UpdateFreigabe(alphaschein.AlphascheinPositionen.Where(ap => ap.FreigegebenDurch == null),  freigabeDatum, null);

                // Read from the incoming object before the copy's FreigegebenNummer is
                // overwritten. On revocation it decides whether markers are cleared (true) or
                // point back to this Alphaschein (false).
                var needsCommit = alphaschein.FreigegebenNummer.HasValue;
                // The header fields are set on the result of Copy(), not on the passed object.
                var als = alphaschein.Copy();
                als.FreigegebenAm = freigabeDatum;
                als.FreigegebenDurch = freigegebenDurch;
                als.FreigegebenNummer = freigabeNummer;

                // Supplier names are appended to the remark unless the type is Manual. With remark
                // "A" and lieferanten ["X","Y"] the result is "A | X, Y". With a null remark it is
                // "X, Y".
                if (als.Typ != AlphascheinTyp.Manual && lieferanten != null && lieferanten.Any())
                {
                    als.FreigabeBemerkung += !string.IsNullOrWhiteSpace(als.FreigabeBemerkung) ? " | " +
                        string.Join(", ", lieferanten) : string.Join(", ", lieferanten);
                }

                if (freigabeDatum.HasValue)
                {
                    // On release the revocation marker is cleared, and so is the marker on a
                    // linked Gutschrift.
                    als.AlphascheinFreigabeAufgehoben = null;
                    _alphascheinDao.Update(als);

                    // einen GS der anderen FA was zuordnet und die Rechnung freigibt wieder frei.
                    if (als.Gutschrift != null)
                    {

                        var gs = _gutschriftService.Value.FindByPk(als.Gutschrift);
                        gs.GutschriftFreigabeAufgehoben = null;
                        _gutschriftService.Value.UpdateGutschrift(gs);
                    }

                }

                _alphascheinDao.Update(als);

                // The rest of the method works on this reloaded state, including Gutschrift and
                // LieferscheinIstRechnung.
                alphaschein = _alphascheinDao.FindOneByKey(alphaschein, true);

                // An automatic invoice is only attempted on release, never on revocation.
                if (freigabeDatum.HasValue && alphaschein.LieferscheinIstRechnung) // Lieferschein ist Rechnung
                {
                    PerformLieferscheinIstRechnung(alphaschein, freigegebenDurch);
                }

                // With a Gutschrift, the change travels through the invoices that follow that
                // Gutschrift. Without one, it travels through the Tageslieferscheine that follow
                // the Alphaschein.
                if (alphaschein.Gutschrift != null)
                {
                    var g = _gutschriftService.Value.FindByPk(alphaschein.Gutschrift);
                    foreach (var rPk in _gutschriftService.Value.FindNachfolger(new List<GutschriftPoco> { g }))
                    {
                        var r = _rechnungDao.FindOneByKey(rPk, true);
                        if (r == null) // Wenn GS während AS < DAFreigabe entsteht!!!
                            continue;
                        foreach (var gsVorgaenger in _gutschriftService.Value.FindMatch(g))
                        {
                            // Single() throws when a predecessor Gutschrift has zero or several
                            // Alphascheine, and that rolls back the whole transaction.
                            var asVorgaenger = _alphascheinDao.FindByFKeyGutschrift(gsVorgaenger).Single();
                            gsVorgaenger.Alphaschein = asVorgaenger;
                            // On release, a predecessor Gutschrift is released again only when its
                            // marker points to g, that is, when its release was revoked because of
                            // this Gutschrift.
                            if (freigabeDatum.HasValue)
                            {
                                // nur den GS freigeben von dem der AS die Freigabe aufgehoben hat (also der AS bzw alles was ihn zusammensetzt).
                                if (g.EqualsKey(gsVorgaenger.GutschriftFreigabeAufgehoben))
                                    _rechnungService.Value.Freigeben(new[] { gsVorgaenger }, freigegebenDurch, ref matchInfo);


                                // An invoice carrying a revocation marker is released again only
                                // once all its predecessor Tageslieferscheine, Gutschrift-type and
                                // Lastschrift-type predecessors have FreigegebenAm.
                                if (r.GutschriftFreigabeAufgehoben != null || r.TageslieferscheinFreigabeAufgehoben != null)
                                {
                                    // Item1 of the invoice's FindVorgaenger holds
                                    // Tageslieferschein keys and Item2 holds Gutschrift keys.
                                    var finalize = _tageslieferscheinDao.FindByKey(_rechnungService.Value.FindVorgaenger(new[] { r }).Item1, true);
                                    var finalizeGutschrift = _gutschriftDao.FindByKey(_rechnungService.Value.FindVorgaenger(new[] { r }).Item2, true);
                                    var gutschriftenEager = _gutschriftDao.FindEager(finalizeGutschrift.Where(x => x.IsGutschriftTyp).ToArray());
                                    var erstattungenEager = _gutschriftDao.FindEager(finalizeGutschrift.Where(x => x.IsLastschriftTyp).ToArray());

                                    // Die Rechnung muss auch wieder freigegeben werden. wenn der releatede AS freigegeben wird und andere GS genau so auf freigegeben
                                    // oder direkt auf Rechnung freigegebenen (weil FAs auf Taglieferschein freigegebenen) Taglieferschein übergehen sollten.
                                    // Wenn die Menge der Gutschriften fehlt (weil diese keine Positionen mit dem gleichen Lieferanten haben als der AS), wird die Rechnung nicht freigegeben.
                                    if (gutschriftenEager.All(gutschrift => gutschrift.FreigegebenAm.HasValue))
                                    {
                                        if (erstattungenEager.All(l => l.FreigegebenAm.HasValue))
                                        {
                                            if (finalize.All(a => a.FreigegebenAm.HasValue))
                                            {
                                                var rEager = _rechnungService.Value.FindByPkEager(r);
                                                _rechnungService.Value.Freigeben(rEager, freigegebenDurch, ref matchInfo);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Computed per invoice from the entry value and the invoice's own
                                // approval number.
                                var rNeedsCommit = needsCommit || r.FreigegebenNummer.HasValue;

                                // When the predecessor Gutschrift is released, it is marked as
                                // revoked by g and its release is revoked. A released invoice then
                                // gets its marker set directly.
                                if (gsVorgaenger.FreigegebenDurch != null)
                                {
                                    gsVorgaenger.GutschriftFreigabeAufgehoben = g;
                                    _gutschriftService.Value.UpdateGutschrift(gsVorgaenger);

                                    _rechnungService.Value.FreigabeAufheben(new[] { gsVorgaenger }, ref matchInfo);

                                    // The marker is null when either the entry or this invoice has
                                    // a FreigegebenNummer. For example, needsCommit false and
                                    // r.FreigegebenNummer 7 give null, while both missing gives
                                    // alphaschein.Gutschrift.
                                    if (r.FreigegebenAm.HasValue)
                                    {
                                        // The invoice is reloaded before the marker is set and
                                        // written.
                                        r = _rechnungDao.FindOneByKey(r, false);
                                        r.GutschriftFreigabeAufgehoben = rNeedsCommit ? null : alphaschein.Gutschrift;
                                        _rechnungDao.Update(r);
                                    }
                                }
                                else if (r.FreigegebenAm.HasValue)
                                {
                                    // When the predecessor Gutschrift was not released but the
                                    // invoice is, the invoice is loaded eagerly, marked, and has
                                    // its own release revoked.
                                    r = _rechnungService.Value.FindByPkEager(r);
                                    r.GutschriftFreigabeAufgehoben = rNeedsCommit ? null : alphaschein.Gutschrift;
                                    _rechnungService.Value.FreigabeAufheben(r, ref matchInfo);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Tageslieferscheine from Item2 are handled before those from Item1. Each key
                    // is reloaded, and one that no longer loads is skipped.
                    var tuple = FindNachfolger(new List<AlphascheinPoco> { alphaschein });
                    foreach (var t in tuple.Item2.Concat(tuple.Item1))
                    {
                        var tPoco = _tageslieferscheinDao.FindOneByKey(t, true);
                        if (tPoco == null) // Wenn Taglieferschein leer ist und derr AS komplett auf keine Anrechenbaren Pos matcht!
                            continue;

                        // dannn muss der vorgaenger also wieder die freigabeguid von Taglieferschein mit AS übernehmen, genau so wie bei GS, wenn keine erwarteten vorlagen.
                        var asVorgaenger = _alphascheinDao.FindOneByKey(_tageslieferscheinMatchDao.FindByFKeyTageslieferschein(tPoco)
                            .First(x => x.Alphaschein.Id == alphaschein.Id).Alphaschein, true);
                        // First() throws when the Tageslieferschein has no match entry for this
                        // Alphaschein.
                        if (freigabeDatum.HasValue)
                        {
                            // A predecessor Alphaschein is released again only when its marker
                            // points to this Alphaschein.
                            if(alphaschein.EqualsKey(asVorgaenger.AlphascheinFreigabeAufgehoben))
                                _tageslieferscheinService.Value.Freigeben(new[] { asVorgaenger }, freigegebenDurch, out var _, ref matchInfo);

                            if (tPoco.AlphascheinFreigabeAufgehoben != null) // FreigegebenDurch null bei Erwartetem Taglieferscheinen wenn der Lieferschein auf freigabe geht!
                            {
                                // The Tageslieferschein is released again, with the flag false,
                                // once every predecessor Alphaschein has FreigegebenAm.
                                if (_alphascheinDao.FindByKey(_tageslieferscheinService.Value.FindVorgaenger(new[] { tPoco }), true).All(a => a.FreigegebenAm.HasValue))
                                {
                                    // Sobald AS auf Freigegeben wechseln, und der vorherige (der im java impl. die freigabe aufgehoben hatte) in andern vorgaengern schon freigegeben ist, wird dieser Auch Freigegeben!
                                    var tEager = _tageslieferscheinService.Value.FindByPkEager(tPoco);
                                    _tageslieferscheinService.Value.Freigeben(tEager, freigegebenDurch, false, ref matchInfo);
                                }
                            }
                        }
                        else
                        {
                            // True when the entry had a FreigegebenNummer, the Tageslieferschein
                            // has one, or its type is ExpectedInvoice. Then the Tageslieferschein
                            // marker is cleared instead of pointing to this Alphaschein. For
                            // example, an ExpectedInvoice gives null even when needsCommit is
                            // false.
                            var removeWohinKann = needsCommit || tPoco.FreigegebenNummer.HasValue || tPoco.Typ == TageslieferscheinTyp.ExpectedInvoice;
                            // Freigabe bei AS wegnehmen, danach prüfen ob irgendwo anders Freigabeguid noch steht
                            if (asVorgaenger.FreigegebenDurch != null)
                            {
                                // The predecessor's marker depends only on needsCommit, unlike the
                                // Tageslieferschein marker, which uses removeWohinKann.
                                asVorgaenger.AlphascheinFreigabeAufgehoben = needsCommit ? null : alphaschein;
                                _alphascheinDao.Update(asVorgaenger);

                                _tageslieferscheinService.Value.FreigabeAufheben(new[] { asVorgaenger }, ref matchInfo);

                                // das hier is im Java nicht aber erforderlich hier! sonst hat der TL weiter den FABGuid von dan wir bei dene den AS ziehen
                                if (tPoco.FreigegebenAm.HasValue)
                                {
                                    // The Tageslieferschein is reloaded without eager loading
                                    // before the marker is written.
                                    tPoco = _tageslieferscheinDao.FindOneByKey(tPoco, false);
                                    tPoco.AlphascheinFreigabeAufgehoben = removeWohinKann ? null : alphaschein;
                                    _tageslieferscheinDao.Update(tPoco);
                                }
                            }
                            else if (tPoco.FreigegebenAm.HasValue)
                            {
                                // When the predecessor Alphaschein was not released but the
                                // Tageslieferschein is, the Tageslieferschein is loaded eagerly,
                                // marked, and has its own release revoked.
                                tPoco = _tageslieferscheinService.Value.FindByPkEager(tPoco);
                                tPoco.AlphascheinFreigabeAufgehoben = removeWohinKann ? null : alphaschein;
                                _tageslieferscheinService.Value.FreigabeAufheben(tPoco, ref matchInfo);
                            }
                        }
                    }
                }

                // The commit happens only after the positions, the header and every propagation
                // step have succeeded.
                _txManager.CommitTransaction();

                return alphaschein;
            }
            catch (Exception)
            {
                // Any exception, including those from Single() and First() above, undoes all
                // writes and is rethrown.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Creates a Manual invoice from this delivery note's Beleg and releases it. This happens
        /// only when the supplier's RekoLiefNodes entry exists and allows LieferscheinIstRechnung,
        /// and no Manual invoice with the same Belegnummer, supplier and Belegdatum exists yet. If
        /// the supplier has no entry, the method does nothing.
        /// </summary>
        private void PerformLieferscheinIstRechnung(AlphascheinPoco alphaschein, UserPoco freigegebenDurch)
        {
            try
            {
                if (_einstellungenService.GetArchiveTreeModel(false).RekoLiefNodes.TryGetValue(alphaschein.RekoLieferant, out var rekoLieferant))
                {
                    if (!rekoLieferant.RekoLieferantConfig.LieferscheinIstRechnungErlaubt)
                    {
                        _logger.LogWarning("Alphaschein {alphaschein} sollte auch Rechnung sein, ist aber laut Einstellungen nicht erlaubt.", 
                            alphaschein.ToString());
                        return;
                    }

                    // Both ends of the date range are the Belegdatum, so only invoices on exactly
                    // that date count as duplicates.
                    var rechnungen = _rechnungDao
                        .FindByBelegnummer(alphaschein.Belegnummer, new[] { RechnungTyp.Manual }, alphaschein.RekoLieferant, alphaschein.Belegdatum, alphaschein.Belegdatum)
                        .ToList();
                    if (rechnungen.Any())
                    {
                        _logger.LogDebug("Für Alphaschein {alphaschein} existieren bereits Rechnungen mit Ids: {ids}.", alphaschein.ToString(),
                            string.Join(", ", rechnungen.Select(v => v.Id)));
                        return;
                    }
                    // The Beleg is linked to the Alphaschein and synced. The copy is then detached
                    // from the Alphaschein and placed under the supplier's Rechnung archive node.
                    var beleg = _belegService.Value.GetBelegForLieferschein(alphaschein);
                    beleg.Alphaschein = alphaschein;
                    _belegService.Value.SyncBelegFromRekoBeleg(beleg);

                    var belegCopy = beleg.Copy();
                    belegCopy.Alphaschein = null;
                    belegCopy.ArchiveNode = rekoLieferant[ArchiveNodeTyp.Rechnung];

                    var documents = new ObservableCollection<DocumentAttached>();
                    _documentHelperService.LoadDokumente(documents, beleg, DocumentHelperService.ZuordnungsTyp.Beleg);
                    // DBDokument is cleared on each loaded document before the list goes to
                    // CreateBelegAndRechnung.
                    foreach (var document in documents)
                    {
                        document.DBDokument = null;
                    }

                    try
                    {
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                        _belegService.Value.CreateBelegAndRechnung(belegCopy, documents.ToList());

                        // A fresh MatchingRequiredInfo is used here, not the caller's. Single()
                        // requires exactly one entry in Item1 of FindNachfolger.
                        var tuple = FindNachfolger(new[] { alphaschein });
                        var matchInfo = new MatchingRequiredInfo();
                        _rechnungService.Value.FreigebenLieferscheinIstRechnung(tuple.Item1.Single(), belegCopy.Rechnung, freigegebenDurch,
                            ref matchInfo);
                        _txManager.CommitTransaction();
                    }
                    catch
                    {
                        _txManager.RollbackTransaction();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the configuration lookup, the duplicate check and the Beleg
                // preparation are wrapped with the Belegnummer in a user-facing error.
                throw new UserFriendlyErrorException("Die automatische Rechnung für den Lieferschein " + alphaschein.Belegnummer +
                    " konnte nicht erstellt werden.", true, e, LogLevel.Error, LogLevel.Error);
            }
        }

        /// <summary>
        /// Prepares each position for the release update, stamps all of them in one DAO call, and
        /// returns them reloaded through FindByKeyFast. Grouping by header with KeyEqComparer only
        /// keeps positions of the same Alphaschein together.
        /// </summary>
        private IEnumerable<AlphascheinPositionPoco> UpdateFreigabe(IEnumerable<AlphascheinPositionPoco> alphascheinPositionen, DateTime? freigabeDatum,
            UserPoco freigegebenDurch)
        {
            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                var returnPositionen = new List<AlphascheinPositionPoco>();
                foreach (var g in alphascheinPositionen.GroupBy(ap => ap.Kopf, AlphascheinPoco.KeyEqComparer))
                {
                    foreach (var ap in g)
                    {
                        // Positions with Ueberlieferungen, and expected positions, go through
                        // EnsureSingleErwartetePosInDb. Of its three results only posInFa and
                        // posneu are collected.
                        if ((ap.Ueberlieferungen != null && ap.Ueberlieferungen.Any()) || ap.IstErwarteteAlphaPos)
                        {
                            var (posInFa, posneu, pos) = EnsureSingleErwartetePosInDb(ap);
                            returnPositionen.Add(posInFa);
                            returnPositionen.Add(posneu);
                        }
                        else if (ap.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow && !ap.IstErwarteteAlphaPos)
                        {
                            // DisplayBelow positions are replaced by the result of
                            // PersistPosBelow.
                            returnPositionen.Add(PersistPosBelow(ap));
                        }
                        else
                            returnPositionen.Add(ap);
                    }
                }
                // Null results from the helpers are dropped, and the DAO update receives copies.
                returnPositionen = returnPositionen.Where(x => x != null).Select(x => x.Copy()).ToList();
                _alphascheinPositionDao.UpdateFreigabe(returnPositionen, freigabeDatum, freigegebenDurch);

                // On revocation, an expected position with evidence neither by Ueberlieferung nor
                // by position is turned back into an implied one.
                if (!freigabeDatum.HasValue)
                {
                    foreach (var ap in returnPositionen.Where(ap => ap.IstErwarteteAlphaPos))
                    {
                        if (!_evidenzDao.FindByFKeyZuUeberlieferung(ap, false).Any()
                            && !_evidenzDao.FindByFKeyZuPosition(ap, false).Any())
                        {
                            ExplicitErwartetePosToImplied(ap);
                        }
                    }
                }

                _txManager.CommitTransaction();
                return _alphascheinPositionDao.FindByKeyFast(returnPositionen, false);
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Writes one position in its own RepeatableRead transaction and rethrows after rollback.
        /// </summary>
        public void UpdateAlphascheinPosition(AlphascheinPositionPoco poco)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _alphascheinPositionDao.Update(poco);
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// By default this lists unreleased entries. The null casts select the DAO overload without
        /// Tageslieferschein or Gutschrift filters, and erwartetePosInsertAt is passed to the eager
        /// load.
        /// </summary>
        public IEnumerable<AlphascheinPoco> FindOffene(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen = null, bool? freigegeben = false,
            DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null)
        {
            return _alphascheinDao.FindEager(rekoLieferant, typen, freigegeben, erwartetePosInsertAt, (TageslieferscheinPoco)null, (GutschriftPoco)null, von, bis, nurMitDifferenzen);
        }

        /// <summary>
        /// Counts unreleased entries of the types Expected, Received and Manual, grouped by
        /// supplier and type. A null supplier is passed through to the DAO.
        /// </summary>
        public ICollection<(ArchiveNodePoco rl, AlphascheinTyp at, int count)> CountOffene(ArchiveNodePoco rekoLieferant = null)
        {
            var  gesuchteTypen = new[] { AlphascheinTyp.Expected, AlphascheinTyp.Received, AlphascheinTyp.Manual };
            return _alphascheinDao.Count(rekoLieferant, gesuchteTypen, false, null, null);
        }

        /// <summary>
        /// Loads one Alphaschein eagerly, using erwartetePosInsertAt like FindOffene.
        /// </summary>
        public AlphascheinPoco FindByPkEager(AlphascheinPoco primaryKey)
        {
            return _alphascheinDao.FindEager(primaryKey, erwartetePosInsertAt);
        }

        /// <summary>
        /// Collection form of the eager load, with the same erwartetePosInsertAt argument.
        /// </summary>
        public ICollection<AlphascheinPoco> FindByPkEager(ICollection<AlphascheinPoco> primaryKeys)
        {
            return _alphascheinDao.FindEager(primaryKeys, erwartetePosInsertAt);
        }
    }
}
