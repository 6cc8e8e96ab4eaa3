using System.Windows.Controls;

namespace QUAVABEX.UI.Controls
{
  /// <summary>
  /// Empty gap between the buttons of a menu bar.
  /// </summary>
  public class SpacerControl : Control
  {
    public SpacerControl()
    {
      Width = 8;
      Height = 8;
      Focusable = false;
      IsTabStop = false;
    }
  }
}
