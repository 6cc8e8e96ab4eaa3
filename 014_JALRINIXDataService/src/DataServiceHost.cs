using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using JALRINIX.Common;
using JALRINIX.Contracts.SyncService.Service;
using ISyncService = JALRINIX.Contracts.SyncService.Service.ISyncService;
using IArtikelService = JALRINIX.Contracts.SyncService.Service.IArtikelService;
using JALRINIX.Contracts.SyncService.StatusService;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Jobs;
using JALRINIX.DataService.Modules.Status;
using JALRINIX.DataService.Services;
using NetTcpPortSharingStandIn;
using Microsoft.Extensions.Logging;
using QUAVABEX.WCF.Config;
using Unity;

namespace JALRINIX.DataService
{
    /// <summary>
    /// The Windows service JALRINIX.DataService (/install, /start, /starts): on start it brings the
    /// databases up to date, opens the WCF services on net.tcp and runs the periodic jobs until it
    /// is stopped.
    /// </summary>
    public class DataServiceHost : ServiceBase
    {
        internal const string SERVICENAME = "JALRINIX.DataService";

        /// <summary>
        /// How long the job loop sleeps between two checks for due jobs.
        /// </summary>
        private static readonly TimeSpan LoopInterval = TimeSpan.FromSeconds(30);

        private readonly ILogger _logger;
        private readonly IUnityContainer _container;
        private readonly IJobScheduler _jobScheduler;
        private readonly IStatusHolder _statusHolder;
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim(false);
        private readonly object _jobLock = new object();
        private Thread _jobThread;
        private NetTcpPortSharing _portSharing;

        public DataServiceHost(ILogger logger, IUnityContainer container, IJobScheduler jobScheduler, IStatusHolder statusHolder)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _jobScheduler = jobScheduler ?? throw new ArgumentNullException(nameof(jobScheduler));
            _statusHolder = statusHolder ?? throw new ArgumentNullException(nameof(statusHolder));
            ServiceName = SERVICENAME;

