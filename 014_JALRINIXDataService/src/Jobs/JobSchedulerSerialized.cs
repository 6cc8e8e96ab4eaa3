/*
 * Runs the same named jobs as JobSchedulerLegacy, but hands every job execution to one
 * SingleThreadExecutor owned by this instance, while the calling thread blocks until its job's
 * result is ready. Public methods only supply a key and call RunJob, which queues ExecuteTask,
 * waits and maps cancellation-type exceptions to a failed result. Prechecks go through CanRunJob
 * straight to CanExecuteTask on the caller's thread, without queueing. Stopping is delegated
 * entirely to the executor; there is no stop flag here.
 */
using System;
using System.Threading.Tasks;
using JALRINIX.DataService.Threading;
using Microsoft.Extensions.Logging;
using Unity;

namespace JALRINIX.DataService.Jobs
{
    public class JobSchedulerSerialized : IJobScheduler
    {
        /// <summary>
        /// Used for task logging and also handed to the executor.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IUnityContainer _container;

        /// <summary>
        /// Created in the constructor and owned by this instance; every RunJob goes through it,
        /// CanRunJob does not.
        /// </summary>
        private readonly IExecutor _singleThreadExecutor;

        public JobSchedulerSerialized(
            ILogger log,
            IUnityContainer container)
        {
            // Both dependencies are required, so a null fails construction at once.
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _container = container ?? throw new ArgumentNullException(nameof(container));

            // The executor gets the same logger plus a name string for its thread.
            _singleThreadExecutor = new SingleThreadExecutor(log, "JobScheduler Worker Thread");
        }

        public void StopExecution()
        {
            // How queued and running jobs react to the stop depends on the executor; RunJob turns
            // the resulting cancellation exceptions into a failed result.
            _singleThreadExecutor.StopExecution();
        }

        private JobResult RunJob(string name)
        {
            // Passes null so that the other overload's replacement supplies force: false.
            return RunJob(name, null);
        }

        private JobResult RunJob(string name, PeriodicJobArgs args)
        {
            try
            {
                // The job is queued behind any job already waiting, then this thread blocks until
                // it completes. A null args becomes force: false at execution time.
                var task = _singleThreadExecutor.Queue(() => ExecuteTask(name, args ?? new PeriodicJobArgs(force: false)));
                // Wait wraps a fault or cancellation in AggregateException; since ExecuteTask
                // catches job exceptions itself, a faulted or canceled task here stems from the
                // executor.
                task.Wait();
                return task.Result;
            }
            catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException || e is AggregateException)
            {
                // All three exception types get the same stop status text; any other exception
                // type escapes to the caller.
                return JobResult.CreateFailed(e, "Job-Ausführung wurde beendet.");
            }
        }

        /// <summary>
        /// Not queued: the precheck runs on the caller's thread, possibly while a job runs on the
        /// worker, and StopExecution does not block it.
        /// </summary>
        private (bool, CannotExecuteReasonEnum) CanRunJob(string name)
        {
            return CanExecuteTask(name);
        }

        /// <summary>
        /// Reached through RunJob, this runs on the executor's thread, so the log scope and the
        /// resolved job live there.
        /// </summary>
        internal JobResult ExecuteTask(string name, PeriodicJobArgs args)
        {
            using var scope = _logger.BeginScope($"Task '{name}'");

            try
            {
                JobResult result;
                using (var task = _container.Resolve<IPeriodicJob>(name))
                {
                    // The job is disposed by the using right after Execute, before its result is
                    // logged.
                    result = task.Execute(args);
                }

                // log some results
                if (result == null)
                {
                    // A null result is only warned about and comes back to the caller through
                    // task.Result.
                    _logger.LogWarning("JobResult is NULL.");
                }
                else
                {
                    // Unlike JobSchedulerLegacy, this message also includes NextEarliestExec.
                    _logger.LogInformation(string.Format("JobResult Status = {0}, ActionResult = {1}, MarkAsCompleted = {2}, BeSilent = {3}, NextEarliestExec = {4}, Result = {5}",
                        result.Status, result.ActionResult, result.MarkAsCompleted, result.BeSilent, result.NextEarliestExec, result.Result?.ToString()));
                }

                return result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Ausführen der Aufgabe.");
                // An unknown key and a failing job both end here, so the wait in RunJob completes
                // normally with this failure.
                return JobResult.CreateFailed(e, "Fehler - Unhandled Exception");
            }
        }

