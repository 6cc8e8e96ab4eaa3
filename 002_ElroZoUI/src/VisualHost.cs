/*
 * A FrameworkElement that holds arbitrary Visual objects in a VisualCollection and reports them
 * through the visual-child overrides, so WPF renders and hit-tests them as its children.
 */
using System.Windows;
using System.Windows.Media;

namespace ElroZo.UI
{
    public class VisualHost : FrameworkElement
    {
        /// <summary>
        /// Created with this element as parent, so every added visual becomes a visual child of the
        /// host.
        /// </summary>
        VisualCollection _visuals;

        public VisualHost()
        {
            _visuals = new VisualCollection(this);
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        public void AddVisual(Visual visual)
        {
            _visuals.Add(visual);
        }

        public void RemoveVisual(Visual visual)
        {
            _visuals.Remove(visual);
        }

        public void Clear()
        {
            _visuals.Clear();
        }
    }
}
