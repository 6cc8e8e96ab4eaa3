/*
 * Traces the chain of linked receipts around one start receipt: a background task lets the service
 * matching the start receipt's type fill a shared BelegketteCache, and a continuation then turns
 * that cache into seven per-category result tasks plus an overall completion task. StartBelegkette
 * returns the BelegketteInfo at once, and callers await each category separately. Results are
 * either the cache's collections as they stand or full records loaded category by category, in an
 * order chosen by the start type or requested tab, followed by the matching Evidenz records.
 * Cancellation cancels every task, and a failure fills unset categories with empty lists and
 * faults AllFinished.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Holds no state between calls; every StartBelegkette call builds its own cache and completion
    /// sources.
    /// </summary>
    public class BelegketteService : IBelegketteService
    {
        private readonly ILogger _logger;

        private readonly IAlphascheinService _alphascheinService;

        private readonly ITageslieferscheinService _tageslieferscheinService;

        private readonly IGutschriftService _gutschriftService;

        private readonly IRechnungService _rechnungService;

        private readonly IEvidenzService _evidenzService;

        /// <summary>
        /// Stores the collaborators as given; none is checked for null, so a missing service only
        /// shows up when StartBelegkette reaches it.
        /// </summary>
        public BelegketteService(ILogger logger, IAlphascheinService alphascheinService,
            ITageslieferscheinService tageslieferscheinService, IGutschriftService gutschriftService,
            IRechnungService rechnungService, IEvidenzService evidenzService)
        {
            _logger = logger;
            _alphascheinService = alphascheinService;
            _tageslieferscheinService = tageslieferscheinService;
            _gutschriftService = gutschriftService;
            _rechnungService = rechnungService;
            _evidenzService = evidenzService;
        }


        /// <summary>
        /// onlyKeysAsResult skips the eager loads and the Evidenz lookup, changeToTab only affects
        /// load order when full records are loaded, and ct both stops a worker that has not started
        /// and, if set by the time the worker ends, cancels all results even when the worker had
        /// finished.
        /// </summary>
        public BelegketteInfo StartBelegkette(bool onlyKeysAsResult, BasePoco startPoco,
            string searchText, int? changeToTab, System.Threading.CancellationToken ct)
        {
            // searchText and changeToTab are carried to the caller on the info object; apart from
            // logging and load order this method does not use them further.
            BelegketteInfo info = new BelegketteInfo
            {
                SearchText = searchText,
                ChangeToTab = changeToTab,
                CancellationToken = ct
            };

            // Stays empty when the start receipt is unsupported, so the log lines then name no
            // receipt.
            string logMsgBeleg = "";

            // Shared by the worker and the continuation; the continuation reads it only after the
            // worker task has ended, so no locking is done here.
            var cache = new BelegketteCache();

            // One completion source per category; Gutschrift and Lastschrift share GutschriftPoco,
            // and Einzelrechnung shares TageslieferscheinPoco with the Tageslieferschein category.
            TaskCompletionSource<ICollection<AlphascheinPoco>> alphascheinResult = new TaskCompletionSource<ICollection<AlphascheinPoco>>();
            TaskCompletionSource<ICollection<TageslieferscheinPoco>> tageslieferscheinResult = new TaskCompletionSource<ICollection<TageslieferscheinPoco>>();
            TaskCompletionSource<ICollection<GutschriftPoco>> gutschriftResult = new TaskCompletionSource<ICollection<GutschriftPoco>>();
            TaskCompletionSource<ICollection<GutschriftPoco>> lastschriftResult = new TaskCompletionSource<ICollection<GutschriftPoco>>();
            TaskCompletionSource<ICollection<TageslieferscheinPoco>> einzelRechnungResult = new TaskCompletionSource<ICollection<TageslieferscheinPoco>>();
            TaskCompletionSource<ICollection<RechnungPoco>> sammelRechnungResult = new TaskCompletionSource<ICollection<RechnungPoco>>();
            TaskCompletionSource<ICollection<EvidenzPoco>> evidenzResult = new TaskCompletionSource<ICollection<EvidenzPoco>>();

            // Only the Task sides are exposed, so callers can observe the results but not complete
            // them.
            info.AlphascheinResult = alphascheinResult.Task;
            info.TageslieferscheinResult = tageslieferscheinResult.Task;
            info.GutschriftResult = gutschriftResult.Task;
            info.LastschriftResult = lastschriftResult.Task;
            info.EinzelRechnungResult = einzelRechnungResult.Task;
            info.SammelRechnungResult = sammelRechnungResult.Task;
            info.EvidenzResult = evidenzResult.Task;

            // Completes with null after every category is published, or carries the wrapped error
            // or the cancellation.
            TaskCompletionSource<object> allFinished = new TaskCompletionSource<object>();

            info.AllFinished = allFinished.Task;

            Task task = null;

            // The type checks run in order and each passes the start receipt as a one-element
            // array; a null startPoco matches none of them.
            if (startPoco is AlphascheinPoco alphaschein)
            {
                logMsgBeleg = $"Lieferschein {alphaschein.Id}";

                info.Alphaschein = alphaschein;
                void Worker() => _alphascheinService.FillBelegkette(cache, new[] { alphaschein });

                // If ct is already canceled, Task.Run never calls the worker and the task ends
                // canceled, which the continuation's cancellation check handles.
                task = Task.Run(Worker, ct);
            }
            else if (startPoco is TageslieferscheinPoco t && t.Typ != TageslieferscheinTyp.Invoiced &&
                     t.Typ != TageslieferscheinTyp.ExpectedInvoice)
            {
                // Tageslieferscheine of type Invoiced or ExpectedInvoice skip this branch and go
                // on to the later checks, reaching the unsupported branch unless one of those
                // matches.
                logMsgBeleg = $"Sammellieferschein/Einzelrechnung {t.Id}";

                info.Tageslieferschein = t;
                void Worker() => _tageslieferscheinService.FillBelegkette(cache, new[] { t });

                task = Task.Run(Worker, ct);
            }
            else if (startPoco is GutschriftPoco g)
            {
                logMsgBeleg = $"Gut-/Lastschrift {g.Id}";

                info.Gutschrift = g;
                void Worker() => _gutschriftService.FillBelegkette(cache, new[] { g });

                task = Task.Run(Worker, ct);
            }
            else if (startPoco is IRechnungPoco r)
            {
                // Matched through the IRechnungPoco interface, so any receipt implementing it
                // lands here and is passed on as that interface.
                logMsgBeleg = $"Sammelrechnung {r.Id}";

                info.Rechnung = r;
                void Worker() => _rechnungService.FillBelegkette(cache, new[] { r });

                task = Task.Run(Worker, ct);
            }
            else if (startPoco is EvidenzPoco e)
            {
                logMsgBeleg = $"Evidenz {e.Id}";

                info.Evidenz = e;
                void Worker() => _evidenzService.FillBelegkette(cache, new[] { e });

                task = Task.Run(Worker, ct);
            }
            else
            {
                // A faulted task instead of a thrown exception, so the caller still gets the info
                // object and the error arrives through AllFinished in the continuation's faulted
                // branch, unless ct was canceled first.
                task = Task.FromException(new ArgumentException($"Übergebener Startbeleg wird nicht unterstützt! {startPoco}"));
            }

            // Logged after Task.Run, so the worker may already be running or finished.
            _logger.LogInformation($"Starte Belegkette für {logMsgBeleg} | onlyKeysAsResult {onlyKeysAsResult} | searchText {searchText} | changeToTab {changeToTab}");

            // Registered without options, so it runs whether the worker succeeded, failed or was
            // canceled; info is returned before it runs.
            task.ContinueWith(t =>
            {
                // Checked first, so a requested cancellation wins even when the worker finished or
                // faulted.
                if (ct.IsCancellationRequested)
                {
                    _logger.LogInformation($"Belegkette für {logMsgBeleg} canceled");
                    alphascheinResult.TrySetCanceled(ct);
                    tageslieferscheinResult.TrySetCanceled(ct);
                    gutschriftResult.TrySetCanceled(ct);
                    lastschriftResult.TrySetCanceled(ct);
                    sammelRechnungResult.TrySetCanceled(ct);
                    einzelRechnungResult.TrySetCanceled(ct);
                    evidenzResult.TrySetCanceled(ct);

                    allFinished.TrySetCanceled(ct);
                }
                else if (!t.IsFaulted)
                {
                    try
                    {
                        // Key-only mode hands out the cache's collections themselves, without
                        // copying, and always reports an empty Evidenz list.
                        if (onlyKeysAsResult)
                        {
                            alphascheinResult.SetResult(cache.AlphascheinIds);
                            tageslieferscheinResult.SetResult(cache.TageslieferscheinIds);
                            gutschriftResult.SetResult(cache.GutschriftIds);
                            lastschriftResult.SetResult(cache.LastschriftIds);
                            sammelRechnungResult.SetResult(cache.SammelRechnungIds);
                            einzelRechnungResult.SetResult(cache.EinzelRechnungIds);
                            evidenzResult.SetResult(new List<EvidenzPoco>());
                        }
                        else
                        {
                            ResultStruct belege;
                            // The branch only decides load order, since every Do function loads
                            // all six categories. Start type and tab are joined with or and the
                            // first match wins: a Gutschrift start with changeToTab 0 takes
                            // DoAlphascheinm, an Alphaschein start with changeToTab 4 still takes
                            // DoAlphascheinm, and an Evidenz start with no tab falls through to
                            // DoRechnung.
                            if (startPoco is AlphascheinPoco || changeToTab == 0)
                            {
                                belege = DoAlphascheinm();
                            }
                            else if (startPoco is TageslieferscheinPoco || changeToTab == 1)
                            {
                                belege = DoTageslieferschein();
                            }
                            else if (startPoco is GutschriftPoco || changeToTab == 2 || changeToTab == 3)
                            {
                                belege = DoGutschrift();
                            }
                            else if (startPoco is IRechnungPoco || changeToTab == 4)
                            {
                                belege = DoRechnung();
                            }
                            else
                            {
                                belege = DoRechnung();
                            }

                            // Merges the categories that share a type into new lists so
                            // FindByBelegkette receives four collections; the Evidenz task is thus
                            // completed after the other six.
                            var gutschriften = new List<GutschriftPoco>(belege.GutschriftPocos);
                            gutschriften.AddRange(belege.LastschriftPocos);
                            var tageslieferscheine = new List<TageslieferscheinPoco>(belege.TageslieferscheinPocos);
                            tageslieferscheine.AddRange(belege.EinzelrechnungPocos);
                            evidenzResult.SetResult(_evidenzService.FindByBelegkette(belege.AlphascheinPocos, tageslieferscheine, gutschriften, belege.SammelRechnungPocos).ToList());
                        }

                        _logger.LogInformation("Belegkette für " + logMsgBeleg + " abgeschlossen");
                        // Reached only after all seven categories have been set.
                        allFinished.SetResult(null);
                    }
                    catch (Exception e)
                    {
                        // Some categories may already hold loaded data; TrySetResult leaves those
                        // untouched and fills only the rest with empty lists, where SetResult
                        // would throw on an already completed source.
                        alphascheinResult.TrySetResult(new List<AlphascheinPoco>());
                        tageslieferscheinResult.TrySetResult(new List<TageslieferscheinPoco>());
                        gutschriftResult.TrySetResult(new List<GutschriftPoco>());
                        lastschriftResult.TrySetResult(new List<GutschriftPoco>());
                        sammelRechnungResult.TrySetResult(new List<RechnungPoco>());
                        einzelRechnungResult.TrySetResult(new List<TageslieferscheinPoco>());
                        evidenzResult.TrySetResult(new List<EvidenzPoco>());

                        // The original exception is kept as inner exception so the cause stays
                        // visible to whoever awaits AllFinished.
                        allFinished.SetException(new Exception($"Fehler beim Verarbeiten der Belegkette für {startPoco}. OnlyKeysAsResult = {onlyKeysAsResult}", e));
                    }
                }
                else
                {
                    // Worker failure, including the unsupported start receipt: no category has
                    // been published yet, so each one becomes an empty list.
                    alphascheinResult.TrySetResult(new List<AlphascheinPoco>());
                    tageslieferscheinResult.TrySetResult(new List<TageslieferscheinPoco>());
                    gutschriftResult.TrySetResult(new List<GutschriftPoco>());
                    lastschriftResult.TrySetResult(new List<GutschriftPoco>());
                    sammelRechnungResult.TrySetResult(new List<RechnungPoco>());
                    einzelRechnungResult.TrySetResult(new List<TageslieferscheinPoco>());
                    evidenzResult.TrySetResult(new List<EvidenzPoco>());

                    // t.Exception is the task's AggregateException, wrapped once more here.
                    allFinished.SetException(new Exception($"Fehler beim Verarbeiten der Belegkette für {startPoco}. OnlyKeysAsResult = {onlyKeysAsResult}", t.Exception));
                }

                // These local functions capture cache and the completion sources; each publishes a
                // category right after loading it, so that task completes before the next query
                // starts. This one goes Alphascheine, Tageslieferscheine, Sammelrechnungen,
                // Einzelrechnungen, Gutschriften, Lastschriften.
                ResultStruct DoAlphascheinm()
                {
                    ResultStruct struc;
                    struc.AlphascheinPocos = _alphascheinService.FindByPkEager(cache.AlphascheinIds);
                    alphascheinResult.SetResult(struc.AlphascheinPocos);

                    struc.TageslieferscheinPocos = _tageslieferscheinService.FindByPkEager(cache.TageslieferscheinIds);
                    tageslieferscheinResult.SetResult(struc.TageslieferscheinPocos);

                    struc.SammelRechnungPocos = _rechnungService.FindByPkEager(cache.SammelRechnungIds);
                    sammelRechnungResult.SetResult(struc.SammelRechnungPocos);

                    // Einzelrechnungen load through the Tageslieferschein service but from their
                    // own key collection.
                    struc.EinzelrechnungPocos = _tageslieferscheinService.FindByPkEager(cache.EinzelRechnungIds);
                    einzelRechnungResult.SetResult(struc.EinzelrechnungPocos);

                    struc.GutschriftPocos = _gutschriftService.FindByPkEager(cache.GutschriftIds);
                    gutschriftResult.SetResult(struc.GutschriftPocos);
                    struc.LastschriftPocos = _gutschriftService.FindByPkEager(cache.LastschriftIds);
                    lastschriftResult.SetResult(struc.LastschriftPocos);
                    return struc;
                }

                // Same loads as DoAlphascheinm with Tageslieferscheine moved to the front.
                ResultStruct DoTageslieferschein()
                {
                    ResultStruct struc;
                    struc.TageslieferscheinPocos = _tageslieferscheinService.FindByPkEager(cache.TageslieferscheinIds);
                    tageslieferscheinResult.SetResult(struc.TageslieferscheinPocos);

                    struc.AlphascheinPocos = _alphascheinService.FindByPkEager(cache.AlphascheinIds);
                    alphascheinResult.SetResult(struc.AlphascheinPocos);

                    struc.SammelRechnungPocos = _rechnungService.FindByPkEager(cache.SammelRechnungIds);
                    sammelRechnungResult.SetResult(struc.SammelRechnungPocos);

                    struc.EinzelrechnungPocos = _tageslieferscheinService.FindByPkEager(cache.EinzelRechnungIds);
                    einzelRechnungResult.SetResult(struc.EinzelrechnungPocos);

                    struc.GutschriftPocos = _gutschriftService.FindByPkEager(cache.GutschriftIds);
                    gutschriftResult.SetResult(struc.GutschriftPocos);
                    struc.LastschriftPocos = _gutschriftService.FindByPkEager(cache.LastschriftIds);
                    lastschriftResult.SetResult(struc.LastschriftPocos);
                    return struc;
                }

                // Starts with Gutschriften and Lastschriften, then Sammelrechnungen and
                // Einzelrechnungen, and ends with Tageslieferscheine and Alphascheine.
                ResultStruct DoGutschrift()
                {
                    ResultStruct struc;
                    struc.GutschriftPocos = _gutschriftService.FindByPkEager(cache.GutschriftIds);
                    gutschriftResult.SetResult(struc.GutschriftPocos);
                    struc.LastschriftPocos = _gutschriftService.FindByPkEager(cache.LastschriftIds);
                    lastschriftResult.SetResult(struc.LastschriftPocos);

                    struc.SammelRechnungPocos = _rechnungService.FindByPkEager(cache.SammelRechnungIds);
                    sammelRechnungResult.SetResult(struc.SammelRechnungPocos);

                    struc.EinzelrechnungPocos = _tageslieferscheinService.FindByPkEager(cache.EinzelRechnungIds);
                    einzelRechnungResult.SetResult(struc.EinzelrechnungPocos);

                    struc.TageslieferscheinPocos = _tageslieferscheinService.FindByPkEager(cache.TageslieferscheinIds);
                    tageslieferscheinResult.SetResult(struc.TageslieferscheinPocos);

                    struc.AlphascheinPocos = _alphascheinService.FindByPkEager(cache.AlphascheinIds);
                    alphascheinResult.SetResult(struc.AlphascheinPocos);
                    return struc;
                }

                // Sammelrechnungen first, then the same order DoGutschrift uses after its
                // Sammelrechnungen, with Gutschriften and Lastschriften moved before the
                // Tageslieferscheine.
                ResultStruct DoRechnung()
                {
                    ResultStruct struc;
                    struc.SammelRechnungPocos = _rechnungService.FindByPkEager(cache.SammelRechnungIds);
                    sammelRechnungResult.SetResult(struc.SammelRechnungPocos);

                    struc.EinzelrechnungPocos = _tageslieferscheinService.FindByPkEager(cache.EinzelRechnungIds);
                    einzelRechnungResult.SetResult(struc.EinzelrechnungPocos);

                    struc.GutschriftPocos = _gutschriftService.FindByPkEager(cache.GutschriftIds);
                    gutschriftResult.SetResult(struc.GutschriftPocos);
                    struc.LastschriftPocos = _gutschriftService.FindByPkEager(cache.LastschriftIds);
                    lastschriftResult.SetResult(struc.LastschriftPocos);

                    struc.TageslieferscheinPocos = _tageslieferscheinService.FindByPkEager(cache.TageslieferscheinIds);
                    tageslieferscheinResult.SetResult(struc.TageslieferscheinPocos);

                    struc.AlphascheinPocos = _alphascheinService.FindByPkEager(cache.AlphascheinIds);
                    alphascheinResult.SetResult(struc.AlphascheinPocos);
                    return struc;
                }
            });

            return info;
        }

        /// <summary>
        /// Collects the six loaded categories for the Evidenz lookup; as an unassigned local struct
        /// it needs all six fields set before it is returned, which the compiler checks in each Do
        /// function.
        /// </summary>
        private struct ResultStruct
        {
            public ICollection<AlphascheinPoco> AlphascheinPocos;
            public ICollection<TageslieferscheinPoco> TageslieferscheinPocos;
            public ICollection<GutschriftPoco> GutschriftPocos;
            public ICollection<GutschriftPoco> LastschriftPocos;
            public ICollection<RechnungPoco> SammelRechnungPocos;
            public ICollection<TageslieferscheinPoco> EinzelrechnungPocos;
        }
    }
}
