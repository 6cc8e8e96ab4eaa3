/*
 * Resolves the connection string, then passes the second argument to DB.DropDBTables. With fewer
 * than two arguments, the indexing throws IndexOutOfRangeException before anything is dropped.
 */
using Obleza.DB;
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/dropdbtables", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class DropDBTablesCommand : ICommand
    {
        public bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            DB.DropDBTables(args[1]);
            return false;
        }
    }
}
