/*
 * Template for the container-resolved jobs. Execute runs Init, then the subclass's DoExecute, then
 * writes a success time to the sync state when the result asks for it, and fills in a next
 * execution time for unfinished results. Logger and sync-state DAO arrive by Unity property
 * injection, so instances must come from the container before Execute is called. Any exception is
 * logged and converted into a failed JobResult.
 */
using Unity;
using System;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Basisklasse für Hintergrundjobs
    /// </summary>
    public abstract class PeriodicJobBase : IPeriodicJob
    {
        private ILoggerFactory _loggerFactory;
        private ISyncStateDao _syncStateDao;

        /// <summary>
        /// Typ eines PeriodicJob Dienstes
        /// </summary>
        protected abstract SyncStatePoco.SyncTypeEnum? SyncType { get; }

        /// <summary>
        /// Logger
        /// </summary>
        public ILogger Logger { get; private set; }

        /// <summary>
        /// Setzt die <see cref="ILoggerFactory"/>.
        /// </summary>
        [Dependency]
        public ILoggerFactory LoggerFactory
        {
            get => _loggerFactory;
            set
            {
                _loggerFactory = value;
                // The logger category is the concrete subclass, not this base; Logger stays null
                // until Unity runs this setter.
                Logger = value.CreateLogger(GetType());
            }
        }

        /// <summary>
        /// Setzt die <see cref="ISyncStateDao"/>.
        /// </summary>
        [Dependency]
        public ISyncStateDao SyncStateDao
        {
            // Set-only; read only by Execute when writing the sync state.
            set => _syncStateDao = value;
        }

        /// <summary>
        /// SyncState wird aktualisiert um letzten erfolgreichen Skriptzeitpunkt anzuzeigen.
        /// </summary>
        protected virtual bool ShouldUpdateSyncState(JobResult jobResult)
        {
            // By default the sync state is written exactly when the job marks itself completed;
            // overrides can decouple the two.
            return jobResult.MarkAsCompleted;
        }

        protected abstract JobResult DoExecute(PeriodicJobArgs args);

        /// <summary>
        /// Initialisierung
        /// </summary>
        protected virtual void Init() { }

        /// <inheritdoc/>
        public JobResult Execute(PeriodicJobArgs args)
        {
            try
            {
                // Init runs on every Execute, not only once; its exceptions land in the catch
                // below.
                Init();

                var result = DoExecute(args);

                // A null result from DoExecute fails here when MarkAsCompleted is read and ends in
                // the catch block.
                if (ShouldUpdateSyncState(result))
                {
                    // A job whose SyncType is null skips the write even when completed; the time
                    // stored is local time.
                    if(SyncType != null)
                        _syncStateDao.TryInsertOrUpdate(new SyncStatePoco {Typ = SyncType.Value, DatumErfolgreich = DateTime.Now});
                }

                // Example: MarkAsCompleted false and NextEarliestExec null gives NextEarliestExec
                // = now, so the job is due again at once; a completed job or one that set its own
                // time keeps its value.
                if (!result.MarkAsCompleted && result.NextEarliestExec == null)
                    result.NextEarliestExec = DateTime.Now;

                return result;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Fehler bei der Jobausführung");
                // Concatenating the exception puts its type, message and stack trace into Status.
                return new JobResult {ActionResult = false, MarkAsCompleted = false, BeSilent = false, NextEarliestExec = DateTime.Now,
                    Status = "Fehler - " + e};
            }
        }


        /// <summary>
        /// Called by the schedulers' using block right after Execute returns.
        /// </summary>
        public abstract void Dispose();
    }
}
