// Stand-in for Infragistics WPF (Infragistics.Windows.Controls.DropIndicator), written for this
// project from its callers: a plain marker that shows where a dragged item would be dropped.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Infragistics.Windows.Controls
{
    public class DropIndicator : Control
    {
        public DropIndicator()
        {
            var marker = new Rectangle { Width = 3, Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch };
            AddVisualChild(marker);
            _marker = marker;
        }

        private readonly Rectangle _marker;

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _marker;

        protected override Size MeasureOverride(Size constraint)
        {
            _marker.Measure(constraint);
            return _marker.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _marker.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
