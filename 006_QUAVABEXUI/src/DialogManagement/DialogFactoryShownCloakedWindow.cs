/*
 * Hands out WPF dialog windows that each run on their own STA thread and dispatcher, and keeps a
 * per-type stock of windows that were already created and shown cloaked, so that a request only
 * has to fill in content and uncloak. The constructor starts a background loop. The loop waits on
 * delay tasks from a blocking collection, then builds one dialog for the configured type that is
 * furthest below its target count. GetDialogAsync takes a usable dialog from the type's queue, or
 * builds one on demand. It then requests a refill after the type's delay and prepares and uncloaks
 * the window on that dialog's own dispatcher. Dispose stops the loop, then shuts down the queued
 * dialogs and waits for their threads.
 */
using QUAVABEX.Threading;
using QUAVABEX.Tools;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls.Dialogs;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = QUAVABEX.UI.Controls.Dialogs.MessageBox;

namespace QUAVABEX.UI.DialogManagement
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1716:Identifiers should not match keywords", Justification = "<Pending>")]
    public  class DialogFactoryShownCloakedWindow : IDialogFactory, IDisposable
    {
        readonly ILoggerFactory _loggerFactory;
        readonly ILogger _logger;
        readonly Config _config;
        /// <summary>
        /// One queue per configured type, with keys fixed at construction; GetDialogAsync indexes
        /// it only after TryGetValue on the config succeeded. The builder loop enqueues a task only
        /// after waiting on it without an exception.
        /// </summary>
        readonly ImmutableDictionary<Type, ConcurrentQueue<Task<DialogHandle>>> _preBuiltDialogs;
        /// <summary>
        /// Refill requests as Task.Delay tasks. The loop waits for every request queued so far
        /// before one build pass, so several requests collapse into one pass.
        /// </summary>
        readonly BlockingCollection<Task> delays;

        readonly CancellationTokenSource _preBuildingDialogsCTS;
        CancellationToken _preBuildingDialogsCT => _preBuildingDialogsCTS.Token;
        /// <summary>
        /// Set in the finally block of PreBuildingLoop, so that Dispose can block until the loop
        /// can no longer enqueue.
        /// </summary>
        readonly ManualResetEventSlim _preBuildingThreadStopped;

        readonly Action<Exception> _logException;
        readonly Action<Exception> _showCustomExceptionMessage;

        public DialogFactoryShownCloakedWindow(ILoggerFactory loggerFactory, Config config, Action<Exception> logException)
            :this(loggerFactory, config, logException, null)
        {

        }

        /// <param name="showCustomExceptionMessage">Wird im UI-Thread des Hauptprogramms aufgerufen, nicht im Thread des Dialogs</param>
        public DialogFactoryShownCloakedWindow(ILoggerFactory loggerFactory, Config config, Action<Exception> logException, Action<Exception> showCustomExceptionMessage)
        {
            _loggerFactory = loggerFactory;
            _logger = _loggerFactory.CreateLogger<DialogFactoryShownCloakedWindow>();
            _config = config;
            _preBuiltDialogs = _config.TypeConfig.Keys.Select(x => new KeyValuePair<Type, ConcurrentQueue<Task<DialogHandle>>>(x, new ConcurrentQueue<Task<DialogHandle>>())).ToImmutableDictionary();
            delays = new BlockingCollection<Task>();

            _preBuildingDialogsCTS = new CancellationTokenSource();
            _preBuildingThreadStopped = new ManualResetEventSlim(false);
            _logException = logException;
            _showCustomExceptionMessage = showCustomExceptionMessage;
            new Thread(PreBuildingLoop).Start2($"{nameof(DialogFactoryShownCloakedWindow)}.{nameof(PreBuildingLoop)}");
            // A zero delay makes the loop start building the initial stock at once.
            FillUpPreBuiltDialogs(TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// Volatile so that a GetDialogAsync call on another thread sees the flag once Dispose has
        /// set it.
        /// </summary>
        volatile bool disposed;

        public void Dispose()
        {
            // Set before cancelling, so that new requests throw ObjectDisposedException instead of
            // taking from queues that are being drained.
            disposed = true;
            _preBuildingDialogsCTS.Cancel();
            _preBuildingThreadStopped.Wait();
            var runningDialogs = new System.Collections.Generic.List<DialogHandle>();
            foreach (var preBuiltDialogQueue in _preBuiltDialogs.Values)
            {
                while (preBuiltDialogQueue.TryDequeue(out var preBuiltDialog))
                {
                    // Only a completed task has a handle whose dispatcher can be stopped.
                    if (preBuiltDialog.Status == TaskStatus.RanToCompletion)
                        runningDialogs.Add(preBuiltDialog.Result.Stop());
                }
            }
            // Shutdown is first requested on all dialogs and only then awaited, so their
            // dispatchers wind down side by side rather than one after another.
            foreach (var runningDialog in runningDialogs)
            {
                runningDialog.WaitForThreadStoppedAndDispose();
            }
        }

        public Task DisposeAsync()
        {
            Dispose();
            return Task.CompletedTask;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD104:Ergebnisse einer asynchronen Methode offenlegen", Justification = "<Pending>")]
        public Window GetDialog(Type type, Action<INotification> resultCallback, DialogParameters newWindowParams)
        {
            // Synchronous wrapper: it runs the async version on the thread pool and blocks the
            // caller until the window is uncloaked, so the awaits inside do not resume on the
            // caller's context.
            return Task.Run(async () => await GetDialogAsync(type, resultCallback, newWindowParams)).Result;
        }

        public async Task<Window> GetDialogAsync(Type type, Action<INotification> resultCallback, DialogParameters windowParams)
        {
            if (disposed) throw new ObjectDisposedException(nameof(DialogFactoryShownCloakedWindow));

            DialogHandle preFabDia;
            if (_config.TypeConfig.TryGetValue(type, out var typeConfig))
            {
                preFabDia = null;
                // Drops entries whose dispatcher has begun shutting down, for example because the
                // window was closed or an unhandled exception ended it. It stops at the first
                // usable handle or when the queue is empty.
                while (preFabDia == null && _preBuiltDialogs[type].TryDequeue(out var preFabDiaTask))
                {
                    if (preFabDiaTask.Status == TaskStatus.RanToCompletion)
                    {
                        if (!preFabDiaTask.Result._window.Dispatcher.HasShutdownStarted) preFabDia = preFabDiaTask.Result;
                    }
                }

                // Empty queue: a dialog is built now, and the await ends once its thread has shown
                // the window cloaked.
                if (preFabDia == null) preFabDia = await DialogHandle.CreatePreFabDialogAsync(type, _loggerFactory, _logException, _showCustomExceptionMessage);

                // Queued for every taken dialog, so the loop rebuilds what is missing once the
                // type's delay has passed.
                FillUpPreBuiltDialogs(typeConfig.delay);
            }
            else
            {
                // The doubled braces in the $-string leave the placeholder {0}, which the logger
                // fills with type.
                _logger.LogWarning($"Der Typ {{0}} wurde in der Factory nicht konfiguriert, erzeuge eine neue Instanz.", type);
                preFabDia = await DialogHandle.CreatePreFabDialogAsync(type, _loggerFactory, _logException, _showCustomExceptionMessage);
            }

            // The window belongs to the dialog's thread, so its setup runs on that dispatcher at
            // Send priority. The await ends after content is prepared, the window is uncloaked and
            // the callback has run.
            await preFabDia._dialogWindowAction.Dispatcher.InvokeAsync(() =>
              {
                  // On close, the callback gets the view model's notification if it implements
                  // IInteractionRequestAware, else null. resultCallback may be null, but
                  // windowParams is dereferenced and must not be.
                  using (new TimeMeasure2(preFabDia._logger, "PrepareContentForWindow"))
                      preFabDia._dialogWindowAction.PrepareContentForWindow(preFabDia._window, windowParams.notification, () => { resultCallback?.Invoke((preFabDia._window.ViewModel as IInteractionRequestAware)?.Notification); }, showInTaskbar: windowParams.showInTaskbar);
                  // Uncloaked only after the content is set, so the window becomes visible with
                  // its content in place.
                  preFabDia._window.Uncloak();
                  using (new TimeMeasure2(preFabDia._logger, "Executing executeAfterReadyOnDispatcher"))
                      windowParams.executeAfterReadyOnDispatcher?.Invoke(preFabDia._window);
              }, DispatcherPriority.Send);

            // The window lives on the dialog's thread; callers on other threads must go through
            // its Dispatcher.
            return preFabDia._window;
        }

        void FillUpPreBuiltDialogs(TimeSpan delay)
        {
            // The delay starts counting now, so the loop's wait on it ends no earlier than delay
            // after this call.
            delays.Add(Task.Delay(delay));
        }

        void PreBuildingLoop()
        {
            try
            {
                while (!_preBuildingDialogsCT.IsCancellationRequested)
                {
                    try
                    {
                        // Blocks until at least one request exists, then waits for it and for all
                        // others already queued. Cancellation ends Take or Wait with
                        // OperationCanceledException.
                        Task? delay = delays.Take(_preBuildingDialogsCT);
                        delay.Wait(_preBuildingDialogsCT);

                        while (delays.TryTake(out delay))
                        {
                            delay.Wait(_preBuildingDialogsCT);
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation from Dispose ends the loop, and the finally block still
                        // signals. Any other OperationCanceledException is logged, and the build
                        // pass runs anyway.
                        if (_preBuildingDialogsCT.IsCancellationRequested) return;
                        _logger.LogError(e, "Fehler während des wartens auf eines der delays.");
                    }

                    // Example: type A with count 3 and 1 queued, type B with count 1 and 0 queued.
                    // This gives missing values A=2 and B=1, ordered A first, so this pass builds
                    // only one A.
                    var dialogsToCreate = _preBuiltDialogs.Select(x => (x.Key, x.Value, _config.TypeConfig[x.Key].delay, missing: _config.TypeConfig[x.Key].count - x.Value.Count)).Where(x => x.missing > 0).OrderByDescending(x => x.missing).ToList();
                    var dialogToCreate = dialogsToCreate.FirstOrDefault();

                    // A default tuple has a null Key, meaning nothing is missing; the loop goes
                    // back to waiting.
                    if (dialogToCreate.Key != null)
                    {
                        var asyncDialog = DialogHandle.CreatePreFabDialogAsync(dialogToCreate.Key, _loggerFactory, _logException, _showCustomExceptionMessage);
                        try
                        {
                            // Blocks the loop until the dialog thread has shown the window
                            // cloaked; a failure surfaces as AggregateException.
                            asyncDialog.Wait();
                        }
                        catch (AggregateException e)
                        {
                            _logger.LogError(e, "Fehler beim Vorab-Erstellen eines Dialogs.");
                            // On failure nothing is enqueued and no follow-up pass is queued, so
                            // the type stays short until the next refill request.
                            continue;
                        }
                        dialogToCreate.Value.Enqueue(asyncDialog);
                        // In the example, A still misses 1 after this build, so a zero delay
                        // triggers another pass at once.
                        if (dialogToCreate.missing > 1 || dialogsToCreate.Skip(1).Any())
                        {
                            delays.Add(Task.Delay(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler im Thread der die Dialoge vorab erstellt.");
            }
            finally
            {
                // Signalled on every exit path, so Dispose never waits on a loop that has ended.
                _preBuildingThreadStopped.Set();
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "<Pending>")]
        public class Config
        {
            /// <summary>
            /// For each type, count is how many cloaked dialogs to keep ready and delay is how long
            /// to wait before refilling after one is taken. A null dictionary throws.
            /// </summary>
            public Config(ImmutableDictionary<Type, (int count, TimeSpan delay)> typeConfig)
            {
                TypeConfig = typeConfig ?? throw new ArgumentNullException(nameof(typeConfig));
            }

            public ImmutableDictionary<Type, (int count, TimeSpan delay)> TypeConfig { get; }
        }

        /// <summary>
        /// One dialog window with its own STA thread and dispatcher. Its creation task completes
        /// once the window is shown cloaked and the dispatcher has reached Background priority.
        /// </summary>
        class DialogHandle : IDisposable
        {
            private DialogHandle(ILogger logger, Type dialogType, Action<Exception> logException, Action<Exception> showCustomExceptionMessage)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _dialogType = dialogType ?? throw new ArgumentNullException(nameof(dialogType));
                // The GUID gives each dialog's log entries a scope of their own; the scope is
                // disposed in Dispose.
                _loggerScope = logger.BeginScope($"Dialog {Guid.NewGuid()}");
                _logException = logException;
                _showCustomExceptionMessage = showCustomExceptionMessage;
            }
            /// <summary>
            /// Set when the dialog thread leaves DialogMain, by any path.
            /// </summary>
            readonly ManualResetEventSlim _threadStopped = new ManualResetEventSlim(false);
            public volatile WindowAction _dialogWindowAction;
            public volatile BaseWindow _window;
            public readonly ILogger _logger;
            readonly Type _dialogType;
            /// <summary>
            /// Completed from the dialog thread with the handle or an exception. Only TrySet calls
            /// are used, so the first outcome wins and later ones are ignored.
            /// </summary>
            readonly TaskCompletionSource<DialogHandle> _dialogPrepared = new TaskCompletionSource<DialogHandle>();
            public static DialogHandle CreatePreFabDialog<T>(ILoggerFactory loggerFactory, Action<Exception> logException, Action<Exception> showCustomExceptionMessage)
            {
                // Blocks until the dialog thread has shown the window cloaked.
                return CreatePreFabDialogAsync<T>(loggerFactory, logException, showCustomExceptionMessage).Result;
            }
            public static Task<DialogHandle> CreatePreFabDialogAsync<T>(ILoggerFactory loggerFactory, Action<Exception> logException, Action<Exception> showCustomExceptionMessage)
            {
                return CreatePreFabDialogAsync(typeof(T), loggerFactory, logException, showCustomExceptionMessage);
            }
            readonly Action<Exception> _logException;
            readonly Action<Exception> _showCustomExceptionMessage;
            readonly IDisposable _loggerScope;

            public static Task<DialogHandle> CreatePreFabDialogAsync(Type type, ILoggerFactory loggerFactory, Action<Exception> logException, Action<Exception> showCustomExceptionMessage)
            {
                DialogHandle dialog = new DialogHandle(loggerFactory.CreateLogger<DialogHandle>(), type, logException, showCustomExceptionMessage);
                var thread = new Thread(dialog.DialogMain);
                // WPF windows require an STA thread. The caller gets the handle through the task,
                // not when the thread starts.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start2($"{nameof(DialogFactoryShownCloakedWindow)}.{nameof(CreatePreFabDialog)}<{type}>");
                return dialog._dialogPrepared.Task;
            }

            public void DialogMain()
            {
                try
                {
                    DialogMainInternal();
                }
                catch (Exception e)
                {
                    // Faults a pending creation, so awaiting callers and the builder loop see the
                    // exception instead of waiting forever.
                    _dialogPrepared.TrySetException(e);
                    try
                    {
                        _logger.LogError(e, "Fehler beim Ausführen des Dialog Threads.");
                    }
                    catch (Exception ee)
                    {
                        // Falls back to the console if logging itself fails.
                        Console.WriteLine("Fehler beim Protokollieren einer unbehandelten Ausnahme aufgetreten: " + ee);
                    }
                    // The message box is queued on the main application's dispatcher, if an
                    // Application exists, and not on this dialog's thread.
                    Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => MessageBox.Show(null, $"Der aktuelle Dialog musste aufgrund einer unbehandelten Ausnahme beendet werden.\n\nVersuchen Sie bitte die Aktion erneut auszuführen.\nFalls der Fehler wiederholt auftritt, wenden Sie sich bitte an einen Bridalin-Kundenbetreuer.", MessageType.Error, "Unbehandelte Ausnahme")));
                }
                finally
                {
                    _threadStopped.Set();
                }
            }

            void DialogMainInternal()
            {
                _logger.LogDebug($"Vorbereitung für Dialog-Proxy gestartet");

                _dialogWindowAction = new WindowAction { ShowInTaskbar = false, ViewType = _dialogType, NoEscape = true, ShareContainer = false, ShareEventAggregator = false };

                // Makes awaits on this thread resume on its own dispatcher.
                System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

                // Created on this thread, so the window's Dispatcher is the one that
                // Dispatcher.Run starts below.
                _window = _dialogWindowAction.PrepareCachedWindow(null);

                SetDispatcherUnhandledException();

                // Queued now, but it runs only once Dispatcher.Run starts processing.
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // Closing the window shuts down this dispatcher, which ends Dispatcher.Run
                        // and lets the thread finish.
                        _window.Closed += (sender, e) =>
          {
              _window.Dispatcher.InvokeShutdown();
          };
                        _window.ShowCloaked();
                        // At Background priority the result is set only after the higher-priority
                        // work queued by ShowCloaked has been processed.
                        _ = _window.Dispatcher.InvokeAsync(() => _dialogPrepared.TrySetResult(this), DispatcherPriority.Background);
                    }
                    catch (Exception e)
                    {
                        _dialogPrepared.TrySetException(e);
                        _logger.LogError(e, $"Fehler beim Initialisieren des Dialog im Dispatcher.");
                    }
                }, DispatcherPriority.Send);
                _logger.LogDebug($"Dispatcher für Dialog wird gestartet");
                // Blocks until the dispatcher shuts down: on window close, on Stop, or on an
                // unhandled exception.
                Dispatcher.Run();
                _logger.LogDebug($"Dispatcher für Dialog wurde beendet");
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2094:Classes should not be empty", Justification = "<Pending>")]
            private void SetDispatcherUnhandledException()
            {
                var loggerRefCopy = _logger;
                // The handler captures these locals rather than this, and holds the completion
                // source only through a weak reference.
                var dialogPreparedWeak = new WeakReference<TaskCompletionSource<DialogHandle>>(_dialogPrepared);
                var logExceptionRefCopy = _logException;
                var showCustomExceptionMessageRefCopy = _showCustomExceptionMessage;
                //Dispatcher wird nicht explizit in eine finalize-Methode beendet.
                //Es wird aber immer in einem finally-Block der DialogMain-Methode _threadStopped.Set() aufgerufen, aber wenn dann der Dialog nicht mehr benutzt wird, kann der Dispatcher nicht gestoppt werden.
                Dispatcher.CurrentDispatcher.UnhandledException += (sender, e) =>
              {
                  logExceptionRefCopy?.Invoke(e.Exception);
                  loggerRefCopy.LogError(e.Exception, $"UnhandledException für Dialog, Dispatcher wird beendet.");
                  if (dialogPreparedWeak.TryGetTarget(out var dialogPreparedTarget))
                  {
                      // Faults creation if it is still pending; if it has already completed, this
                      // does nothing.
                      dialogPreparedTarget.TrySetException(e.Exception);
                  }
                  // Marked handled, and this dialog's dispatcher is shut down; the handler runs on
                  // that thread, so CurrentDispatcher is the dialog's dispatcher.
                  e.Handled = true;
                  Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                  // The user is told on the main UI thread, through the custom callback if one was
                  // given, else through the standard error box.
                  Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (showCustomExceptionMessageRefCopy != null)
                    {
                        showCustomExceptionMessageRefCopy(e.Exception);
                    }
                    else
                    {
                        MessageBox.Show(null, $"Der aktuelle Dialog musste aufgrund einer unbehandelten Ausnahme beendet werden.\n\nVersuchen Sie bitte die Aktion erneut auszuführen.\nFalls der Fehler wiederholt auftritt, wenden Sie sich bitte an einen Bridalin-Kundenbetreuer.", MessageType.Error, "Unbehandelte Ausnahme");
                    }
                }));
              };
            }

            public void Dispose()
            {
                _threadStopped.Dispose();
                _loggerScope.Dispose();
            }

            public DialogHandle Stop()
            {
                // Only requests shutdown and returns at once, so a caller can stop several dialogs
                // before waiting on any.
                _window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                return this;
            }

            public DialogHandle WaitForThreadStoppedAndDispose()
            {
                // Blocks until the finally block of DialogMain has run; only then are the event
                // and the scope disposed.
                _threadStopped.Wait();
                Dispose();
                return this;
            }
        }
    }
}
