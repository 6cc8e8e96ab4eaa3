using System.Windows.Input;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Parameterless Execute and CanExecute for commands held as ICommand.
    /// </summary>
    public static class CommandExtensions
    {
        public static bool CanExecute(this ICommand command) => command.CanExecute(null);

        public static void Execute(this ICommand command) => command.Execute(null);
    }
}
