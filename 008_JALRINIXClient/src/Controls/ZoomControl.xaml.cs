/*
 * Keeps a bindable ZoomFactor in step with the hosting window's zoom service and offers commands
 * that move a slider up or down by 0.05. On load it finds the enclosing BaseWindow, copies the
 * service's factor and subscribes to the service's change event and to ResetZoomEvent. On unload
 * it removes both subscriptions. A hover popup opens after a short delay and closes when the
 * pointer leaves, and a shared _isOpening flag lets a close cancel an open that is still pending.
 */
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.App_.Events;
using Prism.Commands;
using System;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaction logic for ZoomControl.xaml
    /// </summary>
    public partial class ZoomControl : UserControl, INotifyPropertyChanged
    {
        private BaseWindow _window;
        private IZoomService _zoomService;
        private double _zoomFactor;
        private bool _isOpening;


        public ZoomControl()
        {
            InitializeComponent();


            // The can-execute limits disable each button near its end of the range. For example,
            // at 1.45 one increase gives 1.50, and 1.50 < 1.49 is false. ObservesProperty
            // re-queries the limits whenever ZoomFactor raises PropertyChanged.
            IncreaseZoom = new DelegateCommand(() =>
            {
                BecomePopupOpen();

                this.BaseZoomSlider.Value += 0.05;
            }, () => ZoomFactor < 1.49)
            .ObservesProperty(() => ZoomFactor);

            DecreaseZoom = new DelegateCommand(() =>
            {
                BecomePopupOpen();
                this.BaseZoomSlider.Value -= 0.05;
            }, () => ZoomFactor > 0.71)
            .ObservesProperty(() => ZoomFactor);


            // Both button pairs share the same command instances, so they enable and disable
            // together.
            ZoomInButton2.Command = IncreaseZoom;
            ZoomOutButton2.Command = DecreaseZoom;
            ZoomInButton0.Command = IncreaseZoom;
            ZoomOutButton0.Command = DecreaseZoom;

            Loaded += ZoomControl_Loaded;
            Unloaded += ZoomControl_Unloaded;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand IncreaseZoom { get; private set; }
        public ICommand DecreaseZoom { get; private set; }

        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                // The equality check skips redundant notifications, which would otherwise re-query
                // both commands.
                if (value != _zoomFactor)
                {
                    _zoomFactor = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ZoomFactor)));
                }
            }
        }

        private void ZoomControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // These null checks cover an unload that had no successful load, such as when no
            // window or zoom service was found.
            if(_zoomService != null)
            {
                _zoomService.ZoomFactorChanged -= _zoomService_ZoomFactorChanged;
            }
            if (_window != null)
            {
                _window.EventAggregator.GetEvent<ResetZoomEvent>().Unsubscribe(ResetZoom);
            }
            _window = null;
            _zoomService = null;
        }

        private void ZoomControl_Loaded(object sender, RoutedEventArgs e)
        {
            _window = this.FindVisualParent<BaseWindow>();

            // Without a service, ZoomFactor stays at its default of 0, so DecreaseZoom is disabled
            // and IncreaseZoom is enabled.
            if (_window?.ZoomService != null)
            {
                _zoomService = _window.ZoomService;
                ZoomFactor = _zoomService.ZoomFactor;
                _zoomService.ZoomFactorChanged += _zoomService_ZoomFactorChanged;
                _window.EventAggregator.GetEvent<ResetZoomEvent>().Subscribe(ResetZoom);
            }
        }

        private void ResetZoom()
        {
            // This handler is subscribed only after _zoomService was set, and it is unsubscribed
            // before the field is cleared.
            _zoomService.ZoomFactor = 1;
        }

        private void _zoomService_ZoomFactorChanged(object sender, EventArgs e)
        {
            this.ZoomFactor = _zoomService.ZoomFactor;
        }

        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            BecomePopupClosed();
        }

        private void dynamicZoomedEmbedded_MouseEnter(object sender, MouseEventArgs e)
        {
            BecomePopupOpen();
        }

        private void BecomePopupClosed()
        {
            _isOpening = false;
            staticZoomedPopup.IsOpen = false;
        }

        /// <summary>
        /// If BecomePopupClosed runs during the 150 ms wait, it clears _isOpening and the popup
        /// stays closed.
        /// </summary>
        private async void BecomePopupOpen()
        {
            _isOpening = true;
            await Task.Delay(150);
            if (_isOpening) 
            {
                staticZoomedPopup.IsOpen = true;
            }
        }

        private void ZoomAreaGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            BecomePopupClosed();
        }

        private async void dynamicZoomedEmbedded_MouseLeave(object sender, MouseEventArgs e)
        {
            // The pointer is re-read after 100 ms, and the popup closes only if the pointer lies
            // outside the box from (0,0) to ZoomAreaGrid's size. A move into the popup therefore
            // keeps it open.
            await Task.Delay(100);
            var point = Mouse.GetPosition(staticZoomedPopup);

            if(point.X < 0 || point.Y < 0)
            {
                BecomePopupClosed();
            }

            if(point.X > ZoomAreaGrid.ActualWidth || point.Y > ZoomAreaGrid.ActualHeight)
            {
                BecomePopupClosed();
            }
        }
    }
}
