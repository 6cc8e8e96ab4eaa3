/*
 * Calls the inherited CheckIsElevated, then stops the update service before the SQL service.
 * Unlike the sibling commands shown, Execute returns true.
 */
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/stopall")]
    internal class StopAllCommand : DBCommand
    {
        public StopAllCommand(ILogger logger) : base(logger)
        {
        }

        public override bool Execute(string[] args)
        {
            CheckIsElevated();
            StopUpdateService();
            StopSQLService();
            return true;
        }
    }
}
