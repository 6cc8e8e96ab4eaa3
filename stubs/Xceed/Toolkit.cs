// Stand-in for the Xceed Extended WPF Toolkit, written for this project from its callers:
// the colour picker, the rich text box with a format bar, and the visual tree helper.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A drop-down of colours; choosing one sets SelectedColor and raises SelectedColorChanged.
    /// </summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private static readonly Color[] StandardColors =
        {
            Colors.Black, Colors.White, Colors.Gray, Colors.DarkGray, Colors.Red, Colors.DarkRed, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.DarkGreen, Colors.Blue, Colors.DarkBlue, Colors.Purple, Colors.Brown, Colors.Pink, Colors.Cyan
        };

        private readonly ToggleButton _button = new ToggleButton { MinWidth = 40, MinHeight = 20 };
        private readonly Popup _popup = new Popup { StaysOpen = false };

        public ColorPicker()
        {
            var grid = new UniformGrid { Columns = 8, Background = Brushes.White };
            foreach (var color in StandardColors)
            {
                var swatch = new Button { Width = 18, Height = 18, Margin = new Thickness(1), Background = new SolidColorBrush(color), Tag = color };
                swatch.Click += (s, e) =>
                {
                    SelectedColor = (Color)((Button)s).Tag;
                    IsOpen = false;
                };
                grid.Children.Add(swatch);
            }
            _popup.Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = grid };
            _popup.PlacementTarget = _button;
            _popup.SetBinding(Popup.IsOpenProperty, new System.Windows.Data.Binding(nameof(IsOpen)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            _button.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(nameof(IsOpen)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            var panel = new Grid();
            panel.Children.Add(_button);
            panel.Children.Add(_popup);
            AddVisualChild(panel);
            AddLogicalChild(panel);
            _root = panel;
            UpdateButton();
        }

        private readonly Grid _root;

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private void UpdateButton()
        {
            _button.Background = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : (Brush)Brushes.Transparent;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.UpdateButton();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }

    /// <summary>A format bar that works on the selection of a rich text box.</summary>
    public interface IRichTextBoxFormatBar
    {
        global::System.Windows.Controls.RichTextBox Target { get; set; }

        bool PreventDisplayFadeOut { get; }

        void Update();
    }

    /// <summary>A WPF RichTextBox (stand-in keeps the base behaviour).</summary>
    public class RichTextBox : global::System.Windows.Controls.RichTextBox
    {
    }
}

namespace Xceed.Wpf.Toolkit.Core.Utilities
{
    public static class VisualTreeHelperEx
    {
        /// <summary>The first descendant of the given type, depth first; null when there is none.</summary>
        public static T FindDescendantByType<T>(Visual element) where T : Visual
        {
            if (element == null)
                return null;
            if (element is FrameworkElement fe)
                fe.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found)
                    return found;
                if (child is Visual visual)
                {
                    var inner = FindDescendantByType<T>(visual);
                    if (inner != null)
                        return inner;
                }
            }
            return null;
        }
    }
}
