using System.Windows;
using System.Windows.Controls.Primitives;

namespace QUAVABEX.UI.Controls
{
  /// <summary>
  /// Menu toggle button with an icon above its text (filter toggles, close buttons of the popups).
  /// A border shows the icon above the content; the button itself toggles.
  /// </summary>
  public class MenuToggleButton3 : ToggleButton
  {
    public static readonly DependencyProperty IconProperty
      = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(MenuToggleButton3));

    public MenuToggleButton3()
    {
      Template = MenuButtonTemplate.Create(typeof(MenuToggleButton3), typeof(System.Windows.Controls.Border));
    }

    public object Icon
    {
      get { return GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }
  }
}
