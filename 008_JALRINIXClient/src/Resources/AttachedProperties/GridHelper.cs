using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Common.UI.Ressources.AttachedProperties
{
    /// <summary>
    /// Row of an element for layouts that may or may not be a Grid: the value is passed on to
    /// Grid.Row, so it takes effect once the element sits in a Grid.
    /// </summary>
    public static class GridHelper
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(GridHelper), new PropertyMetadata(0, (d, e) => Grid.SetRow((UIElement)d, (int)e.NewValue)));

        public static int GetRow(DependencyObject target) => (int)target.GetValue(RowProperty);

        public static void SetRow(DependencyObject target, int value) => target.SetValue(RowProperty, value);
    }
}
