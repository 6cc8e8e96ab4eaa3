/*
 * Holds three command types that schedule import jobs: an ePharm wholesaler command, a base class
 * with a wholesaler-code parser, and an ERP command that also prepares and closes a backorder
 * session. The ePharm command reads its arguments in a fixed order and rejects anything left over:
 * an optional trace flag anywhere, then a three-letter wholesaler code, optional from and to
 * dates, and type letters. Given dates override the date service and the start date in the
 * settings before the jobs are scheduled. The ERP command enables the ERP web service setting,
 * runs the jobs chosen by letters, and then triggers matching for goods-in, returns or backorder
 * imports.
 */
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace JALRINIX.DataService.Commands
{
    [Command("/getepharmgh", "[/xml|/json|/trace] [/exportwithxml] lieferant datumAmVon [datumBis] typen",
        "lieferant Die ersten 3 Buchstaben der Großhandelskennung\ndatumAmVon = nur dieses Datum abrufen bzw. ab diesem Datum abrufen (DateTime)\ndatumBis = bis zu diesem Datum abrufen (DateTime)\ntypen: d = Dokument, a = Alphaschein\n\nSobald gesetzt, werden Daten in dem Zeitraum immer über ePharmGH abgerufen, auch wenn in DB als vollständig abgerufen markiert.\n")]
    class GetEpharmGhCommand : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IDateService _dateService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IDocumentHelperService _documentHelperService;

        public GetEpharmGhCommand(IJobScheduler hdJobScheduler, IDateService dateService, IEinstellungenService einstellungenService, ILogger logger, IUnityContainer container)
        {
            _hdJobScheduler = hdJobScheduler;
            _dateService = dateService;
            _einstellungenService = einstellungenService;
            _logger = logger;
            // The document helper is resolved from the container with the typ parameter overridden
            // to EPharmGh, instead of being injected directly.
            _documentHelperService = container.Resolve<IDocumentHelperService>(
                new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.EPharmGh));
        }

        public bool Execute(string[] args)
        {
            List<string> argList = args.Skip(1).ToList();
            DateTime? datumVon = null;
            DateTime? datumBis = null;
            char[] knownTypes = "da".ToArray();

            // The trace flag may appear at any position. SingleOrDefault throws if more than one
            // of these spellings is given, e.g. "/xml /json", and every spelling sets the same
            // static TraceJson switch.
            string traceArg = argList.SingleOrDefault(a =>
                a.Equals("--json", StringComparison.InvariantCultureIgnoreCase)
                || a.Equals("/json", StringComparison.InvariantCultureIgnoreCase)
                || a.Equals("--xml", StringComparison.InvariantCultureIgnoreCase)
                || a.Equals("/xml", StringComparison.InvariantCultureIgnoreCase)
                || a.Equals("--trace", StringComparison.InvariantCultureIgnoreCase)
                || a.Equals("/trace", StringComparison.InvariantCultureIgnoreCase));
            if (traceArg != null)
            {
                argList.Remove(traceArg);
                SyncEPharmGhJob.TraceJson = true;
            }

            // From here on, args contains neither the command switch nor the trace flag, so index
            // 0 is the wholesaler code.
            args = argList.ToArray();
            int currArg = 0;
            ArchiveNodePoco lieferant;
            ArchiveTreeModel rekoModel = _einstellungenService.GetArchiveTreeModel();

            // The code must be exactly three characters long; it is upper-cased and matched
            // against each node's GHKennungen. SingleOrDefault throws if two nodes list the same
            // code, and no match leads to an ArgumentException.
            if (args.Length > currArg && args[currArg].Length == 3)
            {
                string ghKennung = args[currArg].ToUpperInvariant();
                lieferant = rekoModel.RekoLiefNodes.SingleOrDefault(r =>
                    r.RekoLieferantConfig != null && r.RekoLieferantConfig.GHKennungen != null &&
                    r.RekoLieferantConfig.GHKennungen.Contains(ghKennung));

                if (lieferant == null)
                    throw new ArgumentException("Es wurden keine gültige Großhandelskennung übergeben.", nameof(args))
                    {
                        Data = { { "unknownTypes", ghKennung } }
                    };

                currArg++;
            }
            else
            {
                throw new ArgumentException("Es wurden keine Großhandelskennung übergeben.", nameof(args));
            }

            // datumBis is tried only after a valid datumVon. If the next argument is not a date,
            // it is taken as the type letters instead.
            if (args.Length > currArg && DateTime.TryParse(args[currArg], out DateTime datumVonParsed))
            {
                currArg++;
                datumVon = datumVonParsed;
                if (args.Length > currArg && DateTime.TryParse(args[currArg], out DateTime datumBisParsed))
                {
                    datumBis = datumBisParsed;
                    currArg++;
                }
            }

            string types = string.Empty;
            // Every letter of the lower-cased types must be d or a. For example, "DAx" becomes
            // "dax" and fails with x listed in the exception data.
            if (args.Length > currArg)
            {
                types = args[currArg].ToLower();
                List<char> unknownTypes = types.Where(c => !knownTypes.Contains(c)).ToList();
                if (unknownTypes.Any())
                    throw new ArgumentException("Es wurden unbekannte Typen für den Abruf angegeben.", nameof(args))
                    {
                        Data = { { "unknownTypes", string.Join(", ", unknownTypes) } }
                    };

                currArg++;
            }

            // All arguments must have been consumed. For example, a code, two dates, the types and
            // one extra word leave currArg one short, and the command throws.
            if (args.Length != currArg)
                throw new ArgumentException("Unbekannte, ungültige, oder zu viele Argumente angegeben.", nameof(args));

            EinstellungenPoco einstellungen = _einstellungenService.GetEinstellungen();
            // With a from date, WebserviceForce is set and the date service is moved to the last
            // second of datumBis, or of datumVon if there is no datumBis (that day plus one day
            // minus one second, i.e. 23:59:59). StartDatum is set to the day of datumVon. Without
            // dates, the stored settings are used unchanged.
            if (datumVon.HasValue)
            {
                einstellungen.WebserviceForce = true;
                _dateService.Override((datumBis ?? datumVon).Value.Date.AddDays(1).AddSeconds(-1));
                einstellungen.StartDatum = datumVon.Value.Date;
                _einstellungenService.Override(einstellungen);
            }

            // Without a types argument neither job is scheduled. The deliveries job gets
            // StartDatum from the settings, which is either the override above or the stored
            // value, while the documents job only gets the supplier guid.
            if (types.Contains("a"))
                _hdJobScheduler.SyncEPharmGhDeliveries(new PeriodicEPharmJobArgs(false)
                {
                    RekoLieferantGuid = lieferant.SystemGuid.Value,
                    StartDate = einstellungen.StartDatum
                });
            if (types.Contains("d"))
                _hdJobScheduler.SyncEPharmGhDocuments(new PeriodicEPharmJobArgs(false)
                {
                    RekoLieferantGuid = lieferant.SystemGuid.Value
                });

            return true;
        }
    }

    /// <summary>
    /// Base for commands that parse a wholesaler code. ParseLieferant reads args[currArg], advances
    /// currArg by one on success and throws an ArgumentException otherwise.
    /// </summary>
    abstract class GetEpharmGhCommandBase : ICommand
    {
        public abstract bool Execute(string[] args);

        protected ArchiveNodePoco ParseLieferant(string[] args, ref int currArg, ref string traceSupplierBranch, IEinstellungenService einstellungenService)
        {
            ArchiveNodePoco lieferant = null;

            // Codes of three or five characters are accepted. A branch parsed from the code is
            // passed back through traceSupplierBranch even when no supplier is found afterwards.
            if (args.Length > currArg
                && (args[currArg].Length == 3 || args[currArg].Length == 5))
            {
                GhKennung ghKennung = new GhKennung(args[currArg]);

                if (ghKennung.Branch.HasValue)
                {
                    traceSupplierBranch = ghKennung.Branch.Value;
                }

                // The lookup is by Prefix first and falls back to PrefixCanonical only when no
                // node matches. An invalid code skips the lookup and ends in the exception below.
                if (ghKennung.IsValid)
                {
                    var rekoModel = einstellungenService.GetArchiveTreeModel();
                    lieferant = rekoModel.RekoLiefNodes.SingleOrDefault(r =>
                     r.RekoLieferantConfig != null && r.RekoLieferantConfig.GHKennungen != null &&
                     r.RekoLieferantConfig.GHKennungen.Contains(ghKennung.Prefix))
                        ?? rekoModel.RekoLiefNodes.SingleOrDefault(r =>
                            r.RekoLieferantConfig != null && r.RekoLieferantConfig.GHKennungen != null &&
                            r.RekoLieferantConfig.GHKennungen.Contains(ghKennung.PrefixCanonical));
                }

                if (lieferant == null)
                    throw new ArgumentException("Es wurden keine gültige Großhandelskennung übergeben.", nameof(args))
                    {
                        Data = { { "unknownTypes", ghKennung } }
                    };

                currArg++;
            }
            else
            {
                throw new ArgumentException("Es wurden keine Großhandelskennung übergeben.", nameof(args));
            }

            return lieferant;
        }
    }

    [Command( "/geterp", "[typen]",
        "typen: w = Wareneingänge, r = Retouren import, b = Rückstand import 'Backorder', i = Importiert ggf. Apotheken Info (Buchstaben beliebig kombinierbar)")]
    [Command("/getait")]
    [Command("/getait2")]
    class GetERPCommand : ICommand
    {
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IEinstellungenService _einstellungenService;
        private readonly JALRINIX.Common.Model.DAO.IRueckstandSessionDao _sessionDao;
        private readonly ILogger _logger;
        private readonly JALRINIX.Common.Model.DAO.IRueckstandWaWiDao _rueckstandWaWiDao;
        private readonly JALRINIX.Common.Model.DAO.IRueckstandKopfDao _rueckstandKopfDao;

        public GetERPCommand(IJobScheduler hdJobScheduler, IEinstellungenService einstellungenService, Common.Model.DAO.IRueckstandSessionDao sessionDao, ILogger logger, Common.Model.DAO.IRueckstandWaWiDao rueckstandWaWiDao, Common.Model.DAO.IRueckstandKopfDao rueckstandKopfDao)
        {
            _hdJobScheduler = hdJobScheduler;
            _einstellungenService = einstellungenService;
            _sessionDao = sessionDao;
            _logger = logger;
            _rueckstandWaWiDao = rueckstandWaWiDao;
            _rueckstandKopfDao = rueckstandKopfDao;
        }

        public bool Execute(string[] args)
        {
            EinstellungenPoco einstellungen = _einstellungenService.GetEinstellungen();
            einstellungen.ErpWebserviceActive = true;
            _einstellungenService.Override(einstellungen);

            // With no type argument all four imports run. The letters may come in any order, but
            // the jobs always run in the order i, w, r, b.
            string types = args.Length > 1 ? args[1] : "iwrb";
            if (types.Contains("i"))
                _hdJobScheduler.SyncApoInfo();
            if (types.Contains("w"))
                _hdJobScheduler.SyncWareneingaenge();
            if (types.Contains("r"))
                _hdJobScheduler.SyncRetouren();
            // The backorder import runs only if CanExecSyncRueckstaendeERP reports true in Item1.
            // Otherwise b is skipped without a message, though matching still runs below.
            if (types.Contains("b") && _hdJobScheduler.CanExecSyncRueckstaendeERP().Item1)
            {
                ArchiveTreeModel archive = _einstellungenService.GetArchiveTreeModel();

                // The session is looked up for the reko node with the fixed GhOblezaGuid00 guid.
                // An active session is set to Prepared, although the log text says closed, so that
                // it can be reused below.
                var rekoNode = archive.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);
                RueckstandSessionPoco session = _sessionDao.GetActiveSession(rekoNode);
                if (session != null)
                {
                    _logger.LogWarning("Active Session mit Id {0} gefunden diese wird auf geschlossen gesetzt.",
                        session.Id);
                    session.Status = JALRINIX.Common.Model.RueckstandSessionStatus.Prepared;
                    _sessionDao.Update(session);
                }

                // A prepared session is reused, including the one just demoted. A new prepared
                // session, which the job fills, is created only when none exists.
                var existingSessions = _sessionDao.GetPreparedSessions();
                if (existingSessions.Any())
                {
                    session = existingSessions.First();
                }
                else 
                {
                    // A new session gets the current time as Start, Vertriebsweg id 0 and the reko
                    // node, and it is inserted before the job runs.
                    session = new RueckstandSessionPoco(){
                        Start = DateTime.Now, 
                        Status = JALRINIX.Common.Model.RueckstandSessionStatus.Prepared,
                        Vertriebsweg = new VertriebswegPoco() { Id = 0 },
                        RekoLieferant = rekoNode
                    };
                    _sessionDao.Insert(session);
                }

                _hdJobScheduler.SyncRueckstaendeERP();

                //auch rückstande ohne wawi rückstand anlegen
                foreach (RueckstandKopfPoco kopf in _rueckstandKopfDao.FindByFKeyZuRueckstandSession(session))
                {
                    if (!_rueckstandWaWiDao.FindByFKeyKopf(kopf).Any())
                    {
                        _rueckstandWaWiDao.Insert(new RueckstandWaWiPoco()
                        {
                            Kopf = kopf,
                            Bezeichnung = kopf.GetBezeichnungFromPositionen(),
                            EntstandenAm = null,
                            Menge = 0,
                            PZN = kopf.PZN
                        });
                    }
                }

                // The session is read again by key before closing, so Closed is written onto the
                // stored row as it is after the job, not onto the copy read before it.
                session = _sessionDao.FindOneByKey(session);
                session.Status = JALRINIX.Common.Model.RueckstandSessionStatus.Closed;
                _sessionDao.Update(session);
            }

            //Arzneimittel Abgleich
            if (types.Contains("w") || types.Contains("r") || types.Contains("b"))
                _hdJobScheduler.PerformMatching();

            return false;
        }
    }
}
