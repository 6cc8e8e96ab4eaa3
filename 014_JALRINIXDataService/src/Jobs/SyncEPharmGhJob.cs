/*
 * Abstract base for periodic jobs that pull data for one wholesaler node from an ePharmGH web
 * service. ExecuteUnchecked reads the node GUID and start date from the job arguments, can take a
 * global database lock, then calls SyncJobInit and hands off to the derived FetchData or
 * TraceData. SyncJobInit loads the node's configuration from the archive tree and builds the
 * supplier list and the REST client that later requests use. The request helpers wrap each call in
 * a Polly retry policy and pass successful payloads to caller-supplied callbacks.
 * RekoLieferantGuid must be set before SyncJobInit, and SyncJobInit must run before any request.
 */
using QUAVABEX.Logging;
using Microsoft.Extensions.Logging;
using ElroZo;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using IOblezaSyncStateDaoData = JALRINIX.Common.Model.DAO.IOblezaSyncStateDaoData;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.DataService.Modules.EpharmGh;
using Obleza.DB;
using JetBrains.Annotations;
using Polly;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace JALRINIX.DataService.Jobs {
    [PeriodicJobWithPrecondition.SyncMustBeActiveEPharmGh]
    [PeriodicJobWithPrecondition.IDFMustBeValid]
    [PeriodicJobWithPrecondition.NotInNachtmodus]
    public abstract class SyncEPharmGhJob : PeriodicJobWithPrecondition {
        /// <summary>
        /// Passed to WaitAndRetryAsync as the retry count, so a request runs at most twice: the
        /// first attempt plus one retry after a 5 second wait.
        /// </summary>
        private const int TRIES = 1;
        public const string SOFTWARE_ID = "FC";
        public readonly CultureInfo DefaultCultureInfo = CultureInfo.GetCultureInfo("de-de");
        /// <summary>
        /// Filled from WebserviceCustomerId in SyncJobInit for derived jobs to use.
        /// </summary>
        protected string EPharmGhCustomer = "";
        private IDateService _dateService;
        private IOblezaSyncStateDao _herbasyncdao;
        private IRekoLieferantConfigDao _rekoLieferantConfigDao;
        protected ArchiveTreeModel ArchiveTreeModel;
        protected Guid RekoLieferantGuid;
        protected ArchiveNodePoco RekoLieferantNode;
        protected RekoLieferantConfigPoco RekoLieferantConfig;
        /// <summary>
        /// For IsGhObleza this holds every node that has one of the four Obleza GUIDs; otherwise it
        /// holds only this job's node.
        /// </summary>
        protected List<ArchiveNodePoco> RekoLieferantToCheckForDoc;
        /// <summary>
        /// Copied unchanged from the job arguments; null means the arguments gave no start date.
        /// </summary>
        protected DateTime? OverrideStartDate;
        protected SyncStatePoco.SyncTypeEnum SyncTypeEnumValue;
        protected string Endpoint;
        protected RestClient Client;
        protected List<typSupplier> SupplierList;
        public static bool TraceJson;
        /// <summary>
        /// When set before SyncJobInit, the RestClient is built on this HttpClient instead of
        /// creating its own.
        /// </summary>
        private HttpClient _overrideHttpClient;
        /// <summary>
        /// Static, so one set is shared by all job instances; it is passed by ref to
        /// LoggerHelper.LogOnceSerious with the supplier name as the key.
        /// </summary>
        private static ImmutableHashSet<string> _syncJobInitMultipleBranches;

        /// <summary>
        /// Runs after SyncJobInit on both non-trace paths, with or without the lock; its JobResult
        /// becomes the job's result.
        /// </summary>
        protected abstract JobResult FetchData();
        /// <summary>
        /// Runs after SyncJobInit for trace arguments, with no database lock and no
        /// DocumentStoreConnector setup.
        /// </summary>
        protected abstract JobResult TraceData(PeriodicEPharmJobTraceArgs args);

        /// <summary>
        /// Obleza is configured under four separate GUIDs, and any of them selects the Obleza
        /// behaviour.
        /// </summary>
        protected bool IsGhObleza => RekoLieferantGuid == ArchiveTreeService.GhOblezaGuid00.Guid || RekoLieferantGuid == ArchiveTreeService.GhOblezaGuid10.Guid || RekoLieferantGuid == ArchiveTreeService.GhOblezaGuid20.Guid || RekoLieferantGuid == ArchiveTreeService.GhOblezaGuid30.Guid;
        /// <summary>
        /// Each of these checks compares against one GUID and reads RekoLieferantGuid, so they are
        /// only meaningful after ExecuteUnchecked has copied it from the arguments.
        /// </summary>
        protected bool IsGhJacoby => RekoLieferantGuid == ArchiveTreeService.GhJacobyGuid.Guid;
        protected bool IsGhKwizda => RekoLieferantGuid == ArchiveTreeService.GhKwizdaGuid.Guid;
        protected bool IsGhPhoenix => RekoLieferantGuid == ArchiveTreeService.GhPhoenixGuid.Guid;
        protected bool IsGhRichter => RekoLieferantGuid == ArchiveTreeService.GhRichterGuid.Guid;

        [Dependency]
        public IOblezaSyncStateDao OblezaSyncDao { set => _herbasyncdao = value; }
        [Dependency]
        public IRekoLieferantConfigDao RekoLieferantConfigDao { get => _rekoLieferantConfigDao; set => _rekoLieferantConfigDao = value; }


        /// <summary>
        /// Stays at the enum default until SyncJobInit assigns the value from GetSyncType.
        /// </summary>
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncTypeEnumValue;

        [Dependency]
        public IDateService DateService { protected get => _dateService; set => _dateService = value; }
        public HttpClient OverrideHttpClient { get => _overrideHttpClient; set => _overrideHttpClient = value; }

        /// <summary>
        /// Adds a job offset to a per-wholesaler base: documents add 0 and deliveries add 1. For
        /// example, SyncEPharmGhDeliveries on a Kwizda node gives 420 + 1 = 421. Any other job
        /// class throws before the GUID is checked, and an unknown GUID throws inside
        /// ExecuteBasedOnGh, so the initial 0 is never returned.
        /// </summary>
        protected SyncStatePoco.SyncTypeEnum GetSyncType() {
            int addToEnum;
            SyncStatePoco.SyncTypeEnum ret = (SyncStatePoco.SyncTypeEnum)0;
            if (this is SyncEPharmGhDocuments) {
                addToEnum = 0;
            } else if (this is SyncEPharmGhDeliveries) {
                addToEnum = 1;
            } else {
                throw new Exception("SyncType kann aus Job " + this.GetType().Name + " nicht ermittelt werden");
            }

            ExecuteBasedOnGh(
                obleza: () => ret = (SyncStatePoco.SyncTypeEnum)(400 + addToEnum),
                jacoby: () => ret = (SyncStatePoco.SyncTypeEnum)(410 + addToEnum),
                kwizda: () => ret = (SyncStatePoco.SyncTypeEnum)(420 + addToEnum),
                phoenix: () => ret = (SyncStatePoco.SyncTypeEnum)(440 + addToEnum),
                richter: () => ret = (SyncStatePoco.SyncTypeEnum)(450 + addToEnum)
            );
            return ret;
        }

        /// <summary>
        /// Order matters: the node, its config, the endpoint and the sync type all come from
        /// RekoLieferantGuid, and AddSuppliers needs ArchiveTreeModel, RekoLieferantNode and a
        /// fresh SupplierList already assigned. The tree is loaded again on every call, so
        /// configuration changes apply on the next run.
        /// </summary>
        protected virtual void SyncJobInit() {
            ArchiveTreeModel = EinstellungenService.GetArchiveTreeModel();
            RekoLieferantNode = ArchiveTreeModel.GetNodeWithGuid(RekoLieferantGuid);
            RekoLieferantConfig = RekoLieferantNode.RekoLieferantConfig;
            Endpoint = RekoLieferantConfig.WebserviceURL;
            SyncTypeEnumValue = GetSyncType();
            EPharmGhCustomer = RekoLieferantConfig.WebserviceCustomerId;
            // A new list on each call keeps suppliers from piling up when the same instance runs
            // again.
            SupplierList = new List<typSupplier>();
            if (IsGhObleza) {
                // For Obleza, documents are checked against all four Obleza nodes, not only the one
                // this job runs for.
                RekoLieferantToCheckForDoc = ArchiveTreeModel.RekoLiefNodes.Where(n => (n.SystemGuid == ArchiveTreeService.GhOblezaGuid00.Guid || n.SystemGuid == ArchiveTreeService.GhOblezaGuid10.Guid || n.SystemGuid == ArchiveTreeService.GhOblezaGuid20.Guid || n.SystemGuid == ArchiveTreeService.GhOblezaGuid30.Guid)).ToList();
            } else {
                RekoLieferantToCheckForDoc = new List<ArchiveNodePoco> { RekoLieferantNode };
            }

            // The Obleza, Jacoby and Kwizda nodes add one supplier using the lowest branch; the
            // Phoenix and Richter nodes add one supplier for each configured branch.
            ExecuteBasedOnGh(
                obleza: () => AddSuppliers(enumSupplierIdType.HER, true),
                jacoby: () => AddSuppliers(enumSupplierIdType.JGM, true),
                kwizda: () => AddSuppliers(enumSupplierIdType.KWI, true),
                phoenix: () => AddSuppliers(enumSupplierIdType.PHO, false),
                richter: () => AddSuppliers(enumSupplierIdType.RIC, false)
            );
            // Endpoint is the base URL that the relative endpoints of later requests resolve
            // against, and every request carries HTTP basic auth with the configured user and
            // password.
            var options = new RestClientOptions(Endpoint) {
                Authenticator = new HttpBasicAuthenticator(RekoLieferantConfig.WebserviceUser, RekoLieferantConfig.WebservicePassword)
            };
            if (_overrideHttpClient != null) {
                Client = new RestClient(_overrideHttpClient, options);
            } else {
                Client = new RestClient(options);
            }
        }

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args) {
            // ServicePointManager is static, so this turns off Expect: 100-continue for the whole
            // process, and it does so on every run.
            ServicePointManager.Expect100Continue = false; 
            try {
                // Arguments of any other type make this cast throw; the catch below turns that
                // into a failed JobResult.
                PeriodicEPharmJobArgs argsEPharm = (PeriodicEPharmJobArgs)args;
                // These must be set before SyncJobInit, because every IsGh check and GetSyncType
                // reads RekoLieferantGuid.
                RekoLieferantGuid = argsEPharm.RekoLieferantGuid;
                OverrideStartDate = argsEPharm.StartDate;

                // The trace path initialises and returns at once, skipping both the document store
                // setup and the lock.
                if (args is PeriodicEPharmJobTraceArgs traceArgs) {
                    SyncJobInit();
                    return TraceData(traceArgs);
                } else {
                    // Sets a process-wide singleton only when none exists yet, so a connector set
                    // elsewhere is kept.
                    if (DocumentStoreConnector.Instance == null) {
                        //architektonisch wahrscheinlich nicht optimal - aber wo sollte es architektonisch besser sein?
                        DocumentStoreConnector.Instance = new DocumentStoreConnectorEx();
                    }

                    // Lets a caller skip the global lock and fetch straight away.
                    if (argsEPharm.WithoutDbLock) {
                        SyncJobInit();
                        return FetchData();
                    } else {
                        // FetchData runs inside both using blocks, so the connection and the
                        // serializable transaction stay open until it returns and are disposed
                        // afterwards.
                        using (Obleza.DB.IDbConnection dbAvoidDeadlock = _herbasyncdao.AquireConnectionForGlobalLock()) {
                            using (var dbTransaction = dbAvoidDeadlock.RawObject.BeginTransaction(IsolationLevel.Serializable)) {
                                string resultText = string.Empty;
                                // All runs of this job, for every wholesaler, share the one lock
                                // name "lock_GetOblezaDocuments".
                                IOblezaSyncStateDaoData.LockResult aquireLockResult = _herbasyncdao.AquireGlobalLock(dbAvoidDeadlock, dbTransaction, "lock_GetOblezaDocuments");

                                // Each failed lock result maps to a German status text. SUCCESS
                                // and OBJECTINUSE both go on to fetch, and an unknown value
                                // throws, which the outer catch reports as a failure.
                                switch (aquireLockResult) {
                                    case IOblezaSyncStateDaoData.LockResult.INVALID_CALL:
                                        resultText = "Fehler - Aufruffehler";
                                        break;
                                    case IOblezaSyncStateDaoData.LockResult.PARAMETER_FAILURE:
                                        resultText = "Fehler - Abbruch der Lock Anfrage";
                                        break;
                                    case IOblezaSyncStateDaoData.LockResult.DEADLOCKVICTIM:
                                        resultText = "Fehler - Lock Anfrage wurde als ein Deadlock Victim ausgewählt";
                                        break;
                                    case IOblezaSyncStateDaoData.LockResult.TIMEOUT:
                                        resultText = "Fehler - Timeout der Lock Anfrage";
                                        break;
                                    case IOblezaSyncStateDaoData.LockResult.SUCCESS:
                                    case IOblezaSyncStateDaoData.LockResult.OBJECTINUSE:
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }

                                // A non-empty text means the lock failed; the job is reported as
                                // not completed and not silent, and FetchData is not called.
                                if (resultText != string.Empty) {
                                    return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = resultText };
                                }
                                SyncJobInit();
                                return FetchData();
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                // Every exception ends here, including SyncAbortedException and the
                // InvalidOperationException raised for an unknown GUID. It is logged and returned
                // as a failed result with the full exception text, not rethrown.
                Logger.LogError(e, "Fehler bei Abruf der EPharmGH-Daten");
                return new JobResult { ActionResult = false, MarkAsCompleted = false, Error = null, BeSilent = false, Status = "Fehler - " + e.ToString() };
            }
        }

        /// <summary>
        /// Führt den Delegate passend zur GH-Config des Lieferanten synchron aus.
        /// </summary>
        /// <param name="obleza">Obleza</param>
        /// <param name="jacoby">Jacoby</param>
        /// <param name="kwizda">Kwizda</param>
        /// <param name="phoenix">Phoenix</param>
        /// <param name="richter">Richter</param>
        private void ExecuteBasedOnGh(
                                             [CanBeNull] Action obleza = null,
                                             [CanBeNull] Action jacoby = null,
                                             [CanBeNull] Action kwizda = null,
                                             [CanBeNull] Action phoenix = null,
                                             [CanBeNull] Action richter = null) {
            // Obleza is tested first. A GUID that matches no wholesaler throws even when the
            // matching delegate would be null.
            if (IsGhObleza) {
                obleza?.Invoke();
            } else if (IsGhJacoby) {
                jacoby?.Invoke();
            } else if (IsGhKwizda) {
                kwizda?.Invoke();
            } else if (IsGhPhoenix) {
                phoenix?.Invoke();
            } else if (IsGhRichter) {
                richter?.Invoke();
            } else {
                // Called from both GetSyncType and SyncJobInit, so an unsupported node fails while
                // the job is still initialising.
                throw new InvalidOperationException($"Lieferant {RekoLieferantGuid} nicht für ePharmGH-Schnittstelle verfügbar.");
            }
        }

       

        #region EPharmGH Requests

        /// <summary>
        /// Blocks on the async version. Task.Wait wraps a failure in an AggregateException, so
        /// callers get a SyncAbortedException only as its inner exception.
        /// </summary>
        public TResult EPharmGhRequest<TResponse, TResult>(string endpoint,
                                                           Func<RestRequest, string, string> onPrepareRequest,
                                                           Func<TResponse, string, TResult> onResponseSuccessFunc,
                                                           Method requestType = Method.Post) {
            Task<TResult> ret = AsyncEPharmGhRequest(endpoint, onPrepareRequest, onResponseSuccessFunc, requestType);
            ret.Wait();
            return ret.Result;
        }

        /// <summary>
        /// Flow: check that the webservice is active, build the request, let onPrepareRequest fill
        /// it, run it under the retry policy, then either pass the deserialized data on or handle
        /// the failure.
        /// </summary>
        public async Task<TResult> AsyncEPharmGhRequest<TResponse, TResult>(string endpoint,
                                                                            Func<RestRequest, string, string> onPrepareRequest,
                                                                            Func<TResponse, string, TResult> onResponseSuccessFunc,
                                                                            Method requestType = Method.Post) {
            // An inactive webservice stops the request before any network call.
            if (!RekoLieferantConfig.WebserviceActive) {
                throw new SyncAbortedException($"Webservice für Lieferanten inaktiv: {RekoLieferantGuid} ({RekoLieferantConfig.Name})", null);
            }
            RestRequest request = new RestRequest(endpoint, requestType);
            var requestId = GenerateRequestId();
            // The callback gets the request and the generated id and returns text that is used
            // only in the log lines.
            var debugInfo = onPrepareRequest(request, requestId);
            Logger.LogDebug($"ePharmGHRest: Request: Endpoint: {endpoint}, Type: {requestType}, RequestId: {requestId}, DebugInfo: {debugInfo}");

            // The interceptor routes each response through OnBeforeDeserialization, so the raw
            // content can be rewritten before it is parsed.
            request.Interceptors = new List<RestSharp.Interceptors.Interceptor> { new RestSharp.Interceptors.CompatibilityInterceptor() {
                OnBeforeDeserialization = OnBeforeDeserialization
            } };

            // Retries on a thrown exception, on an unsuccessful status, or on a response whose
            // Data did not deserialize. The callback below runs before each retry wait, not after
            // the last attempt.
            var retryPolicy = Policy
                              .Handle<Exception>()
                              .OrResult<RestResponse<TResponse>>(x => !x.IsSuccessful || x.Data == null)
                              .WaitAndRetryAsync(
                                                 TRIES, retryAttempt => TimeSpan.FromSeconds(5),
                                                 (iRestResponse, timeSpan, retryCount, context) => {
                                                     // Three cases: the attempt threw, a response came
                                                     // back, or neither is set; only the response case
                                                     // can stop the retry.
                                                     if (iRestResponse.Exception != null) {
                                                         Logger.LogWarning(iRestResponse.Exception, $"ePharmGH: Request {endpoint}, RequestId: {requestId}, DebugInfo: {debugInfo} Fehler | Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch.");
                                                     } else if (iRestResponse.Result != null) {
                                                         if (iRestResponse.Result.StatusCode == HttpStatusCode.NotFound) {
                                                             Logger.LogWarning($"ePharmGH: Request {endpoint}, RequestId: {requestId}, DebugInfo: {debugInfo} Fehler | HttpStatusCode={(int)iRestResponse.Result.StatusCode} {iRestResponse.Result.StatusCode}. Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch. Uri={iRestResponse.Result.ResponseUri}");
                                                         } else {
                                                             Logger.LogWarning(iRestResponse.Result.ErrorException, $"ePharmGH: Request {endpoint}, RequestId: {requestId}, DebugInfo: {debugInfo} Fehler | HttpStatusCode={(int)iRestResponse.Result.StatusCode} {iRestResponse.Result.StatusCode}. Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch. Uri={iRestResponse.Result.ResponseUri} RequestResponse={iRestResponse.Result.Content}");
                                                         }
                                                         // An exception thrown from this callback ends the
                                                         // policy at once, so a 401 is never retried and the
                                                         // SyncAbortedException propagates out of
                                                         // ExecuteAsync.
                                                         if (iRestResponse.Result.StatusCode == HttpStatusCode.Unauthorized) {
                                                             //Verbindung deaktivieren und abbrechen
                                                             if (Einstellungen.Channel == "Dev" || Einstellungen.Channel == "Test" || Einstellungen.Channel == "Praes") {
                                                                 //nur in Test deaktivieren
                                                                 ArchiveTreeModel archiveModel = EinstellungenService.GetArchiveTreeModel();
                                                                 // Only in the Dev, Test and Praes channels: reload
                                                                 // the node, replace the cached node and config
                                                                 // fields, and save the config with WebserviceActive
                                                                 // off. Later requests on that config then stop at
                                                                 // the active check.
                                                                 RekoLieferantNode = archiveModel.GetNodeWithGuid(RekoLieferantGuid);
                                                                 RekoLieferantConfig = RekoLieferantNode.RekoLieferantConfig;
                                                                 RekoLieferantConfig.WebserviceActive = false;
                                                                 _rekoLieferantConfigDao.Update(RekoLieferantConfig);
                                                             }
                                                             throw new SyncAbortedException($"Unauthorized bei ePharmGH-Abruf für Lieferanten {RekoLieferantGuid} ({RekoLieferantConfig.Name})", iRestResponse.Exception);
                                                         }
                                                     } else {
                                                         Logger.LogWarning($"ePharmGH: Request {endpoint}, RequestId: {requestId}, DebugInfo: {debugInfo} unbekannter Fehler | Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch.");
                                                     }
                                                 });
            RestResponse<TResponse> response;
            // Any method other than Get goes through ExecutePostAsync.
            if (requestType == Method.Get) {
                response = await retryPolicy.ExecuteAsync(() => Client.ExecuteGetAsync<TResponse>(request));
            } else {
                response = await retryPolicy.ExecuteAsync(() => Client.ExecutePostAsync<TResponse>(request));
            }

            // Reached once the retries are used up. A 404 throws SyncAbortedException; any other
            // failure is logged with the response body and returns default(TResult), so callers
            // must handle a null or zero result.
            if (!response.IsSuccessful || response.Data == null) {
                var stringBuilder = $"ePharmGH: Request {Endpoint}, RequestId: {requestId}, DebugInfo: {debugInfo} Fehler | HttpStatusCode:{(int)response.StatusCode} {response.StatusCode} | ErrorMessage:{response.ErrorMessage} Uri:{response.ResponseUri}";
                if (response.StatusCode == HttpStatusCode.NotFound) {
                    throw new SyncAbortedException(stringBuilder, response.ErrorException);
                } else
                    stringBuilder += $" RequestResponse:{response.Content}";
                Logger.LogError(stringBuilder);
                return default;
            }

            // The success callback gets both the deserialized object and the raw content string.
            return onResponseSuccessFunc(response.Data, response.Content);
        }

        /// <summary>
        /// Virtual, so derived jobs can replace this hook; the base version acts only for
        /// IsGhKwizda.
        /// </summary>
        protected virtual void OnBeforeDeserialization(RestResponse restResponse) {
            //Für Kwizda müssen wir den invaliden (null) Wert bei Language im XML austauschen
            if (restResponse.Content != null && IsGhKwizda) {
                // Matches only the exact text Language="" in the response; spellings with spaces
                // or single quotes are left as they are.
                restResponse.Content = restResponse.Content.Replace("Language=\"\"", "Language=\"de\"");
            }
        }

        /// <summary>
        /// Thrown for an inactive webservice, an unauthorized response and a 404; ExecuteUnchecked
        /// catches it like any other exception.
        /// </summary>
        public class SyncAbortedException : Exception {
            public SyncAbortedException(string message, Exception innerException = null) : base(message, innerException) {
            }
        }
        #endregion

        /// <summary>
        /// Soll eine einmalige, möglichst abstrahierte UID generieren - und der Rückgabewert soll für logging nutzbar sein.
        /// </summary>
        /// <returns></returns>
        private string GenerateRequestId() {
            // Guid.ToString() uses the 36-character 8-4-4-4-12 format, so characters 24 to 35 are
            // the last group of 12 hex digits. This gives a short id for log lines.
            return Guid.NewGuid().ToString().Substring(24, 12);
        }


        
        /// <summary>
        /// Abschalten von subseconds. Mindestaufwendig, um zumindest die bekannten Fehler bei Obleza festzustellen.
        /// </summary>
        /// <returns></returns>
        protected DateTime GenerateTimeStamp() {
            // Rebuilds the date without milliseconds or ticks and sets its Kind to Unspecified
            // whatever Now returned; for example 10:15:30.789 becomes 10:15:30.000.
            DateTime datum = DateService.Now;
            datum = new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, datum.Minute, datum.Second, DateTimeKind.Unspecified);
            return datum;
        }

        /// <summary>
        /// Convertiert die gefunden DocTypen auf die JALRINIX Variante. Den über welche DocTypen gesucht wird, legt dabei jeder job in <see cref="FetchData"/> fest.
        /// </summary>
        /// <param name="fromDocType"></param>
        /// <returns></returns>
        protected EPharmGhDocumentTyp ConvertDocType(enumDocType fromDocType) {
            // Maps the four known service document types one to one; any other value throws
            // ArgumentOutOfRangeException.
            switch (fromDocType) {
                case enumDocType.DeliveryNote:
                    return EPharmGhDocumentTyp.DeliveryNote;
                case enumDocType.NarcoticNote:
                    return EPharmGhDocumentTyp.NarcoticNote;
                case enumDocType.AlcoholNote:
                    return EPharmGhDocumentTyp.AlcoholNote;
                case enumDocType.PoisonNote:
                    return EPharmGhDocumentTyp.PoisonNote;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fromDocType), fromDocType, null);
            }
        }

        /// <summary>
        /// Maps the other way, from the internal type to the response enum, and throws in the same
        /// way for unknown values.
        /// </summary>
        protected enumDocTypeDocResponse ConvertDocType(EPharmGhDocumentTyp fromDocType) {
            switch (fromDocType) {
                case EPharmGhDocumentTyp.DeliveryNote:
                    return enumDocTypeDocResponse.DeliveryNote;
                case EPharmGhDocumentTyp.NarcoticNote:
                    return enumDocTypeDocResponse.NarcoticNote;
                case EPharmGhDocumentTyp.AlcoholNote:
                    return enumDocTypeDocResponse.AlcoholNote;
                case EPharmGhDocumentTyp.PoisonNote:
                    return enumDocTypeDocResponse.PoisonNote;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fromDocType), fromDocType, null);
            }
        }

        public override void Dispose() {
        }

        /// <summary>
        /// Fügt die ids (also die Branchen) aener G&amp;H-Kennung als Lieferant ein. Der übergebene Lieferant soll die durch id angegebene Branch haben.
        /// Also reine Sortierfunktion zur Verwendung in ExecuteBasedOnGh.
        /// 
        /// Dabei kann eine LINQ Expression auftreten, die 3 Fälle unterscheiden soll: Es gibt keine gültige Branche (Fehler), es gibt genau eine (akzeptabel), es gibt mehr als eine und es wird für start nur eine benötigt (Logging)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="single"></param>
        private void AddSuppliers(enumSupplierIdType id, bool single) {
            // Looks up the GH codes for this node's Id, keeps those that are valid and have a
            // branch, then removes duplicates and sorts them ascending. For example, branches 3, 1
            // and 3 give [1, 3]: single mode adds one supplier with branch 1, and otherwise two
            // suppliers are added.
            var allBranches = EinstellungenService.GetRekoLieferantNodeIdToGHKennung(ArchiveTreeModel)[RekoLieferantNode.Id].Select((f) => new GhKennung(f)).Where((f) => (f.IsValid && f.Branch.HasValue)).Select(f => f.Branch.Value).Distinct().OrderBy(f => f).ToList();

            // With no usable branch the job cannot address the service, so initialisation fails
            // here.
            if (!allBranches.Any()) {
                throw new InvalidOperationException($"Keine gültigen GHKennungen mit Branch für ePharmGH gefunden bei Lieferant {RekoLieferantConfig.Name} (RekoLiefConfig.Id:{RekoLieferantConfig.Id})");
            }
            if (single) {
                if (allBranches.Count > 1) {
                    // The notice goes through LogOnceSerious keyed by the supplier name, with an
                    // empty string when the name is null.
                    LoggerHelper.LogOnceSerious(Logger, ref _syncJobInitMultipleBranches, RekoLieferantConfig.Name ?? "", LogLevel.Information).LogInformation("Für Lieferant {lieferant} sind mehrere Branches ({branches}) in der Konfiguration vorhanden, obwohl nur einer erwartet wurde. Der erste wird verwendet.", RekoLieferantConfig.Name, string.Join(", ", allBranches));
                }
                SupplierList.Add(new typSupplier() { Id = id, Branch = allBranches.First() });
            } else {
                foreach (var branch in allBranches) {
                    SupplierList.Add(new typSupplier() { Id = id, Branch = branch });
                }
            }
        }
    }
}
