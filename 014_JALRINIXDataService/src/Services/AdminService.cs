using System;
using JALRINIX.Common;
using JALRINIX.Common.DB.FileStore;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Services
{
    /// <summary>
    /// Administration of the running service, called by the commands through IAdminServiceClient.
    /// </summary>
    public class AdminService : IAdminService
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _jobScheduler;
        private readonly DataServiceHost _dataServiceHost;

        public AdminService(ILogger logger, IJobScheduler jobScheduler, DataServiceHost dataServiceHost)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _jobScheduler = jobScheduler ?? throw new ArgumentNullException(nameof(jobScheduler));
            _dataServiceHost = dataServiceHost ?? throw new ArgumentNullException(nameof(dataServiceHost));
        }

        public string FindSQL() => ConfigMgmt.FindSQLAndCreateConfigFile(_logger);

        public string ListSQL() => ConfigMgmt.ListSQLs(_logger);

        public string DoWork() => _dataServiceHost.DoWork(false);

        public string ForceDoWork() => _dataServiceHost.DoWork(true);

        public string UpgradeDB()
        {
            return "Daten: " + DBUpgradeMgmt.CheckDBAndUpgradeForData() + ", Update: " + DBUpgradeMgmt.CheckDBAndUpgradeForUpdate();
        }

        public bool ForceGetUpdate() => _jobScheduler.CheckNewVersionHTTPs(new PeriodicJobArgs(true)).ActionResult;

        public bool ForceAutoFreigabeSonstige() => _jobScheduler.AutoFreigabeSonstige(new PeriodicJobArgs(true)).ActionResult;

        public void ChangeReleaseChannelCommand(string channel) => Fixwerte.SetReleaseChannelToRegistry(channel);

        public bool ForceUpdate(int userSessionId)
        {
            _logger.LogInformation("Update angefordert aus Sitzung {0}.", userSessionId);
            return _jobScheduler.CheckForUpdate_InLocalDB(new PeriodicJobArgs(true)).ActionResult;
        }

        public bool TryUpdateIgnoring(string hostname) => _jobScheduler.CheckForUpdate_InLocalDB(new PeriodicJobUpdateArgs(false, hostname)).ActionResult;

        public bool ForceBackup() => _jobScheduler.CheckForBackup(new PeriodicJobArgs(true)).ActionResult;

        public Tuple<bool, int> TestSicherungsstrecke() => CheckForBackup.TestSicherungsstrecke(_logger);

        public string ImportUpdateZIP(string filename) => ImportUpdate.ImportFile(_logger, filename);

        public int ResetUpdFlag() => DB.ClearAllUpdTransactions();
    }
}
