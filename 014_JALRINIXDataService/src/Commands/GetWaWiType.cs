/*
 * Re-detects the merchandise management (WaWi) type. It clears the stored value, runs the
 * detection job, reads the result back from the settings and logs it. If the job leaves the type
 * unknown, the previous value is restored.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/getwawitype")]
    [Command(cmdLine: "--getwawitype")]
    internal class GetWaWiType : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IEinstellungenService _einstellungenService;

        public GetWaWiType(ILogger logger, 
            IJobScheduler hdJobScheduler,
            IEinstellungenService einstellungenService)
        {
            _logger = logger;
            _hdJobScheduler = hdJobScheduler;
            _einstellungenService = einstellungenService;
        }

        public bool Execute(string[] args)
        {
            var einstellungenPoco = _einstellungenService.GetEinstellungen();
            var old = einstellungenPoco.WawiTyp;
            // The stored value is cleared before the job runs. A known type read afterwards must
            // then have been written during this run rather than left over from earlier.
            einstellungenPoco.WawiTyp = WawiTyp.Unbekannt;
            _einstellungenService.Set(einstellungenPoco);
            _hdJobScheduler.SyncWaWiTyp();

            // The result is read from the settings the job has stored. If it is still NONE, the
            // previous value is restored below.
            var erkannter = _einstellungenService.GetEinstellungen().WawiTyp;
            _logger.LogInformation("\n---> WaWi-Typ ermittelt: {0}\n", erkannter.ToString());

            // Alten Wert wieder setzen wenn es doch nicht klappt
            if (erkannter == WawiTyp.Unbekannt)
            {
                // einstellungenPoco was read before the job, so writing it back also writes back
                // any other settings fields as they were at that time.
                einstellungenPoco.WawiTyp = old;
                _einstellungenService.Set(einstellungenPoco);
            }

            return false;
        }
    }
}
