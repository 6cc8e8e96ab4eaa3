/*
 * Runs the SAP synchronisation jobs from the command line. It parses an optional JSON flag, an
 * optional date or date range, and a string of job letters, then calls the matching IJobScheduler
 * jobs in a fixed order. A date makes it override the settings and the current date, so the jobs
 * fetch that period even when SAP retrieval is off or the data is already marked complete. The
 * backorder and promotion syncs are wrapped in session records: any existing session is closed, a
 * new one is prepared, the job runs, and the session state is advanced. Letter t runs a discount
 * calculation check after the promotion sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.DataService.Jobs;
using JALRINIX.DataService.Modules.SAP;
using JALRINIX.Common.Services;
using IAktionenServiceData = JALRINIX.Common.Services.IAktionenServiceData;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using System.Collections.Immutable;

namespace JALRINIX.DataService.Commands
{
    [Command(
        cmdLine: "/getsap",
        cmdParameters: "[" + "/json" + "] [datumAmVon [datumBis]] [typen]",
        cmdDescription: "/json" + " JSON-Export der SAP-Antworten in Protokollverzeichnis" + "\n" +
                        "datumAmVon = nur dieses Datum abrufen bzw. ab diesem Datum abrufen (DateTime)" + "\n" +
                        "datumBis = bis zu diesem Datum abrufen (DateTime)" + "\n" +
                        "typen: d = Dokument, a = Alphaschein, r = Rechnungen [TL/GS/LS/RG/SR], " +
                        "b = Rückstand 'Backorder', c = Rückstand Absagen 'Cancellation', f = Rückrufe, k = Aktionen " +
                        "(beliebig kombinierbar)" + "\n\n" +
                        "Sobald gesetzt werden Daten in dem Zeitraum immer über SAP abgerufen (derzeit nur " +
                        "Alphascheine), auch wenn in DB als vollständig abgerufen markiert." + "\n" +
                        "Für Aktionen wird eine vorhandene aktive Session geschlossen und eine neue angelegt.",
        Command.DependencyNeedsEnum.Full
    )]
    internal class GetSAPCommand : ICommand
    {
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IDateService _dateService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IRueckstandSessionDao _rueckstandSessionDao;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IAktionenService _aktionenService;
        private readonly ILogger _logger;
    
        public GetSAPCommand(IJobScheduler hdJobScheduler, IDateService dateService, 
            IEinstellungenService einstellungenService, IRueckstandSessionDao rueckstandSessionDao, 
            IAktionenSessionDao aktionenSessionDao, ILogger logger, IAktionenService aktionenService)
        {
            _hdJobScheduler = hdJobScheduler;
            _dateService = dateService;
            _einstellungenService = einstellungenService;
            _rueckstandSessionDao = rueckstandSessionDao;
            _aktionenSessionDao = aktionenSessionDao;
            _logger = logger;
            _aktionenService = aktionenService;
        }

        public bool Execute(string[] args)
        {
            // args[0] is the command word; only the arguments after it are parsed.
            var cmd = args[0];
            var subargs = args.Skip(1).ToList();
            DateTime? machDat = null;
            DateTime? machDatBis = null;
            // Used when no letter string is given: documents, Alphascheine, invoices, backorders
            // and recalls.
            var types = "darbf";


            // Accepted letters. Besides the default ones, c, k and t are allowed. t has an effect
            // only together with k.
            var typesAll = "darcbfdkt";
            var knownTypes = typesAll.ToArray();


            // The JSON flag may appear at any position and in any letter case. SingleOrDefault
            // throws if it is given more than once.
            var jsonParam = subargs.SingleOrDefault(a =>
                a.Equals("--json", StringComparison.InvariantCultureIgnoreCase) ||
                a.Equals("/json", StringComparison.InvariantCultureIgnoreCase)
            );
            if (jsonParam != null)
            {
                subargs.Remove(jsonParam);
                // Sets a static flag on SyncOblezaJob, so JSON tracing stays on for every job
                // started afterwards in this process.
                SyncOblezaJob.TraceJson = true;
            }

            args = subargs.ToArray();
            int parmIndex = 0;
            // A second date is looked for only after a first one has parsed. An argument that does
            // not parse as a date is read as the letter string instead.
            if (args.Length > parmIndex && DateTime.TryParse(args[parmIndex], out var md))
            {
                parmIndex++;
                machDat = md;
                if (args.Length > parmIndex && DateTime.TryParse(args[parmIndex], out var mdBis))
                {
                    machDatBis = mdBis;
                    parmIndex++;
                }
            }

            if (args.Length > parmIndex)
            {
                types = args[parmIndex].ToLower();

                // For example "arx" throws with unknownTypes set to "x". The letters are
                // lower-cased first, so "AR" is accepted.
                var unknown = types.Where(c => !knownTypes.Contains(c)).ToList();
                if (unknown.Any())
                {
                    throw new ArgumentException("Es wurden unbekannte Typen für den Abruf angegeben.", "args")
                    {
                        Data = { {"unknownTypes", string.Join(", ", unknown) } }
                    };
                }

                parmIndex++;
            }

            // Rejects any argument left over after the dates and letters, such as a second letter
            // string.
            if (args.Length != parmIndex)
                throw new ArgumentException("Unbekannte, ungültige, oder zu viele Argumente angegeben.", "args");

            var einstellungenPoco = _einstellungenService.GetEinstellungen();
            if (machDat != null)
            {
                einstellungenPoco.SapWebserviceActive = true;
                einstellungenPoco.WebserviceForce = true;
                // Moves the current date to the last second of the end day. With a single date, or
                // with a start and end date, the service's "now" becomes 23:59:59 of the last day
                // given, while StartDatum is midnight of the first day. Retrieval is also forced
                // on for this run.
                _dateService.Override((machDatBis ?? machDat).Value.Date.AddDays(1).AddSeconds(-1));
                einstellungenPoco.StartDatum = machDat.Value.Date;
                _einstellungenService.Override(einstellungenPoco, false);
            }

            // Jobs run in this order: Alphascheine, invoices, cancellations, backorders, matching,
            // recalls, documents and promotions, whatever order the letters were typed in.
            if (types.Contains('a'))
            {
                _hdJobScheduler.SyncAlphascheine();
            }

            if (types.Contains('r'))
            {
                _hdJobScheduler.SyncRechnungen();
            }

            if (types.Contains('c'))
            {
                _hdJobScheduler.SyncRueckstaendePushSAP();
            }


            if (types.Contains('b'))
            {
                // Backorders run inside a session. Any active session is closed first, a new one
                // is prepared for the sync (the job fills the prepared session), and it is
                // confirmed as the active one afterwards.
                var lieferantRekoObleza = _einstellungenService.GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);

                var activeSession = _rueckstandSessionDao.GetActiveSession(lieferantRekoObleza);
                if (activeSession != null)
                {
                    _logger.LogWarning("Active Rückstand-Session mit Id {0} gefunden diese wird auf geschlossen gesetzt.", activeSession.Id);

                    activeSession.Status = RueckstandSessionStatus.Abgeschlossen;
                    _rueckstandSessionDao.Update(activeSession);
                }

                var rueckstandSession = new RueckstandSessionPoco
                {
                    Start = DateTime.Now,
                    Status = RueckstandSessionStatus.Prepare,
                    Vertriebsweg = new VertriebswegPoco
                    {
                        Id = 0
                    },
                    RekoLieferant = lieferantRekoObleza
                };

                _rueckstandSessionDao.Insert(rueckstandSession);

                _hdJobScheduler.SyncRueckstaendeSAP();

                rueckstandSession.Status = RueckstandSessionStatus.Bestaetigt;
                _rueckstandSessionDao.Update(rueckstandSession);
            }

            // Matching runs once after all syncs that supply data to it, and only if at least one
            // of a, r or b was requested.
            if (types.Contains('a') || types.Contains('r') || types.Contains('b'))
            {
                _hdJobScheduler.PerformMatching();
            }

            if (types.Contains('f'))
            {
                _hdJobScheduler.SyncRueckrufe();
            }

            if (types.Contains('d'))
            {
                _hdJobScheduler.SyncDokumente();
            }

            if (types.Contains('k'))
            {
                // Only the newest session in SAPGestartet state is closed. Older sessions in that
                // state are left as they are.
                var activeSession = _aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.SAPGestartet);
                if (activeSession != null)
                {
                    _logger.LogWarning("Active Aktions-Session mit Id {0} gefunden diese wird auf geschlossen gesetzt.", activeSession.Id);

                    activeSession.Status = AktionenSessionStatus.Geschlossen;
                    _aktionenSessionDao.Update(activeSession);
                }

                // The calculation reference date is the first date argument, or today when no date
                // was given.
                var sapRefDate = machDat ?? DateTime.Today;
                activeSession = new AktionenSessionPoco
                {
                    Start = DateTime.Now,
                    SAPCalculationTime = sapRefDate,
                    Status = AktionenSessionStatus.Prepare
                };
                _aktionenSessionDao.Insert(activeSession);

                _hdJobScheduler.SyncAktionen();

                if (types.Contains('t'))
                {
                    _logger.LogInformation("Test Aktionsmodell...");

                    var modell = _aktionenService.GetFullDataFor(activeSession);
                    // Calculates discounts for the session that was just filled and applies them
                    // before the per-position test.
                    _aktionenService.ApplyUpdate(_aktionenService.CalculateRabatt(modell));


                    var kontrakte = modell.Kontrakte;
                    var kpList = kontrakte
                        .SelectMany(k => k.KontraktPositionen)
                        .ToList()
                    ;

                    // For each contract position the discount is updated with 1 and then with 0,
                    // and each result is applied in memory by ApplyUpdate.
                    foreach (var kp in kpList)
                    {
                        var update = _aktionenService.UpdateRabatt(modell, kp, 1, null, false);
                        ApplyUpdate(kontrakte, update);
                        update = _aktionenService.UpdateRabatt(modell, kp, 0, null, false);
                        ApplyUpdate(kontrakte, update);
                    }

                    // After the 1-then-0 round trip, any position whose session discount still has
                    // a nonzero RabattGlobally is reported as a warning.
                    foreach (var kp in kpList.Where(k => k.SessionRabatt.RabattGlobally != 0))
                    {
                        _logger.LogWarning($"KP {kp.Id} {kp.PZN} {kp.Bezeichnung} hat einen Zauber-Rabatt von {kp.SessionRabatt.RabattForKontrakt}");
                    }
                }

                // Reloads the newest prepared session rather than reusing the inserted instance,
                // then marks it as started by SAP (it stays prepared for the ERP sync).
                activeSession = _aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Prepare);
                activeSession.Status = AktionenSessionStatus.SAPGestartet;
                _aktionenSessionDao.Update(activeSession);
            }


            // Returns false, as the other commands here do, while GetSAPBelegInfoCommand returns
            // true.
            return false;
        }

        /// <summary>
        /// Applies a discount replacement to the in-memory objects. For each contract-position and
        /// each group replacement, the session discount is cleared on Item1 and Item4 is assigned
        /// as the session discount of Item3. Nothing is written to the database here.
        /// </summary>
        private void ApplyUpdate(ImmutableList<KontraktPoco> kontrakte, IAktionenServiceData.RabattReplacement rabattReplacement)
        {
            foreach (var repl in rabattReplacement.KpReplacements)
            {
                repl.Value.Item1.SessionRabatt = null;
                repl.Value.Item3.SessionRabatt = repl.Value.Item4;
            }

            foreach (var repl in rabattReplacement.MgReplacements)
            {
                repl.Value.Item1.SessionRabatt = null;
                repl.Value.Item3.SessionRabatt = repl.Value.Item4;
            }
        }
    }
}
