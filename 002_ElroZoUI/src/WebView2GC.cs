using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using QUAVABEX.Tools;
using QUAVABEX.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Wpf;

namespace ElroZo.UI
{
    public static class WebView2GC
    {
        private static readonly ILogger _logger = ElroZoUIConfig.LoggerFactory.CreateLogger(typeof(WebView2GC));
        private static readonly TimeSpan _timerStartDelay = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan _timerInterval = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Created stopped (infinite due time); it is only started when the first instance is
        /// registered.
        /// </summary>
        private static readonly Timer _watchTimer = new System.Threading.Timer(CheckAndDispose, null, Timeout.InfiniteTimeSpan, _timerInterval);
        private static readonly object _instancesToWatchLck = new object();
        private static ImmutableList<Info> _instancesToWatch = ImmutableList<Info>.Empty;

        /// <summary>
        /// Das <see cref="WebView2"/> muss entsorgt werden sobald <paramref>
        ///         <name>watchForGCed</name>
        ///     </paramref> keine Instanz mehr hat.
        /// <para>
        /// <see cref="WebView2"/> stellt sonst Exceptions bzw. Fehlermeldungen in die Ausgabe.
        /// </para>
        /// </summary>
        public static WebView2 DisposeIfGCed(this WebView2 webView2, object watchForGCed)
        {
            DisposeIfGCedInternal(webView2, watchForGCed);
            return webView2;
        }

        private static void DisposeIfGCedInternal(WebView2 webView2, object watchForGCed)
        {
            var info = new Info(watchForGCed, webView2);
            lock (_instancesToWatchLck)
            {
                _instancesToWatch = _instancesToWatch.Add(info);
                // Each registration pushes the first check back by the full start delay, so
                // frequent registrations postpone it.
                DelayStartTimer();
            }
        }

        private static void CheckAndDispose(object state)
        {
            try
            {
                _logger.LogDebug("CheckAndDispose");
                ImmutableList<Info> instancesToWatchLoc;
                lock (_instancesToWatchLck)
                {
                    if (_instancesToWatch.IsEmpty)
                    {
                        _logger.LogWarning("CheckAndDispose wurde aufgerufen obwohl die Liste leer ist. Durch multi-threading kann dies passieren ist aber die Ausnahme.");
                        StopTimer();
                        return;
                    }
                    // Die Liste kopieren und die alte Liste für neue Mitglieder verfügbar machen
                    instancesToWatchLoc = _instancesToWatch;
                    _instancesToWatch = ImmutableList<Info>.Empty;
                }
                using (new TimeMeasure2(_logger, "GC.Collect", LogLevel.Information))
                {
                    // Speicher der aufgelaufenen toten WebView2-Instanzen freigeben.
                    GC.Collect(4, GCCollectionMode.Forced, true);
                }
                var notGCed = new List<Info>();
                // kann ein WebView2 instanz entsorgt werden?
                foreach (var info in instancesToWatchLoc)
                {
                    if (info.WatchForGCed.Target != null)
                    {
                        // noch mindestens einer hält das WebView2
                        notGCed.Add(info);
                        continue;
                    }

                    // Controls already collected, or whose dispatcher is shutting down, are
                    // skipped without disposal.
                    if (!info.WebView2.TryGetTarget(out var localWebView) || localWebView.Dispatcher.HasShutdownStarted)
                    {
                        continue;
                    }

                    // es darf nicht vom timer-Thread entsorgt werden. Das macht die Exceptions komischerweise sehr unzuverlässig
                    // weder Try/Catch noch das UnhandleExceptionEvent im Dispatcher vom Timer-Thread greifen. :-(
                    localWebView.Dispatcher.InvokeAsync(localWebView.Dispose).Task.FireAndLogException(_logger);
                }
                lock (_instancesToWatchLck)
                {
                    // If nothing was added meanwhile, the survivors become the list; otherwise
                    // they are appended to the new registrations.
                    if (_instancesToWatch.IsEmpty)
                    {
                        // eine Liste komplett zu übernehmen ist effizienter als sie umzukopieren.
                        if (notGCed.Count == instancesToWatchLoc.Count)
                        {
                            // wenn noch keine neuen Instanzen hinzugefügt wurden kann der Code etwas effizienter sein
                            _instancesToWatch = instancesToWatchLoc;
                        }
                        else
                        {
                            _instancesToWatch = notGCed.ToImmutableList();
                        }

                        // The timer stops once nothing is left to watch.
                        if (_instancesToWatch.IsEmpty)
                        {
                            StopTimer();
                        }
                    }
                    else
                    {
                        // es wurden in der noch nicht freigegebenen (lock) Zeit neue Instanzen hinzugefügt.
                        _instancesToWatch = _instancesToWatch.AddRange(notGCed);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Überprüfen ob eine WebView2 Instanz aufgeräumt werden kann.");
            }
        }

        private static void DelayStartTimer()
        {
            // der timer neu starten.
            _watchTimer.Change(_timerStartDelay, _timerInterval);
        }

        private static void StopTimer()
        {
            _logger.LogInformation("Timer wird gestoppt.");
            // Minus one millisecond disables the timer until the next registration.
            _watchTimer.Change(TimeSpan.FromMilliseconds(-1), _timerInterval);
        }

        private readonly struct Info
        {
            public readonly WeakReference WatchForGCed;
            public readonly WeakReference<WebView2> WebView2;

            public Info(object watchForGCed, WebView2 webView2)
            {
                // Both arguments are required; null throws before anything is added to the list.
                WatchForGCed = new WeakReference(watchForGCed ?? throw new ArgumentNullException(nameof(watchForGCed)));
                WebView2 = new WeakReference<WebView2>(webView2 ?? throw new ArgumentNullException(nameof(webView2)));
            }
        }
    }
}
