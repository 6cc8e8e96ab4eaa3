/*
 * Drives periodic jobs that pull Obleza data from an SAP web service one day at a time and record
 * which days are complete. ExecuteUnchecked takes a global database lock inside a serializable
 * transaction. While that lock is held, it calls the subclass's OblezaInit and then FetchData.
 * FetchData walks from a start date to an end date and calls the subclass's FetchSpan for each day
 * not yet recorded. It stores an OblezaSyncStatePoco for each completed past day. Subclasses wrap
 * remote calls in DoRetry, whose FetchOblezaAbortedException stops the walk, and use the
 * AddNewDocument helpers to insert documents not yet stored.
 */
using Unity;
using JALRINIX.Common.Model.DAO;
using IOblezaSyncStateDaoData = JALRINIX.Common.Model.DAO.IOblezaSyncStateDaoData;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Modules.SAP;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace JALRINIX.DataService.Jobs
{
    [PeriodicJobWithPrecondition.SyncMustBeActiveSapAttribute]
    [PeriodicJobWithPrecondition.IDFMustBeValidAttribute]
    [PeriodicJobWithPrecondition.WebserviceUrlMustBeValidAttribute]
    [PeriodicJobWithPrecondition.NotInNachtmodusAttribute]
    public abstract class SyncOblezaJob : PeriodicJobWithPrecondition
    {
        private const int DAYS = 1;
        /// <summary>
        /// Upper bound on the attempts in DoRetry's loop.
        /// </summary>
        private const int TRIES = 3;
        /// <summary>
        /// Enum name of OblezaSyncType, set once in the constructor and used as a prefix in log
        /// messages.
        /// </summary>
        private readonly string _name;

        private IOblezaSyncStateDao _herbasyncdao;
        private IOblezaDokumentDao _oblezaDokDao;
        private IDateService _dateService;
 
        /// <summary>
        /// Process-wide switch: when true, DoRetry hands each returned result to WriteRespToJson.
        /// </summary>
        public static bool TraceJson = false;

        /// <summary>
        /// Selects which OblezaSyncStatePoco rows FetchData treats as already fetched and tags the
        /// rows SaveDayCompleted writes, so each subclass keeps its own completion record.
        /// </summary>
        protected abstract OblezaSyncTypeEnum OblezaSyncType
        {
            get;
        }
        /// <summary>
        /// Runs once per execution, after the global lock is obtained and before FetchData.
        /// </summary>
        protected abstract void OblezaInit();
        /// <summary>
        /// FetchData calls this with from equal to to for a single day, or with a seven-day span
        /// for the look-back. For a past day, true records it as complete and false lists it as not
        /// fully fetched.
        /// </summary>
        protected abstract bool FetchSpan(DateTime from, DateTime to);

        /// <summary>
        /// Thrown by DoRetry to end a run; FetchData catches it and returns a failed result without
        /// fetching further days.
        /// </summary>
        public class FetchOblezaAbortedException : Exception
        {
            public FetchOblezaAbortedException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        public SyncOblezaJob() : base()
        {
            // Calls the abstract OblezaSyncType getter from the base constructor, so a subclass
            // must return it without relying on its own constructor or injected fields.
            _name = Enum.GetName(typeof(OblezaSyncTypeEnum), OblezaSyncType);
        }

        [Dependency]
        public IOblezaSyncStateDao OblezaSyncDao
        {
            set
            {
                _herbasyncdao = value;
            }
        }
        [Dependency]
        public IOblezaDokumentDao OblezaDokDao
        {
            set
            {
                _oblezaDokDao = value;
            }
        }
        [Dependency]
        public IDateService DateService
        {
            protected get
            {
                return _dateService;
            }
            set
            {
                _dateService = value;
            }
        }
        /// <summary>
        /// When set, this replaces the date service's current time as the last day fetched and
        /// turns off the one-week look-back in FetchData.
        /// </summary>
        public DateTime? EndDate
        {
            get;
            set;
        }

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // Turns off the Expect: 100-continue handshake for every HttpWebRequest in the
            // process, not only for this job's requests.
            System.Net.ServicePointManager.Expect100Continue = false;

            try
            {
                // Installs a shared document store connector only when none exists, so an instance
                // set elsewhere is kept.
                if (ElroZo.DocumentStoreConnector.Instance == null)
                {
                    ElroZo.DocumentStoreConnector.Instance = new JALRINIX.Common.DB.DocumentStoreConnectorEx();
                }

                // Both using blocks enclose OblezaInit and FetchData, so the global lock taken on
                // this connection and transaction stays held for the whole fetch until it returns
                // or throws.
                using (var conn = _herbasyncdao.AquireConnectionForGlobalLock())
                using (var tx = conn.RawObject.BeginTransaction(System.Data.IsolationLevel.Serializable))
                {
                    var lockStatus = string.Empty;
                    var lockResultCode = _herbasyncdao.AquireGlobalLock(conn, tx, "lock_GetOblezaDocuments");

                    // Each failed lock outcome maps to a status text; any other result code falls
                    // through to default and the fetch proceeds.
                    switch (lockResultCode)
                    {
                        case IOblezaSyncStateDaoData.LockResult.LockDeadlock:
                            lockStatus = "Fehler - Lock Anfrage wurde als ein Deadlock Victim ausgewählt";
                            break;
                        case IOblezaSyncStateDaoData.LockResult.LockAbort:
                            lockStatus = "Fehler - Abbruch der Lock Anfrage";
                            break;
                        case IOblezaSyncStateDaoData.LockResult.LockTimeout:
                            lockStatus = "Fehler - Timeout der Lock Anfrage";
                            break;
                        case IOblezaSyncStateDaoData.LockResult.LockCallError:
                            lockStatus = "Fehler - Aufruffehler";
                            break;
                        default:
                            break;
                    }
                    // A non-empty status means the lock was not obtained, so the job ends as
                    // failed and not completed without calling OblezaInit.
                    if (lockStatus != string.Empty)
                    {
                        return new JobResult()
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status = lockStatus,
                        };
                    }

                    OblezaInit();
                    return FetchData();
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled further down, including exceptions other than
                // FetchOblezaAbortedException from FetchData, and puts the full exception text in
                // the status.
                Logger.LogError(ex, "Fehler bei Abruf der SAP-Daten");
                return new JobResult()
                {
                    ActionResult = false,
                    MarkAsCompleted = false,
                    BeSilent = false,
                    Status = "Fehler - " + ex.ToString(),
                };
            }
        }

        protected RespT DoRetry<RespT>(Func<RespT> action)
        {
            return DoRetry<RespT>("", action);
        }

        /// <summary>
        /// Runs action up to TRIES times and waits five seconds after each failure that does not
        /// end the loop. Example: an action that throws a plain exception twice and then succeeds
        /// logs two errors, sleeps ten seconds in total and returns the third result. If an inner
        /// WebException with status Success occurs on the last try, the loop ends without throwing
        /// and default(RespT) is returned.
        /// </summary>
        protected RespT DoRetry<RespT>(object requestId, Func<RespT> action)
        {
            RespT result = default;
            for (int tries = 1; tries <= TRIES; tries++)
            {
                try
                {
                    result = action.Invoke();
                    break;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, $"Fehler beim Abruf der {_name}, Versuch {tries}.");

                    // Only a WebException wrapped as InnerException is inspected; a WebException
                    // thrown directly by action goes to the plain retry branch.
                    if (ex.InnerException != null
                        && ex.InnerException is WebException)
                    {
                        var wex = ex.InnerException as WebException;

                        if (wex.Status == WebExceptionStatus.ProtocolError)
                        {
                            var response = wex.Response as HttpWebResponse;
                            // An HTTP 401 aborts at once on any try, with no further attempts.
                            if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                //300 Fehler in der AWL (wg. 5min. wiederholt initiierten Abrufen) wenn die
                                //Zugangsdaten nicht mehr stimmen --> Abrufe aus.
                                if (Einstellungen.Channel == "Dev" || Einstellungen.Channel == "Test" || Einstellungen.Channel == "Praes")
                                {
                                    // Persists SapWebserviceActive as false together with a reason
                                    // text; in other channels the setting is kept and only this
                                    // run is aborted.
                                    var einstellungen = EinstellungenService.GetEinstellungen();
                                    einstellungen.SapWebserviceActive = false;
                                    einstellungen.SapWebserviceDeactivationField = "Der Benutzername oder das Passwort für den SAP Abruf ist nicht korrekt.";
                                    EinstellungenService.Set(einstellungen);
                                }
                                throw new FetchOblezaAbortedException("Abruf von Obleza-Daten wegen Fehler(n) abgebrochen.", ex);
                            }
                        }

                        // On the last try, a WebException with any status other than Success
                        // aborts with the status name in the message.
                        if (tries >= 3 && wex.Status != WebExceptionStatus.Success)
                        {
                            throw new FetchOblezaAbortedException("Abruf von Obleza-Daten wegen Fehler(n) abgebrochen. " +
                                "WebExceptionStatus : " + Enum.GetName(typeof(WebExceptionStatus), wex.Status) + ".", ex);
                        }
                    }
                    else if (tries >= 3)
                    {
                        throw new FetchOblezaAbortedException("Abruf von Obleza-Daten wegen Fehler(n) abgebrochen. ", ex);
                    }

                    // Blocks the job thread for five seconds before the next attempt.
                    Thread.Sleep(5000);
                }
            }
            if (TraceJson)
            {
                WriteRespToJson(requestId, result, Einstellungen.WebserviceIDF, Logger);
            }
            return result;
        }

        /// <summary>
        /// Only logs a warning; the request id, result and idf arguments are not written anywhere.
        /// </summary>
        public static void WriteRespToJson<RespT>(object requestId, RespT result, string idf, Microsoft.Extensions.Logging.ILogger logger)
        {
            logger.LogWarning("Json-Trace ist nur in Debug-Builds möglich!");
        }


        ///<returns>Das neu angelegte Dokument, null wenn Archiv-ID oder Dokument-ID leer sind oder das Dokument bereits existiert</returns>
        private OblezaDokumentPoco AddNewDocumentInternal(string archiveId, string archiveDocumentId, string archiveDocumentType, string archiveObjectType = null)
        {
            // Blank or whitespace archive or document ids skip the lookup entirely. The existence
            // check matches document id, document type and archive id together, so the same
            // document id with a different type is inserted as a new document.
            if (!string.IsNullOrWhiteSpace(archiveId) && !string.IsNullOrWhiteSpace(archiveDocumentId))
            {
                var existing = _oblezaDokDao.FindOneByKeys(archiveDocumentId, archiveDocumentType, archiveId);
                if (existing == null)
                {
                    var dokument = new OblezaDokumentPoco();
                    dokument.ArchiveDocumentId = archiveDocumentId;
                    dokument.ArchiveDocumentTyp = archiveDocumentType;
                    dokument.ArchiveId = archiveId;
                    dokument.ArchiveObjectTyp = archiveObjectType;
                    _oblezaDokDao.Insert(dokument);
                    return dokument;
                }
            }
            return null;
        }

        protected OblezaDokumentPoco AddNewDocument(Modules.SAP.InvoiceOverview.ct_InvoiceOverviewResponseRow row)
        {
            // Invoice rows carry no object type, so null is stored.
            return AddNewDocumentInternal(row.ArchiveId, row.ArchiveDocumentId, row.ArchiveDocumentType, null);
        }
        protected List<OblezaDokumentPoco> AddNewDocument(Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailResponseRow detrow)
        {
            var dokumente = new List<OblezaDokumentPoco>();

            // Stores an empty string rather than null as the object type; the returned list holds
            // zero or one document.
            var dokument = AddNewDocumentInternal(detrow.ArchiveId, detrow.ArchiveDocumentId, detrow.ArchiveDocumentType, "");
            if (dokument != null)
            {
                dokumente.Add(dokument);
            }
            return dokumente;
        }

        protected List<OblezaDokumentPoco> AddNewDocuments(Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailResponseArchiveDocument[] documents)
        {
            var dokumente = new List<OblezaDokumentPoco>();
            // Null or empty input gives an empty list. Documents are inserted in ascending
            // ArchiveObjectType order, and those already stored or with blank ids are left out of
            // the result.
            if (documents != null && documents.Length > 0)
            {
                foreach (var doc in documents.OrderBy(d => d.ArchiveObjectType))
                {
                    var dokument = AddNewDocumentInternal(doc.ArchiveId, doc.ArchiveDocumentId, doc.ArchiveDocumentType, doc.ArchiveObjectType);
                    if (dokument != null)
                    {
                        dokumente.Add(dokument);
                    }
                }
            }
            return dokumente;
        }

        protected virtual JobResult FetchData()
        {
            // Forced runs start at the configured start date; other runs start at the later of
            // that date and sixty days before today. Example: a start date 100 days back gives a
            // start 60 days back, while one 10 days back is used as is.
            var dtStart = Einstellungen.WebserviceForce ? Einstellungen.StartDatum.Date : new List<DateTime?>() { _dateService.Today.AddDays(-60), Einstellungen.StartDatum.Date }.Max().Value;

            var dtNow = EndDate ?? _dateService.Now;

            // Loads the completed days for this sync type once; days saved during the loop are not
            // added to this list, and each day is visited only once anyway.
            var dtList = _herbasyncdao.ReadAll().Where(s => s.Typ == OblezaSyncType).ToList();
            var notFullyFetchedDays = new List<DateTime>();

            // Inclusive of the end day, advancing one day per pass.
            while (dtStart <= dtNow.Date)
            {
                // Forced runs refetch every day, even ones recorded as complete.
                if (!Einstellungen.WebserviceForce && dtList.Any(n => n.Datum == dtStart.Date))
                {
                    Logger.LogTrace(_name + " Tag " + dtStart.Date.ToString("dd.MM.yyyy") + " ist bereits vollständig abgerufen");
                    dtStart = dtStart.AddDays(1);
                    continue;
                }

                try
                {
                    // A single-day span; its result decides below whether the day is recorded.
                    bool fetchedResult = FetchSpan(dtStart, dtStart);

                    //Wenn EndDate nicht gesetzt ist und der letzte Tag abgerufen wurde, dann versuche auch
                    //die eine Woche vorher abrufen (falls nicht schon vollständig abgerufen).
                    //Es geht hier weniger um den eigentlich Beleg-Abruf, sondern um die vorhandenen
                    //elektronischen Anlangen (vergleiche Issue 17161)
                    if (!Einstellungen.WebserviceForce && EndDate == null && dtStart.Date == dtNow.AddDays(-1).Date)
                    {
                        // Spans the seven days before the current day. The look-back's result is
                        // ignored, so it neither records nor reports any of those days.
                        var from1 = dtStart.AddDays(-7);
                        var to1 = dtStart.AddDays(-1);

                        Logger.LogInformation(string.Format("Frage Belege für zusätzlichen Zeitraum ab ({0:d} - {1:d})", from1, to1));
                        FetchSpan(from1, to1);
                    }

                    //Wenn der aktuelle Tag abgerufen wurde, dann erscheint der vielleicht beim nächsten
                    //Aufruf lückenlos vollständig (das prüfen wir bei folgendem Abruf immer wieder).
                    if (dtStart != dtNow.Date)
                    {
                        // Only days before the end day reach this point: true records the day,
                        // false adds it to the failure list.
                        if (fetchedResult)
                        {
                            SaveDayCompleted(dtNow, dtStart);
                        }
                        else
                        {
                            notFullyFetchedDays.Add(dtStart);
                        }
                    }
                }
                catch (FetchOblezaAbortedException fe)
                {
                    // Days already saved in this run stay saved; the remaining days are left for a
                    // later run.
                    Logger.LogError(fe, "Fehler beim Abruf der Obleza-Daten, breche ab.");
                    return new JobResult()
                    {
                        ActionResult = false,
                        MarkAsCompleted = false,
                        Status = "Wegen Fehlern abgebrochen",
                    };
                }
                dtStart = dtStart.AddDays(1);
            }

            if (notFullyFetchedDays.Any())
            {
                // The dates are joined using DateTime's default string format.
                return JobResult.CreateFailed(null, "Folgende Tage konnten nicht vollständig abgerufen werden: " + string.Join(", ", notFullyFetchedDays));
            }
            return JobResult.CreateSuccess();
        }

        private void SaveDayCompleted(DateTime dtNow, DateTime from)
        {
            // When called from FetchData, from is always earlier than dtNow's date, so this check
            // passes there; a same-day or later date would be skipped.
            if (from < dtNow)
            {
                var ws = new OblezaSyncStatePoco();
                ws.Datum = from;
                ws.Typ = OblezaSyncType;
                _herbasyncdao.Insert(ws);
                Logger.LogTrace(_name + " Speichere " + ws.Datum.ToString("dd.MM.yyyy") + " als vollständig abgerufen ab...");
            }
        }
    }
}
