using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace QUAVABEX.UI.Controls
{
    /// <summary>
    /// Covers the whole window with a half-transparent white layer but clips out the adorned
    /// element, so that element stays undimmed while everything else is dimmed.
    /// </summary>
    public class ElementFocusingAdorner : Adorner
    {
        Action EmptyDelegate = delegate { };

        readonly SolidColorBrush WhiteBrush = new SolidColorBrush(Colors.White);

        public ElementFocusingAdorner(UIElement adornedElement) : base(adornedElement) { }

        public void RefreshWorkaround()
        {
            // Force a margin invalidation on the adorned element. This will cause a redraw of *all* adorners on the element, not just this one.
            Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            // Only the left margin shifts, by 0.00001, which is enough to invalidate layout
            // without a visible move.
            Margin = new Thickness(Margin.Left + 0.00001, Margin.Top + 0.00000, Margin.Right + 0.00000, Margin.Bottom + 0.00000);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // 0.5 opacity because users would have to create their own background brush that didn't 
            //  have transparency in its Color. Most users probably don't understand this, so for them,
            //  a 0.5 opacity will make it seem that an unset AdornerBackground will fall back to the
            //  parent's background.
            drawingContext.PushOpacity(0.5);

            drawingContext.DrawRectangle(WhiteBrush, null, ComputeWindowRect());

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// The clip holds two rectangles: the window and the element. With the default even-odd
        /// fill of a GeometryGroup, the overlap (the element) is left out, so the element shows
        /// through.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return new GeometryGroup
            {
                Children =
                {
                    new RectangleGeometry(ComputeWindowRect()),
                    new RectangleGeometry(new Rect(AdornedElement.RenderSize))
                }
            };
        }

        Rect ComputeWindowRect()
        {
            var window = Window.GetWindow(AdornedElement);

            if (window == null)
            {
                if (DesignerProperties.GetIsInDesignMode(AdornedElement))
                    return new Rect();
                throw new NotSupportedException("AdornedElement does not belong to a Window.");
            }

            // The window's top-left is taken in the adorned element's coordinates, so the
            // rectangle covers the whole window from the adorner's origin. A window
            // LayoutTransform that is not a ScaleTransform is treated as unscaled.
            var topleft = window.TransformToVisual(AdornedElement).Transform(new Point(0, 0));
            var layoutScale = window.LayoutTransform as ScaleTransform ?? new ScaleTransform(1, 1);

            return new Rect(topleft, new Size(window.RenderSize.Width / layoutScale.ScaleY,
                window.RenderSize.Height / layoutScale.ScaleX));
        }
    }
}
