/*
 * Lends out WPF WebView2 controls and takes them back for reuse, all on the dispatcher thread that
 * created the pool. Get either reuses a queued control or creates a new one, which it initializes
 * once. The caller receives a Token, and disposing that Token returns the control through Release.
 * The pool tracks loaned controls in Info entries that hold only a weak reference to their Token.
 * When the pool is disposed it disposes the queued controls, and loaned ones are left with their
 * holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using QUAVABEX.Collections;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace ElroZo.UI;

public class WebView2Pool : DispatcherObject, IDisposable
{
    private readonly ILogger _logger;
    private readonly CoreWebView2CreationProperties _creationProperties;
    private readonly Func<WebView2, Task> _initCode;
    private bool _disposed;
    /// <summary>
    /// Pairs a loan's Token with its release callback. The reference is weak so an abandoned Token
    /// can be collected, and Release then drops its dead entry.
    /// </summary>
    private readonly struct Info
    {
        public readonly WeakReference<Token> Token;
        public readonly Action<WebView2> OnRelease;
        public Info(Token token, Action<WebView2> onRelease)
            : this(new WeakReference<Token>(token), onRelease) { }
        public Info(WeakReference<Token> token, Action<WebView2> onRelease)
        {
            Token = token ?? throw new ArgumentNullException(nameof(token));
            OnRelease = onRelease;
        }
    }
    /// <summary>
    /// Idle controls that are ready to lend. Dispose sets this to null.
    /// </summary>
    private Queue<WebView2> _availableInstances;
    /// <summary>
    /// One entry per control currently on loan. Release rebuilds this list on every call.
    /// </summary>
    private List<Info> _usedInstances;

    public WebView2Pool(ILogger logger, CoreWebView2CreationProperties creationProperties, Func<WebView2, Task> initCode)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _creationProperties = creationProperties ?? throw new ArgumentNullException(nameof(creationProperties));
        _initCode = initCode ?? throw new ArgumentNullException(nameof(initCode));
        _availableInstances = new();
        _usedInstances = new();
    }
    ~WebView2Pool()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        VerifyAccessAndNotDisposed();
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// The parameter is true from Dispose and false from the finalizer. On the finalizer path the
    /// queued controls are disposed later through Dispatcher.BeginInvoke at Background priority,
    /// unless dispatcher shutdown has already started, in which case nothing is disposed.
    /// </summary>
    private void Dispose(bool notFromFinalizer)
    {
        if (_disposed)
            return;

        // Da diese WebView2 sind welche schon mal im UI waren MUSS diese Dispose im UI Thread aufgerufen werden!
        var list = _availableInstances;
        // The queue is detached before anything else, so each disposal pass works on the local
        // copy.
        _availableInstances = null;
        if (notFromFinalizer) // Vom Aufruf durch Dispose
        {
            if ((list?.Count ?? 0) > 0)
            {
                foreach (var el in list!)
                {
                    try
                    {
                        el.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Fehler beim Dispose einer WebView2.");
                    }
                }
            }
            _usedInstances = null;
        }
        else if (!Dispatcher.HasShutdownStarted)
        {
            if ((list?.Count ?? 0) > 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        foreach (var el in list!)
                        {
                            try
                            {
                                el.Dispose();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Fehler beim Dispose einer WebView2.");
                            }
                        }
                    }));
            }
        }
        _disposed = true;
    }
    private void VerifyAccessAndNotDisposed()
    {
        VerifyAccess();
        if (_disposed)
            throw new ObjectDisposedException(GetType().FullName);
    }
    /// <summary>
    /// Each control gets its own CreationProperties object. Only the browser folder, language and
    /// user data folder are copied from the template.
    /// </summary>
    private WebView2 Create()
    {
        var wv = new WebView2();
        wv.CreationProperties = new CoreWebView2CreationProperties();
        wv.CreationProperties.BrowserExecutableFolder = _creationProperties.BrowserExecutableFolder;
        wv.CreationProperties.Language = _creationProperties.Language;
        wv.CreationProperties.UserDataFolder = _creationProperties.UserDataFolder;
        return wv;
    }
    /// <summary>
    /// Runs only for newly created controls. Errors are logged and then rethrown to the caller of
    /// Get.
    /// </summary>
    private async Task InitAfterCreate(WebView2 webView)
    {
        try
        {
            await webView.EnsureCoreWebView2Async();
            await _initCode(webView);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler beim Initialisieren der WebView");
            throw;
        }
    }

    /// <summary>
    /// Fordert eine freie WebView2 an.
    /// </summary>
    /// <param name="addToUiTree">Action welche die WebView2 ans UI hängen soll, Sichtbarkeit soll hier auch eingestellt werden.</param>
    /// <param name="onInitialized">Funktion welche nach der Objekt erzeugung und dem ersten CoreWebView2Async aufgerufen wird.</param>
    /// <param name="onRelease">Aktion welche nach Release der WebView2 aufgerufen wird.</param>
    /// <returns>Token (IDisposable) welches freigibt was im machen der WebView2 zu berücksichtigen ist.</returns>
    public async Task<Token> Get(Action<WebView2> addToUiTree, Func<WebView2,Task> onInitialized = null, Action<WebView2> onRelease = null)
    {
        // Checked before touching the queue, because Dispose sets the queue to null.
        VerifyAccessAndNotDisposed();

        var createNew = !_availableInstances.Any();
        var instance = createNew ? Create() : _availableInstances.Dequeue();
        // The control is attached to the UI before any initialization is awaited.
        addToUiTree(instance);
        var token = new Token(this, instance);
        var info = new Info(token, onRelease);
        if (createNew)
            await InitAfterCreate(instance);
        // Unlike InitAfterCreate, this runs on every Get, for reused controls as well as new ones.
        await (onInitialized?.Invoke(token.WebView) ?? Task.CompletedTask);
        // Tracking starts only after both awaits succeed. If initialization throws, the control is
        // neither tracked nor queued.
        _usedInstances.Add(info);
        return token;
    }

    public void Release(Token poolToken)
    {
        VerifyAccessAndNotDisposed();
        // SelectTuple pairs each Info (Item1) with its still-live Token (Item2). Entries whose
        // Token was collected are dropped. The split then separates entries matching poolToken
        // from the others, and only the others stay tracked.
        var (alive, toClean) = _usedInstances
            .SelectTuple(x=> x.Token.TryGetTarget(out var token) ? token : null)
            .Where(x => x.Item2 != null)
            .ToList()
            .SplitBy(x=>x.Item2 == poolToken);
        _usedInstances = toClean.Select(x => x.Item1).ToList();
        if (alive.Any())
        {
            // Only the first matching entry's callback runs.
            var wv = alive.First().Item1;
            try
            {
                wv.OnRelease?.Invoke(poolToken.WebView);
                // The control is re-queued only after its callback finishes without throwing. If
                // the callback throws, the control stays out of the pool.
                _availableInstances.Enqueue(poolToken.WebView);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while processing OnRelease (or putting it back into the pool) therefore it is removed from the pool.");
            }
        }
        else
        {
            // This happens when the Token was already released or was never tracked, for example
            // because initialization in Get failed.
            _logger.LogWarning("Token was released to pool which was not part of the _usedInstances.");
        }
    }

    /// <summary>
    /// Represents one loan. Disposing it on the dispatcher thread returns the WebView to the pool.
    /// </summary>
    public sealed class Token : DispatcherObject, IDisposable
    {
        private readonly WebView2Pool _pool;
        /// <summary>
        /// The control on loan, valid until this Token is disposed.
        /// </summary>
        public readonly WebView2 WebView;
        private bool _disposed;
        /// <summary>
        /// DO NOT USE! Just for internal usage!
        /// </summary>
        [Obsolete("DO NOT USE! Just for internal usage!")]
        internal Token(WebView2Pool pool, WebView2 wv)
        {
            _pool = pool ?? throw new ArgumentNullException(nameof(pool));
            WebView = wv ?? throw new ArgumentNullException(nameof(wv));
        }

        ~Token()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            VerifyAccessAndNotDisposed();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool notFromFinalizer)
        {
            if (_disposed)
                return;
            if (notFromFinalizer)
            {
                // Only an explicit Dispose releases the control. A Token that is finalized without
                // being disposed never returns its WebView to the queue, and its pool entry is
                // simply dropped during a later Release.
                _pool.Release(this);
            }
            _disposed = true;
        }
        private void VerifyAccessAndNotDisposed()
        {
            VerifyAccess();
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }
}
