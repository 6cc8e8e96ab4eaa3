/*
 * Closes any Aktionen session still marked active and then starts a new session with fresh
 * Aktionen data for a given day, which defaults to today. Before that, sync service clients are
 * registered in the Unity container for the configured server and for the loopback address. The
 * service call is awaited synchronously, so the command returns only after that work has finished.
 */
using Obleza.DB.DAO;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using System;
using Unity;

namespace JALRINIX.DataService.Commands
{
    [Command("/getaktionen", "datumAm", "datumAm = Datum für Abruf (DateTime)\nFür Aktionen wird eine vorhandene aktive Session geschlossen und eine neue angelegt.")]

    internal class GetAktionen : ICommand
    {
        private readonly IEinstellungenService _einstellungenService;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly ILogger _logger;
        private readonly IAktionenService _aktionenService;
        private readonly IUnityContainer _container;

        public GetAktionen(
            IEinstellungenService einstellungenService,
            IAktionenSessionDao aktionenSessionDao,
            ILogger logger,
            IAktionenService aktionenService,
            IUnityContainer container)
        {
            _einstellungenService = einstellungenService;
            _aktionenSessionDao = aktionenSessionDao;
            _logger = logger;
            _aktionenService = aktionenService;
            _container = container;
        }

        public bool Execute(string[] args)
        {
            int argIdx = 1;

            DateTime? datumParam = null;
            // args[0] holds the command switch, so the optional date is read from args[1]. A
            // missing or unparsable value is ignored without an error, and today is used instead.
            if (args.Length > argIdx && DateTime.TryParse(args[argIdx], out DateTime datumParamParsed))
            {
                argIdx++;
                datumParam = datumParamParsed;
            }

            RegisterWCF(_container);

            //für sicherheit nochmal aktiv is ok
            AktionenSessionPoco aktive = _aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Active);
            // Only the newest session in state Active is looked up and set to Closed. If several
            // sessions were active, the older ones stay as they are.
            if (aktive != null)
            {
                _logger.LogWarning("Active Aktions-Session mit Id {0} gefunden diese wird auf geschlossen gesetzt.",
                 aktive.Id);
                aktive.Status = AktionenSessionStatus.Closed;
                _aktionenSessionDao.Update(aktive);
            }

            DateTime datumVon = datumParam ?? DateTime.Today;
            // Wait blocks until the task ends, and a failure surfaces as an AggregateException
            // that wraps the service's exception.
            _aktionenService.StartNewWithFreshAktionenData(datumVon).Wait();

            return false;
        }

        /// <summary>
        /// The clients are registered twice with the same configured port and path: once unnamed
        /// for the server DNS name, and once under the name "local" for 127.0.0.1.
        /// </summary>
        private void RegisterWCF(IUnityContainer cont)
        {
            string serverName = Fixwerte.GetServerDNSName();
            ushort servicePort = Fixwerte.GetServerDataServicePort();
            String serviceUrl = $"net.tcp://{serverName}:{servicePort}/HD.DataService.WCF/Sync/";
            string serviceLocalUrl = $"net.tcp://127.0.0.1:{servicePort}/HD.DataService.WCF/Sync/";


            AIT2DataServiceClients.SetupContainer(cont, serviceUrl);
            AIT2DataServiceClients.SetupContainer(cont, serviceLocalUrl, "local");
        }
    }
}
