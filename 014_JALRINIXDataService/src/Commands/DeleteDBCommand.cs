/*
 * Resolves the connection string, then deletes the database named by the second argument through
 * DB.DeleteDB. With fewer than two arguments, the indexing throws IndexOutOfRangeException.
 */
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.Commands
{
    [Command("/deletedb", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class DeleteDBCommand : ICommand
    {
        public bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            DB.DeleteDB(args[1]);
            return false;
        }
    }
}
