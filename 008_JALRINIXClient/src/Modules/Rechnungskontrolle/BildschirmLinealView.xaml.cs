/*
 * Keeps a separate window laid over a host element: its width follows the host's ActualWidth times
 * the zoom factor minus the horizontal margins, and its Top is stored as an offset from the host's
 * screen top. The constructor sizes and places the window, then hooks host Loaded, Unloaded and
 * SizeChanged and the host window's LocationChanged so BildschirmlinealUpdatePositionAndSize can
 * place and clamp it again. Mouse handlers drag the window vertically, and DistanceToMove adds up
 * each drag's offset change, which the jump button later applies in one step. A per-thread
 * DispatcherTimer closes instances whose host has been garbage-collected, and Closed removes the
 * instance from that thread's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    /// <summary>
    /// Interaktionslogik für BildschirmLinealView.xaml
    /// </summary>
    public partial class BildschirmLinealView : Window {
        private readonly ILogger _logger = QUAVABEX.UI.BDSUILog.Logger;
        private readonly IZoomService _zoomService;
        /// <summary>
        /// Held weakly so this window does not keep the host alive; handlers check TryGetTarget and
        /// close or skip when the host is gone, and CleanupTick closes instances whose host was
        /// collected.
        /// </summary>
        private readonly WeakReference<FrameworkElement> _hostElementWeak;
        /// <summary>
        /// Left and Right shrink the width and shift Left; Bottom is used only when clamping below
        /// the host.
        /// </summary>
        private readonly Thickness _marginToHost;
        private bool _isDragging;
        private Point _startingPoint;

        private DateTime _previousMouseUpTime;
        /// <summary>
        /// Offset of Top from the host's screen top, used whenever Top lies inside the host's
        /// vertical range and refreshed after each drag or jump.
        /// </summary>
        private double _currentLinealVerticalPosition;
        /// <summary>
        /// Offset captured at mouse-down and compared with the offset at mouse-up to get the drag
        /// distance.
        /// </summary>
        private double _previousLinealVerticalPosition;

        /// <summary>
        /// Last positive value of DistanceToMoveLineal, restored when the accumulated distance
        /// drops to zero or below.
        /// </summary>
        private double _oldDistanceToMoveLineal;
        /// <summary>
        /// Accumulated downward distance that the jump button adds to Top.
        /// </summary>
        public double DistanceToMoveLineal { get; set; }

        public BildschirmLinealView(FrameworkElement hostElement, IZoomService zoomService, Thickness marginToHost, double initialRelativeTopPosition) {
            _zoomService = zoomService;
            _hostElementWeak = new WeakReference<FrameworkElement>(hostElement);
            _marginToHost = marginToHost;
            InitializeComponent();

            // Registers this instance in the current thread's cleanup list, creating the
            // one-minute ContextIdle timer on first use or after the slot was reset to (null,
            // null).
            var (timer, instances) = DispatcherTimerLocals.Value;
            if (timer != null) {
                instances.Add(new WeakReference<BildschirmLinealView>(this));
            }
            else {
                timer = new DispatcherTimer(DispatcherPriority.ContextIdle);
                timer.Interval = TimeSpan.FromMinutes(1d);
                timer.Tick += CleanupTick;
                timer.Start();

                DispatcherTimerLocals.Value = (timer, new List<WeakReference<BildschirmLinealView>>() { new WeakReference<BildschirmLinealView>(this) });
            }

            Closed += (sender, args) => CleanupAfterClose();

            //Position und Grösse setzen
            hostElement.UpdateLayout();

            var zoomFactor = _zoomService?.ZoomFactor ?? 1.0;
            // Example: a host 800 wide at zoom 1.25 with margins of 10 left and 10 right gives
            // 1000 - 20 = 980.
            LinealBackground.Width = hostElement.ActualWidth * zoomFactor - _marginToHost.Left - _marginToHost.Right;

            Point screenPoint = hostElement.PointToScreenWithoutScaling(new Point(0, 0));
            Left = screenPoint.X + _marginToHost.Left;

            _currentLinealVerticalPosition = initialRelativeTopPosition;
            // The initial offset is applied unclamped; clamping happens on the next update.
            Top = screenPoint.Y + _currentLinealVerticalPosition;

            hostElement.Loaded += HostElement_Loaded;
            hostElement.Unloaded += HostElement_Unloaded;
            hostElement.SizeChanged += HostElement_SizeChanged;

            // Host events are removed only if the host still exists; a collected host needs no
            // unsubscribe.
            Closed += (sender, args) => {
                if (!_hostElementWeak.TryGetTarget(out var closedHost))
                    return;
                closedHost.Loaded -= HostElement_Loaded;
                closedHost.Unloaded -= HostElement_Unloaded;
                closedHost.SizeChanged -= HostElement_SizeChanged;               
            };

            // The handler captures only a weak reference, so the host window's event list does not
            // keep the view alive; once the view is collected, the next LocationChanged removes
            // the handler.
            var weakThiz = new WeakReference<BildschirmLinealView>(this);
            var window = Window.GetWindow(hostElement);
            EventHandler locationChanged = null;
            locationChanged = (sender, e) => {
                if (weakThiz.TryGetTarget(out var thiz))
                    thiz.BildschirmlinealUpdatePositionAndSize();
                else if (sender is Window senderWindow)
                    senderWindow.LocationChanged -= locationChanged;
            };
            if (window != null)
                window.LocationChanged += locationChanged;
            else _logger.LogError("Das Hostfenster für das Bildschirmlineal konnte nicht gefunden werden.");
        }

        /// <summary>
        /// Recomputes the width and clamps Top to the host's zoomed screen range: above the host it
        /// snaps to the host top, below the bottom edge it sits LinealBackground.Height plus the
        /// bottom margin above that edge, and otherwise it restores the stored offset. Nothing
        /// happens if the host is collected or unloaded, and exceptions are logged.
        /// </summary>
        private void BildschirmlinealUpdatePositionAndSize() {
            try {
                var zoomFactor = _zoomService?.ZoomFactor ?? 1.0;

                if (_hostElementWeak.TryGetTarget(out var hostElement) && hostElement.IsLoaded) {
                    LinealBackground.Width = hostElement.ActualWidth * zoomFactor - _marginToHost.Left - _marginToHost.Right;
                    Point screenPoint = hostElement.PointToScreenWithoutScaling(new Point(0, 0));
                    if (Top < screenPoint.Y) {
                        Left = screenPoint.X + _marginToHost.Left;
                        Top = screenPoint.Y;
                    }
                    else if (Top > screenPoint.Y + hostElement.ActualHeight * zoomFactor) {
                        Left = screenPoint.X + _marginToHost.Left;
                        // Example: host top 100, height 600, zoom 1, background height 30 and
                        // bottom margin 5 give Top = 665; the clamped cases leave
                        // _currentLinealVerticalPosition unchanged.
                        Top = screenPoint.Y + hostElement.ActualHeight * zoomFactor - LinealBackground.Height - _marginToHost.Bottom;
                    }
                    else {
                        Left = screenPoint.X + _marginToHost.Left;
                        Top = screenPoint.Y + _currentLinealVerticalPosition;
                    }
                }
            }
            catch (Exception e) {
                _logger.LogError(e, "Fehler bei der Neupositionierung des Bildschirmlineals.");
            }
        }

        private void HostElement_Loaded(object sender, RoutedEventArgs e) {
            BildschirmlinealUpdatePositionAndSize();
            Visibility = Visibility.Visible;
        }

        private void HostElement_Unloaded(object sender, RoutedEventArgs e) {
            // Hidden, not closed, so a later Loaded can show it again.
            Visibility = Visibility.Collapsed;
        }

        private void HostElement_SizeChanged(object sender, SizeChangedEventArgs e) {
            BildschirmlinealUpdatePositionAndSize();
        }

        private void Bildschimlineal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A missing or unloaded host closes the window instead of starting a drag.
            if (_hostElementWeak.TryGetTarget(out var hostElement) && hostElement.IsLoaded) {
                try {
                    double hostElementScreenPositionYWindowStarting = hostElement.PointToScreenWithoutScaling(new Point(0, 0)).Y;
                    _isDragging = true;
                    _startingPoint = this.PointToScreen(e.GetPosition(this));
                    _previousLinealVerticalPosition = this.PointToScreenWithoutScaling(new Point(0, 0)).Y - hostElementScreenPositionYWindowStarting;
                    // Capture keeps MouseMove and MouseLeftButtonUp arriving when a fast drag
                    // leaves the window.
                    this.CaptureMouse();

                    // A press within 500 ms of the last release keeps adding to the previous
                    // distance; a later press starts again from zero.
                    if (DateTime.Now - _previousMouseUpTime > TimeSpan.FromMilliseconds(500)) {
                        DistanceToMoveLineal = 0;
                    }
                }
                catch (Exception ex) {
                    _logger.LogError(ex, "Beim starten des Verschiebens vom Bildschirmlineal ist ein Fehler aufgetreten.");
                }
            }
            else {
                Close();
            }
        }

        private void Bildschimlineal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                if (_isDragging) {
                    ReleaseMouseCapture();
                    if (!_hostElementWeak.TryGetTarget(out var hostElement)) {
                        Close();
                        return;
                    }

                    _isDragging = false;

                    double hostElementScreenPositionYWindowFinishing = hostElement.PointToScreenWithoutScaling(new Point(0, 0)).Y;
                    // The new offset from the host top; its difference from the offset at
                    // mouse-down goes to DistanceToMove.
                    _currentLinealVerticalPosition = this.PointToScreenWithoutScaling(new Point(0, 0)).Y - hostElementScreenPositionYWindowFinishing;

                    DistanceToMove(_currentLinealVerticalPosition, _previousLinealVerticalPosition);

                    _previousMouseUpTime = DateTime.Now;

                    BildschirmlinealUpdatePositionAndSize();
                    var window = Window.GetWindow(hostElement);
                    window?.Activate();
                }
            }
            catch (Exception ex) {
                // Resets the drag state so a failed release does not keep later mouse moves
                // dragging the window.
                _isDragging = false;
                this.ReleaseMouseCapture();
                _logger.LogError(ex, "Beim beenden des Verschiebens vom Bildschirmlineal ist ein Fehler aufgetreten.");
            }
        }

        private void Bildschirmlineal_MouseMove(object sender, MouseEventArgs e) {
            try {
                if (_isDragging) {
                    // Moves only vertically, by the pointer's change since the last event, and
                    // makes the new point the next reference.
                    var absoluteNewPosition = this.PointToScreen(e.GetPosition(this));
                    Top += absoluteNewPosition.Y - _startingPoint.Y;
                    _startingPoint = absoluteNewPosition;
                }
            }
            catch {
                //do nothing
            }
        }

        private void Bildschirmlineal_ButtonMove(object sender, RoutedEventArgs e) {
            if (_hostElementWeak.TryGetTarget(out var hostElement)) {
                // While the button is disabled no positive distance is set, so only the offset is
                // refreshed and clamped.
                if (JumpDownButton.IsEnabled) {
                    Top = Top + DistanceToMoveLineal;
                }

                double hostElementScreenPositionYWindowFinishing = hostElement.PointToScreenWithoutScaling(new Point(0, 0)).Y;
                _currentLinealVerticalPosition = this.PointToScreenWithoutScaling(new Point(0, 0)).Y - hostElementScreenPositionYWindowFinishing;
                BildschirmlinealUpdatePositionAndSize();
            }
            else {
                Close();
            }
        }

        /// <summary>
        /// Clears both the current and the remembered distance and disables the button; Handled
        /// stops further routing of the right-click.
        /// </summary>
        private void JumpDownButton_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            DistanceToMoveLineal = 0;
            _oldDistanceToMoveLineal = 0;
            JumpDownButton.IsEnabled = false;
            e.Handled = true;
        }

        private void CloseLinealViewFromLinealButton(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Adds the drag delta and keeps only positive totals. Example: starting at 0, a drag from
        /// offset 100 to 140 gives 40, which is stored and enables the button; a 60 upward drag
        /// within 500 ms then gives -20, so the total falls back to 40.
        /// </summary>
        private void DistanceToMove(double newPos, double oldPos) {
            var distanceToMove = newPos - oldPos;
            DistanceToMoveLineal = DistanceToMoveLineal + distanceToMove;
            if (DistanceToMoveLineal > 0) {
                _oldDistanceToMoveLineal = DistanceToMoveLineal;
                JumpDownButton.IsEnabled = true;
                JumpDownButton.Opacity = 1;
            }
            else {
                DistanceToMoveLineal = _oldDistanceToMoveLineal;
            }
        }

        /// <summary>
        /// Thread-local, so each UI thread has its own timer and list; a DispatcherTimer ticks on
        /// the thread that created it, so CleanupTick reads the same slot.
        /// </summary>
        private static readonly ThreadLocal<(DispatcherTimer Timer, List<WeakReference<BildschirmLinealView>> Instances)> DispatcherTimerLocals
            = new ThreadLocal<(DispatcherTimer Timer, List<WeakReference<BildschirmLinealView>> Instances)>();
        private static void CleanupTick(object sender, EventArgs e) {
            var (timer, instances) = DispatcherTimerLocals.Value;
            if (timer == null)
                return;

            // Iterates a copy because Close raises Closed, whose CleanupAfterClose removes entries
            // from this list during the loop.
            foreach (var instanceWeak in instances.ToList()) {
                if (!instanceWeak.TryGetTarget(out var instance))
                    instances.Remove(instanceWeak);
                else if (!instance._hostElementWeak.TryGetTarget(out _)) {
                    instances.Remove(instanceWeak);
                    instance.Close();
                }
            }

            // With no instances left the timer stops and the slot is reset, so the next
            // constructor starts a new timer.
            if (!instances.Any()) {
                timer.Stop();
                DispatcherTimerLocals.Value = (null, null);
            }
        }

        private void CleanupAfterClose() {
            var (timer, instances) = DispatcherTimerLocals.Value;
            if (timer == null)
                return;

            foreach (var instanceWeak in instances.ToList()) {
                // Removes this window's entry and any collected ones in the same pass.
                if (!instanceWeak.TryGetTarget(out var instance) || instance == this) {
                    instances.Remove(instanceWeak);
                }
            }

            if (!instances.Any()) {
                timer.Stop();
                DispatcherTimerLocals.Value = (null, null);
            }
        }

        private void TestClick(object sender, RoutedEventArgs e) { }
    }
}
