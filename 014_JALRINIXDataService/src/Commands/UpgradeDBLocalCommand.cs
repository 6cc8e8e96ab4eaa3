using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// This command needs no dependencies because it does not talk to the running service. It opens
    /// the database directly from the configuration file.
    /// </summary>
    [Command("/upgradedbloc", dependencyNeeds: Command.DependencyNeedsEnum.None)]
    class UpgradeDBLocalCommand : ICommand
    {
        private readonly ILogger _logger;
        public UpgradeDBLocalCommand(ILogger logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Im Gegensatz zum <see cref="UpgradeDBCommand"/> wird diese Methode lokal ausgeführt!
        /// <br />Ebenenfalls im Gegensatz zum <see cref="UpgradeDBCommand"/> wird ein Upgrade auch ausgeführt, wenn der Branch 
        /// nicht JALRINIX ist.
        /// </summary>
        public bool Execute(string[] args)
        {
            // This must run first, because both upgrade steps below use the connection string set
            // here.
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            var ret = DBUpgradeMgmt.CheckDBAndUpgradeForData();
            _logger.LogInformation(Constants.LogEvent_Console, ret.ToString());

            // The data upgrade runs before the update upgrade. Both results are only logged, so a
            // failed result does not stop the command.
            ret = DBUpgradeMgmt.CheckDBAndUpgradeForUpdate();
            _logger.LogInformation(Constants.LogEvent_Console, ret.ToString());
            return false;
        }


    }
}
