/*
 * Grid with two extra dependency properties, an IsAttached flag and a second data context, for
 * bindings and styles to use; the class reads neither.
 */
using System.Windows.Controls;
using System.Windows;

namespace QUAVABEX.UI.Controls
{
  public class DetachableGrid : Grid
  {
    #region dependency properties

    public static readonly DependencyProperty IsAttachedProperty =
      DependencyProperty.Register(
        nameof(IsAttached),
        typeof(bool),
        typeof(DetachableGrid),
        new PropertyMetadata(false));

    public bool IsAttached
    {
      get { return (bool)this.GetValue(IsAttachedProperty); }
      set { this.SetValue(IsAttachedProperty, value); }
    }


    /// <summary>
    /// Registered without metadata, so its default is null.
    /// </summary>
    public static readonly DependencyProperty DataContext2Property =
      DependencyProperty.Register(nameof(DataContext2), typeof(object), typeof(DetachableGrid));

    public object DataContext2
    {
      get { return this.GetValue(DataContext2Property); }
      set { this.SetValue(DataContext2Property, value); }
    }
    #endregion
  }
}
