/*
 * Handles /showupdateui by enabling visual styles and running an Updatestatus form with the shared
 * logger. It blocks until that window's message loop ends, then returns true.
 */
namespace JALRINIX.DataService.Commands;

using System.Windows.Forms;

[Command(@"/showupdateui")]
internal class ShowUpdateUICommand : ICommand
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public ShowUpdateUICommand(Microsoft.Extensions.Logging.ILogger logger)
    {
        _logger = logger;
    }

    public bool Execute(string[] args)
    {
        Application.EnableVisualStyles();
        Application.Run(new Updatestatus(_logger));
        return true;
    }
}
