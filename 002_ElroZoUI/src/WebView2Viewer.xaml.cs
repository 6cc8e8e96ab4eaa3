/*
 * Displays the bound ScanData in a pooled WebView2 control. Displayable types are written under a
 * hash-based name into a per-user cache folder and opened from there, with PDFs shown through a
 * bundled pdf.js viewer when one is found. Other types get an embedded page whose button writes a
 * temporary copy and passes it to the Windows shell. The static constructor prepares the cache,
 * picks the browser and pdf.js folders and configures each pooled control. Loaded borrows a
 * control and Unloaded returns it, while a file watcher feeds writes to the cached file back into
 * the document.
 */
using QUAVABEX.Threading;
using QUAVABEX.UI;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Polly;
using Polly.Retry;
using ScanDAL;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ElroZo.UI
{
    /// <summary>
    /// Interaction logic for WebView2Viewer.xaml
    /// </summary>
    public partial class WebView2Viewer : UserControl
    {
        public const string EDGE_BIN_GLOBAL_DIR = @"C:\ProgramData\Obleza Telnovia\Obleza Digital\Edge";
        public const string EDGE_BIN_LOCAL_DIR = @"Edge";
        public const string EDGE_SETTINGS_DIR_APPDATA = @"Obleza Telnovia\Obleza Digital\Edge";
        /// <summary>
        /// Virtual host name that the pdf.js viewer uses to fetch cached documents; the .invalid
        /// suffix is reserved and never resolves on a real network.
        /// </summary>
        private const string FILE_DOMAIN = "document.client.hd.invalid";
        public const string EDGE_CACHE_DIR_APPDATA = @"Obleza Telnovia\Obleza Digital\Cache";
        /// <summary>
        /// Virtual host name under which the pdf.js folder is served, so the viewer page can load
        /// its scripts.
        /// </summary>
        private const string VIEWER_DOMAIN = "docviewer.client.hd.invalid";
        public const string PDFJS_BASE_DIR = @"pdfjs-dist";
        /// <summary>
        /// Written into SelectedText when the shown file is an image type, where text selection is
        /// not offered.
        /// </summary>
        public const string NO_PDF_SELECTION = "@@NOPDFSELECTION@@";
        /// <summary>
        /// Messages starting with this prefix carry the current selection text posted by the script
        /// injected after navigation.
        /// </summary>
        public const string SELECTION_PREFIX = "@@SELECTION@@:";

        /// <summary>
        /// Every change of Document goes through DocumentPropertyChanged to ShowDocument.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(ScanData), typeof(WebView2Viewer), new PropertyMetadata(null, new PropertyChangedCallback(DocumentPropertyChanged)));

        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(WebView2Viewer), new PropertyMetadata(""));

        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register("SelectedText", typeof(string), typeof(WebView2Viewer), new PropertyMetadata(""));

        private static readonly ILogger? _logger = ElroZoUIConfig.LoggerFactory.CreateLogger<WebView2Viewer>();

        /// <summary>
        /// Per-user folder under roaming AppData where files to display are written and watched;
        /// shared by all instances.
        /// </summary>
        private static readonly string _edgeCachePath;

        /// <summary>
        /// Watches the cached file currently shown, so that writes to it can be reread into the
        /// document.
        /// </summary>
        private readonly FileSystemWatcherWeak _watcher;

        private readonly string _openExternPage;

        /// <summary>
        /// True only when a pdf.js folder was found; then PDFs open in the pdf.js viewer and
        /// selection messages are wired up.
        /// </summary>
        private static readonly bool _usePdfJs;

        private string? _defaultPage;
        private string? _noDocSyncPage;
        private string? _errDocSyncPage;

        /// <summary>
        /// Name of the cached file last shown by ShowFile, or null while a page or nothing is
        /// shown; the watcher compares event names against it.
        /// </summary>
        private string? _currentDocumentName;

        /// <summary>
        /// Stays null when no bundled browser folder exists, which lets WebView2 use the installed
        /// runtime.
        /// </summary>
        private static readonly string? _edgeCurrPath;
        private static readonly string? _pdfJsPath;

        /// <summary>
        /// Shared by all instances, so controls are reused across viewers instead of being created
        /// for each one.
        /// </summary>
        private static readonly WebView2Pool _webView2Pool;

        /// <summary>
        /// Stays null in design mode because OnInitialized returns before building it.
        /// </summary>
        private RetryPolicy? _readFilePolicy;

        /// <summary>
        /// Set only when the open-extern page is shown; it is the document that the page's button
        /// writes out.
        /// </summary>
        private ScanData? _currentScanData;

        private WebView2? _webView;
        /// <summary>
        /// Handle returned by the pool, kept so Unloaded can give the control back.
        /// </summary>
        private WebView2Pool.Token? _webViewToken;

        /// <summary>
        /// Runs once per process before first use, so the cache folder is emptied once per run and
        /// not on each new viewer.
        /// </summary>
        static WebView2Viewer()
        {
            _edgeCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EDGE_CACHE_DIR_APPDATA);
            if (Directory.Exists(_edgeCachePath))
            {
                // Only top-level files are removed, and a file that cannot be deleted (for example
                // one still locked) is silently left in place.
                foreach (var file in Directory.GetFiles(_edgeCachePath))
                {
                    try { File.Delete(file); } catch { }
                }
            }
            else
            {
                Directory.CreateDirectory(_edgeCachePath);
            }
            // The relative folder is resolved against the process's current directory, so the
            // bundled browser is found only when the app runs from its own folder.
            if (Directory.Exists(EDGE_BIN_LOCAL_DIR))
            {
                _edgeCurrPath = Path.GetFullPath(EDGE_BIN_LOCAL_DIR);
                _logger?.LogInformation($"Edge-Installation in HD-Unterverzeichnis gefunden. Verwende Edge-Installation in: {_edgeCurrPath}");

            }
            else if (Directory.Exists(EDGE_BIN_GLOBAL_DIR))
            {
                _edgeCurrPath = EDGE_BIN_GLOBAL_DIR;
                _logger?.LogInformation($"Edge-Installation in globalem HD-Verzeichnis gefunden. Verwende Edge-Installation in: {_edgeCurrPath}");
            }
            else
            {
                _logger?.LogInformation($"Keine eigene Edge-Installation gefunden. Verwende reguläre Edge-Installation des Clients.");
            }

            // Tried first against the current directory and then against the configured
            // installation folder.
            _pdfJsPath = Path.GetFullPath(PDFJS_BASE_DIR);
            if (Directory.Exists(_pdfJsPath))
            {
                _usePdfJs = true;
                _logger?.LogInformation($"Pdf.js-Installation in HD-Unterverzeichnis gefunden. Verwende Pdf.js-Installation in: {_pdfJsPath}");
            }
            else if (!string.IsNullOrWhiteSpace(ElroZoUIConfig.InstallationFolder) && Directory.Exists(Path.Combine(ElroZoUIConfig.InstallationFolder, PDFJS_BASE_DIR)))
            {
                _pdfJsPath = Path.Combine(ElroZoUIConfig.InstallationFolder, PDFJS_BASE_DIR);
                _usePdfJs = true;
                _logger?.LogInformation($"Pdf.js-Installation in HD-Installationsverzeichnis gefunden. Verwende Pdf.js-Installation in: {_pdfJsPath}");
            }
            else
            {
                // Without pdf.js, PDFs are opened by direct navigation to the cached file path.
                _pdfJsPath = null;
                _usePdfJs = false;
                _logger?.LogError(new Exception("Pfad zu Pdf.js wurde nicht gefunden."), "Pfad zu Pdf.js wurde nicht gefunden. Die PDFs werden nur über Basisfunktionalität der WebView angezeigt.");
            }
            // Wenn _usePdfJs auf true gesetzt wurde, wurde bereits das Wurzelverzeichnis von Pdf.js gefunden

            var creationProperties = new CoreWebView2CreationProperties()
            {
                BrowserExecutableFolder = _edgeCurrPath,
                UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EDGE_SETTINGS_DIR_APPDATA)
            };

            // The callback configures each control the pool creates; handlers that concern a
            // single viewer are attached later when a control is handed out.
            _webView2Pool = new(ElroZoUIConfig.LoggerFactory.CreateLogger<WebView2Pool>(), creationProperties, async webView =>
            {
                var webView2 = webView.CoreWebView2;
                // Runs in every new document and posts its URL back; MessageReceived ignores such
                // messages unless they contain the open-extern marker.
                await webView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.postMessage(window.document.URL);");
                // Messages sent from the host appear as alert dialogs; with default dialogs off,
                // these go to CoreWebView2_ScriptDialogOpening.
                await webView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.addEventListener('message', event => alert(event.data));");
                webView2.Settings.AreDevToolsEnabled = false;
                webView2.Settings.IsStatusBarEnabled = false;
                webView2.Settings.IsZoomControlEnabled = false;
                // With default script dialogs disabled, WebView2 raises ScriptDialogOpening
                // instead of showing its own dialog, and the static handler accepts it at once.
                webView2.Settings.AreDefaultScriptDialogsEnabled = false;
                webView2.Settings.AreDefaultContextMenusEnabled = false;
                // The handler is static, so the weak subscription keeps no viewer instance alive.
                WeakEventManager<CoreWebView2, CoreWebView2ScriptDialogOpeningEventArgs>.AddHandler(webView2, nameof(webView2.ScriptDialogOpening), CoreWebView2_ScriptDialogOpening);
                if (_usePdfJs)
                {
                    // Wird benötigt, damit pdf.js js-Dateien laden kann
                    webView2.SetVirtualHostNameToFolderMapping(VIEWER_DOMAIN, _pdfJsPath, CoreWebView2HostResourceAccessKind.Allow);
                    // Maps the cache folder, so the pdf.js viewer can fetch the document over
                    // https from FILE_DOMAIN rather than from a file path.
                    webView2.SetVirtualHostNameToFolderMapping(FILE_DOMAIN, _edgeCachePath, CoreWebView2HostResourceAccessKind.Allow);
                }
            });
        }

        /// <summary>
        /// Holds the viewer only through a weak reference, so the watcher's event subscription does
        /// not keep a discarded viewer alive.
        /// </summary>
        private class FileSystemWatcherWeak
        {
            private readonly FileSystemWatcher _watcher;

            private readonly WeakReference<WebView2Viewer> _webView2ViewerWeak;

            public FileSystemWatcherWeak(WebView2Viewer webView2Viewer)
            {
                _watcher = new FileSystemWatcher();
                // Watches the whole cache folder; the Filter set in ShowFile narrows events to one
                // file name.
                _watcher.Path = _edgeCachePath;
                _watcher.Changed += WatcherChanged;
                _webView2ViewerWeak = new WeakReference<WebView2Viewer>(webView2Viewer);
            }

            public bool EnableRaisingEvents { get => _watcher.EnableRaisingEvents; set => _watcher.EnableRaisingEvents = value; }
            public string Filter { get => _watcher.Filter; set => _watcher.Filter = value; }

            /// <summary>
            /// Called on a thread-pool thread by FileSystemWatcher; once the viewer has been
            /// collected, the next event disposes the watcher.
            /// </summary>
            private void WatcherChanged(object sender, FileSystemEventArgs e)
            {
                if (_webView2ViewerWeak.TryGetTarget(out var webView))
                {
                    webView._watcher_Changed(sender, e);
                    return;
                }
                _watcher.Dispose();
            }
        }

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public string SelectedText { get => (string)GetValue(SelectedTextProperty); set => SetValue(SelectedTextProperty, value); }

        /// <summary>
        /// Runs on every Document change and also from OnInitialized with a null value; a value
        /// that is not a ScanData is shown as null.
        /// </summary>
        protected static void DocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebView2Viewer webViewer)
            {
                webViewer.ShowDocument(e.NewValue as ScanData);
            }
        }

        /// <summary>
        /// Reloads the embedded pages, because the default page depends on whether documents are
        /// allowed.
        /// </summary>
        public void SetDefaultPage(bool documentsAllowed)
        {
            if (documentsAllowed)
            {
                _defaultPage = string.Intern(GetHtmlPage("DefaultPage"));
            }
            else
            {
                _defaultPage = string.Intern(GetHtmlPage("DefaultNotAllowed"));
            }
            _noDocSyncPage = string.Intern(GetHtmlPage("NoDocSyncPage"));
            _errDocSyncPage = string.Intern(GetHtmlPage("ErrDocSyncPage"));

            // _currentDocumentName is null whenever no file was shown through ShowFile, including
            // while a sync or open-extern page is up, so any of these is replaced by the new
            // default page.
            if (_webView != null && _currentDocumentName == null)
            {
                ShowEmptyPage();
            }
        }

        /// <summary>
        /// Starts true so that any navigation not begun by one of the Show methods is cancelled.
        /// </summary>
        private bool _cancelNavigation = true;

        public WebView2Viewer()
        {
            // Created before InitializeComponent, because ShowDocument uses the watcher and may
            // run as soon as properties are set.
            _watcher = new FileSystemWatcherWeak(this);
            InitializeComponent();
            SetDefaultPage(true);

            _openExternPage = string.Intern(GetHtmlPage("OpenExtern"));

            // The control is borrowed only on Loaded, so Document changes before that do nothing
            // and are shown from here.
            Loaded += async (s, e) =>
            {
                try
                {
                    // The pool gets three callbacks: one places the control as Content while
                    // hidden, one attaches the message and navigation handlers, and one removes
                    // exactly the same handlers.
                    _webViewToken = await _webView2Pool.Get(
                        wv =>
                        {
                            wv.Visibility = Visibility.Collapsed; // nicht sehr schön, aber kein verstecktes Fenster, und kein Durchblick beim ersten Zeichnen des Fensters
                            Content = wv;
                        },
                        wv =>
                        {
                            // Weak subscriptions keep the pooled CoreWebView2 from holding this
                            // viewer alive once it has returned the control.
                            WeakEventManager<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>.AddHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.WebMessageReceived), MessageReceived);
                            WeakEventManager<CoreWebView2, CoreWebView2NavigationStartingEventArgs>.AddHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.NavigationStarting), CoreWebView2_NavigationStarting);
                            if (_usePdfJs)
                            {
                                WeakEventManager<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>.AddHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.NavigationCompleted), CoreWebView2_NavigationCompleted);
                            }
                            return Task.CompletedTask;
                        },
                        wv =>
                        {
                            // Must match the registrations above one to one, including the pdf.js
                            // condition, or a reused control would keep calling into this viewer.
                            WeakEventManager<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>.RemoveHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.WebMessageReceived), MessageReceived);
                            WeakEventManager<CoreWebView2, CoreWebView2NavigationStartingEventArgs>.RemoveHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.NavigationStarting), CoreWebView2_NavigationStarting);
                            if (_usePdfJs)
                            {
                                WeakEventManager<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>.RemoveHandler(wv.CoreWebView2, nameof(wv.CoreWebView2.NavigationCompleted), CoreWebView2_NavigationCompleted);
                            }
                        });

                    _webView = _webViewToken.WebView;

                    // Shows whatever Document was bound while no control was available.
                    ShowDocument(Document);

                    // The control is made visible only after the first navigation has been
                    // started.
                    _webView.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, $"Fehler beim Initialisieren der WebView");
                    ErrorText = "Bei der Dokumentenanzeige tritt ein Problem auf.";
                    // Leaves the control empty so that only the error text is left for bindings.
                    Content = null;
                }
            };

            // Returning the token lets another viewer reuse the control; with _webView null,
            // ShowDocument does nothing until the next Loaded.
            Unloaded += (s, e) =>
            {
                _webView = null;
                Content = null;
                if (_webViewToken != null)
                {
                    _webView2Pool.Release(_webViewToken);
                    _webViewToken = null;
                }
            };
        }

        /// <summary>
        /// Starts rundll32 with shell32's OpenAs_RunDLL entry point, which asks the Windows shell
        /// to open the file through its Open With handling.
        /// </summary>
        private static void openWith(string file)
        {
            Process proc = new Process();
            var startInfo = new ProcessStartInfo("rundll32.exe");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            // The path is appended without quotes after the entry point name.
            startInfo.Arguments = "shell32.dll ,OpenAs_RunDLL " + file;
            proc.StartInfo = startInfo;

            proc.Start();
        }

        /// <summary>
        /// Receives the injected URL posts, selection texts from the pdf.js script, and the click
        /// message from the open-extern page.
        /// </summary>
        private void MessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var message = e.TryGetWebMessageAsString();
            if (!string.IsNullOrEmpty(message))
            {
                // Matches the marker anywhere in the string, not only as the whole message.
                if (message.Contains("openexternclicked"))
                {
                    if (_currentScanData is ScanData scanData)
                    {
                        string tempFile;
                        // Typ is compared case-sensitively; XLS, XLX, DOC and DOX get fixed
                        // extensions, for example XLX becomes "<guid>.xlsx".
                        if (scanData.Typ == "XLS")
                        {
                            tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xls";
                        }
                        else if (scanData.Typ == "XLX")
                        {
                            tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";
                        }
                        else if (scanData.Typ == "DOC")
                        {
                            tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".doc";
                        }
                        else if (scanData.Typ == "DOX")
                        {
                            tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".docx";
                        }
                        else
                        {
                            // Any other type becomes the lowercased extension, for example "PDF"
                            // gives "<guid>.pdf"; a null type leaves no extension.
                            tempFile = Path.GetTempPath() + Guid.NewGuid().ToString();
                            if (scanData.Typ != null)
                            {
                                tempFile += "." + scanData.Typ.ToLower();
                            }
                        }
                        try
                        {
                            // Guards the temp path the same way as the cache path in ShowFile, so
                            // a type containing path parts cannot place the file outside the temp
                            // folder.
                            if (!IsInsideFolder(Path.GetTempPath(), tempFile))
                            {
                                throw new InvalidOperationException("Ungültiger Dateiname für das Dokument.");
                            }
                            // Writes ImageBytes, not ImageBytesDisplay, which is what ShowFile
                            // uses.
                            File.WriteAllBytes(tempFile, scanData.ImageBytes);
                            // The copy is made read-only before it is handed to an external
                            // program.
                            File.SetAttributes(tempFile, FileAttributes.ReadOnly);
                            openWith(tempFile);
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogError(ex, $"Fehler beim Öffnen der Datei.");
                        }
                    }
                }
                else if (message.StartsWith(SELECTION_PREFIX))
                {
                    // For example "@@SELECTION@@:abc" sets SelectedText to "abc"; every occurrence
                    // of the prefix in the message is removed.
                    SelectedText = message.Replace(SELECTION_PREFIX, "");
                }
            }
        }

        /// <summary>
        /// Setting this triggers DocumentPropertyChanged and so redisplays the control.
        /// </summary>
        public ScanData? Document { get => (ScanData)GetValue(DocumentProperty); set => SetValue(DocumentProperty, value); }

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                // In the designer neither the retry policy nor the initial display is set up.
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    return;
                }
                // Retries a read that fails with IOException up to five times after waits of 100,
                // 200, 300, 400 and 500 ms, roughly 1.5 s in total, which gives the writing
                // program time to release the file.
                _readFilePolicy = Policy
                    .Handle<IOException>()
                    .WaitAndRetry(5, i => TimeSpan.FromMilliseconds(i * 100));
                // Passes a null NewValue, so ShowDocument gets null, and it returns at once while
                // no control has been borrowed yet.
                DocumentPropertyChanged(this, new DependencyPropertyChangedEventArgs(DocumentProperty, null, null));
            }
            catch (Exception)
            {
                ErrorText = "Bei der Dokumentenanzeige tritt ein Problem auf.";
            }
        }

        // https://github.com/MicrosoftEdge/WebView2Feedback/issues/1039#issuecomment-828844982
        private static void CoreWebView2_ScriptDialogOpening(object? sender, CoreWebView2ScriptDialogOpeningEventArgs e)
        {
            // Accepts every script dialog at once, so the alerts raised by the injected message
            // listener finish without any visible dialog.
            e.Accept();
        }

        /// <summary>
        /// The chosen display depends on the sync markers in NAR first, then on whether display
        /// bytes exist, and finally on Typ; any exception is logged and not rethrown.
        /// </summary>
        private void ShowDocument(ScanData? document)
        {
            // ScanData.Typ ist eigentlich immer Großbuchstabe, daher wird nicht ignoreCase benutzt.
            // XLT, XLSX und XLSM ist kein Microsoft-Support mehr und bei XLTX lässt keine Preview machen.
            // MS-Support: https://support.microsoft.com/de-de/windows/microsoft-support-f%C3%BCr-das-dateiformat-excel-3-0-und-excel-4-0-dcee9ec0-b400-208c-9c6c-e9d9f9e11a71
            try
            {
                _logger?.LogTrace($"DocumentPropertyChanged {document?.Filename ?? "-1"}");
                // Before Loaded has borrowed a control, nothing is shown; the Loaded handler calls
                // this method again.
                if (_webView == null) return;
                if (document != null)
                {
                    _logger?.LogDebug(new StringBuilder()
                            .Append("ShowDocument: ")
                            .Append("Dokument-Typ: ").Append(document.Typ ?? "NULL")
                            .Append(" / Dokument-Filename: ").Append(document.Filename ?? "NULL")
                            .ToString());
                }

                // Clearing the name and stopping the watcher first means only ShowFile turns
                // watching back on, so pages are never watched.
                _currentDocumentName = null;
                _watcher.EnableRaisingEvents = false;

                // The sync markers are checked before the bytes, so a document with such a marker
                // gets the sync page even when it has bytes.
                if (document?.NAR == "@@NO_SYNC@@")
                {
                    // Nach der Migration von Dokumenten zur Cloud gibt es noch keine Kopien der Dokumente auf dem Client.
                    // Daher wird hier eine Seite angezeigt, die dem Benutzer Infos gibt.
                    // DocSync des Clients sollte sich aber auch bald aktualisieren
                    ShowNoDocSyncPage(false);
                }
                else if (document?.NAR == "@@ERR_SYNC@@")
                {
                    // Same as the no-sync case but with the error page.
                    ShowNoDocSyncPage(true);
                }
                else if ((document?.ImageBytesDisplay?.Length ?? 0) == 0)
                {
                    // Null document, null bytes and zero-length bytes all lead to the default
                    // page.
                    ShowEmptyPage();
                }
                else
                {
                    // A null Typ falls to the default branch and so gets the open-extern page.
                    switch (document?.Typ?.ToLower())
                    {
                        case "pdf":
                        case "txt":
                        case "gif":
                        case "jpg":
                        case "jpeg":
                        case "png":
                        case "bmp":
                        case "bst":
                            // Diese Typen sind so direkt in WebView2 anzeigbar
                            ShowFile(document);
                            break;
                        // Every type not listed, such as DOC or XLS, gets the open-extern page,
                        // from which MessageReceived writes and opens a temporary copy.
                        default:
                            // Diese Typen muss man erst in den fremden Programmen öffnen
                            // Die komplette HTML-Seite darf nicht in WebView angezeigt werden, da es dann auch Skripte ausführt
                            ShowOpenExtern(document);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, $"Fehler beim Anzeigen des Dokuments.");
            }
        }

        private void ShowOpenExtern(ScanData scanData)
        {
            if (_webView == null)
            {
                throw new InvalidOperationException("webView is not ready.");
            }
            // Allows exactly this one navigation; NavigationStarting sets the flag back.
            _cancelNavigation = false;

            string html = _openExternPage;

            if (!string.IsNullOrEmpty(html))
            {
                _webView.CoreWebView2.NavigateToString(html);
                // Remembered only when the page was actually navigated to, so the button acts on
                // the document that page belongs to.
                _currentScanData = scanData;
            }
        }

        private void ShowEmptyPage()
        {
            if (_webView == null)
            {
                throw new InvalidOperationException("webView is not ready.");
            }
            // If the default page is empty, the flag stays false and lets the next navigation
            // through.
            _cancelNavigation = false;
            if (!string.IsNullOrEmpty(_defaultPage))
            {
                _webView.CoreWebView2.NavigateToString(_defaultPage);
            }
        }

        private void ShowNoDocSyncPage(bool forError)
        {
            if (_webView == null)
            {
                throw new InvalidOperationException("webView is not ready.");
            }
            // Both pages share the single-navigation flag; forError picks the error page over the
            // not-yet-synced page.
            _cancelNavigation = false;
            if (forError)
            {
                if (!string.IsNullOrEmpty(_errDocSyncPage))
                {
                    _webView.CoreWebView2.NavigateToString(_errDocSyncPage);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_noDocSyncPage))
                {
                    _webView.CoreWebView2.NavigateToString(_noDocSyncPage);
                }
            }
        }

        /// <summary>
        /// Throws when no control is borrowed or the file name would leave the cache; ShowDocument
        /// catches and logs both cases.
        /// </summary>
        private void ShowFile(ScanData document)
        {
            if (_webView == null)
            {
                throw new InvalidOperationException("webView is not ready.");
            }

            // Removing before adding keeps a single subscription when the same document is shown
            // again after a byte update.
            WeakEventManager<ScanData, PropertyChangedEventArgs>.RemoveHandler(document, nameof(document.PropertyChanged), ImageBytesDisplayChanged);
            WeakEventManager<ScanData, PropertyChangedEventArgs>.AddHandler(document, nameof(document.PropertyChanged), ImageBytesDisplayChanged); // Falls im Preview-Modus neue Bytes kommen
            string hashString;
            // The hash of the display bytes makes the file name depend on content, so unchanged
            // bytes reuse the cached file and new bytes give a new one.
            using (SHA1CryptoServiceProvider sha1 = new())
            {
                hashString = Convert.ToBase64String(sha1.ComputeHash(document.ImageBytesDisplay!));
                // A SHA-1 digest gives 28 Base64 characters; slash and plus become underscores so
                // the text is valid in a file name, and only the first 8 or 16 characters are
                // used.
                hashString = hashString.Replace("/", "_");
                hashString = hashString.Replace("+", "_");

            }
            string filename;
            if (document.Filename == null)
            {
                // Without a file name, the 16-character hash prefix gives for example
                // "Dokument_<16 chars>.pdf"; Typ must not be null here, which holds because only
                // listed types reach ShowFile.
                filename = "Dokument_" + hashString.Substring(0, 16) + "." + document.Typ!.ToLower();
            }
            else
            {
                // With a name, for example Filename "scan" and Typ "PNG" give "scan_<8
                // chars>.png".
                filename = document.Filename + "_" + hashString.Substring(0, 8) + "." + document.Typ!.ToLower();
            }
            var filepath = Path.Combine(_edgeCachePath, filename);
            // A Filename that is rooted or contains ".." would make Path.Combine resolve outside
            // the cache folder, and the check rejects it.
            if (!IsInsideFolder(_edgeCachePath, filepath))
            {
                throw new InvalidOperationException("Ungültiger Dateiname für das Dokument.");
            }

            // An existing file with the same name already holds the same bytes, so it is not
            // rewritten; CreateNew would fail if it appeared in between.
            if (!File.Exists(filepath))
            {
                using (var outStream = File.Open(filepath, FileMode.CreateNew, FileAccess.Write))
                {
                    outStream.Write(document.ImageBytesDisplay!, 0, document.ImageBytesDisplay!.Length);
                    outStream.Flush();
                    outStream.Close();
                }
            }
            _currentDocumentName = filename;

            // The watcher now reports only this file name, and _watcher_Changed checks the name
            // again.
            _watcher.Filter = _currentDocumentName;
            _watcher.EnableRaisingEvents = true;

            bool pdfJs = false;
            // PDF and text leave SelectedText empty, ready to receive selections, and the listed
            // image types get the no-selection marker.
            switch (document.Typ?.ToLower())
            {
                case "pdf":
                    // PDFs go to pdf.js only when it was found; otherwise they are navigated to
                    // directly like the other types.
                    pdfJs = _usePdfJs;
                    SelectedText = string.Empty;
                    break;
                case "txt":
                    SelectedText = string.Empty;
                    break;
                default:
                    SelectedText = NO_PDF_SELECTION;
                    break;
            }

            try
            {
                // Allows the single navigation below; the flag resets in NavigationStarting.
                _cancelNavigation = false;
                if (pdfJs)
                {
                    // The file URL is escaped twice: the file name inside the URL and then the
                    // whole URL as the viewer's file query value, so characters such as "&" or
                    // spaces in the name survive the query.
                    _webView.CoreWebView2.Navigate($@"https://{VIEWER_DOMAIN}/web/viewer.html?file=" + Uri.EscapeDataString($@"https://{FILE_DOMAIN}/" + Uri.EscapeDataString(filename)));
                }
                else
                {
                    // Without pdf.js the control is navigated to the local path of the cached
                    // file.
                    _webView.CoreWebView2.Navigate(filepath);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, $"Fehler beim Navigieren für das Anzeigen einer Datei.");
            }
        }

        /// <summary>
        /// PropertyChanged may be raised off the UI thread, so the work is moved to the dispatcher
        /// and any exception is logged rather than thrown.
        /// </summary>
        private void ImageBytesDisplayChanged(object? sender, PropertyChangedEventArgs e) => TaskTools.FireAndLogException(Dispatcher.ExecOrInvokeAsync(() =>
        {
            // Handlers can remain on documents that were shown earlier, so changes from anything
            // but the bound Document are ignored.
            if (sender != Document) return;
            if (e.PropertyName == nameof(ScanData.ImageBytesDisplay))
            {
                ShowDocument(Document);
            }
        }), _logger, nameof(ImageBytesDisplayChanged));

        /// <summary>
        /// Trace: ShowFile sets the flag false, its Navigate raises this event and is allowed, and
        /// the flag becomes true again; a later link click or script navigation is then cancelled
        /// until the next Show method runs.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Die WebView-Seiten führen Javascript-Code aus.
            // Wenn der Text-Code nicht für die Anzeige oder sonstigen Zwecke genutzt wird,
            // wird dieser nur genutzt, um zu prüfen, ob der Javascript-Code funktioniert.
            // Dann dürften nur die Navigations-Befehle aus dem Javascript-Code ausgeführt werden, 
            // Navigation soll also nur mit Flag _cancelNavigation ausgerufen werden.
            e.Cancel = _cancelNavigation;
            // Wenn die Navigation abgebrochen wird, wird durch dieses Ereignis nicht nochmal ein neues Dokument vom Javascript-Code navigiert.
            // Nur schon bestehende Navigation beim Start von NavigateToString kann fehlschlagen, aber das ist da auch ok.
            _cancelNavigation = true;
        }

        /// <summary>
        /// Wired up only when pdf.js is used, and after each completed navigation it installs a
        /// handler that posts the selection text with the prefix MessageReceived expects.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            await _webView!.CoreWebView2.ExecuteScriptAsync(@"document.onselectionchange = () => {window.chrome.webview.postMessage('@@SELECTION@@:' + document.getSelection().toString());};");
        }

        /// <summary>
        /// Runs on the watcher's thread; it reads the file there and hands only the update of
        /// Document to the dispatcher.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // A change to any other file in the cache folder is ignored, even if the filter let it
            // through.
            if (e.Name != _currentDocumentName)
            {
                return;
            }
            // Reading and the dispatcher call are retried together on IOException using the policy
            // built in OnInitialized.
            var policyResult = _readFilePolicy!.ExecuteAndCapture(() =>
            {
                var outBytes = File.ReadAllBytes(Path.Combine(_edgeCachePath, _currentDocumentName));
                Dispatcher.ExecOrInvoke(() =>
                {
                    Document!.Update(outBytes);
                });
            });
            // After the retries run out, the last exception is logged and the document keeps its
            // previous bytes.
            if (policyResult.Outcome != OutcomeType.Successful)
            {
                _logger?.LogError(policyResult.FinalException, $"Dokument {_currentDocumentName} konnte nicht gespeichert werden.");
            }
        }

        /// <summary>
        /// Both paths are made absolute before the comparison, and the base always gets a trailing
        /// separator.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Example: base "C:\Temp" becomes "C:\Temp\", so "C:\Temp2\a" does not match, which a
            // plain prefix test on "C:\Temp" would accept.
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // The comparison ignores case, as Windows paths do.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private string GetHtmlPage(string Name)
        {
            var myAssembly = Assembly.GetExecutingAssembly();
            // For example, Name "OpenExtern" gives the resource "ElroZo.UI.Html.OpenExtern.html"
            // in the assembly that holds this control.
            var resource = string.Concat(nameof(ElroZo) + '.' + nameof(UI), ".", "Html" + '.', Name, ".html");
            // Name must match an embedded resource "ElroZo.UI.Html.<Name>.html"; otherwise
            // the stream is null and the reader throws.
            using (Stream defaultStream = myAssembly.GetManifestResourceStream(resource))
            {
                using (StreamReader textStream = new StreamReader(defaultStream))
                {
                    return textStream.ReadToEnd();
                }
            }
        }
    }
}
