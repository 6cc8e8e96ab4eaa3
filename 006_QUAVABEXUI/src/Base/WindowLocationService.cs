using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Win32Api;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Base
{
    /// <inheritdoc cref="IWindowLocationService"/>
    /// <summary>
    /// Basisklasse für einen <see cref="IWindowLocationService"/>.
    /// Bei Restore wird außer in Sonderfällen die Position stets auf manuell gesetzt.
    /// </summary>
    public abstract class WindowLocationService : IWindowLocationService
    {
        // Callbacks
        private readonly Func<bool> _isEnabledCallback;
        private readonly Func<LocationInfo, LocationInfo> _filterPostLoadLocationInfoCallback;
        private readonly Func<LocationInfo> _fallbackLoadLocationInfoCallback;
        private readonly Func<LocationInfo, LocationInfo> _filterPreStoreLocationInfoCallback;

        /// <summary>
        /// Logger für die Fehlersuche
        /// </summary>
        private readonly ILogger _logger = BDSUILog.LoggerFactory.CreateLogger<WindowLocationService>();

        /// <summary>
        /// Struktur, um die Informationen mit denen das Fenster wiederhergestellt wird zu kapseln.
        /// </summary>
        public readonly struct LocationInfo : IEquatable<LocationInfo>
        {
            /// <summary>
            /// Left Position
            /// </summary>
            public int? Left { get; }

            /// <summary>
            /// Top Position
            /// </summary>
            public int? Top { get; }

            /// <summary>
            /// Breite
            /// </summary>
            public int? Width { get; }

            /// <summary>
            /// Höhe
            /// </summary>
            public int? Height { get; }

            /// <summary>
            /// Maximiert
            /// </summary>
            public bool? Maximized { get; }

            /// <summary>
            /// Konstruktor
            /// </summary>
            /// <param name="left">Linke Koordinate</param>
            /// <param name="top">Obere Koordinate</param>
            /// <param name="width">Breite</param>
            /// <param name="height">Höhe</param>
            /// <param name="maximized">Maximiert?</param>
            public LocationInfo(int? left, int? top, int? width, int? height, bool? maximized)
            {
                Left = left;
                Top = top;
                Width = width;
                Height = height;
                Maximized = maximized;
            }

            /// <summary>
            /// True, wenn alle Felder null sind
            /// </summary>
            public bool AreAllNull => !Left.HasValue && !Top.HasValue && !Width.HasValue && !Height.HasValue && !Maximized.HasValue;

            /// <summary>
            /// Setzt die X und Y Position
            /// </summary>
            /// <param name="left">Linke-Koordinate</param>
            /// <param name="top">Obere-Koordinate</param>
            /// <returns></returns>
            public LocationInfo SetPosition(int? left, int? top)
                => new(
                    left,
                    top,
                    Width,
                    Height,
                    Maximized);

            /// <summary>
            /// Setzt die Breite
            /// </summary>
            /// <param name="width">Breite</param>
            /// <returns></returns>
            public LocationInfo SetWidth(int? width)
                => new(
                    Left,
                    Top,
                    width,
                    Height,
                    Maximized);

            /// <summary>
            /// Setzt die Höhe
            /// </summary>
            /// <param name="height">Höhe</param>
            /// <returns></returns>
            public LocationInfo SetHeight(int? height)
                => new(
                    Left,
                    Top,
                    Width,
                    height,
                    Maximized);

            /// <summary>
            /// Setzt maximiert
            /// </summary>
            /// <param name="maximized">Maximiert?</param>
            /// <returns></returns>
            public LocationInfo SetMaximized(bool? maximized)
                => new(
                    Left,
                    Top,
                    Width,
                    Height,
                    maximized);

            /// <summary>
            /// Verkleinert dies um <paramref name="value"/>, bspw. um den Rand des Fensters nicht miteinzubeziehen.
            /// </summary>
            /// <param name="value">Wert um den verkleinert werden soll.</param>
            /// <returns>Neue LocationInfo</returns>
            public LocationInfo Deflate(int value)
                => new(
                    Left != null ? Left + value : null,
                    Top != null ? Top + value : null,
                    Width != null ? Math.Max(0, Width.Value - (2 * value)) : null,
                    Height != null ? Math.Max(0, Height.Value - (2 * value)) : null,
                    Maximized);

            public override string ToString()
                => string.Join(
                    ";",
                    new object[] { Left, Top, Width, Height, Maximized }
                        .Select(x => x?.ToString() ?? "-"));

            #region IEquatable Implementierung

            /// <inheritdoc />
            public bool Equals(LocationInfo other)
                => Left == other.Left && Top == other.Top && Width == other.Width && Height == other.Height && Maximized == other.Maximized;

            /// <inheritdoc />
            public override bool Equals(object obj)
                => obj is LocationInfo info && Equals(info);

            /// <inheritdoc />
            public override int GetHashCode()
            {
                // Overflow in the multiply-xor chain is intended to wrap rather than throw in
                // checked builds.
                unchecked
                {
                    // A null field hashes to 0, so null and a value whose hash is 0 collide but
                    // Equals still tells them apart.
                    var hashCode = Left.GetHashCode();
                    hashCode = (hashCode * 397) ^ Top.GetHashCode();
                    hashCode = (hashCode * 397) ^ Width.GetHashCode();
                    hashCode = (hashCode * 397) ^ Height.GetHashCode();
                    hashCode = (hashCode * 397) ^ Maximized.GetHashCode();
                    return hashCode;
                }
            }

            /// <inheritdoc />
            public static bool operator ==(LocationInfo left, LocationInfo right)
                => left.Equals(right);

            /// <inheritdoc />
            public static bool operator !=(LocationInfo left, LocationInfo right)
                => !left.Equals(right);

            #endregion IEquatable Implementierung
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="window">Das Fenster, welches verwaltet werden soll.</param>
        /// <param name="isEnabledCallback">Callback, um zu bestimmen, ob ein <see cref="WindowLocationService"/> für ein Fenster aktiviert sein soll. Wenn nicht angegeben werden automatisch nur die Positionen des Anwendungsfensters gespeichert. Dialoge bspw. bleiben außen vor.</param>
        /// <param name="filterPostLoadLocationInfoCallback">Callback, um die geladenen Werte vor der Wiederherstellung zu filtern. Wenn nicht angegeben wird keine Filterung vorgenommen.</param>
        /// <param name="fallbackLoadLocationInfoCallback">Callback, um Standardwerte beim Wiederherstellen zu laden, falls beim Wiederherstellen die Bildschirmkoordinaten des Fensters nicht komplett im sichtbaren Bereich aller Monitore liegen. Wenn nicht angegeben wird der normale Windows Standardwert verwendet.</param>
        /// <param name="filterPreStoreLocationInfoCallback">Callback, um die gesammelten Werte vor der Speicherung zu filtern. Wenn nicht angegeben wird keine Filterung vorgenommen.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public WindowLocationService(
            Window window,
            Func<bool> isEnabledCallback = null,
            Func<LocationInfo, LocationInfo> filterPostLoadLocationInfoCallback = null,
            Func<LocationInfo> fallbackLoadLocationInfoCallback = null,
            Func<LocationInfo, LocationInfo> filterPreStoreLocationInfoCallback = null)
        {
            Window = window ?? throw new ArgumentNullException(nameof(window));
            _isEnabledCallback = isEnabledCallback ?? IsEnabledCallbackDefault;
            _filterPostLoadLocationInfoCallback = filterPostLoadLocationInfoCallback ?? FilterLocationInfoCallbackDefault;
            _fallbackLoadLocationInfoCallback = fallbackLoadLocationInfoCallback ?? FallbackLoadLocationInfoCallbackDefault;
            _filterPreStoreLocationInfoCallback = filterPreStoreLocationInfoCallback ?? FilterLocationInfoCallbackDefault;

            WasAlreadyRestored = false;
        }

        /// <inheritdoc />
        public bool WasAlreadyRestored { get; private set; }

        /// <summary>
        /// Logger, welcher das Funktionieren des Services protokolliert
        /// </summary>
        protected ILogger Logger => _logger;

        /// <summary>
        /// Lädt die zuletzt gesicherten Informationen und eine Teilmenge davon wird mit dem Fenster wiederhergestellt.
        /// </summary>
        public void RestoreWindowLocation()
        {
            // Set before the enabled check, so it reports that a restore was attempted even when
            // nothing was applied.
            WasAlreadyRestored = true;

            if (!_isEnabledCallback())
            {
                _logger.LogInformation($"RestoreWindowLocation(Window='{Window.GetType().Name}') nicht aktiviert.");
                return;
            }

            var loadedLocationInfo = LoadLocationInfo();

            var filteredLocationInfo = _filterPostLoadLocationInfoCallback(loadedLocationInfo);

            // The fallback is fetched on every restore, even when it ends up unused.
            var fallbackLocationInfo = _fallbackLoadLocationInfoCallback();

            _logger.LogDebug($"RestoreWindowLocation(Window='{Window.GetType().Name}') Geladene Werte: ({loadedLocationInfo}), " +
                            $"Gefilterte Werte: ({filteredLocationInfo}), Fallback Werte: ({fallbackLocationInfo})");

            // The check runs on the filtered values, so a filter can make an otherwise off-screen
            // location valid or blank it out to force the fallback.
            if (IsLocationInfoValid(filteredLocationInfo))
            {
                ApplyToWindow(filteredLocationInfo);
            }
            else
            {
                ApplyToWindow(fallbackLocationInfo);
            }
        }

        /// <summary>
        /// Sammelt die Informationen des Fensters und speichert diese.
        /// </summary>
        public void SaveWindowLocation()
        {
            if (!_isEnabledCallback())
            {
                _logger.LogInformation($"SaveWindowLocation(Window='{Window.GetType().Name}') nicht aktiviert.");
                return;
            }

            var locationInfo = GetFromWindow();

            var filteredLocationInfo = _filterPreStoreLocationInfoCallback(locationInfo);

            _logger.LogDebug($"SaveWindowLocation(Window='{Window.GetType().Name}') Fenster Werte: ({locationInfo}), " +
                             $"Gefilterte Werte: ({filteredLocationInfo})");

            StoreLocationInfo(filteredLocationInfo);
        }

        #region Abstraktion

        /// <summary>
        /// Lädt die zuletzt gesammelten Informationen
        /// </summary>
        protected abstract LocationInfo LoadLocationInfo();

        /// <summary>
        /// Speichert die Informationen
        /// </summary>
        /// <param name="info">Informationen, die gespeichert werden sollen</param>
        protected abstract void StoreLocationInfo(LocationInfo info);

        #endregion Abstraktion

        #region Fenster

        /// <summary>
        /// Das Fenster welches von diesem <see cref="WindowLocationService"/> verwaltet wird.
        /// </summary>
        protected Window Window { get; }

        /// <summary>
        /// Wendet die Informationen auf das Fenster an.
        /// </summary>
        /// <param name="info">Anzuwendende Informationen</param>
        protected virtual void ApplyToWindow(LocationInfo info)
        {
            // Nothing is changed for an all-null info, which keeps the default
            // WindowStartupLocation; the default fallback is all-null and so leaves the window
            // where Windows puts it.
            if (info.AreAllNull)
            {
                return;
            }

            _logger.LogInformation($"ApplyToWindow(Window='{Window.GetType().Name}') Folgende Werte werden angewandt: ({info})");

            // Left and Top are ignored unless the startup location is Manual, so this must come
            // before setting them.
            if (Window.WindowStartupLocation != WindowStartupLocation.Manual)
            {
                Window.WindowStartupLocation = WindowStartupLocation.Manual;
            }

            if (info.Left.HasValue)
            {
                Window.Left = info.Left.Value;
            }

            if (info.Top.HasValue)
            {
                Window.Top = info.Top.Value;
            }

            if (info.Width.HasValue)
            {
                Window.Width = info.Width.Value;
            }

            if (info.Height.HasValue)
            {
                Window.Height = info.Height.Value;
            }
            // WindowState is set after the bounds so that the restored size becomes the size the
            // window returns to when un-maximized.
            if (info.Maximized.HasValue)
            {
                Window.WindowState = info.Maximized.Value ? WindowState.Maximized : WindowState.Normal;
            }
        }

        /// <summary>
        /// Sammelt die LocationInfo vom Fenster
        /// </summary>
        /// <returns>Gesammelte LocationInfos</returns>
        protected virtual LocationInfo GetFromWindow()
        {
            try
            {
                var handle = new WindowInteropHelper(Window).Handle;

                var placement = new Win32.WINDOWPLACEMENT();
                // GetWindowPlacement requires length to be set to the structure size before the
                // call.
                placement.length = Marshal.SizeOf(placement);

                Win32.GetWindowPlacement(handle, ref placement);

                var rect = placement.rcNormalPosition;

                // The placement rectangle is the restored (non-maximized) bounds in device pixels,
                // so a maximized window still stores the size it returns to.
                var px = rect.Left;
                var py = rect.Top;
                var pwidth = rect.Width;
                var pheight = rect.Height;

                // CompositionTarget is null before the window has a handle or after it is closed;
                // an all-null LocationInfo is returned so the store receives nothing usable
                // instead of zeros.
                var target = HwndSource.FromHwnd(handle)?.CompositionTarget;

                if (target == null)
                {
                    _logger.LogError($"GetFromWindow(Window='{Window.GetType().Name}') hwndSource oder compositionTarget ist null.");
                    return new LocationInfo();
                }

                // Converts device pixels to WPF device-independent units so the stored values
                // match Window.Left/Top/Width/Height; at 150% scaling a 1500 px width becomes
                // 1000.
                var dpiTransform = target.TransformFromDevice;
                var location = dpiTransform.Transform(new Point(px, py));
                // Width and height are transformed as a point, which works only because
                // TransformFromDevice is a pure scale here; a translation in the matrix would skew
                // the size.
                var size = dpiTransform.Transform(new Point(pwidth, pheight));

                // Casting to int truncates fractional units, so a value like 333.7 is stored as
                // 333.
                return new LocationInfo((int)location.X, (int)location.Y, (int)size.X, (int)size.Y,
                    Window.WindowState == WindowState.Maximized);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"GetFromWindow(Window='{Window.GetType().Name}') Exception aufgetreten.");
                // Any failure yields an all-null LocationInfo, which ApplyToWindow later ignores
                // and IsLocationInfoValid rejects.
                return new LocationInfo();
            }
        }

        /// <summary>
        /// Die Standardberechnung, ob eine <see cref="LocationInfo"/> zum Wiederherstellen verwendet werden soll.
        /// Die Standardberechnung ist: Wenn alle Wiederherstellungspunkte (Linke Koordinate, Obere Koordinate, Rechte Koordinate(Linke + Breite), Obere Koordinate(Untere + Höhe)) in dem sichtbaren Bereich über alle Monitore sind, wird wiederhergestellt.
        /// </summary>
        /// <param name="info">Die wiederherzustellenden Informationen</param>
        /// <returns>True, wenn die Informationen wiederhergestellt werden sollen.</returns>
        private bool IsLocationInfoValid(LocationInfo info)
        {
            // An all-null info is treated as invalid so the fallback is applied instead.
            if (info.AreAllNull)
            {
                return false;
            }

            // Inset anlegen, um den Rand des Fensters nicht mit einzubeziehen, damit min. ein 20x20 Fenster links oben angezeigt wird.
            var deviation = info.Deflate(20);

            var restorePoints = new List<Point>();
            // Without both Left and Top no corner is added, the list stays empty and the loop
            // below accepts the info as valid.
            if (deviation.Left.HasValue && deviation.Top.HasValue)
            {
                // Obere Koordinaten
                restorePoints.Add(new Point(deviation.Left.Value, deviation.Top.Value));

                // For a maximized window only the top-left corner is checked, since its stored
                // size is the restored size and not what will be shown.
                if (deviation.Maximized != true)
                {
                    if (deviation.Width.HasValue)
                    {
                        restorePoints.Add(new Point(deviation.Left.Value + deviation.Width.Value, deviation.Top.Value));
                    }

                    if (deviation.Height.HasValue)
                    {
                        restorePoints.Add(new Point(deviation.Left.Value, deviation.Top.Value + deviation.Height.Value));
                    }

                    if (deviation.Width.HasValue && deviation.Height.HasValue)
                    {
                        restorePoints.Add(new Point(deviation.Left.Value + deviation.Width.Value, deviation.Top.Value + deviation.Height.Value));
                    }
                }
            }

            // The virtual screen is the bounding box of all monitors, so a point in a gap between
            // monitors of different sizes can still count as visible.
            var screensBounds = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

            _logger.LogDebug($"IsLocationInfoValid(Window='{Window.GetType().Name}') " +
                             $"Zu prüfende Werte wurden verkleinert: ({info}) -> ({deviation}). " +
                             $"Zu prüfende Wiederherstellungseckpunkte: ({string.Join(", ", restorePoints)}). " +
                             $"Sichtbarer Bereich: ({screensBounds}).");

            if (Screen.AllScreens.Length > 1)
            {
                var monitorInfos = string.Join(", ", Screen.AllScreens.Select(s => $"(Bounds: {s.Bounds}, WorkingArea: {s.WorkingArea}, Primary: {s.Primary})"));
                _logger.LogDebug(
                    $"IsLocationInfoValid(Window='{Window.GetType().Name}') Mehrere Bildschirme erkannt. Detailinformation: {monitorInfos}");
            }

            foreach (var restorePoint in restorePoints)
            {
                // Rect.Contains includes the edges, so a corner exactly on the virtual screen
                // border is still accepted.
                if (!screensBounds.Contains(restorePoint))
                {
                    _logger.LogDebug(
                        $"IsLocationInfoValid(Window='{Window.GetType().Name}') Wiederherstellungseckpunkt ({restorePoint}) " +
                        "ist nicht im sichtbaren Bereich -> Nicht wiederherstellen!");

                    return false;
                }
            }

            _logger.LogDebug(
                $"IsLocationInfoValid(Window='{Window.GetType().Name}') Alle Wiederherstellungseckpunkte sind im sichtbaren Bereich -> Wiederherstellen!");

            return true;
        }

        /// <summary>
        /// By default only a BaseWindow that is the main window is saved and restored; every other
        /// window is skipped.
        /// </summary>
        private bool IsEnabledCallbackDefault()
            => Window is BaseWindow baseWindow && BaseWindow.IsMainWindow(baseWindow);

        private LocationInfo FilterLocationInfoCallbackDefault(LocationInfo info)
            => info;

        private LocationInfo FallbackLoadLocationInfoCallbackDefault()
            => new LocationInfo();

        #endregion Fenster
    }
}
