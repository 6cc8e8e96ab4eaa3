/*
 * Code-behind for a view with two visual behaviours. Activating the search menu button by mouse or
 * by Space/Return plays a 500 ms animation: a magnifier icon moves and grows, and a header banner
 * fades in, in a transparent, topmost, click-through window laid over the host window, while that
 * window is disabled. After the animation it runs the button's command and closes the overlay 250
 * ms later. The OK button's background is recomputed from its enabled state, hover state and the
 * view model's Fertig flag whenever the mouse enters or leaves it or the relevant view-model
 * properties change.
 */
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class EvidenzStreichenView : BaseUserControl
    {
        /// <summary>
        /// Supplies the zoom factor that scales the overlay content and converts the icon's start
        /// position back into unscaled units.
        /// </summary>
        readonly IZoomService _zoomService;

        /// <summary>
        /// The inner WPF Button found inside the OK MenuButton2. It is set only when the view model
        /// is editable at load.
        /// </summary>
        private Button _okButton;

        /// <summary>
        /// Background used when the OK button is enabled, not hovered and not Fertig.
        /// </summary>
        private Brush _defaultBackground;
        
        /// <summary>
        /// Both search button handlers mark the event handled, so the press is consumed here and
        /// the command only runs at the end of AnimateLupe.
        /// </summary>
        public EvidenzStreichenView(IZoomService zoomService)
        {
            InitializeComponent();

            _zoomService = zoomService;

            // Animated Suchbutton handling
            menuButtonSuche.PreviewMouseUp += MenuButtonSuche_PreviewMouseUp;
            menuButtonSuche.KeyDown += MenuButtonSuche_KeyDown;
        }

        /// <summary>
        /// Only Space and Return start the animation. Other keys pass through untouched.
        /// </summary>
        private void MenuButtonSuche_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                case Key.Return:
                    e.Handled = true;
                    AnimateLupe();
                    break;
            }
        }

        private void MenuButtonSuche_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            AnimateLupe();
        }

        /// <summary>
        /// async void, because it runs as an event handler. Each press builds a new overlay window,
        /// so presses during the 500 ms run while the parent window is disabled.
        /// </summary>
        private async void AnimateLupe()
        {
            var parent = this.FindVisualParent<BaseWindow>();
            // The overlay takes its origin and height from the first FrameworkElement below the
            // parent window, measured in screen coordinates without DPI scaling.
            var host = parent.FindVisualChild<FrameworkElement>();
            var w = new Window();

            // set position of window
            w.Left = host.PointToScreenWithoutScaling(new Point(0, 0)).X;
            w.Top = host.PointToScreenWithoutScaling(new Point(0, 0)).Y;
            w.Width = host.ActualWidth - 180;
            w.Height = host.ActualHeight;
            w.SizeToContent = SizeToContent.Manual;
            w.WindowStyle = WindowStyle.None;
            w.Background = Brushes.Transparent;
            w.AllowsTransparency = true;
            w.IsHitTestVisible = false;
            w.ShowInTaskbar = false;
            w.Topmost = true;

            var root = new Grid()
            {
                RenderTransform = new ScaleTransform
                {
                    ScaleX = _zoomService.ZoomFactor,
                    ScaleY = _zoomService.ZoomFactor
                }
            };
            w.Content = root;

            var animationDuration = TimeSpan.FromMilliseconds(500);

            // positions of lupe
            var lupeStartPos = menuButtonSuche.TranslatePoint(new Point(10, 10), parent);
            // The root grid is scaled by the zoom factor, so positions are divided by it. With
            // zoom 1.25, a start point of (250, 125) becomes (200, 100) and renders back at (250,
            // 125).
            lupeStartPos = new Point(lupeStartPos.X / _zoomService.ZoomFactor, lupeStartPos.Y / _zoomService.ZoomFactor);
            var lupeEndPos = new Point(55, 57);

            var easing = new QuadraticEase { EasingMode = EasingMode.EaseInOut };

            // Animates from the start X to 55. It is applied to loupeGrid2's Width below, so the
            // right edge of that grid is where the icon sits horizontally.
            var moveYAnimation = new DoubleAnimation(lupeStartPos.X, lupeEndPos.X, new Duration(animationDuration)) { EasingFunction = easing };
            // Animates from the start Y to 57 and is applied to loupeGrid2's Height, so its bottom
            // edge gives the icon's vertical position.
            var moveXAnimation = new DoubleAnimation(lupeStartPos.Y, lupeEndPos.Y, new Duration(animationDuration)) { EasingFunction = easing };
            // Size of the icon grows from 20 to 35 on both axes, through loupeGrid1's Height and
            // Width.
            var zoomInAnimation2 = new DoubleAnimation(20d, 35, new Duration(animationDuration)) { EasingFunction = easing };
            var zoomInAnimation1 = new DoubleAnimation(20d, 35, new Duration(animationDuration)) { EasingFunction = easing };
            var opacityAnimation = new DoubleAnimation(0, 1, new Duration(animationDuration)) { EasingFunction = easing };

            var loupe = new System.Windows.Shapes.Path()
            {
                Data = this.FindResource("IconSuche") as Geometry,
                Fill = this.FindResource("AIT2CheckedButtonBackground") as SolidColorBrush,
                Stretch = Stretch.Uniform
            };

            // Anchored bottom-right inside loupeGrid2, so the icon's bottom-right corner follows
            // loupeGrid2's size. As this grid grows, the icon expands up and to the left from that
            // point.
            var loupeGrid1 = new Grid()
            {
                Background = Brushes.Transparent,
                Height = 0,
                Width = 0,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Children = { loupe }
            };

            // Top-left anchored with zero size, so its animated Width and Height act as the icon's
            // moving X/Y coordinates.
            var loupeGrid2 = new Grid()
            {
                Height = 0,
                Width = 0,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Children = { loupeGrid1 }
            };
            
            // Header banner that fades from opacity 0 to 1 during the animation, showing the view
            // model's SuchHeader text.
            var texyGrid = new Grid()
            {
                Background = this.FindResource("AIT2LogoFadeOutBlue") as Brush,
                Height = 60,
                VerticalAlignment = VerticalAlignment.Top,
                Opacity = 0,
                Children =
                   {
                        new TextBlock()
                        {
                           Margin = new Thickness(70 , 24 , 0 , 0),
                           FontSize = 20,
                           FontWeight = FontWeights.Bold,
                           Text = (ViewModel as EvidenzStreichenViewModel).SuchHeader,
                       }
                   },
            };

            root.Children.Add(texyGrid);
            root.Children.Add(loupeGrid2);

            // The parent window is disabled for the duration of the animation and re-enabled
            // before the command runs.
            WindowExtension.SetNativeEnabled(parent, false);
            w.Show();

            var storyBoard = new Storyboard()
            {
                // damit später in einem Rutsch begonnen wird
                Duration = new Duration(animationDuration)
            };

            Storyboard.SetTarget(moveXAnimation, loupeGrid2);
            Storyboard.SetTargetProperty(moveXAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            storyBoard.Children.Add(moveXAnimation);

            Storyboard.SetTarget(moveYAnimation, loupeGrid2);
            Storyboard.SetTargetProperty(moveYAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            storyBoard.Children.Add(moveYAnimation);

            Storyboard.SetTarget(zoomInAnimation2, loupeGrid1);
            Storyboard.SetTargetProperty(zoomInAnimation2, new PropertyPath(FrameworkElement.HeightProperty));
            storyBoard.Children.Add(zoomInAnimation2);

            Storyboard.SetTarget(zoomInAnimation1, loupeGrid1);
            Storyboard.SetTargetProperty(zoomInAnimation1, new PropertyPath(FrameworkElement.WidthProperty));
            storyBoard.Children.Add(zoomInAnimation1);

            Storyboard.SetTarget(opacityAnimation, texyGrid);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyBoard.Children.Add(opacityAnimation);

            // Animation starten
            storyBoard.Begin();

            // warten bis Animation fertig
            await System.Threading.Tasks.Task.Delay(animationDuration);

            WindowExtension.SetNativeEnabled(parent, true);

            // If the button has no command, nothing is executed, but the overlay still closes.
            menuButtonSuche.ButtonCommand?.Execute(menuButtonSuche.ButtonCommandParameter);

            // The async lambda returns to the dispatcher at its first await, so the overlay stays
            // visible about 250 ms longer before it is closed.
            Dispatcher.Invoke(new Action(async () => {
                await System.Threading.Tasks.Task.Delay(250);
                w.Close();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// When the view model is not editable, no handlers are attached and _okButton stays null.
        /// SetBackground is reached only through the handlers registered here.
        /// </summary>
        private void btnOK_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as EvidenzStreichenViewModel;

            if (viewModel.IsEditable)
            {
                var okButton = sender as MenuButton2;
                _okButton = okButton.FindVisualChild<Button>();
                _okButton.MouseEnter += _okButton_MouseEnterLeave;
                _okButton.MouseLeave += _okButton_MouseEnterLeave;
                _defaultBackground = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                viewModel.PropertyChanged += EvidenzStreichenView_PropertyChanged;
                SetBackground();
            }
        }

        private void _okButton_MouseEnterLeave(object sender, MouseEventArgs e)
        {
            SetBackground();
        }

        /// <summary>
        /// Fertig feeds the colour directly. After CanSave or IsSelectionComplete change, the
        /// button's enabled state is read again.
        /// </summary>
        private void EvidenzStreichenView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Fertig":
                case "CanSave":
                case "IsSelectionComplete":
                    SetBackground();
                    break;
            }
        }

        /// <summary>
        /// Order of checks: disabled always gives light grey (188). Enabled and hovered gives
        /// brighter green (0,176,0) when Fertig, otherwise blue. Enabled and not hovered gives
        /// green (0,153,0) when Fertig, otherwise _defaultBackground.
        /// </summary>
        private void SetBackground()
        {
            var isMouseOver = _okButton.IsMouseOver;
            var isEnabled = _okButton.IsEnabled;
            var fertig = (ViewModel as EvidenzStreichenViewModel).Fertig;

            _okButton.Background = isEnabled
                ? (isMouseOver
                    ? (fertig
                        ? new SolidColorBrush(Color.FromRgb(0, 176, 0))
                        : new SolidColorBrush(Color.FromRgb(63, 163, 220)))
                    : (fertig
                        ? new SolidColorBrush(Color.FromRgb(0, 153, 0))
                        : _defaultBackground))
                : new SolidColorBrush(Color.FromRgb(188, 188, 188));
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once, when the ScrollViewer loads, and only if the view model asks to start at
            // the bottom.
            if ((ViewModel as EvidenzStreichenViewModel).ShouldScrollToBottom)
            {
                scrollViewer.ScrollToBottom();
            }
        }
    }
}
