/*
 * Draws a pulsing live copy of one element over another element in the adorner layer, as a drop
 * preview. The constructor paints a Rectangle with a VisualBrush of the adorning element and
 * animates the brush opacity. Setting LeftOffset or TopOffset asks the parent AdornerLayer to
 * update. That update then calls GetDesiredTransform, which appends the offsets as a translation.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvriTia
{
    public class DropPreviewAdorner : Adorner
    {
        private Rectangle child;
        private double leftOffset;
        private double topOffset;

        public DropPreviewAdorner(UIElement adornedElement, UIElement adorningElement) : base(adornedElement)
        {
            VisualBrush brush = new VisualBrush(adorningElement);
            this.child = new Rectangle();
            // RenderSize is read only once, so the preview keeps the size the element had at
            // construction; an element that has not been laid out yet gives a zero-sized
            // rectangle.
            this.child.Width = adorningElement.RenderSize.Width;
            this.child.Height = adorningElement.RenderSize.Height;
            this.child.Fill = brush;
            // Not hit-testable, so the preview never intercepts the mouse events of the drag in
            // progress.
            this.child.IsHitTestVisible = false;
            // Fades from 0.3 to 1 over one second and then back, so each full pulse takes two
            // seconds and repeats until the adorner is discarded.
            DoubleAnimation animation = new DoubleAnimation(0.3, 1, new Duration(TimeSpan.FromSeconds(1)));
            animation.AutoReverse = true;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            brush.BeginAnimation(Brush.OpacityProperty, animation);
        }

        public double LeftOffset
        {
            get
            {
                return this.leftOffset;
            }
            set
            {
                this.leftOffset = value;
                this.UpdatePosition();
            }
        }

        public double TopOffset
        {
            get
            {
                return this.topOffset;
            }
            set
            {
                this.topOffset = value;
                this.UpdatePosition();
            }
        }

        /// <summary>
        /// Exactly one visual child, the rectangle; GetVisualChild ignores its index for the same
        /// reason.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The offset translation is added after the layer's own transform, so offsets are
            // measured from the adorned element's position.
            result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
            return result;
        }
        protected override Size MeasureOverride(Size constraint)
        {
            this.child.Measure(constraint);
            return this.child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.child;
        }

        private void UpdatePosition()
        {
            // Before the adorner is added to a layer, Parent is null and the offset is only
            // stored; it takes effect at the next layer update.
            System.Windows.Documents.AdornerLayer layer = this.Parent as System.Windows.Documents.AdornerLayer;
            if (layer != null)
            {
                layer.Update(this.AdornedElement);
            }
        }
    }
}