            // The periodic jobs with their default wait in minutes.
            Jobs = new List<JobInfo>
            {
                new JobInfo(nameof(IJobScheduler.CheckForBackup), 5, _jobScheduler.CheckForBackup, null),
                new JobInfo(nameof(IJobScheduler.CheckForUpdate_InLocalDB), 10, _jobScheduler.CheckForUpdate_InLocalDB, null),
                new JobInfo(nameof(IJobScheduler.CheckForDatendienstInLocalDB), 10, _jobScheduler.CheckForDatendienstInLocalDB, null),
                new JobInfo(nameof(IJobScheduler.ClearOldSessions), 60, _jobScheduler.ClearOldSessions, null),
                new JobInfo(nameof(IJobScheduler.AutoFreigabeSonstige), 60, _jobScheduler.AutoFreigabeSonstige, null),
                // The sync jobs in the order of SyncService.Sync; each checks its own activation
                // flags and night mode, the optional ones run only when their CanExec allows it
                // (SyncOblezaAktionen is no optional job, its CanExec always fails).
                new JobInfo(nameof(IJobScheduler.SyncWaWiTyp), 60, _jobScheduler.SyncWaWiTyp, null),
                new JobInfo(nameof(IJobScheduler.SyncApoInfo), 10, _jobScheduler.SyncApoInfo, null),
                new JobInfo(nameof(IJobScheduler.SyncAlphascheine), 10, _jobScheduler.SyncAlphascheine, null),
                new JobInfo(nameof(IJobScheduler.SyncRechnungen), 10, _jobScheduler.SyncRechnungen, null),
                new JobInfo(nameof(IJobScheduler.SyncWareneingaenge), 10, _jobScheduler.SyncWareneingaenge, null),
                new JobInfo(nameof(IJobScheduler.SyncRetouren), 10, _jobScheduler.SyncRetouren, null),
                new JobInfo(nameof(IJobScheduler.SyncRetourenPush), 10, WhenCanExec(nameof(IJobScheduler.SyncRetourenPush), _jobScheduler.CanExecSyncRetourenPush, _jobScheduler.SyncRetourenPush), null),
                new JobInfo(nameof(IJobScheduler.SyncRetourenGutschreibenPush), 10, WhenCanExec(nameof(IJobScheduler.SyncRetourenGutschreibenPush), _jobScheduler.CanExecSyncRetourenGutschreibenPush, _jobScheduler.SyncRetourenGutschreibenPush), null),
                new JobInfo(nameof(IJobScheduler.PerformMatching), 10, _jobScheduler.PerformMatching, null),
                new JobInfo(nameof(IJobScheduler.SyncRueckstaendeSAP), 10, _jobScheduler.SyncRueckstaendeSAP, null),
                new JobInfo(nameof(IJobScheduler.SyncRueckstaendePushSAP), 10, WhenCanExec(nameof(IJobScheduler.SyncRueckstaendePushSAP), _jobScheduler.CanExecSyncRueckstaendePushSAP, _jobScheduler.SyncRueckstaendePushSAP), null),
                new JobInfo(nameof(IJobScheduler.SyncRueckrufe), 10, _jobScheduler.SyncRueckrufe, null),
                new JobInfo(nameof(IJobScheduler.SyncRueckstaendeERP), 10, WhenCanExec(nameof(IJobScheduler.SyncRueckstaendeERP), _jobScheduler.CanExecSyncRueckstaendeERP, _jobScheduler.SyncRueckstaendeERP), null),
                new JobInfo(nameof(IJobScheduler.SyncRueckstaendePushERP), 10, WhenCanExec(nameof(IJobScheduler.SyncRueckstaendePushERP), _jobScheduler.CanExecSyncRueckstaendePushERP, _jobScheduler.SyncRueckstaendePushERP), null),
                new JobInfo(nameof(IJobScheduler.SyncAktionen), 10, _jobScheduler.SyncAktionen, null),
                new JobInfo(nameof(IJobScheduler.SyncAktionenERP), 10, WhenCanExec(nameof(IJobScheduler.SyncAktionenERP), _jobScheduler.CanExecSyncAktionenERP, _jobScheduler.SyncAktionenERP), null),
                new JobInfo(nameof(IJobScheduler.SyncAktionenPushERP), 10, WhenCanExec(nameof(IJobScheduler.SyncAktionenPushERP), _jobScheduler.CanExecSyncAktionenPushERP, _jobScheduler.SyncAktionenPushERP), null),
                new JobInfo(nameof(IJobScheduler.SyncDokumente), 10, _jobScheduler.SyncDokumente, null),
                new JobInfo(nameof(IJobScheduler.CheckForDatendienstHTTPs), 60, _jobScheduler.CheckForDatendienstHTTPs, null),
                new JobInfo(nameof(IJobScheduler.CheckNewVersionHTTPs), 60, _jobScheduler.CheckNewVersionHTTPs, null),
            };
        }

        /// <summary>
        /// An optional job (IJobScheduler: one with a CanExec…) runs only when CanExec allows it;
        /// otherwise it reports the reason and waits its default time.
        /// </summary>
        private Func<JobResult> WhenCanExec(string name, Func<(bool CanExec, CannotExecuteReasonEnum Reason)> canExec, Func<JobResult> job)
        {
            return () =>
            {
                var (canRun, reason) = canExec();
                if (canRun)
                {
                    return job();
                }
                _logger.LogInformation("{0} nicht ausgeführt: {1}", name, reason);
                return new JobResult { MarkAsCompleted = true, Status = "nicht ausgeführt: " + reason };
            };
        }

        internal IReadOnlyList<JobInfo> Jobs { get; }

        /// <summary>
        /// The base address the clients use (008 App, 010 clients); the host name comes from the
        /// setting DataServiceHost, the port from Fixwerte.
        /// </summary>
        internal static string GetServiceUri(string defaultHost)
        {
            var host = ConfigurationManager.AppSettings["DataServiceHost"];
            if (string.IsNullOrWhiteSpace(host))
            {
                host = defaultHost;
            }
            return $"net.tcp://{host}:{Fixwerte.GetServerDataServicePort()}/HD.DataService.WCF/Sync/";
        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            StopService();
        }

