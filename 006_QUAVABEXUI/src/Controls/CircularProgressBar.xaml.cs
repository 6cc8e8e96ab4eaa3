/*
 * Spinning progress indicator whose animation follows its visibility: becoming Visible starts the
 * sbRotation storyboard and becoming Hidden or Collapsed stops it. Start and Stop also set
 * Visibility, which re-enters them through OnPropertyChanged. Content is drawn for a 120 by 120
 * area and scaled to the actual size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace QUAVABEX.UI.Controls
{
  /// <summary>
  /// Interaction logic for CircularProgressBar.xaml
  /// </summary>
  public partial class CircularProgressBar : UserControl
  {
    public bool IsStarted { get; private set; }

    static CircularProgressBar()
    {
      // Outside the designer, the default frame rate for every Timeline in the process becomes 30,
      // not just this control's.
      if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
      {
        Timeline.DesiredFrameRateProperty.OverrideMetadata(
          typeof(Timeline),
          new FrameworkPropertyMetadata { DefaultValue = 30 } );
      }
    }

    public CircularProgressBar()
    {
      this.InitializeComponent();
      this.Foreground = (Brush)(new BrushConverter().ConvertFrom("#8DB6CD"));
      // Starting Hidden keeps layout space but shows nothing until Start runs or Visibility
      // becomes Visible.
      this.Visibility = Visibility.Hidden;
    }

    public void Start()
    {
      if (!this.IsStarted)
      {
        if (Visibility != Visibility.Visible)
        {
          this.Visibility = Visibility.Visible;
        }
        Storyboard sb = this.FindResource("sbRotation") as Storyboard;
        if (sb != null)
        {
          // Beginning as controllable is what lets Stop(this) halt this same storyboard later.
          sb.Begin(this, true);
          this.IsStarted = true;
        }
      }
    }

    public void Stop()
    {
      if (this.IsStarted)
      {
        Storyboard sb = this.FindResource("sbRotation") as Storyboard;
        if (sb != null)
        {
          sb.Stop(this);
          this.IsStarted = false;
        }
        // A Collapsed control stays collapsed; otherwise it becomes Hidden.
        if (this.Visibility != Visibility.Collapsed)
        {
          this.Visibility = Visibility.Hidden;
        }
      }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      if (e.Property == ActualHeightProperty || e.Property == ActualWidthProperty)
      {
        // Size scaling
        if (LayoutRoot != null)
        {
          // For example an actual size of 60 by 90 gives ScaleX 0.5 and ScaleY 0.75.
          this.scale.ScaleX = this.ActualWidth / 120.0;
          this.scale.ScaleY = this.ActualHeight / 120.0;
        }
      }
      else if (e.Property == VisibilityProperty)
      {
        // Visibility
        if (Visibility == Visibility.Visible)
        {
          this.Start();
        }
        else
        {
          this.Stop();
        }
      }
    }
  }
}
