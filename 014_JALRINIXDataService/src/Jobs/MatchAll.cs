/*
 * Calls the matching operation of six injected services one after another and reports success once
 * all have returned. PeriodicJobBase wraps the run: it records the sync state under
 * MatchMit_Agenda when the result is marked completed and turns any exception into a failed
 * result.
 */
using System;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Dieser Job führt das Matching aller Anlieferungen, Lieferscheine, Gutschriften und Rechnungen durch.
    /// </summary>
    public class MatchAll : PeriodicJobBase
    {
        private readonly IAlphascheinService _alphascheinService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IGutschriftService _gutschriftService;
        private readonly IRechnungService _rechnungService;
        private readonly IEvidenzService _evidenzService;
        private readonly IRueckstandService _rueckstandService;

        /// <summary>
        /// Ctor
        /// </summary>
        public MatchAll(
            IAlphascheinService alphascheinService,
            ITageslieferscheinService tageslieferscheinService,
            IGutschriftService gutschriftService,
            IRechnungService rechnungService,
            IEvidenzService evidenzService,
            IRueckstandService rueckstandService)
        {
            // These services are checked for null at construction.
            _alphascheinService = alphascheinService ?? throw new ArgumentNullException(nameof(alphascheinService));
            _tageslieferscheinService = tageslieferscheinService ?? throw new ArgumentNullException(nameof(tageslieferscheinService));
            _gutschriftService = gutschriftService;
            _rechnungService = rechnungService ?? throw new ArgumentNullException(nameof(rechnungService));
            _evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
            _rueckstandService = rueckstandService ?? throw new ArgumentNullException(nameof(rueckstandService));
        }

        /// <inheritdoc/>
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.MatchMit_Agenda;

        /// <inheritdoc/>
        protected override JobResult DoExecute(PeriodicJobArgs args)
        {
            // The order is fixed; an exception in one pass skips all later passes without undoing
            // earlier ones, and PeriodicJobBase.Execute turns it into a failed result.
            _alphascheinService.PerformWareneingangMatching();
            _tageslieferscheinService.PerformMatching();
            _gutschriftService.PerformMatching();
            _rechnungService.PerformMatching();
            _evidenzService.PerformBelegMatching();
            _rueckstandService.PerformAlphascheinMatching();

            // Success does not depend on what the passes matched; any value they return is
            // discarded.
            return JobResult.CreateSuccess();
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
        }
    }
}