        internal (bool, CannotExecuteReasonEnum) CanExecuteTask(string name)
        {
            using var scope = _logger.BeginScope($"Task '{name}'");

            try
            {
                using var task = _container.Resolve<IPeriodicJobOptional>(name);
                var result = task.CanExecute();
                _logger.LogDebug("CanExecute Resultat ist {0} von Implementierung {1}.", result, task.GetType());
                return result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim CanExecute der Aufgabe.");
                // Any exception, including a missing IPeriodicJobOptional registration, becomes
                // this fixed negative answer.
                return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);
            }
        }

        public JobResult PerformMatching()
        {
            // The one-argument RunJob turns the missing args into force: false.
            return RunJob("MatchAll");
        }

        public JobResult SyncDokumente()
        {
            return RunJob("SyncOblezaDocuments");
        }

        public JobResult SyncAlphascheine()
        {
            return RunJob("SyncOblezaDeliveries");
        }

        public JobResult SyncRechnungen()
        {
            return RunJob("SyncOblezaInvoices");
        }

        public JobResult SyncWareneingaenge()
        {
            return RunJob("SyncWareneingaenge");
        }

        public JobResult SyncApoInfo()
        {
            return RunJob("SyncApoInfo");
        }

        public JobResult SyncRetouren()
        {
            return RunJob("SyncRetouren");
        }

        public JobResult SyncRetourenPush()
        {
            // Run and precheck for SyncRetourenPush share one key.
            return RunJob("SyncRetourenPush");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncRetourenPush()
        {
            return CanRunJob("SyncRetourenPush");
        }

        public JobResult SyncRueckstaendeSAP()
        {
            return RunJob("SyncOblezaBackorders");
        }

        public JobResult SyncRueckstaendePushSAP()
        {
            // Runs the cancellation key, the same one its precheck below uses.
            return RunJob("SyncOblezaBackorderCancellations");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendePushSAP()
        {
            return CanRunJob("SyncOblezaBackorderCancellations");
        }

        public JobResult SyncRueckstaendeERP()
        {
            return RunJob("SyncRueckstaendeERP");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendeERP()
        {
            return CanRunJob("SyncRueckstaendeERP");
        }

        public JobResult SyncRueckstaendePushERP()
        {
            return RunJob("SyncRueckstaendePushERP");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncRueckstaendePushERP()
        {
            return CanRunJob("SyncRueckstaendePushERP");
        }

        public JobResult SyncRueckrufe()
        {
            return RunJob("SyncOblezaBatchRecalls");
        }

        public JobResult SyncWaWiTyp()
        {
            return RunJob("SyncWaWiTyp");
        }

        public JobResult SyncRetourenGutschreibenPush()
        {
            return RunJob("SyncRetourenGutschreibenPush");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncRetourenGutschreibenPush()
        {
            return CanRunJob("SyncRetourenGutschreibenPush");
        }

        public JobResult CheckForDatendienstHTTPs()
        {
            // The key is "CheckNewDatendienstHTTPs", not the method name.
            return RunJob("CheckNewDatendienstHTTPs");
        }

        public JobResult CheckForDatendienstInLocalDB()
        {
            return RunJob("CheckForDatendienst_InLocalDB");
        }


        public JobResult SyncAktionenERP()
        {
            return RunJob("SyncAktionenERP");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionenERP()
        {
            return CanRunJob("SyncAktionenERP");
        }

        public JobResult SyncAktionenPushERP()
        {
            return RunJob("SyncAktionenPushERP");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionenPushERP()
        {
            return CanRunJob("SyncAktionenPushERP");
        }

        public JobResult SyncAktionen()
        {
            return RunJob("SyncOblezaAktionen");
        }

        public (bool, CannotExecuteReasonEnum) CanExecSyncAktionen()
        {
            return CanRunJob("SyncOblezaAktionen");
        }

        public JobResult CheckNewVersionHTTPs()
        {
            // Passing force: false explicitly has the same effect as
            // RunJob("CheckNewVersionHTTPs").
            return RunJob("CheckNewVersionHTTPs", new PeriodicJobArgs(force: false));
        }

        public JobResult CheckNewVersionHTTPs(PeriodicJobArgs args)
        {
            // A null args from the caller also becomes force: false.
            return RunJob("CheckNewVersionHTTPs", args);
        }

        public JobResult CheckForUpdate_InLocalDB()
        {
            return RunJob("CheckForUpdate_InLocalDB", new PeriodicJobArgs(force: false));
        }

        public JobResult CheckForUpdate_InLocalDB(PeriodicJobArgs args)
        {
            return RunJob("CheckForUpdate_InLocalDB", args);
        }

        public JobResult CheckForBackup()
        {
            return RunJob("CheckForBackup");
        }

        public JobResult CheckForBackup(PeriodicJobArgs args)
        {
            return RunJob("CheckForBackup", args);
        }

        public JobResult ClearOldSessions()
        {
            return RunJob("ClearOldSessions");
        }

        public JobResult AutoFreigabeSonstige()
        {
            return RunJob("AutoFreigabeSonstige");
        }

        public JobResult AutoFreigabeSonstige(PeriodicJobArgs args)
        {
            return RunJob("AutoFreigabeSonstige", args);
        }

        public JobResult SyncEPharmGhDeliveries(PeriodicEPharmJobArgs args)
        {
            // A null PeriodicEPharmJobArgs is replaced by a plain PeriodicJobArgs, so the job then
            // receives the base type.
            return RunJob("SyncEPharmGhDeliveries", args);
        }

        public JobResult SyncEPharmGhDocuments(PeriodicEPharmJobArgs args)
        {
            // Same pattern as SyncEPharmGhDeliveries, with its own key.
            return RunJob("SyncEPharmGhDocuments", args);
        }
    }
}
