/*
 * Spinning indicator driven by the "sbRotation" storyboard. Start shows the control and begins the
 * storyboard, and Stop ends it and hides the control. IsStarted makes repeated calls do nothing.
 * Outside the designer, the static constructor sets the default frame rate of every Timeline to
 * 30. Size changes rescale the drawing against a 120-unit base.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;


namespace EvriTia.Throbber
{
    public partial class CircularProgressBar : UserControl
    {
        static CircularProgressBar()
        {
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                Timeline.DesiredFrameRateProperty.OverrideMetadata(
                    typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
            }
        }

        public CircularProgressBar()
        {
            InitializeComponent();
            Foreground = (Brush)new BrushConverter().ConvertFrom("#8DB6CD");
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            if (!IsStarted)
            {
                Visibility = Visibility.Visible;
                var story = FindResource("sbRotation") as Storyboard;
                if (story != null)
                {
                    // Passing true makes the storyboard controllable, so the later Stop(this) can
                    // halt it on this control.
                    story.Begin(this, true);
                    IsStarted = true;
                }
            }
        }



        public void Stop()
        {
            if (IsStarted)
            {
                var story = FindResource("sbRotation") as Storyboard;
                if (story != null)
                {
                    story.Stop(this);
                    IsStarted = false;
                }
                // Hidden keeps the control's layout space, unlike Collapsed.
                Visibility = System.Windows.Visibility.Hidden;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {

            base.OnPropertyChanged(e);

            if (e.Property == ActualHeightProperty || e.Property == ActualWidthProperty)
            {
                if (LayoutRoot != null)
                {
                    // Width and height scale separately. A 60 by 240 control gets ScaleX 0.5 and
                    // ScaleY 2, so the drawing stretches to fill rather than keeping its
                    // proportions.
                    scale.ScaleX = this.ActualWidth / 120;
                    scale.ScaleY = this.ActualHeight / 120;
                }
            }
        }
    }
}
