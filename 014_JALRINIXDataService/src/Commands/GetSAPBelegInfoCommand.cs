/*
 * Looks up SAP information for each document number given on the command line and logs one summary
 * line per number. The settings are loaded once, and the three SAP clients are built from them.
 * For each number the delivery detail service is asked first. If it returns no rows, the number is
 * treated as an invoice: the invoice detail is fetched and its date and category are logged. With
 * the /json switch, each SAP response is also written to JSON through
 * SyncOblezaJob.WriteRespToJson. A failure on one number is logged and the loop moves on. The
 * exceptions are an authorization failure and non-protocol network failures, which abort the whole
 * command.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Dataservice.Modules.SAP.DeliveryDetail;
using JALRINIX.DataService.Jobs;
using JALRINIX.DataService.Modules.SAP;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// The optional /json switch is recognised only directly after the command word, and every
    /// later argument is taken as a document number.
    /// </summary>
    [Command(
        cmdLine: "/getsapbeleginfo",
        cmdParameters: "[" + "/json" + "] [belegnummer]*",
        cmdDescription: "/json" + " JSON-Export der SAP-Antworten in Protokollverzeichnis" + "\n" +
                        "Liefert Infos zu den Belegnummern zurück.",
        Command.DependencyNeedsEnum.Full
    )]
    internal class GetSAPBelegInfoCommand : ICommand
    {
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILogger _logger;
        /// <summary>
        /// The three clients are replaced on every Execute call, using the settings read at that
        /// time.
        /// </summary>
        private InvoiceDetailClient _invoiceDetail;
        private InvoiceOverviewClient _invoiceOverview;
        private DeliveryDetailClient _delDetail;

        public GetSAPBelegInfoCommand(IEinstellungenService einstellungenService, ILogger logger)
        {
            _einstellungenService = einstellungenService;
            _logger = logger;
        }
        /// <summary>
        /// args[0] is the command word itself. For ["/getsapbeleginfo","/json","123","456"],
        /// jsonExport becomes true, i becomes 2 and the numbers processed are 123 and 456. Without
        /// /json, i stays 1 and every argument after the command word is a number.
        /// </summary>
        public bool Execute(string[] args)
        {
            var i = 1;
            var jsonExport = false;
            if(args.Length > 1 && args[1] == "/json")
            {
                jsonExport = true;
                i++;
            }

            var nummern = args.Skip(i);

            var einstellungenPoco = _einstellungenService.GetEinstellungen();

            _invoiceDetail = new InvoiceDetailClient(einstellungenPoco);
            _invoiceOverview = new InvoiceOverviewClient(einstellungenPoco);
            _delDetail = new DeliveryDetailClient(einstellungenPoco);

            foreach(var nr in nummern)
            {
                // Reset for every number, so DateTime.MinValue after the invoice lookup means no
                // date was found for this number.
                var dt = DateTime.MinValue;
                string cat = ""; string ccstype = ""; string sdtype = "";

                var reqDel = new JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailRequest_V1 {
                    CustomerId = einstellungenPoco.WebserviceIDF,
                    DeliveryNumber = nr
                };

                try
                {
                    // The delivery lookup always runs first; the invoice services are called only
                    // when it yields no rows.
                    var respDel = _delDetail.DeliveryDetail_O(reqDel);
                    // The null-conditional chain turns a missing Rows or Row into null, and
                    // comparing with true treats null and an empty array the same as no delivery.
                    if (respDel.Rows?.Row?.Any() == true)
                    {
                        var delivery = respDel.Rows.Row[0];

                        if (jsonExport)
                            SyncOblezaJob.WriteRespToJson(nr, respDel, einstellungenPoco.WebserviceIDF, _logger);

                        dt = delivery.DeliveryDate.Date;
                        // The count of archive documents attached to the first delivery row is
                        // what the log line reports as Dokument(e).
                        var arch = delivery.ArchiveDocuments.ArchiveDocument.Length;

                        _logger.LogInformation($"{nr} -> {dt:dd.MM.yyyy} - Alphaschein - {arch} Dokument(e)");
                    }
                    else {
                        
                        if (jsonExport)
                        {
                            // The invoice overview is requested only for the JSON export; its
                            // result is not used in the logged text.
                            var reqOvw = new JALRINIX.DataService.Modules.SAP.InvoiceOverview.ct_InvoiceOverviewRequest_V1
                            {
                                CustomerId = einstellungenPoco.WebserviceIDF,
                                InvoiceNumber = nr
                            };
                            var respO = _invoiceOverview.InvoiceOverview_O(reqOvw);
                            SyncOblezaJob.WriteRespToJson(nr, respO, einstellungenPoco.WebserviceIDF, _logger);
                        }

                        // The detail request also carries the configured web service user name,
                        // which the delivery and overview requests do not set.
                        var req = new JALRINIX.DataService.Modules.SAP.InvoiceDetail.ct_InvoiceDetailRequest_V2
                        {
                            CustomerId = einstellungenPoco.WebserviceIDF,
                            InvoiceNumber = nr,
                            UserName = einstellungenPoco.WebserviceUser
                        };

                        var resp = _invoiceDetail.InvoiceDetail_O(req);

                        if (jsonExport)
                            SyncOblezaJob.WriteRespToJson(nr, resp, einstellungenPoco.WebserviceIDF, _logger);

                        // Only the first row of the invoice detail is evaluated.
                        var row = resp.Rows.Row[0];
                        dt = row.InvoiceDate.Date;

                        sdtype = row.SalesDocumentCategory;
                        // Maps the one-character SD category to a label. For example, "M" gives
                        // "Tageslieferschein", "3" gives "Sammelrechnung", null gives "(nicht
                        // gesetzt)" and any other value gives "???".
                        switch (sdtype)
                        {
                            case "M":
                                cat = "Tageslieferschein";
                                break;
                            case "N":
                                cat = "Storno Tageslieferschein";
                                break;
                            case "O":
                                cat = "Gutschrift";
                                break;
                            case "P":
                                cat = "Lastschrift";
                                break;
                            case "3":
                                cat = "Sammelrechnung";
                                break;
                            case "4":
                                cat = "Storno Sammelrechnung";
                                break;
                            case null:
                                cat = "(nicht gesetzt)";
                                break;
                            default:
                                cat = "???";
                                break;
                        }

                        // cat is assigned again here only when no SD category is set, so the
                        // logged text then reflects BillCategory, matching the label in catsrc.
                        ccstype = row.BillCategory;
                        if (sdtype == null)
                        switch (ccstype)
                        {
                            case "03":
                                cat = "Gutschrift / Lastschrift";
                                break;
                            case "04":
                                cat = "Storno Gutschrift/Lastschrift";
                                break;
                            case "05":
                                cat = "Sammelrechnung";
                                break;
                            case "01":
                            case "02":
                            case "06":
                                cat = "Ungültig!!!";
                                break;
                            case null:
                                cat = "(nicht gesetzt)";
                                break;
                            default:
                                cat = "???";
                                break;
                        }

                        // Example: sdtype null and BillCategory "05" log "Sammelrechnung
                        // (CCS-Kategorie 05)", while sdtype "O" logs "Gutschrift (SD-Kategorie:
                        // O)".
                        if (dt != DateTime.MinValue)
                        {
                            var catsrc = (sdtype != null) ? "SD-Kategorie: " + sdtype : "CCS-Kategorie " + ccstype;
                            _logger.LogInformation($"{nr} -> {dt:dd.MM.yyyy} - {cat} ({catsrc})");
                        }
                        else
                        {
                            _logger.LogWarning($"{nr} -> ???");
                        }

                    }

                }
                catch (Exception ex)
                {
                    // The error is logged first in every case. Unless one of the throws below
                    // applies, processing continues with the next number.
                    _logger.LogError(ex, "Fehler beim Abrufen oder Verarbeiten des SAP-Abrufes");

                    // Only a WebException wrapped as the inner exception is examined; any other
                    // exception ends handling after the log entry.
                    if(ex.InnerException != null && 
                       ex.InnerException is WebException)
                    {
                        var wex = ex.InnerException as WebException;

                        // An HTTP error response takes this branch. Only a 401 status stops the
                        // command; other HTTP statuses fall through and the loop continues.
                        if(wex.Status == WebExceptionStatus.ProtocolError)
                        {
                            if(wex.Response is HttpWebResponse http && 
                                http.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // On 401, SAP retrieval is switched off in the stored settings,
                                // with a reason text, before the command is aborted.
                                var einstellungen = einstellungenPoco;
                                einstellungen.SapWebserviceActive = false;
                                einstellungen.SapWebserviceDeactivationField = "Der Benutzername oder das Passwort " +
                                    "für den SAP Abruf ist nicht korrekt.";

                                _einstellungenService.Set(einstellungen);

                                throw new SyncOblezaJob.FetchOblezaAbortedException("Abruf von Obleza-Daten wegen " +
                                    "Fehler(n) abgebrochen.", ex);
                            }
                        }
                        else if(wex.Status != WebExceptionStatus.Success) {

                            // Any non-HTTP network status other than Success, such as a timeout or
                            // a failed name lookup, aborts the command, with the status name in
                            // the message.
                            throw new SyncOblezaJob.FetchOblezaAbortedException("Abruf von Obleza-Daten wegen " +
                                "Fehler(n) abgebrochen. WebExceptionStatus : " +
                                Enum.GetName(typeof(WebExceptionStatus), wex.Status) + ".", ex);
                        }
                    }
                }
            }

            return true;
        }
    }
}
