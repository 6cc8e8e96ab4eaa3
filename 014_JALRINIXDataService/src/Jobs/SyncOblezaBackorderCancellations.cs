/*
 * Cancels open backorder positions through the BackorderCancel web service and records each
 * outcome on the matching agenda entry. FetchData collects the qualifying agenda entries, loads
 * the backorder behind each one, and sends one request item per order number and position in a
 * single call wrapped in DoRetry. The response status picks the path: "E" throws, while "W" and
 * "S" update the agenda. Entries with item errors are updated first and removed from the working
 * list, and every entry still left is then closed. OblezaInit has to run before FetchData, because
 * it creates the client that FetchData uses and Dispose closes.
 */
using JALRINIX.DataService.Modules.SAP;
using BackorderCancel = JALRINIX.DataService.Modules.SAP.BackorderCancel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Besides the sync itself, the job exposes CanExecute, which reports the first known
    /// precondition that blocks it.
    /// </summary>
    public class SyncOblezaBackorderCancellations : SyncOblezaJob, IPeriodicJobOptional
    {
        #region fields, ctor

        private readonly IAgendaDao _agendaDao;
        private readonly IDateService _dateService;
        private readonly ILoginService _loginService;
        private readonly IRueckstandSAPDao _rueckstandSAPDao;
        private readonly IEinstellungenService _einstellungenService;

        protected readonly ImmutableList<Precondition> conditionsToCheckForCanExec;

        public SyncOblezaBackorderCancellations(IAgendaDao agendaDao, IDateService dateService, ILoginService loginService, IRueckstandSAPDao rueckstandSAPDao, IEinstellungenService einstellungenService)
        {
            _agendaDao = agendaDao;
            _dateService = dateService;
            _loginService = loginService;
            _rueckstandSAPDao = rueckstandSAPDao;

            _einstellungenService = einstellungenService;

            // Only preconditions whose attribute type has an entry in KnownPreconditionsWithEnum
            // are kept, so the dictionary lookup in CanExecute finds a key for whichever one is
            // reported.
            conditionsToCheckForCanExec = conditionsToCheck
                .Where(x => PeriodicJobOptionalWithPrecondition.KnownPreconditionsWithEnum.ContainsKey(x.attribute.GetType()))
                .ToImmutableList();
        }
        #endregion
        
        protected override OblezaSyncTypeEnum OblezaSyncType { get { return OblezaSyncTypeEnum.PendingBackorderCancelling; } }
        protected override SyncStatePoco.SyncTypeEnum? SyncType => null; //Daten werden separat abgerufen, benötigt somit zum Testen auch keinen SyncDatum- / SyncState-Eintrag

        BackorderCancelClient _backorderCancelClient;

        protected override void OblezaInit()
        {
            // The client is built from the current Einstellungen and lives until Dispose closes
            // it; it stays null if this init has not run.
            _backorderCancelClient = new BackorderCancelClient(Einstellungen);
        }

        public override void Dispose()
        {
            // The null-conditional call lets Dispose run even when OblezaInit never created a
            // client.
            _backorderCancelClient?.Close();
        }

        public (bool CanExec, CannotExecuteReasonEnum Reason) CanExecute()
        {
            //only check for preconditions, if this is an optional periodic job
            Einstellungen = EinstellungenService.GetEinstellungen();

            // The fold keeps the first precondition whose predicate returns a non-null value and
            // skips the predicates after it. A null result therefore means nothing blocks the job.
            var pre = conditionsToCheckForCanExec.Aggregate(
                default(PreconditionAttribute),
                (result, precondition) => result ?? (precondition.predicate(this, null) is null ? null : precondition.attribute));

            if (pre is null)
            {
                return (true, CannotExecuteReasonEnum.None);
            }
            else
            {
                // The blocking attribute's type is mapped to its CannotExecuteReasonEnum value.
                return (false, PeriodicJobOptionalWithPrecondition.KnownPreconditionsWithEnum[pre.GetType()]);
            }
        }

        protected override JobResult FetchData()
        {
            var einstellungen = _einstellungenService.GetEinstellungen();
            var user = einstellungen.WebserviceUser;
            var channel = einstellungen.Channel;

            #region only proceed for the right obleza connection
            // The job throws unless the webservice user starts with "T_" or the channel is "Prod"
            // or "Beta". For example, user "T_X" passes on any channel, and user "Y" passes only
            // on "Prod" or "Beta".
            if (!user.StartsWith("T_") && channel != "Prod" && channel != "Beta") throw new NotSupportedException($"Das Absagen der Rückstände ist mit diesen Einstelllungen nicht zulässig -> WebserviceUser = {user}, Channel = {channel}");
            #endregion

            // Entries qualify only if they are of the auto backorder-cancelling kind, open,
            // auto-processed and linked to a backorder.
            List<AgendaPoco> offeneAgendaEintraege = _agendaDao.FindAgendaEintraege(freigegeben: false, null, null).Where(a => a.Art == AgendaArt.OffeneLieferungAutoBackorderCancelling && a.Status.IsOpen() && a.Status.IsAutoProcessed() && a.ZuRueckstandSAP != null).ToList();

            var backorderCancelItems = new List<BackorderCancel.ct_BackorderCancelRequestBackorderCancelItem>();
            foreach (AgendaPoco ag in offeneAgendaEintraege)
            {
                var bci = new BackorderCancel.ct_BackorderCancelRequestBackorderCancelItem();
                // The loaded backorder is written back onto the agenda entry, because the response
                // matching and the log lines later read its order number and position from there.
                var rueckstand = ag.ZuRueckstandSAP = _rueckstandSAPDao.FindOneByKey(ag.ZuRueckstandSAP);
                bci.OrderNumber = rueckstand.BestellnummerSAP;
                bci.OrderPosition = rueckstand.BestellPosNrSAP;
                backorderCancelItems.Add(bci);

                Logger.LogInformation($"Füge Rückstand ({rueckstand.BestellnummerSAP}, {rueckstand.BestellPosNrSAP}) zu Absage hinzu.");
            }

            // With no qualifying entries, no request is sent and the job reports success.
            if (!backorderCancelItems.Any())
            {
                Logger.LogInformation($"Keine offenen Absagen für Rückstände.");
                return JobResult.CreateSuccess("Keine offenen Absagen.");
            }

            Logger.LogInformation("Sende Absagen ... ");
            var req = new BackorderCancel.BackorderCancelRequest();
            req.CustomerId = Einstellungen.WebserviceIDF;
            req.UserName = Einstellungen.WebserviceUser;
            req.BackorderCancelItems = backorderCancelItems.ToArray();
            var bSuccess = false;
            // bSuccess is set inside the lambda only after the service call returns. If it is
            // still false afterwards, no call produced a response.
            var response = DoRetry("", () => { var res = _backorderCancelClient.BackorderCancel_O(req); bSuccess = true; return res; });

            if (bSuccess)
            {
                Logger.LogInformation($"Antwort erhalten ... ");
                string msg;
                // A status other than "E", "W" or "S", including a null response, matches no case,
                // so no agenda entry is changed and the job still returns success.
                switch (response?.Status?.MessageType)
                {
                    case "E":
                        msg = "Allgemeiner Fehler bei der Absage von Rückstände (evtl. sind die Zugangsdaten falsch konfiguriert): " + response.Status.MessageText;
                        Logger.LogError(msg);
                        throw new Exception(msg);
                    case "W":
                    case "S":
                        {
                            if (response.BackorderCancelItems is not null)
                            {
                                // A success status together with position items is treated as
                                // contradictory and aborts before any entry is updated.
                                if (response.Status.MessageType == "S")
                                {
                                    msg = $"Fehler bei der Absage von Rückständen. Status ist Success, aber es gibt Positionsfehler! ({response.Status.MessageText})";
                                    Logger.LogError(msg);
                                    throw new Exception(msg);
                                }

                                foreach (var item in response.BackorderCancelItems)
                                {
                                    // Single throws unless exactly one remaining entry has the
                                    // item's order number and position. Matched entries are
                                    // removed below, so a repeated item would also throw.
                                    AgendaPoco ag = offeneAgendaEintraege.Single(c => c.ZuRueckstandSAP.BestellnummerSAP == item.OrderNumber && c.ZuRueckstandSAP.BestellPosNrSAP == item.OrderPosition);
                                    BackorderCancel.ct_BackorderCancelResponseMessage status = item.BackorderCancelResponseStatus;

                                    switch (status?.MessageNumber)
                                    {
                                        // Codes "004" and "005" hand the entry over to manual
                                        // processing. Every other code, "0042" included, leaves it
                                        // auto-processed so it is tried again on a later run.
                                        case "004":
                                        case "005":
                                            ag.Status = ag.Status.ChangeToIsnotAutoProcessed();
                                            ag.Fehlermeldung = "Die Position konnte nicht abgesagt werden. Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in.";
                                            break;
                                        case "0042":
                                        default:
                                            ag.Fehlermeldung = "Derzeit kann die Position nicht abgesagt werden. Es wird später noch einmal versucht sie abzusagen.";
                                            break;
                                    }

                                    // Once an entry is at least a day old, it goes to manual
                                    // processing whatever the code was. An entry dated Monday
                                    // 10:00 switches at or after Tuesday 10:00.
                                    if (ag.Datum.AddDays(1) <= _dateService.Now)
                                    {
                                        ag.Status = ag.Status.ChangeToIsnotAutoProcessed();
                                        ag.Fehlermeldung = "Die Position konnte nicht abgesagt werden. Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in.";
                                    }

                                    // A fresh reference is stored on the entry and written into
                                    // the error log, so the two can be matched.
                                    ag.Referenz = Guid.NewGuid().ToString();

                                    msg = $"Fehler bei Absage von Rückstand ({ag.ZuRueckstandSAP.BestellnummerSAP}, {ag.ZuRueckstandSAP.BestellPosNrSAP}) aufgetreten (Referenz: {ag.Referenz}): " +
                                        $"MessageNumber = {status?.MessageNumber}, " +
                                        $"MessageText = {item.BackorderCancelResponseStatus?.MessageText}";
                                    Logger.LogError(msg);

                                    _agendaDao.Update(ag);
                                    // Removing the entry keeps it out of the closing loop below,
                                    // so only entries without an item error get closed.
                                    offeneAgendaEintraege.Remove(ag);
                                }
                            }
                            else
                            {
                                // A warning status without position items is likewise
                                // contradictory and aborts before any entry is closed.
                                if (response.Status.MessageType == "W")
                                {
                                    msg = $"Fehler bei der Absage von Rückständen. Status ist Warning, aber es gibt keine Positionsfehler! ({response.Status.MessageText})";
                                    Logger.LogError(msg);
                                    throw new Exception(msg);
                                }
                            }

                            // All entries still in the list count as cancelled. They are closed as
                            // auto-processed, with the system user as the one who completed them.
                            foreach (var ag in offeneAgendaEintraege)
                            {
                                ag.Status = ag.Status.ChangeToIsAutoProcessed().ChangeToClosed();
                                ag.ErledigtVon = _loginService.GetSystemUser();
                                _agendaDao.Update(ag);
                                Logger.LogInformation($"Rückstand ({ag.ZuRueckstandSAP.BestellnummerSAP}, {ag.ZuRueckstandSAP.BestellPosNrSAP}) erfolgreich abgesagt.");
                            }
                        }
                        break;
                }
                Logger.LogInformation("Alle Absagen verarbeitet.");
            }
            else
            {
                Logger.LogError("Fehler bei der Absage der Rückstände");
                // The job is not marked completed, so it ends with a failed, non-silent result.
                return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler bei Absage der offenen Lieferungen." };
            }

            return JobResult.CreateSuccess(response?.Status?.MessageText);
        }

        protected override bool FetchSpan(DateTime @from, DateTime to)
        {
            throw new NotImplementedException();
        }
    }
}
