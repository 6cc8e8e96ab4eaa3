/*
 * Grid row that collapses when Visible is false. Its Height is coerced to 0 and its MinHeight to
 * 0.0, and while Visible is true both keep their set values. OnVisibleChanged re-runs both
 * coercions, so the stored height comes back when Visible becomes true again, for example a 2* row
 * that was hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace QUAVABEX.UI.Controls
{
    public class RowDefinitionExtended : RowDefinition
    {
        public static DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(RowDefinitionExtended), new PropertyMetadata(true, new PropertyChangedCallback(OnVisibleChanged)));

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static RowDefinitionExtended()
        {
            // Override the metadata of the Height and MinHeight properties
            HeightProperty.OverrideMetadata(typeof(RowDefinitionExtended),
                new FrameworkPropertyMetadata(new GridLength(1d, GridUnitType.Star), null, new CoerceValueCallback(CoerceWidth)));

            // The MinHeight coercion is also needed: without it, a row hidden with a MinHeight of
            // 40 would still take up 40 pixels.
            MinHeightProperty.OverrideMetadata(typeof(RowDefinitionExtended),
                   new FrameworkPropertyMetadata(0.0, null, new CoerceValueCallback(CoerceMinWidth)));
        }

        /// <summary>
        /// Static accessors in attached-property style. The obj passed in must be a
        /// RowDefinitionExtended for the coercion callbacks to run.
        /// </summary>
        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return ((bool)obj.GetValue(VisibleProperty));
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(HeightProperty);
            obj.CoerceValue(MinHeightProperty);
        }

        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            // The cast assumes the callback only runs on a RowDefinitionExtended, which the
            // metadata override ensures.
            if (!((RowDefinitionExtended)obj).Visible)
            {
                return new GridLength(0);
            }
            return nValue;
        }

        private static object CoerceMinWidth(DependencyObject obj, object nValue)
        {
            if (!((RowDefinitionExtended)obj).Visible)
            {
                return 0.0;
            }
            return nValue;
        }
    }
}