        /// <summary>
        /// Runs until Ctrl+C.
        /// </summary>
        internal void RunInForeground()
        {
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                _stopRequested.Set();
            };
            StartService();
            _logger.LogInformation(Commands.Constants.LogEvent_Console, "Dienst läuft, Beenden mit Strg+C.");
            _stopRequested.Wait();
            StopService();
        }

        internal void StartService()
        {
            try
            {
                _logger.LogInformation("Datenbankprüfung Daten: {0}", DBUpgradeMgmt.CheckDBAndUpgradeForData());
                _logger.LogInformation("Datenbankprüfung Update: {0}", DBUpgradeMgmt.CheckDBAndUpgradeForUpdate());

                var uriTcp = GetServiceUri("localhost");
                StartServiceHost<StatusService, IStatusService>(uriTcp);
                StartServiceHost<SyncService, ISyncService>(uriTcp);
                StartServiceHost<AdminService, IAdminService>(uriTcp);
                StartServiceHost<ArtikelService, IArtikelService>(uriTcp);
                StartServiceHost<SideInfoService, ISideInfoService>(uriTcp);
                if (IsMono)
                {
                    // Mono's net.tcp cannot share a port: each service listens on its own local
                    // port and the port sharing passes the connections on by their address.
                    _portSharing = new NetTcpPortSharing(new Uri(uriTcp).Port, via =>
                        _hosts.Select(h => h.Description.Endpoints[0])
                            .FirstOrDefault(e => via.EndsWith("/" + e.Contract.Name, StringComparison.OrdinalIgnoreCase))?.ListenUri);
                }
                _logger.LogInformation("WCF-Dienste auf {0} geöffnet.", uriTcp);

                _stopRequested.Reset();
                _jobThread = new Thread(JobLoop) { Name = "Periodic Jobs", IsBackground = true };
                _jobThread.Start();

                _statusHolder.SetInitializingFinished();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Starten des Dienstes.");
                _statusHolder.SetFailed();
                throw;
            }
        }

        private static bool IsMono => Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Opens the service on the clients' address; under Mono on a free local port behind the
        /// port sharing.
        /// </summary>
        private void StartServiceHost<TService, TContract>(string uriTcp) where TService : TContract
        {
            var baseUri = uriTcp;
            var behaviors = new IServiceBehavior[0];
            if (IsMono)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                baseUri = new UriBuilder(uriTcp) { Host = "localhost", Port = port }.Uri.ToString();
                behaviors = new IServiceBehavior[] { new NetTcpPortSharing.AnyAddressBehavior() };
            }

            var factory = new ServiceHostFactory(_logger, null, _container, baseUri, baseUri.Replace("net.tcp://", "http://"), "net.pipe://localhost/HD.DataService.WCF/Sync/", behaviors);
            _hosts.Add(factory.StartUnityServiceHost<TService, TContract>(typeof(TContract).Name, DataServiceHostModeEnum.TCP));
        }

        internal void StopService()
        {
            _stopRequested.Set();
            _portSharing?.Dispose();
            _portSharing = null;
            _jobScheduler.StopExecution();
            _jobThread?.Join(TimeSpan.FromSeconds(30));
            foreach (var host in _hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "Fehler beim Schließen von {0}.", host.Description.Name);
                    host.Abort();
                }
            }
            _hosts.Clear();
        }

        private void JobLoop()
        {
            while (!_stopRequested.IsSet)
            {
                DoWork(false);
                _stopRequested.Wait(LoopInterval);
            }
        }

        /// <summary>
        /// Runs the jobs that are due, or all of them with force; each job's next time comes from
        /// its result, else from its default wait. Returns one status line per job run.
        /// </summary>
        internal string DoWork(bool force)
        {
            lock (_jobLock)
            {
                var results = new List<string>();
                foreach (var job in Jobs)
                {
                    if (_stopRequested.IsSet && !force)
                    {
                        break;
                    }
                    if (!force && !job.ShouldExec())
                    {
                        continue;
                    }

                    var start = DateTime.Now;
                    var result = job.ServiceJob();
                    job.UpdateNextEarliestExecute(start, result?.NextEarliestExec);
                    results.Add($"{job.BezeichnungErweitert}: {result?.Status}");
                }
                return string.Join(Environment.NewLine, results);
            }
        }
    }
}
