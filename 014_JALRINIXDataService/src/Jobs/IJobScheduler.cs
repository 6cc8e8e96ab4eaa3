/*
 * Contract for the scheduler that runs each sync, matching, update-check, backup and cleanup job
 * on demand. Each job method returns a JobResult. Jobs with conditional availability have a paired
 * CanExec… method that returns the flag together with a CannotExecuteReasonEnum, so the decision
 * can be queried without running the job. StopExecution is the one member without a result.
 */
namespace JALRINIX.DataService.Jobs
{
    public interface IJobScheduler
    {
        void StopExecution();

        JobResult SyncAlphascheine();
        JobResult SyncDokumente();
        JobResult SyncRechnungen();
        JobResult SyncWareneingaenge();
        JobResult SyncApoInfo();

        JobResult SyncRetouren();

        JobResult SyncRetourenPush();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncRetourenPush();

        JobResult SyncRueckstaendeSAP();

        JobResult SyncRueckstaendePushSAP();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncRueckstaendePushSAP();

        JobResult SyncRueckstaendeERP();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncRueckstaendeERP();

        JobResult SyncRueckstaendePushERP();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncRueckstaendePushERP();

        JobResult SyncRueckrufe();

        JobResult PerformMatching();
        JobResult SyncWaWiTyp();

        JobResult SyncRetourenGutschreibenPush();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncRetourenGutschreibenPush();

        JobResult CheckForDatendienstHTTPs();

        JobResult CheckForDatendienstInLocalDB();

        JobResult SyncAktionenERP();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncAktionenERP();
        JobResult SyncAktionenPushERP();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncAktionenPushERP();
        JobResult SyncAktionen();
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecSyncAktionen();

        JobResult CheckNewVersionHTTPs();
        /// <summary>
        /// Overload taking PeriodicJobArgs, the argument type IPeriodicJob.Execute receives. The
        /// parameterless form exists alongside it.
        /// </summary>
        JobResult CheckNewVersionHTTPs(PeriodicJobArgs args);

        JobResult CheckForUpdate_InLocalDB();
        JobResult CheckForUpdate_InLocalDB(PeriodicJobArgs args);

        JobResult CheckForBackup();
        JobResult CheckForBackup(PeriodicJobArgs args);

        JobResult ClearOldSessions();

        JobResult AutoFreigabeSonstige();
        JobResult AutoFreigabeSonstige(PeriodicJobArgs args);

        /// <summary>
        /// The EPharm jobs take the more specific PeriodicEPharmJobArgs and have no parameterless
        /// overload.
        /// </summary>
        JobResult SyncEPharmGhDeliveries(PeriodicEPharmJobArgs args);
        JobResult SyncEPharmGhDocuments(PeriodicEPharmJobArgs args);
    }
}
