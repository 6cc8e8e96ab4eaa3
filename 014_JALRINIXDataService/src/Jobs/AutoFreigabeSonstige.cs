/*
 * Periodically marks open goods receipts of the "Sonstige" archive node as released once they are
 * older than 44 days. DoExecute decides whether to run. It refuses outside server mode. Unless the
 * run is forced, it also skips during a daily 07:00–20:00 window and within 23 hours of the last
 * successful run, which is read once from the sync-state store and then cached in memory. The
 * release runs in one RepeatableRead transaction. Any exception is logged, the transaction is
 * rolled back and a failed result is returned.
 */
using System;
using System.Data;
using System.Linq;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Obleza.DB;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs;

public class AutoFreigabeSonstige : PeriodicJobBase
{
    private readonly IAlphascheinService _alphascheinService;
    private readonly ILoginService _loginService;
    private readonly ITransactionManagerSingleDS _txManager;
    private readonly IEinstellungenService _einstellungenService;
    private readonly IDateService _dateService;
    private readonly ISyncStateDao _syncStateDao;
    /// <summary>
    /// Null until the sync-state record is read or a run succeeds; once it holds a value it is
    /// never read from the store again.
    /// </summary>
    private DateTime? _lastSuccessfulRun;
    /// <summary>
    /// Offsets from midnight of the current day; the window is [start, end).
    /// </summary>
    private readonly TimeSpan _runAgainAfter = TimeSpan.FromHours(23);
    private readonly TimeSpan _forbiddenWindowStart = TimeSpan.FromHours(7);
    private readonly TimeSpan _forbiddenWindowEnd = TimeSpan.FromHours(20);

    public AutoFreigabeSonstige(
        IAlphascheinService alphascheinService,
        ILoginService loginService,
        ITransactionManagerSingleDS txManager,
        IEinstellungenService einstellungenService,
        IDateService dateService,
        ISyncStateDao syncStateDao)
    {
        _alphascheinService = alphascheinService ?? throw new ArgumentNullException(nameof(alphascheinService));
        _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
        _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
        _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
        _dateService = dateService ?? throw new ArgumentNullException(nameof(dateService));
        _syncStateDao = syncStateDao;
    }
    
    /// <summary>
    /// Key of this job's sync-state record, also used for the lookup in DoExecute.
    /// </summary>
    protected override SyncStatePoco.SyncTypeEnum? SyncType
    {
        get
        {
            return SyncStatePoco.SyncTypeEnum.AutoFreigabeSonstige;
        }
    }

    protected override JobResult DoExecute(PeriodicJobArgs args)
    {
        try
        {
            // Returns a not-completed result, so nothing is released outside server mode.
            if (!Fixwerte.IsServerMode())
            {
                return new JobResult { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Das Automatische Freigeben der WE darf nur am Server passieren." };
            }

            var now = _dateService.Now;
            var today = now.Date;
            var forbiddenWindowEnd = today + _forbiddenWindowEnd;
            var forbiddenWindowStart = today + _forbiddenWindowStart;
            // At 06:59 this is false, at 07:00 true, and at exactly 20:00 false again because the
            // end is exclusive.
            var isNowInForbiddenWindow = now >= forbiddenWindowStart && now < forbiddenWindowEnd;

            // Force skips the window and the 23-hour rule, but not the server-mode check.
            if (!args.Force)
            {
                if (!_lastSuccessfulRun.HasValue)
                {
                    // If no record exists the cache stays null, and the store is queried again on
                    // the next run.
                    _lastSuccessfulRun = _syncStateDao.FindOneByKey(new SyncStatePoco { Typ = SyncType.Value }, true)?.DatumErfolgreich;

                    // A job that has never run, called inside the window, is pushed to 20:10
                    // today.
                    if (!_lastSuccessfulRun.HasValue && isNowInForbiddenWindow)
                    {
                        return new JobResult
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = false,
                            NextEarliestExec = forbiddenWindowEnd.AddMinutes(10),
                            Status = $"Das Automatische Freigeben der Wareneingänge für Lieferant \"Sonstige\" wurde noch nie ausgeführt. Nächste früheste Ausführung: {forbiddenWindowEnd.AddMinutes(10)}"
                        };
                    }
                }

                if (isNowInForbiddenWindow)
                {
                    return new JobResult
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = false,
                        NextEarliestExec = forbiddenWindowEnd.AddMinutes(10),
                        Status = $"Das Automatische Freigeben der WE übersprungen, da im Zeitfenster von {_forbiddenWindowStart} bis {_forbiddenWindowEnd} nicht erlaubt."
                    };
                }

                // Example: with a last success at 22:00, runs are refused until 21:00 the next
                // day, and that time becomes NextEarliestExec.
                if (_lastSuccessfulRun != null && _lastSuccessfulRun + _runAgainAfter > now)
                {
                    return new JobResult
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = false,
                        NextEarliestExec = _lastSuccessfulRun + _runAgainAfter,
                        Status = $"Das Automatische Freigeben der Wareneingänge für Lieferant \"Sonstige\" übersprungen. Letzter erfolgreicher Lauf: {_lastSuccessfulRun:g}"
                    };
                }
            }

            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            FreigebenOffeneWe();
            _txManager.CommitTransaction();
            // Taken from DateTime.Now rather than the date service; only the in-memory cache is
            // updated here.
            _lastSuccessfulRun = DateTime.Now;

            return JobResult.CreateSuccess(null, _lastSuccessfulRun + _runAgainAfter);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Fehler bei der automatischen Freigabe der WE.");
            // Undoes any releases made before the failure; the cached last run is left unchanged.
            _txManager.RollbackTransaction();
            return JobResult.CreateFailed(e, "Fehler");
        }
    }

    private void FreigebenOffeneWe()
    {
        // Passed by ref to every Freigeben call, so changes made for one receipt are seen by the
        // next.
        MatchingRequiredInfo matchingRequiredInfo = default;
        var archiveNodePoco = _einstellungenService.GetArchiveTreeModel(false)
            .GetRekoWithGuid(ArchiveTreeService.SonstLiefGuid);
        // Only receipts up to today minus 44 days are selected.
        var cutoffDate = _dateService.Today.AddDays(-44);
        Logger.LogInformation($"Freigeben von offenen Wareneingänge für Lieferant \"Sonstige\" bis vor dem {cutoffDate}.");
        // The type filter is a one-element array holding the default AlphascheinTyp value; only
        // unreleased entries up to the cutoff are requested.
        var offene = _alphascheinService.FindOffene(
            archiveNodePoco,
            new AlphascheinTyp[1],
            freigegeben: false,
            von: null,
            bis: cutoffDate,
            nurMitDifferenzen: null
        );

        foreach (var cur in offene)
        {
            // Each release is attributed to the system user.
            _alphascheinService.Freigeben(cur, _loginService.GetSystemUser(), ref matchingRequiredInfo);
        }

        // Count() is taken over the same sequence that was iterated.
        Logger.LogInformation($"Es wurden {offene.Count()} Wareneingänge freigegeben.");
    }

    public override void Dispose()
    {
        // Nothing to do
    }
}
