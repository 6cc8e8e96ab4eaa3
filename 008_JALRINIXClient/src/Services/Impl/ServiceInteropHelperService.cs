/*
 * Runs imports, exports and data-service maintenance by launching one of two helper executables
 * with command-line switches, one job at a time on a background thread. Each public operation
 * builds an argument string and passes it to MonitorAction, which queues the job and returns a
 * task. That task completes once the process has exited and the optional reload callback has run.
 * A single worker thread drains the queue and publishes status-bar text once an event aggregator
 * is set. It faults a job's task on a nonzero exit code or any exception.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QUAVABEX.Threading;
using JALRINIX.Client.App_.Events;
using JALRINIX.Common.Model;

namespace JALRINIX.Client.Services.Impl
{
    public class ServiceInteropHelperService : IServiceInteropHelperService
    {
        private readonly ILogger _logger;
        private IEventAggregator _eventAggregator;

        private readonly string _strHDImportPath;
        private readonly string _strHDDataServicePath;

        /// <summary>
        /// Each executable is looked for next to the entry assembly first. If it is missing there,
        /// a path four levels up into a Debug build output is used instead, without checking that
        /// this one exists.
        /// </summary>
        public ServiceInteropHelperService(ILogger logger)
        {
            _logger = logger;
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            _strHDImportPath = Path.GetDirectoryName(assembly.Location) + "\\HD.Import.exe";
            if( !File.Exists(_strHDImportPath) )
            {
                _strHDImportPath = Path.GetDirectoryName(assembly.Location) + "\\..\\..\\..\\..\\HD.Import\\bin\\Debug\\net462\\HD.Import.exe";
            }
            _strHDDataServicePath = Path.GetDirectoryName(assembly.Location) + "\\HD.DataService.exe";
            if (!File.Exists(_strHDDataServicePath))
            {
                _strHDDataServicePath = Path.GetDirectoryName(assembly.Location) + "\\..\\..\\..\\..\\HD.Dataservice\\bin\\x86\\Debug\\net462\\HD.DataService.exe";
            }
        }


        /// <summary>
        /// Optional; until it is set, jobs run without status-bar messages.
        /// </summary>
        public void SetEventAggregator(IEventAggregator eventAggregator)
            => _eventAggregator = eventAggregator;

        public Task ChangeReleaseChannel(string channel, Action reload = null)
        {
            return 
                MonitorAction(_strHDDataServicePath, "/changereleasechannel " + channel, reload, "Releasechannel");
        }


        public Task DropDBTables(Action reload = null)
        {
            return
                MonitorAction(_strHDDataServicePath, "/dropdbtables " + JALRINIX.Common.Consts.DB_NAME_HD, reload, "DB löschen");
        }

        public Task ImportFresh(Action reload, string description, ImportParameter importParameter = default)
        {
            return Import(reload, description, true, importParameter);
        }

        public Task ImportAdd(Action reload, string description, ImportParameter importParameter)
        {            
            return Import(reload, description, false, importParameter);
        }

        private Task Import(Action reload, string description, bool importFresh, ImportParameter importParameter)
        {
            string strAction = importFresh ? "/importFresh" : "/importAdd";
            strAction += " /match";
            // drop trailing null paths, replace the remaining null values with "_"
            var paths = new[] { importParameter.belegPath, importParameter.wareneingangPath, importParameter.matchPath, importParameter.rueckrufPath, importParameter.aktionenPath, importParameter.datendienstPath, importParameter.wawiDatenPath }
                .AsEnumerable().Reverse().SkipWhile(p => p == null).Reverse().Select(p => p ?? "_").Select(p => $"\"{p}\"").ToList();
            // With belegPath "a", matchPath "c" and all other paths null, this appends "a" "_"
            // "c"; the placeholder keeps matchPath in third position. With all paths null, only a
            // trailing space follows /match.
            strAction += " " + string.Join(" ", paths);
            return MonitorAction(_strHDImportPath, strAction, reload, description);
        }

        public Task ImportAlternativen(Action reload, string description, AktionenAlternativeTyp typ, ImportParameter importParameter)
        {
            string strAction = "/importalternativen";
            // Joining a leading space with the separator gives two spaces before the enum value's
            // name, followed by a space and the quoted path.
            strAction += string.Join(" ", " ", typ, "\"" + importParameter.alternativenPath + "\"");
            return MonitorAction(_strHDImportPath, strAction, reload, description);
        }

        public Task ImportDatendienst(Action reload, string description, ImportParameter importParameter)
        {
            string strAction = "/importdatendienst";
            strAction += string.Join(" ", " ", "\"" + importParameter.datendienstPath + "\"");
            return MonitorAction(_strHDImportPath, strAction, reload, description);
        }
        public Task ExportFavAlt(Action reload, string description, string type, ImportParameter importParameter)
        {
            string strAction = $"/exportfavalt";
            // fav gives /exportfavalt, two spaces, fav, two spaces and the quoted path; the empty
            // item adds the second space. alt gives the same with Manuell between type and path,
            // both gives only the type, and any other type sends the switch alone. The path is the
            // favourites path, or the alternatives path when that is null.
            if (type.Equals("fav") || type.Equals("alt"))
            {
                strAction += string.Join(" ", " ", type, type.Equals("alt") ? "Manuell" : "", "\"" + (importParameter.favoritenPath ?? importParameter.alternativenPath) + "\"");
            }
            else if (type.Equals("both"))
            {
                strAction += string.Join(" ", " ", type);
            }
            return MonitorAction(_strHDImportPath, strAction, reload, description);
        }


        public Task ResetData(Action reload)
        {
            string strAction = $"/deletedatawithoutsettings";
            return MonitorAction(_strHDDataServicePath, strAction, reload, "Daten zurücksetzen");
        }

        public Task ImportAddDirektlieferanten(Action reload, string path)
        {
            string strAction = $"/ImportAddDirektlieferanten \"{path}\"";
            return MonitorAction(_strHDImportPath, strAction, reload, "Füge Direktlieferanten ein");
        }


        /// <summary>
        /// Queue entry for one process launch; Task exposes the completion source's task, or null
        /// when none is set.
        /// </summary>
        private struct WorkData
        {
            public string path;
            public string action;
            public Action reload;
            public string description;
            public TaskCompletionSource<int> taskCompletionSource;

            public Task<int> Task => taskCompletionSource?.Task;
        }


        /// <summary>
        /// The current worker, or null when none runs. It is read and written only under
        /// _workerThreadLck, which together with the recheck in DoWorkLoop keeps at most one worker
        /// alive.
        /// </summary>
        private Thread _workerThread;
        private readonly object _workerThreadLck = new object();

        private readonly ConcurrentQueue<WorkData> _workQueue = new ConcurrentQueue<WorkData>();

        /// <summary>
        /// The job is queued before the lock is taken. Either a running worker sees it in its
        /// locked recheck, or that worker has already cleared the field and a new one is started
        /// here. Continuations run asynchronously, so awaiting callers do not run on the worker
        /// thread inside SetResult.
        /// </summary>
        private Task MonitorAction(string path, string action, Action reload, string description)
        {
            var workData = new WorkData()
            {
                path = path,
                action = action,
                reload = reload,
                description = description,
                taskCompletionSource = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously)
            };

            _workQueue.Enqueue(workData);

            lock (_workerThreadLck)
            {
                if (_workerThread == null)
                {
                    _workerThread = new Thread(DoWorkLoop);
                    _workerThread.Start2("ServiceInteropHelperService.WorkerThread");
                }
            }

            return workData.Task;
        }

        private void DoWorkLoop()
        {
            bool finished = false;
            while (!finished)
            {
                while (_workQueue.TryDequeue(out WorkData workData))
                {
                    try
                    {
                        _logger.LogDebug("MonitorAction: " + workData.path + " " + workData.action);
                        _eventAggregator?.GetEvent<StatusbarChangedEvent>().Publish($"Lädt ({workData.description}) ...");
                        // Blocks this thread until the process exits, so jobs run strictly in
                        // queue order.
                        StartActionAndWait(workData.path, workData.action);
                        // The reload callback runs on the worker thread, not the UI thread, and an
                        // exception from it faults this job's task.
                        workData.reload?.Invoke();
                        _eventAggregator?.GetEvent<StatusbarChangedEvent>().Publish("");
                        workData.taskCompletionSource.SetResult(0);
                    }
                    catch (Exception x)
                    {
                        // A failure faults only this job, and the loop goes on with the next
                        // queued item. Clearing the status is guarded so that its own error cannot
                        // stop the task from being faulted.
                        try
                        {
                            _eventAggregator?.GetEvent<StatusbarChangedEvent>().Publish("");
                        }
                        catch (Exception errEx)
                        {
                            _logger?.LogError(errEx, "Fehler beim Zurücksetzten der UI in der Fehlerbehandlung.");
                        }

                        workData.taskCompletionSource.SetException(x);
                    }
                }

                lock (_workerThreadLck)
                {
                    // Lock and rEcheck the queue once more gurantee, that we really dont miss any new enqueued tasks.
                    if (_workQueue.IsEmpty)
                    {
                        finished = true;
                        _workerThread = null;
                    }
                }
            }
        }

        /// <summary>
        /// The output handlers are attached after Start but before the Begin…ReadLine calls, which
        /// is when line events start, so no line is lost. WaitForExit without a timeout also waits
        /// for the redirected streams to close. A nonzero exit code is logged and thrown, and
        /// DoWorkLoop then faults the job.
        /// </summary>
        private void StartActionAndWait(string strPath, string strAction)
        {
            Process p = new Process();
            p.StartInfo.FileName = strPath;
            p.StartInfo.Arguments = strAction;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;

            _logger.Log(LogLevel.Information, "Starte Service-Interop-Aktion: " + strPath + " " + strAction);

            p.Start();
            p.OutputDataReceived += P_OutputDataReceived;
            p.ErrorDataReceived += P_ErrorDataReceived;
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            
            p.WaitForExit();

            if (p.ExitCode != 0)
            {
                string msg = $"Fehler beim Ausführen der Interop-Aktion. Exit Code {p.ExitCode} des Prozesses Aufrufes {strPath} {strAction}.";
                _logger.LogError(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Logs each non-blank stderr line as a warning; the same check skips the null that marks
        /// the end of the stream.
        /// </summary>
        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                _logger.LogWarning("Interop Process Stderr:" + e.Data);
            }
        }

        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                _logger.LogInformation("Interop Process Stdout:" + e.Data);
            }
        }
    }
}
