/*
 * Shows a modal date-picking dialog over a native owner window and returns the user's choice.
 * ShowSingle and ShowRange wrap the caller's values in a DateSelectorNotification and pass it to
 * Show. Show builds the view model and view, hands the notification over synchronously, and on
 * Loaded scales the view, attaches it to the owner and centers it there. The owner may be disabled
 * while the dialog is open and is re-enabled after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Win32Api;
using CommonServiceLocator;
using Infragistics.Windows.Editors;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Controls.Dialogs
{
    public class DateSelector
    {
        /// <summary>
        /// Returns whether the user confirmed; on cancel selectionSingle keeps the value passed in.
        /// </summary>
        public static bool ShowSingle(IntPtr hwndOwner, double sizeFactor, CalendarMode minCalendarMode, ref DateTime? selectionSingle, DateTime? minDate, DateTime? maxDate)
        {
            var sel = new DateSelectorNotification(selectionSingle, minCalendarMode, minDate, maxDate);

            var result = Show(hwndOwner, sizeFactor, sel);

            if (result.Confirmed)
            {
                selectionSingle = result.SelectionSingle;
            }

            return result.Confirmed;
        }

        /// <summary>
        /// Same contract as ShowSingle for a from/to pair: both ref values are replaced together,
        /// or neither is.
        /// </summary>
        public static bool ShowRange(IntPtr hwndOwner, double sizeFactor, CalendarMode minCalendarMode, ref DateTime? selectionFrom, ref DateTime? selectionTo, DateTime? minDate, DateTime? maxDate)
        {
            var sel = new DateSelectorNotification(selectionFrom, selectionTo, minCalendarMode, minDate, maxDate);

            var result = Show(hwndOwner, sizeFactor, sel);

            if (result.Confirmed)
            {

                selectionFrom = result.SelectionFrom;
                selectionTo = result.SelectionTo;
            }

            return result.Confirmed;

        }



        /// <summary>
        /// Blocks until the dialog closes and returns the view model's Result, from which the
        /// wrappers read Confirmed and the selections.
        /// </summary>
        public static DateSelectorNotification Show(IntPtr hWndActualOwner, double sizeFactor, DateSelectorNotification notification)
        {
            void setOwner(BaseWindow dialog, IntPtr hwndOwner)
            {
                var windowHelper = new System.Windows.Interop.WindowInteropHelper(dialog)
                {
                    Owner = hwndOwner
                };

            }

            var viewModel = new DateSelectorViewModel
            {
                Logger = BDSUILog.Logger
            };

            viewModel.Initialize();

            var dateSelector = new DateSelectorView();
            try
            {
                // A failure to attach the owner here is only logged; the Loaded handler checks the
                // owner again.
                setOwner(dateSelector, hWndActualOwner);
            }
            catch (Exception)
            {
                BDSUILog.Logger.LogError($"Fehler beim Setzen des Owners ({hWndActualOwner}) für Datumscontrol");
            }

            dateSelector.DataContext = viewModel;
            dateSelector.ZoomService = new ZoomService();
            dateSelector.Logger = BDSUILog.Logger;

            dateSelector.IconService = GetDefaultIconService();

            dateSelector.OnInitialize();

            // Waiting on the task blocks the UI thread until the view model holds the
            // notification, so its state is in place before the window is shown.
            var t = viewModel.TrySetNotification(notification);

            t.Wait();

            
            ((Prism.Interactivity.InteractionRequest.IInteractionRequestAware)viewModel).FinishInteraction = () =>
            {
                dateSelector.Close();
            };

            // Captured by the Loaded handler and read after ShowDialog, so the owner is re-enabled
            // only if the handler disabled it.
            var ownerDisabled = false;

            dateSelector.Loaded += (sender, args) =>
            {
                try
                {
                    var dateSelectorView = sender as DateSelectorView;

                    // Keeps the zoom within 1 to 3: 0.5 becomes 1, 4 becomes 3, and 1.5 stays 1.5.
                    var clampedSizeFactor = Math.Max(Math.Min(sizeFactor, 3d), 1d);
                    dateSelector.SetAit2ZoomFactor(clampedSizeFactor, viewModel.Mode);

                    dateSelector.RecalcWindowSize(false);

                    var windowHelper = new System.Windows.Interop.WindowInteropHelper(dateSelectorView);
                    var handle = windowHelper.Handle;

                    if (hWndActualOwner != IntPtr.Zero)
                    {
                        // Only when the owner is not already set, as after setOwner failed, is the
                        // native owner disabled and reassigned, so it takes no input while the
                        // dialog is open.
                        if (windowHelper.Owner != hWndActualOwner)
                        {
                            var res = BaseWindow.EnableWindow(hWndActualOwner, false);
                            ownerDisabled = true;

                            BDSUILog.Logger.LogTrace("Owner (0x{0:X}) deaktiviert. Resultat: {1}", hWndActualOwner, res);

                            windowHelper.Owner = hWndActualOwner;

                            BDSUILog.Logger.LogTrace("Owner des Dialoges (0x{0:X}) auf 0x{1:X} gesetzt.", handle, hWndActualOwner);

                        }

                    }

                    var source = HwndSource.FromHwnd(handle);

                    // Without an HwndSource there is no device-to-WPF transform, so the window
                    // falls back to centering on screen.
                    if (source == null)
                    {
                        BDSUILog.Logger.LogTrace("HwndSource von Dialog (0x{0:X}) war null.", handle);

                        dateSelectorView.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                        return;
                    }


                    var rect = new Win32.RECT();
                    // Win32 gives the owner's bounds in device pixels; the transform converts them
                    // to the WPF units of Left, Top and ActualWidth, and screenRect holds the
                    // owner's width and height, not a position.
                    Win32.GetWindowRect(hWndActualOwner, ref rect);

                    var transform = source.CompositionTarget?.TransformFromDevice;

                    var screenRect = transform?.Transform(new Point(rect.Right - rect.Left,
                        rect.Bottom - rect.Top));

                    var topLeft = transform?.Transform(new Point(rect.Left, rect.Top));


                    // A missing transform or a zero width or height gives no usable owner size, so
                    // the screen center is used instead.
                    if (!(screenRect is { } scrR) || (scrR.X == 0 || scrR.Y == 0))
                    {
                        dateSelectorView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        dateSelectorView.WindowStartupLocation = WindowStartupLocation.Manual;

                        // Centers within the owner: with the owner's left edge at 100 and width
                        // 800, a dialog 300 wide at 96 DPI gets Left = 100 + (800 - 300) / 2 =
                        // 350.
                        dateSelectorView.Left = topLeft!.Value.X + ((scrR.X - dateSelectorView.ActualWidth) / 2d);
                        dateSelectorView.Top = topLeft!.Value.Y + ((scrR.Y - dateSelectorView.ActualHeight) / 2d);
                    }

                }
                catch (Exception ex)
                {
                    BDSUILog.Logger.LogError(ex, "Fehler beim Zenterieren des Datumscontrols");
                }
            };


            dateSelector.ShowDialog();

            if (ownerDisabled)
            {
                BaseWindow.EnableWindow(hWndActualOwner, true);
            }


            return viewModel.Result;
        }

        /// <summary>
        /// Returns null when no service locator provider is set or when resolving the service
        /// throws; the latter is logged as a warning.
        /// </summary>
        private static IWindowIconService? GetDefaultIconService()
        {
            try
            {
                if (ServiceLocator.IsLocationProviderSet)
                {
                    var serviceLocator = ServiceLocator.Current;
                    return serviceLocator?.GetInstance<IWindowIconService>();
                }
            }
            catch (Exception e)
            {
                BDSUILog.Logger?.LogWarning(e, "Fehler beim Holen des IWindowIconService für einen DateSelector.");
            }

            return null;
        }
    }
}
