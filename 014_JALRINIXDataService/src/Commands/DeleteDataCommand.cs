/*
 * Resolves the connection string from file, then calls DeleteAllWithUsers on the injected database
 * service. All dependencies arrive through the constructor.
 */
using Obleza.DB;
using JALRINIX.Common.Services;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Unity;
using JALRINIX.Common;

namespace JALRINIX.DataService.Commands
{
    [Command("/deletedata", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    public class DeleteDataCommand : ICommand
    {
        private readonly IUnityContainer _container;
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IDatabaseService _databaseService;
        public DeleteDataCommand(IUnityContainer container, ILogger logger, ITransactionManagerSingleDS txManager, IDatabaseService databaseService)
        {
            _container = container;
            _logger = logger;
            _txManager = txManager;
            _databaseService = databaseService;
        }

        public bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            // No transaction is begun here, unlike DeleteDataWithoutSettingsCommand, which wraps
            // DeleteAll in a Serializable transaction.
            _databaseService.DeleteAllWithUsers();
            return false;
        }
    }
}
