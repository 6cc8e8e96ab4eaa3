/*
 * Resolves the connection string, then runs IDatabaseService.DeleteAll inside a Serializable
 * transaction. The injected transaction manager begins and commits that transaction.
 */
using Obleza.DB;
using JALRINIX.Common;
using JALRINIX.Common.Services;
using System;
using System.Data;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Unity;

namespace JALRINIX.DataService.Commands
{
    [Command("/deletedatawithoutsettings", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    public class DeleteDataWithoutSettingsCommand : ICommand
    {
        private readonly IUnityContainer _container;
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IDatabaseService _databaseService;
        public DeleteDataWithoutSettingsCommand(IUnityContainer container, ILogger logger,ITransactionManagerSingleDS txManager, IDatabaseService databaseService)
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

            // Serializable keeps other transactions from inserting or changing rows in the ranges
            // read until the commit.
            _txManager.BeginTransaction(IsolationLevel.Serializable);
            _databaseService.DeleteAll();
            // Reached only when DeleteAll returns normally; an exception leaves Execute before the
            // commit.
            _txManager.CommitTransaction();
            return false;
        }
    }
}
