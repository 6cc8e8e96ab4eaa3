/*
 * Handles /restarts by running the injected stop command and then the secure start command with
 * the same arguments, returning the start command's result while ignoring the stop command's.
 */
namespace JALRINIX.DataService.Commands;

[Command(@"/restarts")]
internal class RestartSecureCommand : ICommand
{
    private readonly StartSecureCommand _startSecureCommand;
    private readonly StopCommand _stopCommand;

    public RestartSecureCommand(StartSecureCommand startSecureCommand, StopCommand stopCommand)
    {
        _startSecureCommand = startSecureCommand;
        _stopCommand = stopCommand;
    }

    public bool Execute(string[] args)
    {
        _stopCommand.Execute(args);
        return _startSecureCommand.Execute(args);
    }
}
