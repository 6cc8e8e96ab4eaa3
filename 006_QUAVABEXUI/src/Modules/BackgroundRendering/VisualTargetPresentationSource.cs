using System;
using System.Windows;
using System.Windows.Media;
namespace QUAVABEX.UI.Modules.BackgroundRendering
{
    /// <summary>
    /// Presentation source that renders its root visual through a VisualTarget tied to the given
    /// HostVisual, so the visual tree can live on a different thread than the host.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource
    {
        // The VisualTargetPresentationSource class maintains a VisualTarget
        VisualTarget visualTarget;
        /// <summary>Construtor.</summary>    
        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            // AddSource below registers this source, so the VisualTarget must exist first.
            visualTarget = new VisualTarget(hostVisual);

            // Set the source.  This source remains valid so long as the
            // visualTarget remains alive.
            AddSource();
        }

        /// <summary>DESIRED SIZE.</summary>
        public Size DesiredSize { get; private set; }

        public override Visual RootVisual
        {
            get
            {
                try
                {
                    return visualTarget.RootVisual;
                }
                catch (InvalidOperationException)
                {
                    // Reading RootVisual can throw InvalidOperationException; callers get null
                    // instead.
                    return null;
                }
            }
            set
            {
                Visual oldRoot = visualTarget.RootVisual;

                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visualize this PresentationSource.
                visualTarget.RootVisual = value;

                RootChanged(oldRoot, value);

                if (value is UIElement rootElement)
                {
                    // Measured with unbounded size so the root takes its natural size, then
                    // arranged at exactly that size, which DesiredSize then reports.
                    rootElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                    DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    DesiredSize = new Size(0, 0);
                }
            }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return visualTarget;
        }

        private bool isDisposed;
        public override bool IsDisposed => isDisposed;

        internal void Dispose()
        {
            // Undoes the AddSource from the constructor; IsDisposed reports true only afterwards.
            RemoveSource();
            isDisposed = true;
        }
    }
}
