/*
 * Fixed 55-pixel-high button strip, plus a horizontal, vertically centred inner panel with 5-pixel
 * side margins.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace QUAVABEX.UI.Controls
{
  public class DetailButtonView : Grid
  {

    public DetailButtonView()
    {
      this.MinHeight = 55;
      this.MaxHeight = 55;
      // FindResource throws if the key is missing; a non-SolidColorBrush resource gives a null
      // background.
      this.Background = this.FindResource("AIT2MenuBackground") as SolidColorBrush;
    }


  }

  public class DetailButtonViewInnerContainer : StackPanel
  {
    public DetailButtonViewInnerContainer()
    {
      this.Margin = new Thickness(5, 0, 5, 0);
      this.Orientation = Orientation.Horizontal;
      this.VerticalAlignment = VerticalAlignment.Center;
    }
  }
}
