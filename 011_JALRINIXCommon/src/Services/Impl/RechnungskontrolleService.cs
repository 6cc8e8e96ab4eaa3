/*
 * Counts the open documents in invoice control per supplier and document type, and closes them out
 * in bulk under the system user by delegating to the injected document, agenda and evidence
 * services. BelegeFreigeben fetches open delivery notes, collective delivery notes, credit notes
 * and invoices with a cut-off two days before today, then releases each one while passing a single
 * shared MatchingRequiredInfo through every release call. CleanUpRechnungskontrolle marks every
 * open agenda entry and evidence item as done today. CountOffene merges the per-service count
 * tuples into one nested dictionary keyed by supplier node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Tools;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    ///-------------------------------------------------------------------------------------------------
    /// <summary>   Rechnungskontrolle service. </summary>
    ///-------------------------------------------------------------------------------------------------
    public class RechnungskontrolleService : IRechnungskontrolleService
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards, because each constructor argument
        /// is checked.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IAlphascheinService _alphascheinService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IGutschriftService _gutschriftService;
        private readonly IRechnungService _rechnungService;
        private readonly ILoginService _loginService;
        private readonly IEvidenzService _evidenzService;
        private readonly IAgendaService _agendaService;

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Initializes a new instance of the <see cref="RechnungskontrolleService"/> class,
        ///             die den angegebenen <paramref name="logger"/> verwendet.
        /// </summary>
        ///
        /// <param name="logger">   Der zu verwendende Logger. </param>
        ///-------------------------------------------------------------------------------------------------
        public RechnungskontrolleService(ILogger logger,
        IAlphascheinService alphascheinService, ITageslieferscheinService tageslieferscheinService,
        IGutschriftService gutschriftService, IRechnungService rechnungService,
        ILoginService loginService, IEvidenzService evidenzService, IAgendaService agendaService)
        {
            // A null dependency throws ArgumentNullException with the parameter name, so a missing
            // service fails at construction instead of at its first use.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _alphascheinService = alphascheinService ?? throw new ArgumentNullException(nameof(alphascheinService));
            _tageslieferscheinService = tageslieferscheinService ?? throw new ArgumentNullException(nameof(tageslieferscheinService));
            _gutschriftService = gutschriftService ?? throw new ArgumentNullException(nameof(gutschriftService));
            _rechnungService = rechnungService ?? throw new ArgumentNullException(nameof(rechnungService));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
            _agendaService = agendaService ?? throw new ArgumentNullException(nameof(agendaService));
        }


        /// <summary>
        /// Gibt alle derzeit in der Rechnungskontrolle offenen Belege frei.
        /// </summary>
        public void BelegeFreigeben()
        {
            // This one instance is passed by ref to every Freigeben call in all four loops, so
            // whatever a release writes into it is visible to all later releases in the order the
            // loops run.
            MatchingRequiredInfo infoKp = new();

            // DateTime.Today has no time part, so the cut-off is midnight two days ago, and the
            // same value goes to all four queries.
            DateTime date = DateTime.Today.AddDays(-2);
            var lstOffeneAlphascheins = _alphascheinService.FindOffene(null, null, false, null, date);
            var lstOffeneTageslieferscheins = _tageslieferscheinService.Find(null, null, false, null, date);
            var lstOffeneGutschriften = _gutschriftService.FindGutschriften(null, false, null, null, date);
            var lstOffeneRechnung = _rechnungService.Find(null, false, null, date);
            // The system user is used as the releasing user for every document below.
            var systemUserPoco = _loginService.GetSystemUser();

            foreach (AlphascheinPoco offeneAlphaschein in lstOffeneAlphascheins)
            {
                // Pending evidence suggestions are switched to processed before the release.
                // Documents without pending suggestions keep both flags unchanged.
                if (offeneAlphaschein.EvidenzVorschlaegeOffen)
                {
                    offeneAlphaschein.EvidenzVorschlaegeOffen = false;
                    offeneAlphaschein.EvidenzVorschlaegeBearbeitet = true;
                }

                _alphascheinService.Freigeben(offeneAlphaschein, systemUserPoco, ref infoKp);
            }

            foreach (var lstOffeneTageslieferschein in lstOffeneTageslieferscheins)
            {
                _tageslieferscheinService.Freigeben(lstOffeneTageslieferschein, systemUserPoco, false, ref infoKp);
            }

            foreach (var offeneGutschrift in lstOffeneGutschriften)
            {
                // A credit note is released through the delivery-note path on its Alphaschein. The
                // credit note's own positions are assigned first so that this release works on
                // them.
                offeneGutschrift.Alphaschein.AlphascheinPositionen = offeneGutschrift.Positionen;
                _alphascheinService.Freigeben(offeneGutschrift.Alphaschein, systemUserPoco, ref infoKp);
            }

            foreach (IRechnungPoco rechnung in lstOffeneRechnung)
            {
                // The exact runtime type is compared, not an is-check. A subclass of either POCO
                // matches neither branch and is skipped, as is any other IRechnungPoco
                // implementation.
                Type type = rechnung.GetType();
                if (type == typeof(RechnungPoco))
                {
                    _rechnungService.Freigeben(rechnung as RechnungPoco, systemUserPoco, ref infoKp);
                    continue;
                }

                if (type == typeof(TageslieferscheinPoco))
                {
                    // Collective delivery notes that come back from the invoice query are released
                    // with the same false flag as in the earlier loop.
                    _tageslieferscheinService.Freigeben(rechnung as TageslieferscheinPoco, systemUserPoco, false, ref infoKp);
                }
            }
        }


        /// <summary>
        /// Rechnungskontrolle aufräumen
        /// </summary>
        public void CleanUpRechnungskontrolle()
        {
            var lstOffeneEvidenzen = _evidenzService.FindOffene(null);
            var lstOffeneAufgabe = _agendaService.FindAgendaEintraege(false, null, null, true);
            var systemUserPoco = _loginService.GetSystemUser();

            // Each open agenda entry gets today's date and the system user as completion data, and
            // is saved on its own.
            foreach (var offeneAufgabe in lstOffeneAufgabe)
            {
                offeneAufgabe.ErledigtAm = DateTime.Today;
                offeneAufgabe.ErledigtVon = systemUserPoco;

                _agendaService.CreateUpdateAgendaEintrag(offeneAufgabe);
            }

            // Open evidence items are closed the same way, each with a separate update call.
            foreach (var offeneEvidenz in lstOffeneEvidenzen)
            {
                offeneEvidenz.ErledigtAm = DateTime.Today;
                offeneEvidenz.ErledigtVon = systemUserPoco;
                _evidenzService.UpdateEvidenz(offeneEvidenz);
            }
        }

        /// <summary>
        /// Anzahl der Rechnungskontrollbelege je Lieferant.
        /// </summary>
        /// <param name="rekoLieferant">Lieferant. Wenn <c>null</c>, werden alle Lieferanten gesucht.</param>
        /// <returns>Verzeichnis mit
        /// Schlüssel: Lieferant <see cref="ArchiveNodePoco"/>
        /// Verzeichnis mit
        ///     Schlüssel: Beleg-Typ <see cref="ArchiveNodeTyp"/> Rechnungskontrolle (Lieferschein, Sammellieferschein, Gutschrift, Rechnung, Lastschrift und Evidenz)
        ///     Wert: Anzahl
        /// </returns>
        public Dictionary<ArchiveNodePoco, Dictionary<ArchiveNodeTyp, int>> CountOffene(ArchiveNodePoco rekoLieferant = null)
        {
            // The timing scope covers all service calls and the aggregation, and is logged at
            // trace level when it is disposed.
            using (new TimeMeasure2(_logger, "Lade Anzahl der offenen Rechnungskontrollbelege", LogLevel.Trace))
            {
                // KeyEqComparer is used both for this dictionary and for every GroupBy below, so
                // supplier nodes it treats as equal end up in one entry.
                Dictionary<ArchiveNodePoco, Dictionary<ArchiveNodeTyp, int>> dictionary =
                    new(ArchiveNodePoco.KeyEqComparer);

                // Lieferscheine: Alphascheine
                foreach (var group in _alphascheinService.CountOffene(rekoLieferant).GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    // GetValueOrAddNew creates the inner dictionary the first time a supplier
                    // appears. Each type is added only once per supplier, because the groups have
                    // distinct keys. Example: the tuples (A, _, 3) and (A, _, 2) give A →
                    // {Lieferschein: 5}.
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.Lieferschein, group.Sum(x => x.Item3));      // x.Item3: Anzahl
                }

                // Lieferscheine: Tageslieferscheine                
                foreach (var group in _tageslieferscheinService.CountOffene(rekoLieferant).GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.SammelLieferschein, group.Sum(x => x.Item3));
                }

                // Gutschriften und Lastschriften nach Typ unterscheiden
                var (gutschriften, lastschriften) = _gutschriftService.CountOffene(rekoLieferant).SplitBy(e => (new[] { GutschriftTyp.GutschriftReceived, GutschriftTyp.GutschriftManual }).Contains(e.Item2));

                // Gutschriften
                foreach (var group in gutschriften.GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.Gutschrift, group.Sum(x => x.Item3));
                }


                // Lastschriften
                foreach (var group in lastschriften.GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.Lastschrift, group.Sum(x => x.Item3));
                }

                // Invoices are grouped and summed by Item3 in the same way as the delivery notes.
                foreach (var group in _rechnungService.CountOffene(rekoLieferant).GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.Rechnung, group.Sum(x => x.Item3));
                }

                // Evidenzen
                foreach (var group in _evidenzService.CountOffene(rekoLieferant).GroupBy(x => x.Item1, ArchiveNodePoco.KeyEqComparer))
                {
                    // Evidence tuples carry their count in Item2, not Item3 as the other services
                    // do.
                    dictionary.GetValueOrAddNew(group.Key).Add(ArchiveNodeTyp.Evidenz, group.Sum(x => x.Item2));
                }

                // A supplier appears only if at least one service returned a tuple for it. Types
                // with no open documents are absent from the inner dictionary rather than stored
                // as zero.
                return dictionary;
            }
        }
    }
}
