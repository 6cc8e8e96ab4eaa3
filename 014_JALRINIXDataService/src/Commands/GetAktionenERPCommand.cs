/*
 * Schedules the ERP sync of Aktionen data after turning the ERP web service setting on. With the
 * force argument it first resets the newest active session before the sync is scheduled. It
 * deletes the sales statistics, order info and alternatives linked to that session, clears stock
 * info on its contract positions, and sets the session back to Prepared.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Jobs;
using System;
using JALRINIX.Common.Model.DAO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Obleza.DB;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.Commands
{
    [Command("/getaktionenerp", "[force]", "force Die neueste aktive Session wird mit den ERP-Daten befüllt.")]
    class GetAktionenERPCommand : ICommand
    {
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IAktionenService _aktionenService;
        private readonly ILogger _logger;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IAktionenBestellInfoDao _aktionenBestellInfoDao;
        private readonly IKontraktPositionDao _kontraktPositionDao;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IAktionenAlternativeInSessionDao _aktionenAlternativeInSessionDao;

        public GetAktionenERPCommand(
            IJobScheduler hdJobScheduler,
            IEinstellungenService einstellungenService,
            IAktionenService aktionenService,
            ILogger logger,
            IAbsatzstatistikDao absatzstatistikDao,
            IAktionenBestellInfoDao aktionenBestellInfoDao,
            IKontraktPositionDao kontraktPositionDao,
            IAktionenSessionDao aktionenSessionDao,
            IAktionenAlternativeInSessionDao aktionenAlternativeInSessionDao)
        {
            _hdJobScheduler = hdJobScheduler;
            _einstellungenService = einstellungenService;
            _aktionenService = aktionenService;
            _logger = logger;
            _absatzstatistikDao = absatzstatistikDao;
            _aktionenBestellInfoDao = aktionenBestellInfoDao;
            _kontraktPositionDao = kontraktPositionDao;
            _aktionenSessionDao = aktionenSessionDao;
            _aktionenAlternativeInSessionDao = aktionenAlternativeInSessionDao;
        }

        public bool Execute(string[] args)
        {
            // ErpWebserviceActive is set to true and passed to Override on every run, before the
            // force branch and before the job is scheduled.
            EinstellungenPoco einstellungen = _einstellungenService.GetEinstellungen();
            einstellungen.ErpWebserviceActive = true;
            _einstellungenService.Override(einstellungen);

            // The reset applies only when there is exactly one extra argument equal to "force",
            // compared case-sensitively. Any other argument list skips the reset and only
            // schedules the sync.
            if (args.Length == 2 && args[1] == "force")
            {
                AktionenSessionPoco active = _aktionenService.GetActiveSession();
                // Without an active session the command throws before deleting anything, and no
                // sync is scheduled. The settings change above has already been applied at that
                // point.
                if (active == null)
                    throw new InvalidOperationException("Keine Aktive Session gefunden!");

                _logger.LogInformation($"Aktive Session {active.Id} vom {active.LadeEnde} gefunden. Diese wird verarbeitet...");

                _absatzstatistikDao.DeleteByFKeyZuAktionenSession(active);
                _aktionenBestellInfoDao.DeleteByFKeyZuAktionenSession(active);
                _aktionenAlternativeInSessionDao.DeleteByFKeyZuAktionenSession(active);
                // Only positions with a nonzero Lagerstand or a set LagerKennzeichen are reset to
                // 0 and false by PZN. ToList materializes this selection before the updates start.
                foreach (var kontraktPos in _kontraktPositionDao.FindByFKeyZuAktionenSession(active)
                    .Where(k => k.Lagerstand != 0 || k.LagerKennzeichen).ToList())
                {
                    _kontraktPositionDao.UpdateLagerInfoForPzn(active, kontraktPos.PZN, 0, false);
                }
                // The status goes back to Prepared only after all linked data is cleared, and it
                // is saved before the sync is scheduled.
                active.Status = AktionenSessionStatus.Prepared;
                _aktionenSessionDao.Update(active);
            }

            _hdJobScheduler.SyncAktionenERP();
            return false;
        }
    }
}
