/*
 * Downloads the backorder overview for the configured customer and stores the rows under the
 * newest prepared backorder session. Rows are filtered to the session's distribution channel,
 * converted by _GetRueckstand, and grouped by PZN under header records. The session's existing
 * headers are reused, and new ones are inserted as needed. Each backorder is inserted with its
 * info lines. If the ERP system supports it, open article demands are then fetched for the PZNs of
 * the newly created headers and attached to those headers. A missing prepared session throws, and
 * a failed download returns a failed result.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.SAP;
using BackorderOverview = JALRINIX.DataService.Modules.SAP.BackorderOverview;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    public class SyncOblezaBackorders : SyncOblezaJob
    {
        #region fields, ctor

        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IRueckstandSAPDao _rueckstandSAPDao;
        private readonly IRueckstandSAPInfoDao _rueckstandSAPInfoDao;
        private readonly ILoginService _loginService;
        private readonly IRueckstandKopfDao _rueckstandKopfDao;
        private readonly IRueckstandSessionDao _rueckstandSessionDao;

        private readonly IErpService _erpService;
        private readonly IArtikelNachfrageDao _nachfrageDao;

        public SyncOblezaBackorders(IAlphascheinDao alphascheinDao, IRueckstandSAPDao rueckstandSAPDao, IRueckstandSAPInfoDao rueckstandSAPInfoDao, ILoginService loginService, IRueckstandKopfDao rueckstandKopfDao, IRueckstandSessionDao rueckstandSessionDao, IErpService erpService, IArtikelNachfrageDao nachfrageDao)
        {
            _alphascheinDao = alphascheinDao;
            _rueckstandSAPDao = rueckstandSAPDao;
            _rueckstandSAPInfoDao = rueckstandSAPInfoDao;
            _loginService = loginService;
            _rueckstandKopfDao = rueckstandKopfDao;
            _rueckstandSessionDao = rueckstandSessionDao;

            // Only these two dependencies are checked for null at construction; the others are
            // stored as given.
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _nachfrageDao = nachfrageDao ?? throw new ArgumentNullException(nameof(nachfrageDao));
        }
        #endregion

        protected override OblezaSyncTypeEnum OblezaSyncType { get { return OblezaSyncTypeEnum.Backorderupload; } }
        protected override SyncStatePoco.SyncTypeEnum? SyncType => null; //Daten werden separat abgerufen, benötigt somit zum Testen auch keinen SyncDatum- / SyncState-Eintrag

        BackorderOverviewClient _backorderOverviewClient;

        protected override void OblezaInit()
        {
            _backorderOverviewClient = new BackorderOverviewClient(Einstellungen);
        }

        public override void Dispose()
        {
            _backorderOverviewClient?.Close();
        }

        protected override JobResult FetchData()
        {
            // PZN-to-header map. It is seeded with the session's existing headers and grows with
            // each new one, so every row with the same PZN shares one header.
            var pznRueckstandKopf = new Dictionary<string, RueckstandKopfPoco>();

            var req = new BackorderOverview.ct_BackorderOverviewRequest_V1();
            req.CustomerId = Einstellungen.WebserviceIDF;
            var bSuccess = false;
            var response = DoRetry("", () => { var res = _backorderOverviewClient.BackorderOverview_O(req); bSuccess = true; return res; });

            if (bSuccess)
            {
                // A missing response, Rows or Row array yields an empty list, so nothing is
                // inserted.
                var rows = response?.Rows?.Row?.ToList() ?? new List<BackorderOverview.ct_BackorderOverviewResponseRow>();
                // Sessions are sorted newest Start first, so First() picks the most recent one.
                var prepSessions = _rueckstandSessionDao.GetPreparedSessions().OrderByDescending(pso => pso.Start).ToList();
                RueckstandSessionPoco prepSession;
                if (prepSessions.Any()) // es gibt immer nur eine vorbereite Session - die neueste wird genommen
                {
                    prepSession = prepSessions.First();
                    if (prepSessions.Skip(1).Any()) Logger.LogWarning("Mehr als eine prepared-Session gefunden.");
                }
                else
                {
                    Logger.LogError("Keine prepared-Session gefunden.");
                    throw new InvalidOperationException("Keine prepared-Session gefunden.");
                }

                //Diff: kommen mehr als 2 Rückstandssätze für die gleiche PZN heute von Obleza und existiert auch noch ein zweiter Rückstand für die PZN nach dem importiert werden wird -> ohne die Änderungen würde zu häufig eine neue Kopfzeile bearbeitet.
                foreach (var k in _rueckstandKopfDao.FindByFKeyZuRueckstandSession(prepSession).Where(k => !string.IsNullOrWhiteSpace(k.PZN)))
                    pznRueckstandKopf.Add(k.PZN, k);

                //verarbeite nur die Positionen, die zum selben Vertriebsweg gehören, wie die vorbereitete Rückstandssession
                var filteredRows = rows.Where(r => int.TryParse(r.DistributionChannel, out var distributionChannel) && distributionChannel == prepSession.Vertriebsweg.Id).ToList();
                // Rows whose DistributionChannel does not parse as an integer were dropped by the
                // filter. A row with "12" is kept only when the session's Vertriebsweg.Id is 12.
                Logger.LogInformation($"{rows.Count} Rückstände empfangen davon gehören {filteredRows.Count} zum Vertriebsweg {prepSession.Vertriebsweg.Id} der Session.");

                // Collects only the headers created in this run that carry a PZN; existing headers
                // are not queried for demands.
                var verarbeitetePznList = new List<RueckstandKopfPoco>();
                foreach (var r in filteredRows)
                {
                    var rueckstand = _GetRueckstand(r);

                    // A row without a PZN always gets a new header of its own, which is never
                    // added to the map and so is never shared.
                    if (string.IsNullOrWhiteSpace(rueckstand.PZN) || !pznRueckstandKopf.TryGetValue(rueckstand.PZN, out var kopf))
                    {
                        kopf = new RueckstandKopfPoco { PZN = rueckstand.PZN, ZuRueckstandSession = prepSession };
                        _rueckstandKopfDao.Insert(kopf);
                        if (!string.IsNullOrWhiteSpace(rueckstand.PZN)) // wird für die Artikelnachfrage Suche benötigt, Duplikate wären jedoch auch im Ergebnis nicht schlimm.
                        {
                            verarbeitetePznList.Add(kopf);
                            pznRueckstandKopf.Add(kopf.PZN, kopf);
                        }
                    }

                    // The header is attached before the backorder is inserted, and the info lines
                    // are inserted afterwards with the backorder as their parent.
                    rueckstand.Kopf = kopf;
                    _rueckstandSAPDao.Insert(rueckstand);
                    foreach (var i in rueckstand.Infos)
                    {
                        i.Kopf = rueckstand;
                        _rueckstandSAPInfoDao.Insert(i);
                    }

                    Logger.LogInformation($"Rückstand abgerufen ({rueckstand.BestellnummerSAP}, {rueckstand.BestellPosNrSAP})");
                }

                // ArtikelNachfrage Webservice nur, wenn es von ERP System unterstützt wird.
                var pznList = verarbeitetePznList.Select(k => { _ = int.TryParse(k.PZN, out var intPzn); return intPzn; }).Where(pzn => pzn != 0).Select(pzn => new ArtikelKeyDtoV1 { PZN = pzn }).ToList();
                if (pznList.Any())
                {
                    var opNachfrageSupported = _erpService.OffeneArtikelNachfragenFor_IsSupported();
                    if (opNachfrageSupported == OperationSupportedEnum.Yes)
                    {
                        var nachfragen = new List<ArtikelNachfragePoco>();
                        try
                        {
                            // If this call throws, the error is logged and nachfragen stays empty,
                            // so the insert below stores nothing.
                            nachfragen = _erpService.OffeneArtikelNachfragenFor(pznList);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, $"Fehler beim Abfragen der offenen Nachfragen aus dem ERP System.");
                        }

                        foreach (var nachfrage in nachfragen)
                        {
                            // Each returned demand is re-pointed to the stored header with the
                            // same PZN. The dictionary indexer throws if that PZN is not a key.
                            var kopf = pznRueckstandKopf[nachfrage.Kopf.PZN];
                            nachfrage.Kopf = kopf;
                        }
                        _nachfrageDao.Insert(nachfragen);
                    }
                    else
                    {
                        Logger.LogWarning($"Das Abfragen der Artikelnachfrage wird nicht unterstützt ({opNachfrageSupported}).");
                    }
                }

                return JobResult.CreateSuccess(response?.Status?.MessageText);
            }
            else
            {
                return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler beim Herunterladen des Dokuments." };
            }
        }

        /// <summary>
        /// Maps one overview row to a backorder record with numbered info lines; the header is set
        /// later by the caller.
        /// </summary>
        private RueckstandSAPPoco _GetRueckstand(BackorderOverview.ct_BackorderOverviewResponseRow row)
        {
            var poco = new RueckstandSAPPoco
            {
                BestellnummerSAP = row.OrderNumber,
                BestellPosNrSAP = row.OrderPosition,
                Bestellnummer = row.CustomerOrderNumber,
                Bezeichnung = row.ProductName,
                EntstandenAm = row.CreationDate,
                Menge = row.Quantity,
                PZN = int.TryParse(row.CentralPharmaNumber, out int pzn) ? pzn.ToString() : row.CentralPharmaNumber,
                TooltipText = row.TooltipText,
            };

            // A PositionType that is not a valid RueckstandSAPTyp falls back to Normal.
            if (Enum.TryParse<RueckstandSAPTyp>(row.PositionType, out var typ)) poco.Typ = typ;
            else poco.Typ = RueckstandSAPTyp.Normal;

            // int.Parse throws on text that is not a number. The rows passed in by FetchData have
            // already passed int.TryParse on this field.
            if (row.DistributionChannel != null) poco.Vertriebsweg = new VertriebswegPoco() { Id = int.Parse(row.DistributionChannel) };

            // Info lines are numbered 0, 1, 2 and onward in the order the row lists them.
            var posNr = 0;
            poco.Infos = new List<RueckstandSAPInfoPoco>();
            if (row.ProductInfoTexts != null)
            {
                foreach (var item in row.ProductInfoTexts)
                {
                    var info = new RueckstandSAPInfoPoco();
                    info.PosNr = posNr++;
                    info.Code = item.ProductInfoCode;
                    info.Text = item.ProductInfoText;
                    info.ExternalText1 = item.ExternalText1;
                    info.ExternalText2 = item.ExternalText2;
                    info.ExternalText3 = item.ExternalText3;
                    info.ExternalText4 = item.ExternalText4;
                    poco.Infos.Add(info);
                }
            }

            return poco;
        }

        protected override bool FetchSpan(DateTime @from, DateTime to)
        {
            throw new NotImplementedException();
        }
    }
}
