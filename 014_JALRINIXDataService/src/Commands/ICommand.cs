/*
 * Contract for the command classes here: Execute takes the raw arguments and returns a flag.
 */
namespace JALRINIX.DataService.Commands
{
    interface ICommand
    {
        bool Execute(string[] args);
    }
}
