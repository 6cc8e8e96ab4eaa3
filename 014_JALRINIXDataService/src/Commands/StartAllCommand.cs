/*
 * Handles /startall: after the elevation check it starts SQL Server and then the update service,
 * returning true.
 */
namespace JALRINIX.DataService.Commands;

using Modules.Legacy;

[Command(@"/startall")]
internal class StartAllCommand : DBCommand
{
    public StartAllCommand(ILogger logger) : base(logger)
    {}

    public override bool Execute(string[] args)
    {
        CheckIsElevated();
        StartSQLService();
        StartUpdateService();
        return true;
    }
}
