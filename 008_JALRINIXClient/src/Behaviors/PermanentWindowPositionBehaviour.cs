/*
 * Attaches to a BaseWindow to restore and persist its placement and zoom through
 * ILocalSettingsService. On attach it resolves the settings service from the window's Unity
 * container and takes the window's zoom service; on first launch it forces maximized and picks a
 * zoom from the screen's working-area width, otherwise it applies the stored zoom. Loaded pushes
 * the stored rectangle and maximized state to the window through Win32 SetWindowPlacement. Closing
 * captures the live placement into a field, and Closed writes that captured placement and the
 * current zoom back to settings, so Closed depends on Closing having run first.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Interop;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;
using QUAVABEX.UI.Win32Api;
using JALRINIX.Client.Services;
using Unity;

namespace JALRINIX.Client.Behaviors
{
    public class PermanentWindowPositionBehaviour : Behavior<BaseWindow>
    {
        private ILocalSettingsService _settings;

        private IZoomService _zoomService;

        /// <summary>
        /// Filled by AssociatedObject_Closing and read by AssociatedObject_Closed; it holds no
        /// meaningful data before the window starts closing.
        /// </summary>
        private Win32.WINDOWPLACEMENT _placement;
        
        protected override void OnAttached()
        {
            base.OnAttached();

            _settings = (ILocalSettingsService)AssociatedObject.UnityContainer.Resolve( typeof(ILocalSettingsService) );
            _zoomService = AssociatedObject.ZoomService;
            
            // if user starts the app the first time, calculate zoom
            if (_settings.IsFirstLaunch)
            {
                _settings.LaunchMaximized = true;
                WpfScreen activeScreen = WpfScreen.GetScreenFrom(AssociatedObject);
                // Working area below 1600 gets 0.7, 1600 to 1919 gets 0.9, and 1920 or wider
                // leaves the zoom unchanged; for example, a width of 1680 yields 0.9, stored in
                // both settings and the zoom service.
                if (activeScreen.WorkingArea.Width < 1600)
                {
                    // calculate general zoom
                    _settings.Zoom = _zoomService.ZoomFactor = 0.7;
                }
                else if (activeScreen.WorkingArea.Width < 1920)
                {
                    // calculate general zoom
                    _settings.Zoom = _zoomService.ZoomFactor = 0.9;
                }
            }
            else
            {
                // Later launches reuse the zoom saved by AssociatedObject_Closed.
                _zoomService.ZoomFactor = _settings.Zoom;
            }
            
            // set application window position to the last know position when each of this events
            // catched. Becaue state between session lost between restart
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Closing += AssociatedObject_Closing;
            AssociatedObject.Closed += AssociatedObject_Closed;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removes the same handlers so a detached behaviour no longer reads or writes
            // settings.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Closing -= AssociatedObject_Closing;
            AssociatedObject.Closed -= AssociatedObject_Closed;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Win32.WINDOWPLACEMENT placement = new Win32.WINDOWPLACEMENT();
            // GetWindowPlacement requires length to be set to the struct size before the call.
            placement.length = Marshal.SizeOf( placement );

            Win32.GetWindowPlacement(
                new WindowInteropHelper( AssociatedObject ).Handle,
                ref placement );

            // Only flags, showCmd and the normal rectangle are overridden; other fields keep what
            // GetWindowPlacement returned.
            placement.flags = 0;
            placement.showCmd = (uint)(_settings.LaunchMaximized ? 3 : 1); // 1= normal, 3=maximized
            placement.rcNormalPosition = new Win32.RECT(_settings.StartupWindowPosition);
            WindowInteropHelper helper = new WindowInteropHelper(AssociatedObject);
            Win32.SetWindowPlacement( helper.Handle, ref placement );
        }

        private void AssociatedObject_Closing( object sender, CancelEventArgs e )
        {
            // Read during Closing, while the window handle is still valid.
            _placement = new Win32.WINDOWPLACEMENT();
            _placement.length = Marshal.SizeOf( _placement );

            Win32.GetWindowPlacement(
                new WindowInteropHelper( AssociatedObject ).Handle,
                ref _placement );
        }

        private void AssociatedObject_Closed(object sender, EventArgs e)
        {
            // rcNormalPosition is the restored rectangle, so a maximized window still saves its
            // normal-size bounds for the next Loaded.
            Rect windowRect = new Rect( (_placement).rcNormalPosition.Left, (_placement).rcNormalPosition.Top, (_placement).rcNormalPosition.Width, (_placement).rcNormalPosition.Height );

            // showCmd 3 means maximized, the same value Loaded writes back.
            _settings.LaunchMaximized = _placement.showCmd == 3;
            _settings.StartupWindowPosition = windowRect;
            _settings.Zoom = _zoomService.ZoomFactor;
        }
        
    }
}
