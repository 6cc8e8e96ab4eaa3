/*
 * Calls each query method of AVSRestService once, using fixed inputs: two article keys, four
 * article/charge keys and date ranges counted back from today. The service is built here with new
 * from the three injected dependencies. Each call has its own try with an empty catch, so an
 * exception from one call is discarded and the later calls still run. Results are neither
 * inspected nor logged.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP.AVSRest;
using Obleza.DB;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/avsresttest")]
    internal class AVSRestTestCommand : ICommand
    {
        private readonly ILogger _logger;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ITransactionManagerSingleDS _txManager;

        public AVSRestTestCommand(ILogger logger, IEinstellungenService einstellungenService, ITransactionManagerSingleDS txManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
        }
        
        public bool Execute(string[] args)
        {
            // These three article numbers feed the key lists below; pzn3 appears only in the
            // charge list, not in artikelKeys.
            const int pzn = 4400;
            const int pzn2 = 916638;
            const int pzn3 = 2229907;

            var artikelKeys = new List<ArtikelKeyDtoV1>
            {
                new ArtikelKeyDtoV1 { PZN = pzn }, 
                new ArtikelKeyDtoV1 { PZN = pzn2 }
            };

            // The charge keys mix concrete charge strings with null charges, for the same article
            // and for different ones, so InventoryInfoForArtikel receives both forms in one
            // request.
            var charges = new List<ArtikelChargeKeyDtoV1>
            {
                new ArtikelChargeKeyDtoV1 { Charge = "AZ552", PZN = pzn },
                new ArtikelChargeKeyDtoV1 { Charge = null   , PZN = pzn },
                new ArtikelChargeKeyDtoV1 { Charge = "sdfs" , PZN = pzn2 },
                new ArtikelChargeKeyDtoV1 { Charge = null   , PZN = pzn3 },
            };

            var avs = new AVSRestService(_logger, _einstellungenService, _txManager);

            try
            {
                avs.GetSupportedStatusContractVersions();
            }
            catch { }

            try
            {
                avs.GetSupportedContractVersions();
            }
            catch { }
        
            try
            {
                avs.FindArtikelByKey(artikelKeys);
            }
            catch { }

            try
            {
                // DateTime.Today has no time part, so this window runs from midnight three years
                // ago to midnight today; the order call below uses the same span.
                avs.GetAbsatzstatistik(artikelKeys, DateTime.Today.AddYears(-3), DateTime.Today);
            }
            catch { }

            try
            {
                avs.GetAllGrosshandelsLieferanten();
            }
            catch { }
            
            try
            {
                avs.GetApothekenInfo();
            }
            catch { }
        
            try
            {
                avs.GetBestellInfo(artikelKeys, DateTime.Today.AddYears(-3), DateTime.Today);
            }
            catch { }

            try
            {
                avs.GetMandantIds();
            }
            catch { }

            try
            {
                // Returns are requested for three months back, while goods receipts further down
                // go back three years.
                avs.GetRetourenModifiedSince(DateTime.Today.AddMonths(-3));
            }
            catch { }

            try
            {
                avs.GetRueckstaende();
            }
            catch { }

            try
            {
                avs.GetWareneingaengeModifiedSince(DateTime.Today.AddYears(-3));
            }
            catch { }

            try
            {
                avs.InventoryInfoForArtikel(charges);
            }
            catch { }
            
            try
            {
                avs.OffeneArtikelNachfragenFor(artikelKeys);
            }
            catch { }

            // Returns false after the last call, whichever calls threw.
            return false;
        }
    }
}
