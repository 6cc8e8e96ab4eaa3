using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Draws attention to the document-chain button of a view when a chain has started: the
    /// button pulses (grows and shrinks) three times. Nothing happens while the view is not shown.
    /// </summary>
    public class BelegketteAnimationHelper
    {
        private static readonly Duration PulseDuration = new Duration(TimeSpan.FromMilliseconds(250));

        private readonly FrameworkElement _view;
        private readonly FrameworkElement _button;
        private readonly ScaleTransform _scale = new ScaleTransform(1, 1);

        public BelegketteAnimationHelper(FrameworkElement view, FrameworkElement button)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _button = button;
        }

        public void AnimateBelegkette()
        {
            if (_button == null || !_view.IsLoaded || !_button.IsVisible)
                return;

            _button.RenderTransformOrigin = new Point(0.5, 0.5);
            _button.RenderTransform = _scale;

            var pulse = new DoubleAnimation(1, 1.3, PulseDuration)
            {
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3),
                EasingFunction = new QuadraticEase()
            };
            _scale.BeginAnimation(ScaleTransform.ScaleXProperty, pulse);
            _scale.BeginAnimation(ScaleTransform.ScaleYProperty, pulse);
        }
    }
}
