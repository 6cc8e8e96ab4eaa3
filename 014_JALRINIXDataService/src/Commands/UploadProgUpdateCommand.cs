/*
 * Uploads a program update ZIP to the admin service. It validates that the file exists and writes
 * event log entries. The import call runs under a retry policy built once in the constructor. A
 * missing file and a final failure both become CommandExceptions with distinct codes, and success
 * returns false.
 */
using JALRINIX.Clients.SyncService;
using JALRINIX.DataService.Modules.Legacy;
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.IO;
using System.ServiceModel;

namespace JALRINIX.DataService.Commands
{
    [Command("/uploadprogupdate")]
    class UploadProgUpdateCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;
        private readonly ILogger _logger;
        private readonly Policy _uploadPolicy;

        public UploadProgUpdateCommand(IAdminServiceClient adminService, ILogger logger)
        {
            _adminService = adminService;
            _logger = logger;

            // Retries only CommunicationExceptions that are not FaultExceptions; FaultException
            // derives from CommunicationException and means the service replied with a fault.
            // There are 34 retries with a linear wait of i × 100 ms. Retry 1 waits 100 ms and
            // retry 34 waits 3.4 s, about 59.5 s in total, for up to 35 attempts. Retry 15 is
            // logged as a Warning and the others as Information.
            _uploadPolicy = Policy.Handle<CommunicationException>(x => !(x is FaultException))
               .WaitAndRetry(
                   34, (i, context) => TimeSpan.FromMilliseconds(i * 100), (ex, time, i, context) =>
                   {
                       _logger.Log(
                           (i == 15) ? LogLevel.Warning : LogLevel.Information,
                           ex, "Fehler beim Starten des Datei Uploads in die DB, versuche es erneut. Das ist Versuch {reTryCount} und es wird {timeout} gewartet.", i, time);
                   });
        }

        public bool Execute(string[] args)
        {
            // Requires at least two arguments. The second is the file path, with surrounding
            // whitespace trimmed first and then any double quotes.
            string filename = args[1].Trim().Trim('"');


            QUAVABEXEventlog.WriteInfo((int)QUAVABEXEventIDEnum.UploadProgrammupdateBegonnen, "Verarbeite Programmupdate ... {" + filename + "}");
            // A missing file is logged, written to the event log and turned into the FileNotFound
            // command exception before any upload is tried.
            if (!File.Exists(filename))
            {
                _logger.LogError(Constants.LogEvent_Console, "Programmupdate nicht gefunden! {name}", filename);
                QUAVABEXEventlog.WriteInfo((int)QUAVABEXEventIDEnum.UploadProgrammupdateNichtGefunden, "Programmupdate nicht gefunden! {" + filename + "}");
                throw new CommandException(CommandException.CommandExceptionEnum.UploadProgammupdate_FileNotFound);
            }
            else
            {
                try
                {
                    // The whole import call sits inside the policy, so each retry calls
                    // ImportUpdateZIP again with the same file name. The service's reply is logged
                    // between dash lines.
                    _uploadPolicy.Execute(() =>
                    {
                        string ret = _adminService.ImportUpdateZIP(filename);
                        _logger.LogInformation("Ausgabe vom Service ist zwischen den Trennstrichen:    --------------{0}--------------",
                        Environment.NewLine + ret + Environment.NewLine);
                    });
                }
                catch (Exception ex)
                {
                    // Reached when all retries are used up or a non-retried exception such as a
                    // FaultException occurs. In both cases the command fails with the CommError
                    // code.
                    _logger.LogError(ex, "Fehler beim Starten des Datei Uploads in die DB, dieser ist ganz fehlgeschlagen.");
                    //Hat er alle Möglichkeiten verweigert, dürfen wir hier natürlich nicht success zurück liefern.
                    throw new CommandException(CommandException.CommandExceptionEnum.UploadProgammupdate_CommError);
                }
            }

            return false;
        }
    }
}
