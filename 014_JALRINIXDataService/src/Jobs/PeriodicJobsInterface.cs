/*
 * Scheduling record and result type for periodic jobs. JobInfo holds a job delegate with its wait
 * interval and decides whether the job is due by comparing NextEarliestExec with the current time.
 * JobResult reports the outcome of a run. Its optional NextEarliestExec can be passed to
 * UpdateNextEarliestExecute to override the default interval.
 */
using System;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.DataService.Jobs
{
    public class JobInfo
    {
        public JobInfo(string bezeichnung, int waitMinutes, Func<JobResult> serviceJob, string zusatzBezeichnung)
        {
            Bezeichnung = bezeichnung;
            WaitMinutes = waitMinutes;
            ServiceJob = serviceJob;
            // A new job starts out due: the last and next execution times are set to a fixed past
            // date, so ShouldExec returns true on the first check.
            SetExecImmediately();

            // Example: the name "Sync" with the extra text "Filiale 2" gives "Sync Filiale 2". An
            // extra text that is null or whitespace leaves the name unchanged.
            BezeichnungErweitert = bezeichnung;
            if (!string.IsNullOrWhiteSpace(zusatzBezeichnung))
            {
                BezeichnungErweitert += " " + zusatzBezeichnung;
            }
        }

        public string Bezeichnung { get; }

        public string BezeichnungErweitert { get; }

        /// <summary>
        /// Zeit in Minuten, wie lange gewartet werden soll, bis dieser Task ausgeführt werden soll
        /// </summary>
        public int WaitMinutes { get; }

        /// <summary>
        /// Task, der ausgeführt wird
        /// Im Fehlerfall ist die Exception im Result enthalten
        /// </summary>
        public Func<JobResult> ServiceJob { get; }

        /// <summary>
        /// Letzte bekannte Ausführungszeitpunkt des Tasks
        /// </summary>
        public DateTime LastExec { get; private set; }

        public DateTime NextEarliestExec { get; private set; }

        public bool ShouldExec()
        {
            // Compares strictly earlier than now, using the system clock.
            return NextEarliestExec < DateTime.Now;
        }

        public void SetExecImmediately()
        {
            var then = new DateTime(2000,1,1);
            UpdateNextEarliestExecute(then, then);
        }

        /// <summary>
        /// An explicit next time wins, even if it is earlier than lastExec. Without one, the wait
        /// interval is added: lastExec 10:00 with WaitMinutes 15 gives 10:15.
        /// </summary>
        public void UpdateNextEarliestExecute(DateTime lastExec, DateTime? nextEarliestExec)
        {
            LastExec = lastExec;
            if (nextEarliestExec == null)
            {
                NextEarliestExec = lastExec.AddMinutes(WaitMinutes);
                return;
            }

            NextEarliestExec = nextEarliestExec.Value;
        }
    }

    public class JobResult
    {
        public bool MarkAsCompleted { get; set; }
        public bool ActionResult { get; set; }
        public bool BeSilent { get; set; }
        public string Status { get; set; }

        public object Result { get; set; }
        public DateTime? NextEarliestExec { get; set; }
        public Exception Error { get; set; }

        /// <summary>
        /// A failure keeps the exception in Error and leaves NextEarliestExec null.
        /// </summary>
        public static JobResult CreateFailed(Exception error, string status = "Fehler")
        {
            return new JobResult
            {
                ActionResult = false,
                MarkAsCompleted = false,
                Status = status,
                Error = error
            };
        }
        
        /// <summary>
        /// A success marks the job completed with Status "OK". A null nextEarliestExec, once given
        /// to UpdateNextEarliestExecute, yields lastExec plus WaitMinutes.
        /// </summary>
        public static JobResult CreateSuccess(object result = null, DateTime? nextEarliestExec = null)
        {
            return new JobResult
            {
                ActionResult = true,
                MarkAsCompleted = true,
                Status = "OK",
                Result = result,
                NextEarliestExec = nextEarliestExec
            };
        }
    }
}
