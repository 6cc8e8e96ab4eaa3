/*
 * Implements the ERP service contract against a REST web service: every operation builds a JSON
 * request, sends it through one shared RestClient and turns the response DTOs into the program's
 * own Poco and DTO types through the converter classes. The constructor reads the settings,
 * negotiates the status and data contract versions and fixes the Mandant, and every later request
 * path depends on those values, so it must finish before any other call. All calls funnel through
 * AsyncAvsRequest, which adds optional trace files and a Polly retry policy, and AvsRequest blocks
 * on it for the synchronous interface. Operations on article lists go through BatchRequest, which
 * sends the list in parts one after another and concatenates the results.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text.Json;
using System.Threading.Tasks;
using Polly;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using static JALRINIX.Common.Module.Logging.LoggerHelper;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP.AVSRest.Data;
using JALRINIX.DataService.Modules.ERP.Converter;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using RestSharp;
using RestSharp.Interceptors;
using RestSharp.Serializers;
using RestSharp.Serializers.Json;
using ArtikelDtoV2 = JALRINIX.Contracts.ERP.Data.ArtikelDtoV2;
using ArtikelKeyDtoV1 = JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1;

namespace JALRINIX.DataService.Modules.ERP.AVSRest
{
    /// <summary>
    /// Credentials, endpoint, trace flag and Mandant are read from the settings once in the
    /// constructor and kept for the instance's lifetime, so later changes to the settings are not
    /// picked up by an existing instance.
    /// </summary>
    public class AVSRestService : IErpService
    {
        /// <summary>
        /// Part size passed to Batch in BatchRequest; each part it yields becomes one request.
        /// </summary>
        private const int AVS_REQUEST_BATCH_SIZE = 400;
        /// <summary>
        /// Fixed wait before each retry in AsyncAvsRequest; the delay does not grow with the
        /// attempt number.
        /// </summary>
        private readonly int _apiRetryTimeoutSeconds = 1;

        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly string _userName;
        private readonly string _password;
        private readonly string _endpoint;
        private readonly string _mandant;
        /// <summary>
        /// Number of retries after the first attempt, so a request is sent at most four times (1 +
        /// 3) before AsyncAvsRequest gives up.
        /// </summary>
        private readonly int _apiRetryCount = 3;
        /// <summary>
        /// Credentials and Mandant sent as BaseRequest in most data calls. It is built at the end
        /// of the constructor, so GetMandantIds, which the constructor may call earlier, builds its
        /// own body instead.
        /// </summary>
        private readonly BaseRequestDtoV1 _baseRequest;
        private readonly bool _avsTraceEnabled;

        /// <summary>
        /// Negotiated version inserted into status and data paths by StatusEndpointPraefix and
        /// DataEndpointPraefix; both stay 0 until the constructor sets them, and construction only
        /// continues when each has become 1.
        /// </summary>
        private int _statusContractVersion;
        private int _dataContractVersion;

        /// <summary>
        /// One client for all requests, created with the configured URL as base address, so each
        /// request gives only a relative path such as "data/v1/GetMandantIds".
        /// </summary>
        private readonly RestClient _client;

        public AVSRestService(
            Microsoft.Extensions.Logging.ILogger logger,
            IEinstellungenService einstellungenService,
            ITransactionManagerSingleDS txManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));

            // Einstellungen abrufen
            var einstellungen = _einstellungenService.GetEinstellungen();
            _endpoint = einstellungen.AVSRestUrl;
            // A missing or blank URL stops construction before any client exists, since every
            // request path is resolved against this base.
            if(_endpoint.IsNullOrOnlySpaces())
            {
                throw new Exception("AVSRest: URL für das AVS-Webservice ist in den Einstellungen nicht angegeben!");
            }
            _userName = einstellungen.AVSUser;
            _password = einstellungen.AVSPassword;
            _avsTraceEnabled = einstellungen.AVSTraceEnabled;

            if(_avsTraceEnabled)
            {
                _logger.LogDebug("AVSRest: Erweitertes AVS-Tracing aktiviert!");
            }

            // Prüfen welche Versionen von AVS unterstützt werden
            var options = new RestClientOptions(_endpoint);
            // Copies the default serializer options and adds JsonByteArrayConverter; the client
            // uses these options for request bodies and response DTOs alike, so byte array
            // properties go through that converter in both directions.
            var jsonOptions = new JsonSerializerOptions(JsonSerializerOptions.Default);
            jsonOptions.Converters.Add(new JsonByteArrayConverter());
            _client = new RestClient(options, configureSerialization: s => s.UseSystemTextJson(jsonOptions));

            // Uses the fixed, unversioned status path because no version is known yet.
            // FirstOrDefault(s => s == 1) yields 1 when the list contains 1 and 0 otherwise, and a
            // null list becomes 0 through ?. and ??. Example: a server listing [2, 3] gives 0 and
            // construction fails with the WebException below.
            _statusContractVersion = GetSupportedStatusContractVersions()?.FirstOrDefault(s => s == 1) ?? 0;
            if(_statusContractVersion != 1)
            {
                throw new WebException("AVSRest: Bei StatusContractVersion wird derzeit nur Version 1 unterstützt!");
            }

            // Must run after _statusContractVersion is set, because GetSupportedContractVersions
            // builds its path with StatusEndpointPraefix; with the value 1 that path is
            // "status/v1/GetSupportedContractVersions".
            _dataContractVersion = GetSupportedContractVersions()?.FirstOrDefault(s => s == 1) ?? 0;
            if(_dataContractVersion != 1)
            {
                throw new WebException("AVSRest: Bei DataContractVersion wird derzeit nur Version 1 unterstützt!");
            }

            // A configured Mandant is used as it is. Only when none is set is the service asked,
            // and that call needs _dataContractVersion from the step above.
            if(einstellungen.AVSMandantId != null)
            {
                _mandant = einstellungen.AVSMandantId.Value.ToString();
            }
            else
            {
                _logger.LogInformation("AVSRest: Kein Mandant konfiguriert. Hole Liste der Mandanten!");

                var mandanten = GetMandantIds();
                // A null or empty id list leaves no Mandant to use, so construction fails here.
                if(mandanten == null || mandanten.Count < 1)
                {
                    throw new WebException("AVSRest: Es konnte kein Mandant ermittelt werden!");
                }

                _logger.LogInformation(
                    "AVSRest: Folgende Mandaten wurden ermittelt, der 1. wird verwendet und in Einstellungen gespeichert: " +
                    string.Join(", ", mandanten.Select(m => m.ToString())));

                // The first returned id is taken and saved in the settings, so later instances go
                // through the configured branch above and skip this lookup.
                var mandantId = mandanten.First();
                try
                {
                    // The settings are read again inside a serializable transaction and only
                    // AVSMandantId is changed, so values saved since the first read are written
                    // back as they are now rather than from the older copy. Any failure rolls the
                    // transaction back and rethrows, which aborts construction.
                    _txManager.BeginTransaction(IsolationLevel.Serializable);
                    einstellungen = _einstellungenService.GetEinstellungen();
                    einstellungen.AVSMandantId = mandantId;
                    _einstellungenService.Set(einstellungen);
                    _txManager.CommitTransaction();
                }
                catch (Exception)
                {
                    _txManager.RollbackTransaction();
                    throw;
                }

                _mandant = mandantId.ToString();
            }
            _logger.LogDebug("AVSRest: Verwende Mandant " + _mandant);

            // Built last because it needs _mandant; every data call after construction reuses this
            // one object as its BaseRequest.
            _baseRequest = new BaseRequestDtoV1
            {
                Username = _userName,
                Password = _password,
                MandantId = _mandant
            };
        }

        /// <summary>
        /// Builds a status path from the negotiated version, e.g. "GetSupportedContractVersions"
        /// with version 1 gives "status/v1/GetSupportedContractVersions". Called before negotiation
        /// it would produce "v0".
        /// </summary>
        private string StatusEndpointPraefix(string funktion)
        {
            return $"status/v{_statusContractVersion}/{funktion}";
        }
        
        /// <summary>
        /// Same scheme for data calls, e.g. "ReadAllGH" with version 1 gives "data/v1/ReadAllGH".
        /// </summary>
        private string DataEndpointPraefix(string funktion)
        {
            return $"data/v{_dataContractVersion}/{funktion}";
        }

        /// <summary>
        /// Only a ReturnValue of exactly 1 counts as success; 0 and every other value are failures,
        /// on which the callers throw or mark their positions as failed.
        /// </summary>
        private bool IsAvsSuccess(int returnValue)
        {
            return returnValue == 1;
        }

        /// <summary>
        /// Sends each part that Batch yields as one request, strictly one after another, and
        /// appends the results in part order, so the output follows the input order part by part.
        /// If any part's request throws, the exception leaves this method and the results already
        /// collected are lost.
        /// </summary>
        private List<TResult> BatchRequest<TRequest, TResult>(List<TRequest> toBatchList, Func<IList<TRequest>, List<TResult>> doRequestFunc)
        {
            var result = new List<TResult>(toBatchList.Count);

            foreach (var (batchPart, index) in toBatchList.Batch(AVS_REQUEST_BATCH_SIZE).WithIndex())
            {
                _logger.LogDebug($"Starte Part {index}...");
                var results = doRequestFunc(batchPart.ToList());

                result.AddRange(results);
            }

            return result;
        }
        

        /// <summary>
        /// Synchronous wrapper that blocks on the task with .Result, so any failure from
        /// AsyncAvsRequest, including the WebExceptions thrown by the success handlers, reaches the
        /// caller wrapped in an AggregateException.
        /// </summary>
        public TResult AvsRequest<TResponse, TResult>(
            string endpoint,
            Action<RestRequest> onPrepareRequest,
            Func<TResponse, TResult> onResponseSuccessFunc,
            Method requestType = Method.Post)
        {
            return AsyncAvsRequest(endpoint, onPrepareRequest, onResponseSuccessFunc, requestType).Result;
        }

        /// <summary>
        /// Builds the request, lets the caller add the body, optionally attaches trace
        /// interceptors, sends it under the retry policy and hands the deserialized DTO to
        /// onResponseSuccessFunc. The handler runs only after the retry loop, so an AVS-level
        /// failure it throws (ReturnValue other than 1) is never retried; only exceptions,
        /// unsuccessful HTTP responses and missing Data are.
        /// </summary>
        public async Task<TResult> AsyncAvsRequest<TResponse, TResult>(
            string endpoint,
            Action<RestRequest> onPrepareRequest,
            Func<TResponse, TResult> onResponseSuccessFunc,
            Method requestType = Method.Post)
        {
            var request = new RestRequest(endpoint, requestType);
            onPrepareRequest(request);
            _logger.LogDebug($"AVSRest: Request: Endpoint: {endpoint}, Type: {requestType}");

            if (_avsTraceEnabled)
            {
                // One timestamp per call names both the request and the response file so the pair
                // can be matched. Retries reuse this request and its interceptors, so every
                // attempt writes to the same two names and the last attempt's content remains.
                var logNameToken = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss-ffff}";
                request.Interceptors = new List<Interceptor>
                {
                    new CompatibilityInterceptor
                    {
                        // The body is read with ContinueWith and not awaited, and the hook returns
                        // a completed default value at once, so the file is written in the
                        // background while the request goes on; write errors only reach the log.
                        OnBeforeRequest = requestMessage =>
                        {
                            try
                            {
                                if (requestMessage.Content != null)
                                {
                                    requestMessage.Content.ReadAsStringAsync().ContinueWith(task =>
                                    {
                                        try
                                        {
                                            var folder = Path.Combine(HDLogConfig.BaseOutputDir, HDLogConfig.OutputDir, "jsonAVS");
                                            if (!Directory.Exists(folder))
                                                Directory.CreateDirectory(folder);

                                            // Slashes in the relative path become underscores to
                                            // form a file name, e.g. "data/v1/ReadAllGH" gives
                                            // "request_data_v1_ReadAllGH_<timestamp>.json".
                                            var logName = $"request_{endpoint.Replace('/', '_')}_{logNameToken}.json";
                                            var requestMessageStr = task.Result;
                                            // When a password is configured, every occurrence of
                                            // it in the serialized body is replaced by
                                            // "<Passwort>" before the text is written.
                                            File.WriteAllText(Path.Combine(folder, logName),
                                                string.IsNullOrEmpty(_password)
                                                    ? requestMessageStr
                                                    : requestMessageStr.Replace(_password, "<Passwort>"));
                                        }
                                        catch (Exception exc)
                                        {
                                            _logger.LogError(exc, $"Error beim Schreiben des AVS-Trace-Logs für Request: {endpoint}");
                                        }
                                    });
                                }
                            }
                            catch (Exception exc)
                            {
                                _logger.LogError(exc, $"Error beim Schreiben des AVS-Trace-Logs für Request: {endpoint}");
                            }

                            return default;
                        },
                        OnBeforeDeserialization = response =>
                        {
                            // Runs after the response arrives and before its content is turned
                            // into TResponse, writing the raw body text; a response without
                            // content writes no file.
                            if (response.Content != null)
                            {
                                try
                                {
                                    var folder = Path.Combine(HDLogConfig.BaseOutputDir, HDLogConfig.OutputDir, "jsonAVS");
                                    if (!Directory.Exists(folder))
                                        Directory.CreateDirectory(folder);

                                    var logName = $"response_{endpoint.Replace('/', '_')}_{logNameToken}.json";
                                    File.WriteAllText(Path.Combine(folder, logName), response.Content);
                                }
                                catch (Exception exc)
                                {
                                    _logger.LogError(exc, $"Error beim Schreiben des AVS-Trace-Logs für Response: {endpoint}");
                                }
                            }
                        }
                    }
                };
            }

            // An attempt fails when it throws, when the HTTP result is not successful, or when
            // Data is null. Failed attempts are retried _apiRetryCount times with a fixed
            // _apiRetryTimeoutSeconds wait, so the worst case is four attempts and about three
            // seconds of waiting. If the last attempt fails with a result, ExecuteAsync returns
            // that result and the checks below turn it into an exception; if it fails with an
            // exception, that exception propagates.
            var retryPolicy = Policy
                .Handle<Exception>()
                .OrResult<RestResponse<TResponse>>(x => !x.IsSuccessful || x.Data == null)
                .WaitAndRetryAsync(_apiRetryCount, _ => TimeSpan.FromSeconds(_apiRetryTimeoutSeconds),
                    (iRestResponse, timeSpan, retryCount, context) =>
                    {
                        // The outcome holds either an exception or a result. For a 404 result only
                        // status and URI are logged; other statuses also log the inner error and
                        // the raw response body.
                        if (iRestResponse.Exception != null)
                        {
                            _logger.LogWarning(iRestResponse.Exception,
                                $"AVSRest: Request {endpoint} Fehler | Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch.");
                        }
                        else if (iRestResponse.Result != null)
                        {
                            if (iRestResponse.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                _logger.LogWarning(
                                    $"AVSRest: Request {endpoint} Fehler | HttpStatusCode={(int)iRestResponse.Result.StatusCode} {iRestResponse.Result.StatusCode}. Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch. Uri={iRestResponse.Result.ResponseUri}");
                            }
                            else
                            {
                                _logger.LogWarning(iRestResponse.Result.ErrorException,
                                    $"AVSRest: Request {endpoint} Fehler | HttpStatusCode={(int)iRestResponse.Result.StatusCode} {iRestResponse.Result.StatusCode}. Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch. Uri={iRestResponse.Result.ResponseUri} RequestResponse={iRestResponse.Result.Content}");
                            }
                            
                        }
                        else
                        {
                            _logger.LogWarning(
                                $"AVSRest: Request {endpoint} unbekannter Fehler | Warte {timeSpan} Sekunden vor neuem Versuch. {retryCount}. Versuch.");
                        }
                    });

            RestResponse<TResponse> restResponse;
            
            // ExecuteGetAsync and ExecutePostAsync set the HTTP method themselves, so any Method
            // value other than Get is sent as a POST.
            if(requestType == Method.Get)
            {
                restResponse = await retryPolicy.ExecuteAsync(() => _client.ExecuteGetAsync<TResponse>(request));
            }
            else
            {
                restResponse = await retryPolicy.ExecuteAsync(() => _client.ExecutePostAsync<TResponse>(request));
            }
            

            // Data is non-null only when the body could be deserialized into TResponse.
            if (restResponse.IsSuccessful && restResponse.Data is not null)
            {
                return onResponseSuccessFunc(restResponse.Data);
            }
            
            // The message names the base URL held in _endpoint together with status, error message
            // and final URI. For a 404 the WebException carries no body and no inner exception;
            // every other failure appends the body and keeps ErrorException as inner exception.
            var exMessage = $"AVSRest: Request {_endpoint} Fehler | HttpStatusCode:{(int)restResponse.StatusCode} {restResponse.StatusCode} | ErrorMessage:{restResponse.ErrorMessage} Uri:{restResponse.ResponseUri}";

            if (restResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                throw new WebException(exMessage);
            }
            
            exMessage += $" RequestResponse:{restResponse.Content}";
            throw new WebException(exMessage, restResponse.ErrorException);
        }

        /// <summary>
        /// Uses the fixed path without a version because the constructor calls it before any
        /// version is known; the handler returns the list or throws when ReturnValue is not 1.
        /// </summary>
        public List<int> GetSupportedStatusContractVersions()
            => AvsRequest<GetSupportedStatusContractVersionsResultDtoV1, List<int>>(
                "status/GetSupportedStatusContractVersions",
                request => {},
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp.SupportedStatusContractVersions;
                }, Method.Get
            );

        public List<int> GetSupportedContractVersions()
            => AvsRequest<GetSupportedContractVersionsResultDtoV1, List<int>>(
                StatusEndpointPraefix(nameof(GetSupportedContractVersions)),
                request => {},
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp.SupportedContractVersions;
                }, Method.Get
            );

        /// <summary>
        /// Sends its own body with credentials and an empty MandantId, because the constructor
        /// calls it before _mandant and _baseRequest exist. The ids arrive as strings and go
        /// through int.Parse, so one non-numeric id throws FormatException and fails the whole
        /// call.
        /// </summary>
        public List<int> GetMandantIds()
            => AvsRequest<GetMandantIdsResultDtoV1, List<int>>(
                DataEndpointPraefix(nameof(GetMandantIds)),
                request => request.AddJsonBody(new BaseRequestDtoV1
                {
                    Username = _userName,
                    Password = _password,
                    MandantId = ""
                }),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp.IDList.Select(int.Parse).ToList();
                }, Method.Post
            );
        
        /// <summary>
        /// Reads the general info as a V3 DTO, re-encodes its SAP_PWD and returns it converted to
        /// the current V4 form.
        /// </summary>
        public ApothekenInfoDtoV4? GetApothekenInfo()
        {
            var result = AvsRequest<GetGeneralInfoResultDtoV1, ApothekenInfoDtoV3>(
                DataEndpointPraefix("GetGeneralInfo"),
                request => request.AddJsonBody(_baseRequest),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }

                    // Entschlüsseln
                    var decryptedData = AVSEncrypter.Decrypt(resp.ApothekenInfoDto.SAP_Benutzername, resp.ApothekenInfoDto.SAP_PWD);
                    // The password is decrypted with AVSEncrypter and encrypted again with
                    // ApothekenInfoDtoV2.Encrypt, both given SAP_Benutzername, so the returned DTO
                    // carries it in the form ApothekenInfoDtoV2.Encrypt produces.
                    resp.ApothekenInfoDto.SAP_PWD = ApothekenInfoDtoV2.Encrypt(resp.ApothekenInfoDto.SAP_Benutzername, decryptedData);
                    
                    return resp.ApothekenInfoDto;
                });
            
            return result is null ? null : ApothekenInfoConverter.ConvertToCurrent(result);
        }

        /// <summary>
        /// Each returned DTO is converted with the flag false; GetRueckstaende reads the same
        /// response DTO type and converts with true, which is the only difference in how the two
        /// lists are converted.
        /// </summary>
        public List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since) =>
            AvsRequest<WareneingangListResultDtoV1, List<WareneingangDtoV2>>(
                    DataEndpointPraefix(nameof(GetWareneingaengeModifiedSince)),
                    request => request.AddJsonBody(new GetWareneingaengeModifiedSinceRequestDtoV1() { BaseRequest = _baseRequest, Since = since }),
                    resp => {
                        if(!IsAvsSuccess(resp.ReturnValue)) {
                            throw new WebException("AVSRest: " + resp.ErrorText);
                        }
                        return resp.WareneingangDtoV1List;
                    }
                )
                .Select(w => WareneingangConverter.Convert(w, false))
                .ToList();

        /// <summary>
        /// SelectMany is used because RetoureConverter.Convert turns one DTO into a sequence, so
        /// the result can hold more entries than the response had DTOs.
        /// </summary>
        public List<RetourePoco> GetRetourenModifiedSince(DateTime since) =>
            AvsRequest<GetRetourenModifiedSinceResultDtoV1, List<RetoureDtoV2>>(
                    DataEndpointPraefix(nameof(GetRetourenModifiedSince)),
                    request => request.AddJsonBody(new GetRetourenModifiedSinceRequestDtoV1() { BaseRequest = _baseRequest, Since = since }),
                    resp => {
                        if(!IsAvsSuccess(resp.ReturnValue)) {
                            throw new WebException("AVSRest: " + resp.ErrorText);
                        }
                        return resp.RetoureDtoV2List;
                    }
                )
                .SelectMany(RetoureConverter.Convert)
                .ToList();

        public List<WareneingangPoco> GetRueckstaende() => 
            AvsRequest<WareneingangListResultDtoV1, List<WareneingangDtoV2>>(
                    DataEndpointPraefix(nameof(GetRueckstaende)),
                    request => request.AddJsonBody(_baseRequest),
                    resp => {
                        if(!IsAvsSuccess(resp.ReturnValue)) {
                            throw new WebException("AVSRest: " + resp.ErrorText);
                        }
                        return resp.WareneingangDtoV1List;
                    }) 
                .Select(w => WareneingangConverter.Convert(w, true))
                .ToList();

        public OperationSupportedEnum GetRueckstaende_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// An empty list sends nothing and returns the empty result, which also keeps
        /// dtoList.First() below from being called on an empty sequence.
        /// </summary>
        public IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId)
        {
            // An empty list sends nothing and returns the empty result, which also keeps
            // dtoList.First() below from being called on an empty sequence.
            if (retoure.Count < 1)
            {
                return IErpServiceData.RetoureCreated.Empty;
            }

            // Works on copies so the renumbering leaves the caller's objects untouched. Positions
            // are numbered 0 to n-1 in list order, giving each copy a unique number that the error
            // mapping below matches against.
            var retoureNew = retoure.Select(x => x.Copy()).ToList();
            foreach (var (retourePoco, i) in retoureNew.WithIndex())
            {
                retourePoco.Positionsnummer = i;
            }
            var dtoList = RetoureConverter.Convert(retoureNew);
            var positionen = dtoList.SelectMany(k => k.Positionen).ToList();
            
            var resultUnchecked = AvsRequest<CreateRetoureResultResultDtoV1, CreateRetoureResultDtoV1>(
                DataEndpointPraefix(nameof(CreateLieferantenRetoureOhneEntgelt)),
                request =>
                {
                    // Only the first converted DTO is sent, with the positions of every converted
                    // DTO attached, so all entries go out as one Retoure and any other data of the
                    // first DTO is used for the whole request.
                    var createRetourDto = dtoList.First();
                    createRetourDto.Positionen = positionen;

                    request.AddJsonBody(new CreateLieferantenRetoureOhneEntgeltRequestDtoV1
                    {
                        BaseRequest = _baseRequest,
                        RetoureDto = createRetourDto,
                        ErpUserId = erpUserId
                    });
                },
                resp =>
                {
                    // On failure every position gets its own Exception with the service's
                    // ErrorText, so each input entry is reported. On success the list is replaced
                    // by an empty one, so any per-position errors in the response are dropped and
                    // nothing is reported.
                    if (!IsAvsSuccess(resp.ReturnValue))
                    {
                        resp.CreateRetoureDtoResult.PositionsWithErrors =
                            positionen.Select(p => new Exception(resp.ErrorText)).ToList();
                    }
                    else
                    {
                        resp.CreateRetoureDtoResult.PositionsWithErrors =
                            new List<Exception>(positionen.Count);
                    }

                    return resp.CreateRetoureDtoResult;
                });
            // Zip pairs positions and errors by index and stops at the shorter list, so the empty
            // list from success yields no pairs. Each non-null error is mapped to the copy whose
            // Positionsnummer equals the position's VorgangsPositionNummer, and Single throws
            // unless exactly one copy matches. Example: two copies numbered 0 and 1 and a failed
            // response give two pairs, each mapped back to its copy by number.
            var resultContainingErrors =
                positionen
                    .Zip(resultUnchecked.PositionsWithErrors, (dto, ex) => (dto, ex))
                    .Where(x => x.ex != null)
                    .Select(x => (retoureNew.Single(y => y.Positionsnummer == x.dto.VorgangsPositionNummer), x.ex))
                    .ToImmutableList();
            // The Retoure created by the service is converted back and returned with the entries
            // that failed.
            return new IErpServiceData.RetoureCreated(
                RetoureConverter.Convert(resultUnchecked.CreatedRetoure),
                resultContainingErrors
            );
        }

        public OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// Same flow as CreateLieferantenRetoureOhneEntgelt, sent to "CreateRueckrufRetoure" with a
        /// CreateRueckrufRetoureRequestDtoV1; copying, renumbering, the single-DTO request and the
        /// error mapping work identically.
        /// </summary>
        public IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
        {
            // Empty input returns without a request, and dtoList.First() below is never reached with
            // nothing to take.
            if (retoure.Count < 1)
            {
                return IErpServiceData.RetoureCreated.Empty;
            }
            
            var retoureNew = retoure.Select(x => x.Copy()).ToList();
            foreach (var (retourePoco, i) in retoureNew.WithIndex())
            {
                retourePoco.Positionsnummer = i;
            }
            var dtoList = RetoureConverter.Convert(retoureNew);
            var positionen = dtoList.SelectMany(k => k.Positionen).ToList();
            
            var resultUnchecked = AvsRequest<CreateRetoureResultResultDtoV1, CreateRetoureResultDtoV1>(
                DataEndpointPraefix("CreateRueckrufRetoure"),
                request =>
                {
                    var createRetourDto = dtoList.First();
                    createRetourDto.Positionen = positionen;

                    request.AddJsonBody(new CreateRueckrufRetoureRequestDtoV1
                    {
                        BaseRequest = _baseRequest,
                        RetoureDto = createRetourDto,
                        ErpUserId = erpUserId
                    });
                },
                resp =>
                {
                    if (!IsAvsSuccess(resp.ReturnValue))
                    {
                        resp.CreateRetoureDtoResult.PositionsWithErrors =
                            positionen.Select(p => new Exception(resp.ErrorText)).ToList();
                    }
                    else
                    {
                        resp.CreateRetoureDtoResult.PositionsWithErrors =
                            new List<Exception>(positionen.Count);
                    }

                    return resp.CreateRetoureDtoResult;
                });
            var resultContainingErrors =
                positionen
                    .Zip(resultUnchecked.PositionsWithErrors, (dto, ex) => (dto, ex))
                    .Where(x => x.ex != null)
                    .Select(x => (retoureNew.Single(y => y.Positionsnummer == x.dto.VorgangsPositionNummer), x.ex))
                    .ToImmutableList();
            return new IErpServiceData.RetoureCreated(
                RetoureConverter.Convert(resultUnchecked.CreatedRetoure), 
                resultContainingErrors
            );
        }

        public OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported() => OperationSupportedEnum.Yes;

        public void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWaWiPk, string erpUserId, string belegnummer, decimal wert) => 
            throw new NotImplementedException();

        public OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported() => OperationSupportedEnum.No_NoOpInThisErpType;

        public WareneingangPoco FindOneByKey(WareneingangPoco wareneingang) => 
            throw new NotImplementedException();

        /// <summary>
        /// The whole supplier list from "ReadAllGH" is converted at once by LieferantConverter.
        /// </summary>
        public List<LieferantPoco> GetAllGrosshandelsLieferanten()
            => LieferantConverter.Convert(AvsRequest<ReadAllGHResultDtoV1, List<LieferantDtoV1>>(
                DataEndpointPraefix("ReadAllGH"),
                request => request.AddJsonBody(_baseRequest),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp.LieferantDtoV1List;
                }
            ));

        public OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported() => OperationSupportedEnum.Yes;

        public List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel) {

            var result = BatchRequest(artikel,
                batchPart => AvsRequest<FindByKeyResultDtoV1, List<ArtikelDtoV2>>(
                DataEndpointPraefix(nameof(FindArtikelByKey)),
                request => request.AddJsonBody(new FindByKeyRequestDtoV1
                {
                    BaseRequest = _baseRequest,
                    Artikel = batchPart.ToList()
                }),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp.ArtikelDtoList;
                }
            ));

            // Results are grouped by PZN and each PZN occurring more than once is logged with
            // every entry's Bezeichnung, but nothing is removed, so the returned list still holds
            // the duplicates. Example: two entries with the same PZN from different parts give one
            // warning for the PZN and two lines of names.
            foreach (var duplicate in result.GroupBy(r => r.PZN).ToDictionary(r => r.Key, r => r.ToList()).Where(y => y.Value.Count > 1))
            {
                _logger.LogWarning($"PZN mehrfach {duplicate.Key}");
                foreach (var artikelDtoV2 in duplicate.Value)
                {
                    _logger.LogWarning(artikelDtoV2.Bezeichnung ?? "");
                }
            }

            return result;
        }

        public OperationSupportedEnum FindArtikelByKey_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// The per-part results are concatenated first and then converted in one call to
        /// ArtikelNachfrageConverter.
        /// </summary>
        public List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel) => 
            ArtikelNachfrageConverter.Convert(
                BatchRequest(artikel, batchPart => 
                    AvsRequest<OffeneNachfragenForResultDtoV1, List<ArtikelNachfrageDtoV1>>(
                        DataEndpointPraefix("OffeneNachfragenFor"),
                        request => request.AddJsonBody(new OffeneNachfragenForRequestDtoV1
                        {
                            BaseRequest = _baseRequest,
                            Artikel = batchPart.ToList()
                        }),
                        resp => {
                            if(!IsAvsSuccess(resp.ReturnValue)) {
                                throw new WebException("AVSRest: " + resp.ErrorText);
                            }
                            return resp.ArtikelNachfrageDtoList;
                        })));

        public OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported() => OperationSupportedEnum.Yes;

        public List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            var result = BatchRequest(infosFor, 
                    batchPart => AvsRequest<InventoryInfoForResultDtoV1, List<InventoryInfoDtoV1>>(
                        DataEndpointPraefix("InventoryInfoFor"),
                        request => request.AddJsonBody(new InventoryInfoForRequestDtoV1
                        {
                            BaseRequest = _baseRequest,
                            InfosFor = batchPart.ToList()
                        }),
                        resp => {
                            if(!IsAvsSuccess(resp.ReturnValue)) {
                                throw new WebException("AVSRest: " + resp.ErrorText);
                            }
                            return resp.InventoryInfoDtoList;
                        }));

            var superfluousInventoryInfos = new List<InventoryInfoDtoV1>();

            // Only keys without a Charge (null or empty) are checked. A key that no result's
            // Artikel matches by == gets an empty InventoryInfo with no Lagerorte, so every such
            // key appears in the result; keys with a Charge are never filled in. The check looks
            // only at the service's results, so a key listed twice and missing from them gets two
            // filler entries.
            foreach (var artikelKey in infosFor.Where(i => string.IsNullOrEmpty(i.Charge)))
            {
                if (result.Any(a => a.Artikel == artikelKey) == false)
                {
                    _logger.LogInformation($"Füge leere InventoryInfo für Artikel {artikelKey.PZN} hinzu");
                    superfluousInventoryInfos.Add(new InventoryInfoDtoV1
                    {
                        Artikel = artikelKey,
                        Lagerorte = new List<string>()
                    });
                }
            }

            // Filler entries are appended after all service results, so they always come last.
            result.AddRange(superfluousInventoryInfos);
            
            return result;
        }

        public OperationSupportedEnum InventoryInfoForArtikel_IsSupported() => OperationSupportedEnum.Yes;
        
        /// <summary>
        /// Tells callers that CreateOrderForRueckstand is to be used in batch mode and
        /// UpdateRueckstand is not; both methods send their whole list in a single request without
        /// BatchRequest.
        /// </summary>
        public bool CreateOrderForRueckstand_IsBatchModeRequired() => true;

        public bool UpdateRueckstand_IsBatchModeRequired() => false;

        public OperationSupportedEnum UpdateRueckstand_IsSupported() => OperationSupportedEnum.Yes;

        public OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported() => OperationSupportedEnum.Yes;

        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            // noch ungenutzter Parameter: agendaPositions
            _ = AvsRequest<BaseResultDtoV1, BaseResultDtoV1>(
                DataEndpointPraefix(nameof(CreateOrderForRueckstand)),
                request => request.AddJsonBody(new CreateOrderForRueckstandRequestDtoV1
                {
                    BaseRequest = _baseRequest,
                    CreateOrder = createOrder,
                    ErpUserId = erpUserId,
                    PositionsNotiz = positionsNotiz
                }),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp;
                }
            );
        }

        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            // Entries whose VorgangsPositionNummer is 0 are changed to -1 in place before sending,
            // so the caller's objects keep -1 afterwards; all other numbers are sent unchanged.
            foreach (var rueckstandEntryDto in updateRueckstand.Where(u => u.VorgangsPositionNummer == 0))
            {
                rueckstandEntryDto.VorgangsPositionNummer = -1;
            }

            AvsRequest<BaseResultDtoV1, BaseResultDtoV1>(
                DataEndpointPraefix(nameof(UpdateRueckstand)),
                request => request.AddJsonBody(new UpdateRueckstandRequestDtoV1()
                {
                    BaseRequest = _baseRequest,
                    UpdateRueckstand = updateRueckstand,
                    ErpUserId = erpUserId
                }),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp;
                });
        }

        /// <summary>
        /// Statistics are fetched in parts, converted per row and keyed by (PZN, Jahr); e.g. one
        /// PZN with rows for two years gives two keys. ToDictionary throws ArgumentException when
        /// two converted rows share both PZN and year.
        /// </summary>
        public Dictionary<(int ArtikelKey, int Jahr), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) =>
            BatchRequest(artikel, 
                    batchPart => AvsRequest<GetAbsatzstatistikResultDtoV1, List<ArtikelAbsatzstatistikDtoV1>>(
                        DataEndpointPraefix(nameof(GetAbsatzstatistik)),
                        request => request.AddJsonBody(new GetAbsatzstatistikRequestDtoV1
                        {
                            BaseRequest = _baseRequest,
                            Artikel = batchPart.ToList(),
                            StartDatum = startDatum,
                            EndDatum = endDatum
                        }),
                        resp => {
                            if(!IsAvsSuccess(resp.ReturnValue)) {
                                throw new WebException("AVSRest: " + resp.ErrorText);
                            }
                            return resp.ArtikelAbsatzstatistikDtoList;
                        }))
                .Select(AbsatzstatistikConverter.Convert)
                .ToDictionary(r => (r.PZN, r.Jahr), r => r);

        /// <summary>
        /// Each returned BestellInfo row is converted on its own, keeping the order of the
        /// concatenated part results.
        /// </summary>
        public List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) =>
            BatchRequest(artikel,
                    batchPart => AvsRequest<GetBestellInfoResultDtoV1, List<BestellInfoDtoV1>>(
                        DataEndpointPraefix(nameof(GetBestellInfo)),
                        request => request.AddJsonBody(new GetBestellInfoRequestDtoV1
                        {
                            BaseRequest = _baseRequest,
                            Artikel = batchPart.ToList(),
                            StartDatum = startDatum,
                            EndDatum = endDatum
                        }),
                        resp => {
                            if(!IsAvsSuccess(resp.ReturnValue)) {
                                throw new WebException("AVSRest: " + resp.ErrorText);
                            }
                            return resp.BestellInfoDtoV1List;
                        })
                )
            .Select(AktionenBestellInfoConverter.Convert)
            .ToList();

        public OperationSupportedEnum AktionsInfos_IsSupported() => OperationSupportedEnum.Yes;

        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            // noch ungenutzter Parameter: agendaPositions
            _ = AvsRequest<BaseResultDtoV1, BaseResultDtoV1>(
                DataEndpointPraefix(nameof(CreateOrderForAktionen)),
                request => request.AddJsonBody(new CreateOrderForAktionenRequestDtoV1
                {
                    BaseRequest = _baseRequest,
                    CreateOrder = createOrder,
                    ErpUserId = erpUserId,
                    PositionsNotiz = positionsNotiz
                }),
                resp => {
                    if(!IsAvsSuccess(resp.ReturnValue)) {
                        throw new WebException("AVSRest: " + resp.ErrorText);
                    }
                    return resp;
                }
            );
        }

        public OperationSupportedEnum CreateOrderForAktionen_IsSupported() => OperationSupportedEnum.Yes;
    }
}
