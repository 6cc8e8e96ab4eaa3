/*
 * Manages Gutschrift and Lastschrift records. It links storno documents to the documents they
 * reverse, reads and proposes Evidenz entries, and walks document chains across Rechnung and
 * Tageslieferschein records. It also keeps a Gutschrift, its Alphaschein with one position and its
 * RechnungMatch in step with a BelegPoco. Reads go straight to the DAOs, while each multi-step
 * write opens its own transaction through the shared transaction manager, commits at its end, and
 * rolls back and rethrows on any exception. The Rechnung and Tageslieferschein services are held
 * as Lazy and are only resolved through Value inside the methods that use them.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity.Interception.PolicyInjection.Pipeline;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Implements IGutschriftService. All collaborators arrive through the constructor and are
    /// stored in readonly fields.
    /// </summary>
    public class GutschriftService : IGutschriftService
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        /// <summary>
        /// Supplies Today for the 14-day look-back in storno matching and for the due date of
        /// Evidenz proposals.
        /// </summary>
        private readonly IDateService _systemClock;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IUserDao _userDao;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IRechnungMatchDao _rechnungMatchDao;
        private readonly IEvidenzService _evidenzService;
        /// <summary>
        /// Wrapped in Lazy, so the Tageslieferschein service instance is only created when Value is
        /// first read.
        /// </summary>
        private readonly Lazy<ITageslieferscheinService> _tageslieferscheinService;
        /// <summary>
        /// Resolved through Value in the Folgebeleg, Freigabe, create and update paths to find
        /// predecessors, expand chains and rerun GuLa matching.
        /// </summary>
        private readonly Lazy<IRechnungService> _rechnungService;

        /// <summary>
        /// Every argument is mandatory, and a null throws ArgumentNullException naming that
        /// parameter. The Lazy wrappers themselves must be non-null even though the services inside
        /// them are created later.
        /// </summary>
        public GutschriftService(
            ILogger logger,
            ITransactionManagerSingleDS txManager,
            IDateService systemClock,
            IAlphascheinDao alphascheinDao,
            IAlphascheinPositionDao alphascheinPositionDao,
            IUserDao userDao,
            IGutschriftDao gutschriftDao,
            IEvidenzDao evidenzDao,
            IEinstellungenService einstellungenService,
            ITageslieferscheinDao tageslieferscheinDao,
            IRechnungDao rechnungDao,
            IRechnungMatchDao rechnungMatchDao,
            IEvidenzService evidenzService,
            Lazy<ITageslieferscheinService> tageslieferscheinService,
            Lazy<IRechnungService> rechnungService
            )
        {
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            this._systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
            this._alphascheinDao = alphascheinDao ?? throw new ArgumentNullException(nameof(alphascheinDao));
            this._alphascheinPositionDao = alphascheinPositionDao ?? throw new ArgumentNullException(nameof(alphascheinPositionDao));
            this._userDao = userDao ?? throw new ArgumentNullException(nameof(userDao));
            this._gutschriftDao = gutschriftDao ?? throw new ArgumentNullException(nameof(gutschriftDao));
            this._evidenzDao = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));
            this._einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            this._tageslieferscheinDao = tageslieferscheinDao ?? throw new ArgumentNullException(nameof(tageslieferscheinDao));
            this._rechnungDao = rechnungDao ?? throw new ArgumentNullException(nameof(rechnungDao));
            this._rechnungMatchDao = rechnungMatchDao ?? throw new ArgumentNullException(nameof(rechnungMatchDao));
            this._evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
            this._tageslieferscheinService = tageslieferscheinService ?? throw new ArgumentNullException(nameof(tageslieferscheinService));
            this._rechnungService = rechnungService ?? throw new ArgumentNullException(nameof(rechnungService));
        }

        /// <summary>
        /// Runs storno matching only. It returns true when at least one storno was linked to its
        /// original in this call.
        /// </summary>
        public bool PerformMatching()
        {
            return PerformMatchingStorno();
        }

        /// <summary>
        /// Handles each unlinked storno in its own serializable transaction. Links completed for
        /// earlier stornos stay committed even if a later one fails and ends the run.
        /// </summary>
        private bool PerformMatchingStorno()
        {
            // Loads received Gutschriften and Lastschriften with a lower date bound of today minus
            // 14 days. It then keeps only stornos whose StornoVonGutschrift is still null, so
            // stornos linked on an earlier run are skipped.
            var gutschriftenLastschriften = _gutschriftDao.FindEager(
                    rekoLieferant: null, 
                    freigegeben: null, 
                    typen: new[] { GutschriftTyp.GutschriftReceived, GutschriftTyp.LastschriftReceived },
                    von: _systemClock.Today.AddDays(-14d))
                .Where(tl => tl.IsStorno && tl.StornoVonGutschrift == null)
                .ToList();
            var matched = false;

            // Groups by RekoLieferant using ArchiveNodePoco.KeyEqComparer, so equal keys share a
            // group regardless of object identity. Grouping only orders the work; each storno is
            // still looked up on its own.
            foreach (IGrouping<ArchiveNodePoco, GutschriftPoco> reko in gutschriftenLastschriften.GroupBy(t => t.RekoLieferant, ArchiveNodePoco.KeyEqComparer))
            {
                foreach (var stornoBeleg in reko)
                {
                    try
                    {
                        _txManager.BeginTransaction(IsolationLevel.Serializable);

                        // The search stays within the storno's own kind. A Gutschrift-typed storno
                        // searches only GutschriftReceived, and any other storno searches only
                        // LastschriftReceived.
                        var typs = new[] { stornoBeleg.IsGutschriftTyp ? GutschriftTyp.GutschriftReceived : GutschriftTyp.LastschriftReceived };
                        // Looks up the original by the Belegnummer the storno names, within the
                        // same RekoLieferant. The lower date bound is the storno's own Belegdatum
                        // minus 14 days.
                        ICollection<GutschriftPoco> stornoVon = _gutschriftDao.FindByBelegnummer(
                            stornoBeleg.StornoVonGutschriftBelegnummer,
                            typs,
                            stornoBeleg.RekoLieferant,
                            von: stornoBeleg.Belegdatum.AddDays(-14d));

                        // Only an unambiguous single hit is linked. The original gets StorniertAm
                        // set to the storno's Belegdatum, and the storno gets StornoVonGutschrift
                        // pointing to the original, which removes it from the next run's filter.
                        if (stornoVon.Count == 1)
                        {
                            matched = true;
                            stornoVon.Single().StorniertAm = stornoBeleg.Belegdatum;
                            _gutschriftDao.Update(stornoVon.Single());

                            stornoBeleg.StornoVonGutschrift = stornoVon.Single();
                            _gutschriftDao.Update(stornoBeleg);
                        }
                        else if (stornoVon.Count == 0)
                        {
                            // No hit or several hits only log a warning under event id 9. The
                            // storno stays unlinked and is looked at again on later runs as long
                            // as it falls inside the look-back window.
                            _logger.LogWarning(new EventId(9, "Storno zu unbekannter Gutschriften/Lastschriften"), $"Storno {stornoBeleg.Belegnummer} zu unbekannter Gutschriften/Lastschriften: {stornoBeleg.StornoVonGutschriftBelegnummer}");
                        }
                        else
                        {
                            _logger.LogWarning(new EventId(9, "Storno zu mehrdeutiger Gutschriften/Lastschriften"), $"Storno {stornoBeleg.Belegnummer} zu mehrdeutiger Gutschriften/Lastschriften: {stornoBeleg.StornoVonGutschriftBelegnummer}");
                        }
                        // The transaction is committed even when nothing was linked, for example
                        // after a warning.
                        _txManager.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        // A failure rolls back only the current storno's transaction and is
                        // rethrown wrapped in a new Exception. That stops both loops, so remaining
                        // stornos are not processed in this call.
                        _logger.LogError(e, "Fehler beim Storno-Matching von Gutschriften/Lastschriften.");
                        _txManager.RollbackTransaction();
                        throw new Exception("Fehler beim Storno-Matching von Gutschriften/Lastschriften.", e);
                    }
                }
            }

            return matched;
        }

        /// <summary>
        /// Liefert alle Gutschriften/Lastschriften eines bestimmten Typs.
        /// </summary>
        /// <param name="typ">Typ</param>
        /// <returns></returns>
        public IEnumerable<GutschriftPoco> FindByTyp(GutschriftTyp typ)
        {
            // Applies the type filter with a LINQ Where on the ReadAll result. The returned
            // sequence is only evaluated when the caller enumerates it.
            return _gutschriftDao.ReadAll()
                .Where(e => e.Typ.Equals(typ));
        }

        public void UpdateGutschrift(GutschriftPoco poco)
        {
            // Writes through the DAO directly, without opening a transaction of its own.
            _gutschriftDao.Update(poco);
        }

        public bool IsEmptyGutschrift(GutschriftPoco poco)
        {
            // Emptiness is judged by the key alone: any Id of 0 or below returns true, whatever
            // the other fields hold.
            return poco.Id <= 0;
        }

        public IEnumerable<GutschriftPoco> FindGutschriften(ArchiveNodePoco rekoLieferant, bool? freigegeben,
            GutschriftTyp[] typen = null, DateTime? von = default(DateTime?), DateTime? bis = default(DateTime?))
        {
            return _gutschriftDao.FindEager(rekoLieferant, freigegeben, typen, von, bis);
        }

        public ICollection<(ArchiveNodePoco, GutschriftTyp, int)> CountOffene(ArchiveNodePoco rekoLieferant = null)
        {
            // Counts received and manual documents only; both InvoicePosition types are left out.
            // The result holds one tuple per node, type and count as returned by the DAO.
            GutschriftTyp[] typen = { GutschriftTyp.GutschriftReceived, GutschriftTyp.LastschriftReceived, GutschriftTyp.GutschriftManual, GutschriftTyp.LastschriftManual };
            return _gutschriftDao.Count(rekoLieferant, typen, false);
        }

        /// <summary>
        /// Liefert die zum Alphaschein gehörige Gutschrift/Lastschrift.
        /// </summary>
        /// <param name="alphaschein">Alphaschein</param>
        /// <returns></returns>
        public GutschriftPoco FindByAlphascheinEager(AlphascheinPoco alphaschein)
        {
            return _gutschriftDao.FindEager(alphaschein);
        }

        /// <summary>
        /// Liefert eine Liste der für den Alphaschein vorhandenen oder vorgeschlagenen Evidenzen.
        /// </summary>
        /// <param name="poco">Abweichung / Forderung</param>
        /// <param name="alphascheinPosPoco">Alphascheinposition (manuell)</param>
        public IEnumerable<EvidenzPoco> GetEvidenzen(GutschriftPoco poco, AlphascheinPositionPoco alphascheinPosPoco = null)
        {
            List<EvidenzPoco> evidenzen = null;
            // Existing Evidenzen come from the position when one is given, otherwise from the
            // Gutschrift itself. Folgeevidenzen are dropped in both cases, so only primary entries
            // decide whether a proposal is needed.
            if(alphascheinPosPoco == null)
            {
                evidenzen = _evidenzDao.FindByFKeyZuGutschrift(poco, false)
                    .Where(e => !e.IstFolgeevidenz).ToList();
            }
            else
            {
                evidenzen = _evidenzDao.FindByFKeyZuPosition(alphascheinPosPoco, false)
                    .Where(e => !e.IstFolgeevidenz).ToList();
            }

            // A proposal is added only when no primary Evidenz exists. Its Termin is today plus
            // EvidenzTage from the settings; with EvidenzTage 10 it falls ten days after today.
            // The proposal is returned but not saved here.
            if (evidenzen.Count == 0)
            {
                var vorschlag = GetEvidenzVorschlag(poco, alphascheinPosPoco);
                if (vorschlag != null)
                {
                    vorschlag.Termin = _systemClock.Today.AddDays(_einstellungenService.GetEinstellungen().EvidenzTage);
                    evidenzen.Add(vorschlag);
                }
            }

            return evidenzen;
        }

        /// <summary>
        /// Liefert eine Evidenz-Vorschlag für den Alphaschein.
        /// </summary>
        /// <param name="poco">Abweichung / Forderung</param>
        /// <param name="alphascheinPosPoco">Alphascheinposition (null => Differenz)</param>
        public EvidenzPoco GetEvidenzVorschlag(GutschriftPoco poco, AlphascheinPositionPoco alphascheinPosPoco = null)
        {
            EvidenzPoco evidenzVorschlag = null;
            // The reference value is the absolute Matches_Wert, with a missing value treated as 0.
            // Example: Matches_Wert -120 gives 120.
            var reDiffWert = Math.Abs(poco.Matches_Wert ?? 0);

            // With a position, the proposal amount is the absolute NettoWert of that position, and
            // the Gutschrift's own Wert is not used. A NettoWert of 0 yields no proposal.
            if(alphascheinPosPoco != null)
            {
                var posDiffWert = alphascheinPosPoco.NettoWert;

                if (posDiffWert != 0)
                {
                    // The default kind is Gutschrift only for GutschriftReceived; every other
                    // type, including the manual ones, starts as Lastschrift.
                    var art = poco.Typ == GutschriftTyp.GutschriftReceived ? EvidenzArt.Gutschrift : EvidenzArt.Lastschrift;

                    // For a Differenz position on a received document, the sign of NettoWert
                    // decides the kind. A negative value flips it and a positive value keeps it.
                    // Example: GutschriftReceived with NettoWert -12.50 yields a Lastschrift of
                    // 12.50. Other types keep their default.
                    if (alphascheinPosPoco.IstDifferenz)
                    {
                        if (posDiffWert < 0)
                        {
                            if (poco.Typ == GutschriftTyp.GutschriftReceived)
                            {
                                art = EvidenzArt.Lastschrift;
                            }
                            else if (poco.Typ == GutschriftTyp.LastschriftReceived)
                            {
                                art = EvidenzArt.Gutschrift;
                            }
                        }
                        else if (posDiffWert > 0)
                        {
                            if (poco.Typ == GutschriftTyp.GutschriftReceived)
                            {
                                art = EvidenzArt.Gutschrift;
                            }
                            else if (poco.Typ == GutschriftTyp.LastschriftReceived)
                            {
                                art = EvidenzArt.Lastschrift;
                            }
                        }
                    }
                    
                    evidenzVorschlag = new EvidenzPoco
                    {
                        Art = art,
                        Betrag = Math.Abs(posDiffWert),
                    };
                }
            }
            else
            {
                // Without a position, the proposal covers the gap between Wert and the reference
                // value, rounded to two decimals. Equal values, or a gap that rounds to 0, give no
                // proposal. Example: Wert 100 against reference 120 gives 20, a Lastschrift for
                // GutschriftInvoicePosition and a Gutschrift for any other type.
                if (poco.Wert < reDiffWert)
                {
                    var evWert = Math.Round(reDiffWert - poco.Wert, 2);
                    if (evWert != 0)
                    {
                        evidenzVorschlag = new EvidenzPoco
                        {
                            Art = poco.Typ == GutschriftTyp.GutschriftInvoicePosition ? EvidenzArt.Lastschrift : EvidenzArt.Gutschrift,
                            Betrag = evWert,
                        };
                    }
                }
                else if (poco.Wert > reDiffWert)
                {
                    // When Wert exceeds the reference, the kinds swap. Example: Wert 130 against
                    // 120 gives 10, a Gutschrift for GutschriftInvoicePosition and a Lastschrift
                    // otherwise.
                    var evWert = Math.Round(poco.Wert - reDiffWert, 2);
                    if (evWert != 0)
                    {
                        evidenzVorschlag = new EvidenzPoco
                        {
                            Art = poco.Typ == GutschriftTyp.GutschriftInvoicePosition ? EvidenzArt.Gutschrift : EvidenzArt.Lastschrift,
                            Betrag = evWert,
                        };
                    }
                }
            }

            if(evidenzVorschlag != null)
            {
                // Each proposal is tied back to the Gutschrift it was computed for. The position
                // link is only set when UpdateEvidenzen saves it.
                evidenzVorschlag.ZuGutschrift = poco;
            }

            return evidenzVorschlag;
        }


        /// <summary>
        /// Saves the given Evidenzen for a Gutschrift, and optionally a position, in one
        /// repeatable-read transaction. It collects the agenda entries returned by the Evidenz
        /// service, and AgendaErstellt stays null unless at least one entry was produced.
        /// </summary>
        public void UpdateEvidenzen(GutschriftPoco poco, List<EvidenzPoco> evidenzen, out IEnumerable<AgendaPoco> AgendaErstellt, AlphascheinPositionPoco alphascheinPosPoco = null)
        {
            AgendaErstellt = null;
            var agendaList = new List<AgendaPoco>();

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // A new manual Evidenz position with Id 0 is inserted first, so the Evidenzen
                // saved below can reference it.
                if (alphascheinPosPoco != null && alphascheinPosPoco.IstManuelleEvidenzPosition && alphascheinPosPoco.Id == 0)
                {
                    _alphascheinPositionDao.Insert(alphascheinPosPoco);
                }

                foreach (var evidenz in evidenzen)
                {
                    // Each Evidenz is re-pointed to exactly this Gutschrift and position, clearing
                    // the Alphaschein, Tageslieferschein and Ueberlieferung links. A Gutschrift
                    // without RekoLieferant throws, and everything done so far in the transaction
                    // is rolled back.
                    evidenz.ZuAlphaschein = null;
                    evidenz.ZuPosition = alphascheinPosPoco;
                    evidenz.ZuTageslieferschein = null;
                    evidenz.ZuGutschrift = poco;
                    evidenz.ZuUeberlieferung = null;
                    evidenz.RekoLieferant = poco.RekoLieferant
                                            ?? throw new ArgumentException(
                                                "RekoLieferant von Gutschrift muss gesetzt sein.");

                    // The Evidenz service decides per entry whether to create, update or delete
                    // it. It is called while this method's transaction is open.
                    var agenda = _evidenzService.CreateUpdateDeleteEvidenz(evidenz);
                    agendaList.AddRange(agenda);

                    // The manual position's Bezeichnung is rewritten from each non-zero Evidenz in
                    // turn, so with several entries the last non-zero one in the list decides the
                    // text.
                    if (alphascheinPosPoco != null && alphascheinPosPoco.IstManuelleEvidenzPosition && !evidenz.IsZeroEvidenz)
                    {
                        alphascheinPosPoco.Bezeichnung = $"Evidenz {evidenz.Id} {evidenz.Bemerkung} ({evidenz.Forderung})";
                        _alphascheinPositionDao.Update(alphascheinPosPoco);
                    }
                }

                // After the loop, a saved manual position that no longer has any Evidenz is
                // deleted, so such positions exist only while they carry Evidenzen.
                if (alphascheinPosPoco != null && alphascheinPosPoco.IstManuelleEvidenzPosition && alphascheinPosPoco.Id != 0 &&
                    !_evidenzDao.FindByFKeyZuPosition(alphascheinPosPoco, false).Any())
                {
                    _alphascheinPositionDao.Delete(alphascheinPosPoco);
                }

                _txManager.CommitTransaction();
            }
            catch
            {
                // Any exception, including the ArgumentException for a missing RekoLieferant,
                // rolls back and is rethrown unchanged. AgendaErstellt is then never set to the
                // collected list.
                _txManager.RollbackTransaction();
                throw;
            }

            if (agendaList.Count > 0)
            {
                AgendaErstellt = agendaList;
            }
        }

        public GutschriftPoco FindByPk(GutschriftPoco gutschrift)
        {
            // Reads by key through the DAO. SplitGutschriftenLastschriften relies on this to get
            // the stored type.
            return _gutschriftDao.FindOneByKey(gutschrift);
        }

        public ICollection<GutschriftPoco> FindByPkEager(ICollection<GutschriftPoco> primaryKeys)
        {
            return _gutschriftDao.FindEager(primaryKeys);
        }

        /// <summary>
        /// Liefert die passenden Gegenbelege der Gutschrift/Lastschrift.
        /// </summary>
        /// <param name="gutschrift"></param>
        /// <returns></returns>
        public ICollection<GutschriftPoco> FindMatch(GutschriftPoco gutschrift)
        {
            // The direction depends on the type. Received and manual documents sit on the
            // Gutschrift side of RechnungMatch and return the matched invoice positions. The two
            // InvoicePosition types sit on the position side and return the matched Gutschriften.
            // Any other type returns null, not an empty list.
            switch (gutschrift.Typ)
            {
                case GutschriftTyp.GutschriftReceived:
                case GutschriftTyp.GutschriftManual:
                    return _rechnungMatchDao.FindByFKeyGutschrift(gutschrift, false)
                        .Select(r => r.RechnungPositionGu)
                        .ToList();

                case GutschriftTyp.GutschriftInvoicePosition:
                    return _rechnungMatchDao.FindByFKeyRechnungPositionGu(gutschrift, false)
                        .Select(r => r.Gutschrift)
                        .ToList();

                case GutschriftTyp.LastschriftReceived:
                case GutschriftTyp.LastschriftManual:
                    return _rechnungMatchDao.FindByFKeyGutschrift(gutschrift, false)
                        .Select(r => r.RechnungPositionGu)
                        .ToList();


                case GutschriftTyp.LastschriftInvoicePosition:
                    return _rechnungMatchDao.FindByFKeyRechnungPositionGu(gutschrift, false)
                        .Select(r => r.Gutschrift)
                        .ToList();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Ermittelt rekursiv Vor- und Nachfolgebelege.
        /// Alle belegkettenrelevanten POCOs 
        /// </summary>
        /// <param name="belegkette">die Belegkette</param>
        /// <param name="startBelege">Folgebelege werden diesen Ausgangsbelegen beginnend gesucht</param>
        public void FillBelegkette(BelegketteCache belegkette, GutschriftPoco[] startBelege)
        {
            // Fills the cache in stages. First the Gutschrift keys from FindKeysSammelfreigabe,
            // split by stored type. Then the Rechnungen matched to the start documents, then the
            // Rechnung keys from that Sammelfreigabe lookup, and finally Tageslieferscheine for
            // the second part of that lookup. UnionWith only adds, so entries already in the cache
            // are kept.
            var alleGutschriften = _gutschriftDao.FindKeysSammelfreigabe(startBelege);
            (var gutschriften, var lastschriften) = SplitGutschriftenLastschriften(alleGutschriften);
            belegkette.GutschriftIds.UnionWith(gutschriften);
            belegkette.LastschriftIds.UnionWith(lastschriften);


            belegkette.SammelRechnungIds.UnionWith(FindNachfolger(startBelege));
            var alleSammelRechnungen = _rechnungDao.FindKeysSammelfreigabe(belegkette.SammelRechnungIds);

            belegkette.SammelRechnungIds.UnionWith(alleSammelRechnungen.Item1);
            belegkette.EinzelRechnungIds.UnionWith(_tageslieferscheinDao.FindKeysFreigegebenNummern(alleSammelRechnungen.Item2));
        }

        

        /// <summary>
        /// Ermittelt die Nachfolgerechnungen der Gutschriften/Lastschriften.
        /// </summary>
        /// <param name="primaryKeys"></param>
        /// <returns></returns>
        public ICollection<RechnungPoco> FindNachfolger(ICollection<GutschriftPoco> primaryKeys)
        {
            // Collects the Rechnung of every match of each Gutschrift into a HashSet with
            // RechnungPoco's default equality, since no key comparer is passed. An empty input
            // returns an empty set.
            var matches = new HashSet<RechnungPoco>();
            foreach(var gutschrift in primaryKeys)
            {
                foreach (var match in _rechnungMatchDao.FindByFKeyGutschrift(gutschrift, false))
                {
                    matches.Add(match.Rechnung);
                }
            }
            return matches;
        }


        /// <summary>
        /// Splittet Gutschriften und Lastschriften
        /// </summary>
        public ValueTuple<ICollection<GutschriftPoco>, ICollection<GutschriftPoco>> SplitGutschriftenLastschriften(ICollection<GutschriftPoco> gesamt)
        {
            var gutschriften = new List<GutschriftPoco>();
            var lastschriften = new List<GutschriftPoco>();
            foreach (var gutschrift in gesamt)
            {
                // Each document is reloaded by key to read its stored type, one lookup per item,
                // but the caller's own object is what gets added. Documents of neither kind are
                // dropped.
                var dbGutschrift = FindByPk(gutschrift);
                if (dbGutschrift.IsGutschriftTyp)
                {
                    gutschriften.Add(gutschrift);
                }
                else if (dbGutschrift.IsLastschriftTyp)
                {
                    lastschriften.Add(gutschrift);
                }
            }
            return new ValueTuple<ICollection<GutschriftPoco>, ICollection<GutschriftPoco>>(gutschriften, lastschriften);
        }

        /// <summary>
        /// Findet Folgebelege deren Freigabe aufgehoben werden kann
        /// </summary>
        /// <param name="gutschriften"></param>
        /// <returns></returns>
        public List<RechnungPoco> FindFolgebelegeFreigabe(List<GutschriftPoco> gutschriften)
        {
            // Works in two passes. First it collects the Rechnungen matched to non-fakturiert
            // Gutschriften whose Gutschrift or Tageslieferschein Freigabe was aufgehoben. Then it
            // keeps only those whose other predecessors are all freigegeben.
            var alleNachfolger = new List<RechnungPoco>();

            foreach (var gutschrift in gutschriften.Where(g => !g.Fakturiert))
            {
                var liste = new List<GutschriftPoco>();
                liste.Add(gutschrift);
                var nachfolger = FindNachfolger(liste);
                foreach (var folgeBeleg in nachfolger)
                {
                    // Each Rechnung is reloaded from the DAO, and a match pointing to a Rechnung
                    // that is not found is skipped.
                    var folgeBelegDb = _rechnungDao.FindOneByKey(folgeBeleg);
                    if (folgeBelegDb == null)
                    {
                        continue;
                    }

                    if (folgeBelegDb.GutschriftFreigabeAufgehoben != null || folgeBelegDb.TageslieferscheinFreigabeAufgehoben != null)
                    {
                        alleNachfolger.Add(folgeBelegDb);
                    }
                }
            }

            // Returns early when nothing qualified, which avoids the predecessor lookups.
            if (!alleNachfolger.Any())
            {
                return alleNachfolger;
            }

            // Aufräumen
            foreach (var nachfolger in alleNachfolger.ToList())
            {
                // Predecessors come from the Rechnung service. The passed Gutschriften are
                // excluded by key, so only the other Gutschriften and the Tageslieferscheine must
                // all have FreigegebenAm set. A candidate with no other predecessors stays,
                // because All is true on an empty sequence. The loop walks a ToList copy, so
                // removing from alleNachfolger is allowed.
                var vorgaenger = _rechnungService.Value.FindVorgaenger(new[] { nachfolger });
                var tls = _tageslieferscheinDao.FindByKey(vorgaenger.Item1);

                var gus = _gutschriftDao.FindEager(vorgaenger.Item2).Except(gutschriften, GutschriftPoco.KeyEqComparer).ToList();

                if (gus.All(g => g.FreigegebenAm != null) && tls.All(a => a.FreigegebenAm != null))
                {
                    continue;
                }

                alleNachfolger.Remove(nachfolger);
            }

            // A Rechnung reached from several Gutschriften was added once per Gutschrift, so
            // duplicates are dropped by key at the end.
            return alleNachfolger
                .Distinct(RechnungPoco.KeyEqComparer)
                .ToList();
        }

        /// <summary>
        /// Finde alle Belege aus einer Belegkette zu übergebener Gutschrift/-en, deren Freigabe zurückgände gesetzt werden muss
        /// </summary>
        /// <param name="gutschriften"></param>
        /// <param name="includePositionen"></param>
        /// <returns></returns>
        public ValueTuple<ISet<RechnungPoco>, ISet<TageslieferscheinPoco>> FindZusammenhaengendeBelegeFreigabeAufheben(ICollection<GutschriftPoco> gutschriften, bool includePositionen = false)
        {
            // Starts from the Rechnungen matched to non-fakturiert Gutschriften that are currently
            // freigegeben. They are loaded with their positions when includePositionen is set, and
            // with FindOneByKey otherwise.
            var alleNachfolger = new List<RechnungPoco>();

            foreach (var gutschrift in gutschriften.Where(g => !g.Fakturiert))
            {
                var liste = new List<GutschriftPoco>();
                liste.Add(gutschrift);
                var nachfolger = FindNachfolger(liste);
                foreach (var folgeBeleg in nachfolger)
                {
                    var folgeBelegDb = includePositionen ? _rechnungDao.FindEager(folgeBeleg) : _rechnungDao.FindOneByKey(folgeBeleg);
                    if (folgeBelegDb == null)
                    {
                        continue;
                    }

                    if (folgeBelegDb.FreigegebenAm != null)
                    {
                        alleNachfolger.Add(folgeBelegDb);
                    }
                }
            }

            // The Rechnung service expands the chain from these starting Rechnungen. They are then
            // added to its Rechnung list, and both lists become sets by key, which removes
            // duplicates from the two sources.
            var (rechnungsketteRechnungen, rechnungsketteTageslieferscheine) = _rechnungService.Value.FindZusammenhaengendeBelegeFreigabeAufheben(alleNachfolger.ToArray(), includePositionen);

            rechnungsketteRechnungen.AddRange(alleNachfolger);
      
            return new ValueTuple<ISet<RechnungPoco>, ISet<TageslieferscheinPoco>>(
              new HashSet<RechnungPoco>(rechnungsketteRechnungen, RechnungPoco.KeyEqComparer),
              new HashSet<TageslieferscheinPoco>(rechnungsketteTageslieferscheine, TageslieferscheinPoco.KeyEqComparer));
        }

        public GutschriftPoco FindStornoVorgaenger(GutschriftPoco poco)
        {
            // The reversed note is the one this storno points to; a note that is no storno has
            // none.
            if (poco?.StornoVonGutschrift == null)
                return null;
            // The original is read through the DAO by the key held in StornoVonGutschrift instead
            // of returning that reference directly.
            return _gutschriftDao.FindOneByKey(poco.StornoVonGutschrift, false);
        }

        public GutschriftPoco GetStornoBelegZu(GutschriftPoco gutschrift)
        {
            // Works in the reverse direction of FindStornoVorgaenger: it finds a storno that
            // points to this Gutschrift. If several exist, the first one returned is used, and
            // null means there is none.
            return _gutschriftDao.FindByFKeyStornoVonGutschrift(gutschrift, includeRelations:false).FirstOrDefault();
        }

        /// <summary>
        /// Bei Rechnungsfreigabe: Erstellt Gutschrift/Lastschrift basierend auf dem Beleg
        /// </summary>
        /// <param name="beleg">Beleg</param>
        /// <param name="gutschriftTyp">Soll eine GU oder LA erstellt werden</param>
        public GutschriftPoco CreateGutschriftForBeleg(BelegPoco beleg, GutschriftTyp gutschriftTyp)
        {
            // Creates the Gutschrift, an Alphaschein of type InvoicePosition referencing it, and a
            // single position carrying the full Wert. It then lets the Rechnung service match the
            // new document. All of this runs in one repeatable-read transaction, so any failure
            // rolls back every step.
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // A missing BelegWert becomes 0 and a missing BelegFakturiert becomes false.
                // RekoLieferant is the parent of the Beleg's archive node.
                GutschriftPoco gutschrift = new GutschriftPoco
                {
                    Typ = gutschriftTyp,
                    Belegdatum = beleg.Belegdatum,
                    Wert = beleg.BelegWert.GetValueOrDefault(),
                    Belegnummer = beleg.Bezeichnung,
                    RekoLieferant = beleg.ArchiveNode.Parent,
                    Fakturiert = beleg.BelegFakturiert.GetValueOrDefault()
                };

                // The Gutschrift is inserted before the Alphaschein so the Alphaschein can
                // reference it.
                _gutschriftDao.Insert(gutschrift);


                AlphascheinPoco alphaschein = new AlphascheinPoco
                {
                    Typ = AlphascheinTyp.InvoicePosition,
                    Belegdatum = gutschrift.Belegdatum,
                    Belegnummer = gutschrift.Belegnummer,
                    RekoLieferant = gutschrift.RekoLieferant,
                    FreigabeBemerkung = beleg.Bemerkung,
                    Gutschrift = gutschrift
                };
                _alphascheinDao.Insert(alphaschein);

                var alphascheinPos = new AlphascheinPositionPoco
                {
                    Kopf = alphaschein,
                    NettoWert = gutschrift.Wert,
                };
                _alphascheinPositionDao.Insert(alphascheinPos);

                // Matching runs last, after all three records exist, and inside the same
                // transaction, so a matching failure also rolls back the new records.
                _rechnungService.Value.HandleReceivedGuLa(gutschrift);

                _txManager.CommitTransaction();
                return gutschrift;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Anlegen einer Gutschrift/Lastschrift für Beleg {0}.", beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Copies the Beleg's fields onto its Gutschrift and Alphaschein. It then repairs the
        /// matching according to what changed and how Fakturiert moved, comparing the snapshot
        /// oriGu with the new values.
        /// </summary>
        public void UpdateGutschriftForBeleg(BelegPoco beleg)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                var handleReceivedGuLa = false;

                // The copy must be taken before any field is overwritten; otherwise every
                // comparison below would see equal values.
                var oriGu = beleg.Gutschrift.Copy();

                beleg.Gutschrift.Belegnummer = beleg.Bezeichnung;
                beleg.Gutschrift.Belegdatum = beleg.Belegdatum;
                beleg.Gutschrift.Wert = beleg.BelegWert.GetValueOrDefault();
                // BelegFakturiert must have a value here. Value on a null Nullable throws
                // InvalidOperationException, and the whole update is rolled back.
                beleg.Gutschrift.Fakturiert = beleg.BelegFakturiert.Value;
                beleg.Gutschrift.RekoLieferant = beleg.ArchiveNode.Parent;
                _gutschriftDao.Update(beleg.Gutschrift);

                // Exactly one Alphaschein per Gutschrift is expected. Single throws on none or
                // several, which aborts the update.
                var alphaschein = _alphascheinDao.FindByFKeyGutschrift(beleg.Gutschrift).Single();
                alphaschein.Belegdatum = beleg.Gutschrift.Belegdatum;
                alphaschein.Belegnummer = beleg.Gutschrift.Belegnummer;
                alphaschein.FreigabeBemerkung = beleg.Bemerkung;
                alphaschein.RekoLieferant = beleg.Gutschrift.RekoLieferant;
                _alphascheinDao.Update(alphaschein);

                // The single position's NettoWert is rewritten only when Wert changed.
                if (oriGu.Wert != beleg.Gutschrift.Wert)
                {
                    var alphascheinPos = _alphascheinPositionDao.FindByFKeyKopf(alphaschein).Single();
                    alphascheinPos.NettoWert = beleg.Gutschrift.Wert;
                    _alphascheinPositionDao.Update(alphascheinPos);
                }

                // Branches on Fakturiert before and after. Both false adjusts the existing match.
                // True to false reruns matching. False to true removes the match. Both true
                // changes nothing beyond the records updated above.
                if (!beleg.Gutschrift.Fakturiert && !oriGu.Fakturiert)
                {
                    if (oriGu.Belegnummer != beleg.Gutschrift.Belegnummer
                        || oriGu.Belegdatum != beleg.Gutschrift.Belegdatum
                        || oriGu.Wert != beleg.Gutschrift.Wert
                        || !oriGu.RekoLieferant.EqualsKey(beleg.Gutschrift.RekoLieferant))
                    {
                        // A non-fakturiert Gutschrift must have exactly one match, and the type of
                        // its Rechnung decides the repair.
                        var rechnungMatch = _rechnungMatchDao.FindByFKeyGutschrift(beleg.Gutschrift).Single();
                        var rechnung = _rechnungDao.FindOneByKey(rechnungMatch.Rechnung);

                        switch (rechnung.Typ)
                        {
                            // For an Invoiced Rechnung, changes to Belegnummer, Belegdatum or
                            // RekoLieferant are copied onto the matched position and the Rechnung
                            // head. A change to Wert alone skips this block.
                            case RechnungTyp.Invoiced:

                                if (oriGu.Belegnummer != beleg.Gutschrift.Belegnummer
                                    || oriGu.Belegdatum != beleg.Gutschrift.Belegdatum
                                    || !oriGu.RekoLieferant.EqualsKey(beleg.Gutschrift.RekoLieferant))
                                {
                                    var rechnungPos = _gutschriftDao.FindOneByKey(rechnungMatch.RechnungPositionGu);

                                    rechnungPos.Belegnummer = beleg.Gutschrift.Belegnummer;
                                    rechnungPos.Belegdatum = beleg.Gutschrift.Belegdatum;
                                    rechnungPos.RekoLieferant = beleg.Gutschrift.RekoLieferant;
                                    _gutschriftDao.Update(rechnungPos);

                                    rechnung.Belegnummer = beleg.Gutschrift.Belegnummer;
                                    rechnung.Belegdatum = beleg.Gutschrift.Belegdatum;
                                    rechnung.RekoLieferant = beleg.Gutschrift.RekoLieferant;
                                    _rechnungDao.Update(rechnung);
                                }
                                break;

                            default: // outgoing/gutgeschrieben
                                // For any other Rechnung type, the same identity changes delete
                                // the match and rerun matching. This sets handleReceivedGuLa, so
                                // the Wert adjustment below is skipped.
                                if (oriGu.Belegnummer != beleg.Gutschrift.Belegnummer
                                    || oriGu.Belegdatum != beleg.Gutschrift.Belegdatum
                                    || !oriGu.RekoLieferant.EqualsKey(beleg.Gutschrift.RekoLieferant))
                                {
                                    _rechnungMatchDao.Delete(rechnungMatch);
                                    _rechnungService.Value.HandleReceivedGuLa(beleg.Gutschrift);

                                    handleReceivedGuLa = true;
                                }
                                break;
                        }

                        // Otherwise only the match value follows the new Wert; a change from 50 to
                        // 60 sets the match Wert to 60. For an Invoiced Rechnung this also runs
                        // after header fields were copied.
                        if (!handleReceivedGuLa && oriGu.Wert != beleg.Gutschrift.Wert)
                        {
                            // wenn nur Wert geändert => nur matchWert anpassen
                            rechnungMatch.Wert = beleg.Gutschrift.Wert;
                            _rechnungMatchDao.Update(rechnungMatch);
                        }
                    }
                }
                else if (!beleg.Gutschrift.Fakturiert && oriGu.Fakturiert)
                {
                    // Matche noch zu einer Rechnung => matche nun auf Evidenz
                    _rechnungService.Value.HandleReceivedGuLa(beleg.Gutschrift);
                }
                else if (beleg.Gutschrift.Fakturiert && !oriGu.Fakturiert)
                {
                    // Matche zu einer Evidenz => matche nun zu einer Rechnung
                    var rechnungMatch = _rechnungMatchDao.FindByFKeyGutschrift(beleg.Gutschrift).Single();
                    // On becoming fakturiert, the single match is deleted. If its Rechnung is
                    // Invoiced, that Rechnung's Alphaschein, position Gutschrift and head are
                    // deleted too, in that order.
                    _rechnungMatchDao.Delete(rechnungMatch);

                    var evidenzRechnung = _rechnungDao.FindOneByKey(rechnungMatch.Rechnung);
                    if (evidenzRechnung.Typ == RechnungTyp.Invoiced)
                    {
                        var evidenzAlphaschein = _alphascheinDao.FindByFKeyGutschrift(rechnungMatch.RechnungPositionGu).Single();
                        _alphascheinDao.Delete(evidenzAlphaschein);
                        _gutschriftDao.Delete(rechnungMatch.RechnungPositionGu);
                        _rechnungDao.Delete(evidenzRechnung);
                    }
                }

                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Ändern einer Gutschrift/Lastschrift für Beleg {0}.", beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Only manual Gutschriften and Lastschriften may be deleted; other types throw before
        /// anything is written. Without relocation, the Gutschrift and Alphaschein are kept but
        /// moved to the Papierkorb node. With relocation, they are deleted together with their
        /// position. Matches are removed in both modes.
        /// </summary>
        public void DeleteGutschriftForBeleg(BelegPoco beleg, bool forBelegRelocation)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // Reloads with relations so the type check uses stored data, and replaces the
                // object held by beleg with the reloaded one.
                beleg.Gutschrift = _gutschriftDao.FindOneByKey(beleg.Gutschrift, includeRelations:true);
                if (beleg.Gutschrift.Typ != GutschriftTyp.GutschriftManual
                    && beleg.Gutschrift.Typ != GutschriftTyp.LastschriftManual)
                {
                    throw new InvalidOperationException($"Gut-/Lastschrift mit Id {beleg.Gutschrift.Id} kann nicht gelöscht werden, da Typ ({beleg.Gutschrift.Typ}) nicht {GutschriftTyp.GutschriftManual} oder {GutschriftTyp.LastschriftManual} ist!");
                }

                // Looks up the Papierkorb node in the archive tree by its fixed Guid. It is
                // fetched in both modes but only used when not relocating.
                var papierkorb = _einstellungenService.GetArchiveTreeModel(withConfigNames: false)
                    .GetRekoWithGuid(ArchiveTreeService.PapierkorbGuid);

                if(!forBelegRelocation)
                {
                    beleg.Gutschrift.RekoLieferant = papierkorb;
                    _gutschriftDao.Update(beleg.Gutschrift);
                }

                var alphaschein = _alphascheinDao.FindByFKeyGutschrift(beleg.Gutschrift).Single();

                if (!forBelegRelocation)
                {
                    alphaschein.RekoLieferant = papierkorb;
                    // Marks the Alphaschein freigegeben with DateTime.Now directly, not with the
                    // injected date service.
                    alphaschein.FreigegebenAm = DateTime.Now;
                    _alphascheinDao.Update(alphaschein);
                }

                var matches = _rechnungMatchDao.FindByFKeyGutschrift(beleg.Gutschrift);

                foreach (var match in matches)
                {
                    var rePosition = _gutschriftDao.FindOneByKey(match.RechnungPositionGu);
                    var reKopf = _rechnungDao.FindOneByKey(match.Rechnung);

                    // Each match of a manual document must point to a position of an
                    // InvoicePosition type. Any other type throws and rolls back all deletions
                    // made so far.
                    if (rePosition.Typ != GutschriftTyp.GutschriftInvoicePosition
                        && rePosition.Typ != GutschriftTyp.LastschriftInvoicePosition)
                    {
                        throw new InvalidOperationException($"Positionstyp für Folgebeleg von Gut-/Lastschrift mit Id {beleg.Gutschrift.Id} sind nicht korrekt. rePosition.Id={rePosition.Id} rePosition.Typ={rePosition.Typ} | reKopf.Id={reKopf.Id}");
                    }

                    _rechnungMatchDao.Delete(match);
                    
                    // For an Invoiced Rechnung, the generated Alphaschein, position Gutschrift and
                    // head are removed after the match, children before the head.
                    if (reKopf.Typ == RechnungTyp.Invoiced)
                    {
                        var evidenzAlphaschein = _alphascheinDao.FindByFKeyGutschrift(rePosition).Single();
                        _alphascheinDao.Delete(evidenzAlphaschein);
                        _gutschriftDao.Delete(rePosition);
                        _rechnungDao.Delete(reKopf);
                    }
                }

                // In relocation mode, records are deleted children first: position, then
                // Alphaschein, then the Gutschrift, once its matches are gone.
                if (forBelegRelocation)
                {
                    var alphaschPos = _alphascheinPositionDao.FindByFKeyKopf(alphaschein).Single();
                    _alphascheinPositionDao.Delete(alphaschPos);
                    _alphascheinDao.Delete(alphaschein);
                    _gutschriftDao.Delete(beleg.Gutschrift);
                }

                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Löschen eines Gutschrift für Beleg {0} (ID: {1}).", beleg.Bezeichnung, beleg.Id);
                _txManager.RollbackTransaction();
                throw;
            }
        }
    }
}
