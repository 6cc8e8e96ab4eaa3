/*
 * Runs named background jobs synchronously on the calling thread. Each public method stands for
 * one job key that the Unity container resolves. Every public entry first checks a one-way stop
 * flag set by StopExecution, then passes its key to ExecuteTask or CanExecuteTask. ExecuteTask
 * resolves an IPeriodicJob, runs it, disposes it, logs the outcome and turns any exception into a
 * failed JobResult, so callers get a result and not an exception. CanExecuteTask does the same for
 * the optional precheck on IPeriodicJobOptional, and the keys match those that
 * JobSchedulerSerialized uses.
 */
using System;
using Microsoft.Extensions.Logging;
using Unity;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Scheduling von Hintergrundjobs
    /// </summary>
    public class JobSchedulerLegacy : IJobScheduler
    {
        /// <summary>
        /// Shared by every job run through this instance; ExecuteTask and CanExecuteTask wrap their
        /// entries in a scope that names the task.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Jobs are looked up by registration name on each call; a name with no matching
        /// registration makes Resolve throw, and the catch blocks below turn that into a failed
        /// result.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// Once set to true it stays true, since nothing in this class resets it, so a stopped
        /// instance refuses every later job and precheck.
        /// </summary>
        private bool _isCanceled = false;

        /// <summary>
        /// Ctor
        /// </summary>
        public JobSchedulerLegacy(
            ILogger log,
            IUnityContainer container)
        {
            // Both dependencies are required, so a null fails construction at once and not at the
            // first job run.
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <inheritdoc/>
        public void StopExecution()
        {
            // Only sets the flag: a job that has already passed its check keeps running to its
            // end, and only calls made after this point are refused.
            _isCanceled = true;
        }

        /// <summary>
        /// Shared by every public job method; returns whatever the job returned, null included, or
        /// a failed result built from a caught exception.
        /// </summary>
        internal JobResult ExecuteTask(string name, PeriodicJobArgs args)
        {
            // The scope is disposed when the method returns, so it covers resolving, executing and
            // the result logging below.
            using var scope = _logger.BeginScope($"Task '{name}'");

            try
            {
                JobResult result;
                // The using disposes the job right after Execute, so anything the job releases in
                // Dispose is already gone when the result is logged and returned.
                using (var task = _container.Resolve<IPeriodicJob>(name))
                {
                    // Jobs derived from PeriodicJobBase catch their own exceptions and return a
                    // failed JobResult; other implementations, like a failing Resolve, reach the
                    // catch block below.
                    result = task.Execute(args);
                }

                // log some results
                if (result == null)
                {
                    // A null result is only warned about and still goes back to the caller as
                    // null.
                    _logger.LogWarning("JobResult is NULL.");
                }
                else
                {
                    // string.Format bakes the values into one message string; a null Result
                    // formats as empty.
                    _logger.LogInformation(string.Format("JobResult Status = {0}, ActionResult = {1}, MarkAsCompleted = {2}, BeSilent = {3}, Result = {4}",
                        result.Status, result.ActionResult, result.MarkAsCompleted, result.BeSilent, result.Result?.ToString()));
                }

                return result;
            }
            catch (Exception e)
            {
                // Both an unknown key and a job that throws end here, logged with the exception.
                _logger.LogError(e, "Fehler beim Ausführen der Aufgabe.");
                // The caller sees the failure only through this result, never as an exception.
                return JobResult.CreateFailed(e, "Fehler - Unhandled Exception");
            }
        }

        /// <summary>
        /// Returns the job's own (can run, reason) pair; any exception, such as a key with no
        /// IPeriodicJobOptional registration, yields (false, UnhandledExceptionDuringCanExecute).
        /// </summary>
        internal (bool, CannotExecuteReasonEnum) CanExecuteTask(string name)
        {
            using var scope = _logger.BeginScope($"Task '{name}'");

            try
            {
                // The optional job is disposed when the method returns, after its answer has been
                // logged.
                using var task = _container.Resolve<IPeriodicJobOptional>(name);
                var result = task.CanExecute();
                // The tuple and the implementation type go in as structured arguments to the
                // message template, not formatted in beforehand.
                _logger.LogDebug("CanExecute Resultat ist {0} von Implementierung {1}.", result, task.GetType());
                return result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim CanExecute der Aufgabe.");
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);
            }
        }

        /// <inheritdoc/>
        public JobResult PerformMatching()
        {
            // Every job method starts with this guard: after StopExecution it returns a failed
            // result with no exception attached and never touches the container.
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Method names and container keys differ here and below; PerformMatching runs the key
            // "MatchAll", so renaming a registration means changing the string here and in
            // JobSchedulerSerialized.
            return ExecuteTask("MatchAll", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncDokumente()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // SyncDokumente runs the key "SyncOblezaDocuments"; a typo here is not caught at
            // compile time and only shows up as a failed result.
            return ExecuteTask("SyncOblezaDocuments", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncAlphascheine()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncOblezaDeliveries", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncRechnungen()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncOblezaInvoices", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncWareneingaenge()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncWareneingaenge", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncApoInfo()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncApoInfo", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncRetouren()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncRetouren", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncRetourenPush()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncRetourenPush", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncRetourenPush()
        {
            // A stop is reported with the same reason code that CanExecuteTask uses for an
            // exception, so the tuple alone does not show whether the instance was stopped or the
            // check threw.
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            // Uses the same key that SyncRetourenPush executes, so precheck and run address one
            // registration.
            return CanExecuteTask("SyncRetourenPush");
        }

        /// <inheritdoc/>
        public JobResult SyncRueckstaendeSAP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // SyncRueckstaendeSAP runs the backorder key, while its push counterpart below runs
            // the cancellation key.
            return ExecuteTask("SyncOblezaBackorders", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncRueckstaendePushSAP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncOblezaBackorderCancellations", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendePushSAP()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            // Checks the cancellation key that SyncRueckstaendePushSAP executes.
            return CanExecuteTask("SyncOblezaBackorderCancellations");
        }

        /// <inheritdoc/>
        public JobResult SyncRueckstaendeERP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncRueckstaendeERP", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendeERP()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncRueckstaendeERP");
        }

        /// <inheritdoc/>
        public JobResult SyncRueckstaendePushERP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncRueckstaendePushERP", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendePushERP()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncRueckstaendePushERP");
        }

        /// <inheritdoc/>
        public JobResult SyncRueckrufe()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // SyncRueckrufe maps to "SyncOblezaBatchRecalls".
            return ExecuteTask("SyncOblezaBatchRecalls", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncWaWiTyp()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncWaWiTyp", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncRetourenGutschreibenPush()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncRetourenGutschreibenPush", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncRetourenGutschreibenPush()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncRetourenGutschreibenPush");
        }


        public JobResult CheckForDatendienstHTTPs()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // The key is "CheckNewDatendienstHTTPs", which differs from the method name.
            return ExecuteTask("CheckNewDatendienstHTTPs", new PeriodicJobArgs(force: false));
        }


        public JobResult CheckForDatendienstInLocalDB()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // The key contains an underscore that the method name lacks.
            return ExecuteTask("CheckForDatendienst_InLocalDB", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public JobResult SyncAktionenERP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncAktionenERP", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionenERP()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncAktionenERP");
        }

        /// <inheritdoc/>
        public JobResult SyncAktionenPushERP()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("SyncAktionenPushERP", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionenPushERP()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncAktionenPushERP");
        }

        /// <inheritdoc/>
        public JobResult SyncAktionen()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // SyncAktionen runs "SyncOblezaAktionen", while SyncAktionenERP and
            // SyncAktionenPushERP use keys equal to their method names.
            return ExecuteTask("SyncOblezaAktionen", new PeriodicJobArgs(force: false));
        }

        /// <inheritdoc/>
        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionen()
        {
            if (_isCanceled)
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);

            return CanExecuteTask("SyncOblezaAktionen");
        }

        /// <inheritdoc/>
        public JobResult CheckNewVersionHTTPs()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // The parameterless form always sends force: false; the overload below lets the caller
            // choose.
            return ExecuteTask("CheckNewVersionHTTPs", new PeriodicJobArgs(force: false));
        }

        /// <summary>
        /// These overloads pass the caller's args through unchanged. A null args reaches the job as
        /// null here, whereas the serialized scheduler replaces it with force: false.
        /// </summary>
        public JobResult CheckNewVersionHTTPs(PeriodicJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Hands the caller's args to the job exactly as given.
            return ExecuteTask("CheckNewVersionHTTPs", args);
        }

        public JobResult CheckForUpdate_InLocalDB()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("CheckForUpdate_InLocalDB", new PeriodicJobArgs(force: false));
        }

        public JobResult CheckForUpdate_InLocalDB(PeriodicJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Same key as the parameterless form, with caller-supplied args.
            return ExecuteTask("CheckForUpdate_InLocalDB", args);
        }

        public JobResult CheckForBackup()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("CheckForBackup", new PeriodicJobArgs(force: false));
        }

        public JobResult CheckForBackup(PeriodicJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Same key as the parameterless form, with caller-supplied args.
            return ExecuteTask("CheckForBackup", args);
        }

        public JobResult ClearOldSessions()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // ClearOldSessions exists only in the default force: false form.
            return ExecuteTask("ClearOldSessions", new PeriodicJobArgs(force: false));
        }

        public JobResult AutoFreigabeSonstige()
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            return ExecuteTask("AutoFreigabeSonstige", new PeriodicJobArgs(force: false));
        }

        public JobResult AutoFreigabeSonstige(PeriodicJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Same key as the parameterless form, with caller-supplied args.
            return ExecuteTask("AutoFreigabeSonstige", args);
        }

        public JobResult SyncEPharmGhDeliveries(PeriodicEPharmJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // The PeriodicEPharmJobArgs go on to ExecuteTask unchanged; after a stop they are
            // ignored.
            return ExecuteTask("SyncEPharmGhDeliveries", args);
        }

        public JobResult SyncEPharmGhDocuments(PeriodicEPharmJobArgs args)
        {
            if (_isCanceled)
                return JobResult.CreateFailed(null, "Job-Ausführung wurde beendet.");

            // Same pattern as SyncEPharmGhDeliveries, with its own key.
            return ExecuteTask("SyncEPharmGhDocuments", args);
        }

    }
}
