/*
 * Extends the WPF Expander with a fixed style from the assembly's Styles.xaml and several
 * behaviours. It expands when keyboard focus arrives from another source, and clicks on named
 * template parts toggle it. The mouse wheel scrolls the inner ScrollViewer under the pointer
 * first, then the nearest ScrollViewer around the expander, unless a focused combo box drop-down
 * is open. The Promo and Statistik properties are only stored here for the style to bind to.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using QUAVABEX.UI.Controls.InputFields;

namespace QUAVABEX.UI.Controls
{
    public class Expander : System.Windows.Controls.Expander
    {
        /// <summary>
        /// The five Promo text and five tooltip properties default to null and are not read by any
        /// code in this class.
        /// </summary>
        public static readonly DependencyProperty Promo1TextProperty =
            DependencyProperty.Register("Promo1Text", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo2TextProperty =
            DependencyProperty.Register("Promo2Text", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo3TextProperty =
            DependencyProperty.Register("Promo3Text", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo4TextProperty =
            DependencyProperty.Register("Promo4Text", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo5TextProperty =
            DependencyProperty.Register("Promo5Text", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo1TooltipProperty =
            DependencyProperty.Register("Promo1Tooltip", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo2TooltipProperty =
            DependencyProperty.Register("Promo2Tooltip", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo3TooltipProperty =
            DependencyProperty.Register("Promo3Tooltip", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo4TooltipProperty =
            DependencyProperty.Register("Promo4Tooltip", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty Promo5TooltipProperty =
            DependencyProperty.Register("Promo5Tooltip", typeof(string),
                typeof(Expander),
                new PropertyMetadata(null));

        /// <summary>
        /// IsStatistik, StatistikButtonCommand and StatistikButtonVisibility are likewise only
        /// stored; the visibility defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty IsStatistikProperty =
            DependencyProperty.Register("IsStatistik", typeof(bool),
                typeof(Expander),
                new PropertyMetadata(false));

        public static readonly DependencyProperty StatistikButtonCommandProperty =
            DependencyProperty.Register("StatistikButtonCommand", typeof(ICommand),
                typeof(Expander),
                new PropertyMetadata(null));

        public static readonly DependencyProperty StatistikButtonVisibilityProperty =
            DependencyProperty.Register("StatistikButtonVisibility", typeof(Visibility),
                typeof(Expander),
                new PropertyMetadata(Visibility.Visible));

        public Expander()
        {
            // The dictionary is merged into this control's own resources first so the FindResource
            // call below can resolve the style key from it. FindResource throws if the key is not
            // found, and "as Style" yields null if the resource is not a Style.
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("/QUAVABEX.UI;component/Resources/Styles.xaml", UriKind.Relative)
            });
            Style = FindResource("DialogAIT2Expander") as Style;
            Loaded += Expander_Loaded;
            PreviewGotKeyboardFocus += Expander_PreviewGotKeyboardFocus;
            PreviewMouseWheel += Expander_PreviewMouseWheel;
        }

        /// <summary>
        /// Handles the wheel in three stages. An open drop-down in a focused combo box gets the
        /// wheel untouched. Otherwise the ScrollViewer under the pointer scrolls one line, if it
        /// can move that way. If that does not handle the event, the nearest ScrollViewer around
        /// the expander scrolls 32 units.
        /// </summary>
        private void Expander_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each of the three combo field types is checked through the focused element's visual
            // ancestors; an open drop-down returns early and leaves the event unhandled.
            var focusedElement = Keyboard.FocusedElement;
            if (focusedElement != null)
            {
                var parent = (focusedElement as DependencyObject)?.FindVisualParent<ComboBoxField>();
                if (parent != null && parent.IsDropDownOpen)
                    return;
                var parent2 = (focusedElement as DependencyObject)?.FindVisualParent<ComboBoxTableField>();
                if (parent2 != null && parent2.IsDropDownOpen)
                    return;
                var parent3 = (focusedElement as DependencyObject)?.FindVisualParent<ComboBoxTableField2>();
                if (parent3 != null && parent3.IsDropDownOpen)
                    return;
            }

            var mouseOverElement = InputHitTest(e.GetPosition(this));
            if (mouseOverElement != null)
            {
                // Takes the hit element itself if it is a ScrollViewer, otherwise its nearest
                // ScrollViewer ancestor; hits that are not Visuals yield null and skip this stage.
                var scrollViewer = mouseOverElement as ScrollViewer ?? (mouseOverElement is System.Windows.Media.Visual ?
                    (mouseOverElement as DependencyObject)?.FindVisualParent<ScrollViewer>() : null);
                if (scrollViewer != null)
                {
                    // A negative Delta is a wheel turn toward the user. The offset checks make a
                    // ScrollViewer already at its bottom or top leave the event unhandled, so the
                    // outer stage runs.
                    if (e.Delta < 0)
                    {
                        // Wird nach unten gescrollt...
                        if (scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight)
                        {
                            // Zeige eine Zeile im ScrollViewer...
                            scrollViewer.LineDown();
                            // Setze das Ereignis auf behandelt (die Event Route bleibt bestehen).
                            e.Handled = true;
                        }
                    }
                    else if (scrollViewer.VerticalOffset > 0)
                    {
                        // Wird nach oben gescrollt...
                        scrollViewer.LineUp();
                        // Setze das Ereignis auf behandelt (die Event Route bleibt bestehen).
                        e.Handled = true;
                    }
                }
            }

            // Wenn das Ereignis bis jetzt noch nicht behandelt wurde...
            if (!e.Handled)
            {
                // Wird das ursprüngliche Child nicht gefunden, dann scrolle den späteren ScrollViewer
                var scrollViewer = this.FindVisualParent<ScrollViewer>();
                // The outer scroll is clamped at 0 when moving up. For example, at offset 10 it
                // goes to Max(0, -22) = 0; downward moves are not clamped here.
                if (scrollViewer != null)
                {
                    if (e.Delta < 0)
                    {
                        // Wird nach unten gescrollt...
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 32);
                    }
                    else if (scrollViewer.VerticalOffset > 0) // Wird nach oben gescrollt...
                        scrollViewer.ScrollToVerticalOffset(Math.Max(0, scrollViewer.VerticalOffset - 32));
                }
            }
        }

        /// <summary>
        /// An already expanded expander is left alone; otherwise focus whose routed source is not
        /// the expander itself, such as a descendant, opens it.
        /// </summary>
        private void Expander_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsExpanded) return;

            if (e.Source != this)
                IsExpanded = true;
        }

        /// <summary>
        /// Attaches the toggle handler to template parts found by name: TextBlocks starting with
        /// txtPromo, Grids starting with gridPromo, Paths named Close or Expand, and the
        /// ContentPresenter named Header. The template must be applied by Loaded for these to be
        /// found.
        /// </summary>
        private void Expander_Loaded(object sender, RoutedEventArgs e)
        {
            this.FindVisualChildren<TextBlock>().Where(n => n.Name != null && n.Name.StartsWith("txtPromo"))
                .ToList()
                .ForEach(n => n.PreviewMouseLeftButtonDown += B_PreviewMouseLeftButtonDown);
            this.FindVisualChildren<Grid>().Where(n => n.Name != null && n.Name.StartsWith("gridPromo")).ToList()
                .ForEach(n => n.PreviewMouseLeftButtonDown += B_PreviewMouseLeftButtonDown);
            this.FindVisualChildren<Path>().Where(n => n.Name == "Close" || n.Name == "Expand").ToList().ForEach(
                n => n.PreviewMouseLeftButtonDown += B_PreviewMouseLeftButtonDown);
            this.FindVisualChildren<ContentPresenter>().Where(n => n.Name == "Header").ToList().ForEach(n =>
                n.PreviewMouseLeftButtonDown += B_PreviewMouseLeftButtonDown
            );
        }

        /// <summary>
        /// Toggles IsExpanded and marks the press handled, so any later handler on the route that
        /// ignores handled events does not also act on this click.
        /// </summary>
        private void B_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsExpanded = !IsExpanded;
            e.Handled = true;
        }

        public string Promo1Text
        {
            get => (string) GetValue(Promo1TextProperty);
            set => SetValue(Promo1TextProperty, value);
        }

        public string Promo2Text
        {
            get => (string) GetValue(Promo2TextProperty);
            set => SetValue(Promo2TextProperty, value);
        }

        public string Promo3Text
        {
            get => (string) GetValue(Promo3TextProperty);
            set => SetValue(Promo3TextProperty, value);
        }

        public string Promo4Text
        {
            get => (string) GetValue(Promo4TextProperty);
            set => SetValue(Promo4TextProperty, value);
        }

        public string Promo5Text
        {
            get => (string) GetValue(Promo5TextProperty);
            set => SetValue(Promo5TextProperty, value);
        }

        public string Promo1Tooltip
        {
            get => (string) GetValue(Promo1TooltipProperty);
            set => SetValue(Promo1TooltipProperty, value);
        }

        public string Promo2Tooltip
        {
            get => (string) GetValue(Promo2TooltipProperty);
            set => SetValue(Promo2TooltipProperty, value);
        }

        public string Promo3Tooltip
        {
            get => (string) GetValue(Promo3TooltipProperty);
            set => SetValue(Promo3TooltipProperty, value);
        }

        public string Promo4Tooltip
        {
            get => (string) GetValue(Promo4TooltipProperty);
            set => SetValue(Promo4TooltipProperty, value);
        }

        public string Promo5Tooltip
        {
            get => (string) GetValue(Promo5TooltipProperty);
            set => SetValue(Promo5TooltipProperty, value);
        }

        public bool IsStatistik
        {
            get => (bool) GetValue(IsStatistikProperty);
            set => SetValue(IsStatistikProperty, value);
        }

        public ICommand StatistikButtonCommand
        {
            get => (ICommand) GetValue(StatistikButtonCommandProperty);
            set => SetValue(StatistikButtonCommandProperty, value);
        }

        public Visibility StatistikButtonVisibility
        {
            get => (Visibility) GetValue(StatistikButtonVisibilityProperty);
            set => SetValue(StatistikButtonVisibilityProperty, value);
        }
    }
}
