using System;
using System.Windows;
using Prism.Mvvm;
using QUAVABEX.UI.Base;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Shows and hides the screen ruler (BildschirmLinealView) over a host element, e.g. the
    /// document shown beside a list. The ruler window closes itself with its X button; IsShown
    /// then turns false.
    /// </summary>
    public class BildschirmLinealViewModel : BindableBase
    {
        private readonly IZoomService _zoomService;
        private BildschirmLinealView _view;
        private double _distanceToMoveLineal;

        public BildschirmLinealViewModel(IZoomService zoomService)
        {
            _zoomService = zoomService;
        }

        public bool IsShown => _view != null;

        /// <summary>
        /// How far the ruler's jump button moves it down.
        /// </summary>
        public double DistanceToMoveLineal
        {
            get => _distanceToMoveLineal;
            set
            {
                if (SetProperty(ref _distanceToMoveLineal, value) && _view != null)
                    _view.DistanceToMoveLineal = value;
            }
        }

        public void Show(FrameworkElement hostElement, Thickness marginToHost, double initialRelativeTopPosition)
        {
            if (_view != null || hostElement == null)
                return;

            _view = new BildschirmLinealView(hostElement, _zoomService, marginToHost, initialRelativeTopPosition)
            {
                DistanceToMoveLineal = DistanceToMoveLineal,
                Owner = Window.GetWindow(hostElement)
            };
            _view.Closed += OnViewClosed;
            _view.Show();
            RaisePropertyChanged(nameof(IsShown));
        }

        public void Hide()
        {
            _view?.Close();
        }

        private void OnViewClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= OnViewClosed;
            _view = null;
            RaisePropertyChanged(nameof(IsShown));
        }
    }
}
