// Stand-in for Infragistics WPF (Infragistics.DragDrop and Infragistics.Windows.Utilities),
// written for this project from its callers: drag sources and drop targets attached to
// elements, carried out with WPF's own drag and drop.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.DragDrop
{
    public class DragDropEventArgs : EventArgs
    {
        public DragDropEventArgs(UIElement dragSource, object data)
        {
            DragSource = dragSource;
            Data = data;
        }

        public UIElement DragSource { get; private set; }

        public object Data { get; set; }
    }

    /// <summary>Raised before a drag starts: Data is what is dragged; Cancel stops the drag.</summary>
    public class DragDropStartEventArgs : DragDropEventArgs
    {
        public DragDropStartEventArgs(UIElement dragSource) : base(dragSource, null) { }

        public bool Cancel { get; set; }
    }

    /// <summary>Raised on the drag source when its data is dropped on a drop target.</summary>
    public class DropEventArgs : DragDropEventArgs
    {
        private readonly DragEventArgs _dragEventArgs;

        public DropEventArgs(UIElement dragSource, UIElement dropTarget, object data, DragEventArgs dragEventArgs)
            : base(dragSource, data)
        {
            DropTarget = dropTarget;
            _dragEventArgs = dragEventArgs;
        }

        public UIElement DropTarget { get; private set; }

        public Point GetPosition(IInputElement relativeTo) => _dragEventArgs.GetPosition(relativeTo);
    }

    public class DragSource
    {
        public bool IsDraggable { get; set; } = true;
        public DataTemplate DragTemplate { get; set; }
        public DataTemplate DropNotAllowedCursorTemplate { get; set; }
        public DataTemplate MoveCursorTemplate { get; set; }

        public event EventHandler<DragDropStartEventArgs> DragStart;
        public event EventHandler<DropEventArgs> Drop;
        public event EventHandler<DragDropEventArgs> DragCancel;

        internal DragDropStartEventArgs RaiseDragStart(UIElement source)
        {
            var args = new DragDropStartEventArgs(source);
            DragStart?.Invoke(source, args);
            return args;
        }

        internal void RaiseDrop(DropEventArgs args) => Drop?.Invoke(args.DragSource, args);

        internal void RaiseDragCancel(UIElement source, object data) => DragCancel?.Invoke(source, new DragDropEventArgs(source, data));
    }

    public class DropTarget
    {
        public bool IsDropTarget { get; set; } = true;
        public Brush DropTargetMarkerBrush { get; set; }
    }

    /// <summary>Attaches drag sources and drop targets to elements.</summary>
    public static class DragDropManager
    {
        private const string DataFormat = "Infragistics.DragDrop.Data";

        public static readonly DependencyProperty DragSourceProperty =
            DependencyProperty.RegisterAttached("DragSource", typeof(DragSource), typeof(DragDropManager), new PropertyMetadata(null, OnDragSourceChanged));

        public static readonly DependencyProperty DropTargetProperty =
            DependencyProperty.RegisterAttached("DropTarget", typeof(DropTarget), typeof(DragDropManager), new PropertyMetadata(null, OnDropTargetChanged));

        private static readonly DependencyProperty StartPointProperty =
            DependencyProperty.RegisterAttached("StartPoint", typeof(Point?), typeof(DragDropManager), null);

        public static void SetDragSource(UIElement element, DragSource value) => element.SetValue(DragSourceProperty, value);
        public static DragSource GetDragSource(UIElement element) => (DragSource)element.GetValue(DragSourceProperty);
        public static void SetDropTarget(UIElement element, DropTarget value) => element.SetValue(DropTargetProperty, value);
        public static DropTarget GetDropTarget(UIElement element) => (DropTarget)element.GetValue(DropTargetProperty);

        private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= Source_MouseDown;
            element.PreviewMouseMove -= Source_MouseMove;
            if (e.NewValue != null)
            {
                element.PreviewMouseLeftButtonDown += Source_MouseDown;
                element.PreviewMouseMove += Source_MouseMove;
            }
        }

        private static void OnDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.Drop -= Target_Drop;
            var target = e.NewValue as DropTarget;
            element.AllowDrop = target != null && target.IsDropTarget;
            if (target != null)
                element.Drop += Target_Drop;
        }

        private static void Source_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            element.SetValue(StartPointProperty, e.GetPosition(element));
        }

        /// <summary>Past the system drag distance with the button held, the drag starts unless DragStart cancels it.</summary>
        private static void Source_MouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var start = (Point?)element.GetValue(StartPointProperty);
            var source = GetDragSource(element);
            if (e.LeftButton != MouseButtonState.Pressed || start == null || source == null || !source.IsDraggable)
                return;
            var position = e.GetPosition(element);
            if (Math.Abs(position.X - start.Value.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - start.Value.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            element.ClearValue(StartPointProperty);
            var startArgs = source.RaiseDragStart(element);
            if (startArgs.Cancel)
                return;
            var data = new DataObject(DataFormat, new DragPayload(element, source, startArgs.Data));
            var result = System.Windows.DragDrop.DoDragDrop(element, data, DragDropEffects.Move);
            if (result == DragDropEffects.None)
                source.RaiseDragCancel(element, startArgs.Data);
        }

        private static void Target_Drop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(DataFormat) is DragPayload payload))
                return;
            var target = (UIElement)sender;
            payload.Source.RaiseDrop(new DropEventArgs(payload.Element, target, payload.Data, e));
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private sealed class DragPayload
        {
            public DragPayload(UIElement element, DragSource source, object data)
            {
                Element = element;
                Source = source;
                Data = data;
            }

            public UIElement Element { get; }
            public DragSource Source { get; }
            public object Data { get; }
        }
    }
}

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// The nearest ancestor of the given type (the element itself counts when it is of that
        /// type); visual tree first, logical tree when there is no visual parent.
        /// </summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowLogicalTreeSearch)
        {
            var current = descendant;
            while (current != null)
            {
                if (type.IsInstanceOfType(current))
                    return current;
                DependencyObject parent = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : null;
                if (parent == null && allowLogicalTreeSearch)
                    parent = LogicalTreeHelper.GetParent(current);
                current = parent;
            }
            return null;
        }
    }
}
