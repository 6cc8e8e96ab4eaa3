/*
 * Shows this control's content in a separate borderless, transparent window that is owned by the
 * window holding the control, so the content acts like a popup placed next to a target element.
 * Setting IsOpen to true creates and shows that host window. Setting it to false closes the window
 * and raises Closed; this happens directly, or from a press in the owner or from the host losing
 * focus while StaysOpen is false. While the popup is open, the owner's LayoutTransform is copied
 * onto the content, and the transform's Changed event triggers repositioning. Position is worked
 * out in logical units from the target, offsets, PlacementRectangle and Placement, then converted
 * to device pixels and applied with Win32 MoveWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace QUAVABEX.UI.Controls
{
    public class MenuWindow : ContentControl
    {
        #region class fileds
        /// <summary>
        /// Set by Open and cleared by Close. Between those calls it is the live popup window, and
        /// Move returns early when it is null.
        /// </summary>
        private Window _hostWindow;
        /// <summary>
        /// Re-entrancy flag for Move. A nested call that arrives while MoveWindow is still running
        /// is dropped instead of moving the window again.
        /// </summary>
        private bool _isMoving;

        /// <summary>
        /// Win32 call that works in device pixels, which is why RepositionPopup converts logical
        /// coordinates through ModifyWithNativePixelFactor before calling Move. Its return value is
        /// ignored.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);//移动窗口
        #endregion

        #region dependency properties
        /// <summary>指定是否将弹出窗口显示在屏幕上。</summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(MenuWindow), new PropertyMetadata(false, IsOpenChanged));

        /// <summary>获取或设置沿其设置PlacementRectangle属性的坐标系统。</summary>
        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(MenuWindow), new PropertyMetadata(null));

        /// <summary>获取或设置用于确定弹出框相对于PlacementTarget的位置的矩形区域。</summary>
        public static readonly DependencyProperty PlacementRectangleProperty = DependencyProperty.Register("PlacementRectangle", typeof(Rect), typeof(MenuWindow), new PropertyMetadata(new Rect()));

        /// <summary>获取或设置一个值，该值描述控件是向远处水平偏移，还是靠近显示它的边缘。</summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(MenuWindow), new PropertyMetadata(0d));

        /// <summary>获取或设置一个值，该值描述控件是向远处垂直偏移还是靠近显示它的边缘。</summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(MenuWindow), new PropertyMetadata(0d));


        /// <summary>获取或设置PlacementMode相对于PlacementTarget显示的位置。</summary>
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(MenuWindow), new FrameworkPropertyMetadata(PlacementMode.None));

        /// <summary>获取或设置一个值，该值表示窗口是否在缩放区域中。</summary>
        public static readonly DependencyProperty IsInZoomAreaProperty = DependencyProperty.Register("IsInZoomArea", typeof(bool), typeof(MenuWindow), new FrameworkPropertyMetadata(false));

        /// <summary>指定弹出居室在前台中窗口失去功能键时接受响应。</summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(MenuWindow), new PropertyMetadata(false));

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuWindow menuWindow = d as MenuWindow;
            // Reads the property rather than e.NewValue. WPF runs this callback only when the
            // value actually changes, so setting IsOpen to false when it is already false does not
            // call Close again.
            if (menuWindow.IsOpen)
            {
                menuWindow.Open();
            }
            else
            {
                menuWindow.Close();
            }
        }
        #endregion

        /// <summary>
        /// Chooses which branch of RepositionPopup's switch adds a target-relative position. With
        /// None only the offsets and PlacementRectangle are applied, so the result is an absolute
        /// screen position.
        /// </summary>
        public enum PlacementMode
        {
            None,//值未定义
            AlignBottomRight,//位于显示它的窗口的右下角。
            AlignTopRight,//位于显示该弹出窗口的窗口的右上角。
            Bottom,//位于该弹出窗口所属窗口的底端的左侧边缘。
        }

        public MenuWindow()
        {
            // Zero size and Collapsed keep the control from taking space or showing in the owner's
            // own layout. Its content is displayed only inside the host window.
            Height = 0;
            Width = 0;
            Visibility = Visibility.Collapsed;
        }

        #region Properties
        /// <summary>获取或设置指定是否将弹出窗口显示在屏幕上的值。</summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(MenuWindow.IsOpenProperty); }
            set { SetValue(MenuWindow.IsOpenProperty, value); }
        }

        /// <summary>获取或设置沿其设置PlacementRectangle属性的坐标系统。</summary>
        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(MenuWindow.PlacementTargetProperty); }
            set { SetValue(MenuWindow.PlacementTargetProperty, value); }
        }

        /// <summary>获取或设置用于确定弹出框相对于PlacementTarget的位置的矩形区域。</summary>
        public Rect PlacementRectangle
        {
            get { return (Rect)GetValue(MenuWindow.PlacementRectangleProperty); }
            set { SetValue(MenuWindow.PlacementRectangleProperty, value); }
        }


        /// <summary>获取或设置一个值，该值描述控件是向远处水平偏移，还是靠近显示它的边缘。</summary>
        public double HorizontalOffset
        {
            get { return (double)GetValue(MenuWindow.HorizontalOffsetProperty); }
            set { SetValue(MenuWindow.HorizontalOffsetProperty, value); }
        }

        /// <summary>获取或设置一个值，该值描述控件是向远处垂直偏移还是靠近显示它的边缘。</summary>
        public double VerticalOffset
        {
            get { return (double)GetValue(MenuWindow.VerticalOffsetProperty); }
            set { SetValue(MenuWindow.VerticalOffsetProperty, value); }
        }

        /// <summary>获取或设置PlacementMode相对于PlacementTarget显示的位置。</summary>
        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(MenuWindow.PlacementProperty); }
            set { SetValue(MenuWindow.PlacementProperty, value); }
        }

        /// <summary>设置/获取窗口是否在缩放区域中</summary>
        public bool IsInZoomArea
        {
            get { return (bool)GetValue(IsInZoomAreaProperty); }
            set { SetValue(IsInZoomAreaProperty, value); }
        }

        /// <summary>获取或设置弹出窗口是在失去焦点时响应，还是在失去焦点时（例如，当用户单击弹出窗口之外的区域时）响应。</summary>
        public bool StaysOpen
        {
            get { return (bool)GetValue(MenuWindow.StaysOpenProperty); }
            set { SetValue(MenuWindow.StaysOpenProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raised as the last step of Close, after the host window is closed and _hostWindow is
        /// null.
        /// </summary>
        public event EventHandler Closed;

        private void Open()
        {
            //创建一个窗口容器
            _hostWindow = new Window();
            _hostWindow.Content = this.Content;
            _hostWindow.WindowStyle = WindowStyle.None;
            _hostWindow.ResizeMode = ResizeMode.NoResize;
            // The host takes the window that holds this control as its Owner, which keeps it above
            // that window. The mouse-down hook and the layout transform also come from this owner.
            _hostWindow.Owner = Window.GetWindow(this);
            _hostWindow.SizeToContent = SizeToContent.WidthAndHeight;
            _hostWindow.AllowsTransparency = true;
            _hostWindow.ShowInTaskbar = false;
            //注册窗口失去焦点时事件
            _hostWindow.Deactivated += _hostWindow_Deactivated;
            //注册父窗口鼠标按下事件
            _hostWindow.Owner.PreviewMouseDown += Owner_PreviewMouseDown;
            //先把窗口移出客户区
            _hostWindow.Left = Int32.MinValue;
            _hostWindow.Top = Int32.MinValue;
            //移动显示
            _hostWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            // The window is shown far off screen with a manual startup location, so it does not
            // appear at a default spot before UpdateLayoutTransform runs RepositionPopup.
            // RepositionPopup needs the shown window's render size and presentation source.
            _hostWindow.Show();
            UpdateLayoutTransform();
        }

        /// <summary>
        /// 父窗口上按鼠标按下时关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Owner_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!StaysOpen)
            {
                this.IsOpen = false;
                // Leaving the event unhandled lets the same press carry on to the element under
                // the mouse in the owner, so one click both closes the popup and acts on what was
                // clicked.
                e.Handled = false;//不能直接判定为true，原因请自己仔细理解分析
            }
        }
        //失去焦点时关闭，使用dispatch，避免界面没更新就关闭
        private void _hostWindow_Deactivated(object sender, EventArgs e)
        {
            // Close runs synchronously when IsOpen changes and closes the very window raising
            // Deactivated. Deferring with BeginInvoke lets this event finish first. If a press in
            // the owner already set IsOpen to false, the deferred assignment changes nothing.
            if (!StaysOpen)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsOpen = false;
                }));
        }

        private void Close()
        {
            //要同时把父窗口和窗口容器的处理停止
            Transform ownerTransform = Window.GetWindow(this).LayoutTransform;
            // Unsubscribing relies on Window.GetWindow(this) still returning the same transform
            // instance that UpdateLayoutTransform subscribed to. The frozen check mirrors the one
            // used when subscribing, because a frozen transform cannot take a Changed handler.
            if (!ownerTransform.IsFrozen)
                ownerTransform.Changed -= Transform_Changed;
            // Detached before _hostWindow is cleared, because the owner is reached through the
            // host window.
            _hostWindow.Owner.PreviewMouseDown -= Owner_PreviewMouseDown;
            _hostWindow.Close();
            _hostWindow = null;
            //处理关闭后的引发事件
            if (Closed != null)
                Closed(this, new EventArgs());
        }

        /// <summary>
        /// Handles two content shapes. For a ScrollViewer, when IsInZoomArea is set and the owner
        /// is scaled, this control gets the inverse scale and the named grid inside gets the
        /// owner's transform. For Grid content named gridRootPopup, that grid gets the transform
        /// directly. Any other content is left unscaled but is still repositioned. Example: owner
        /// ScaleX 1.5 gives this control about 0.667 and the grid 1.5.
        /// </summary>
        public void UpdateLayoutTransform()
        {
            Transform transform = Window.GetWindow(this).LayoutTransform;
            if (this.Content is ScrollViewer)
            {
                // Testing that transform is a ScaleTransform first guarantees that the as-cast
                // below is not null.
                if (IsInZoomArea && transform is ScaleTransform)//处于缩放区域
                {
                    //本身容器添加一个反向的缩放
                    LayoutTransform = (Transform)(Window.GetWindow(this).LayoutTransform as ScaleTransform).Inverse;
                }
                //找到里面的gridRootPopup并添加缩放
                Grid gridRootPopup = (Grid)this.FindName("gridRootPopup");
                if (gridRootPopup != null)
                {
                    gridRootPopup.LayoutTransform = transform; //缩放与父窗口相同
                }
            }
            else if ((this.Content is Grid) && (this.Content as Grid).Name == "gridRootPopup")//请保持gridRootPopup名字完全相同
            {
                (this.Content as Grid).LayoutTransform = transform; //缩放与父窗口相同
            }
            // The handler is added on every open unless the transform is frozen, and Close removes
            // it from the owner's transform. Open and Close must stay paired, or handlers pile up.
            if (!transform.IsFrozen)
                transform.Changed += new EventHandler(Transform_Changed);
            //更新整个界面的布局
            UpdateLayout();
            //重定位窗口位置
            RepositionPopup();
        }

        //一旦父窗口布局改变了，这里要及时更新
        private void Transform_Changed(object sender, EventArgs e)
        {
            // A grid given the owner's transform shares that instance, so a zoom change already
            // rescales it. Only layout and the window position need refreshing.
            UpdateLayout();
            RepositionPopup();
        }

        /// <summary>
        /// 关键核心：获取相关缩放系数、绑定对象的左上角坐标（相对于桌面的左上角的绝对坐标，单位为逻辑像素）、考虑其他偏移量
        /// 计算完毕上述参数后，重新计算新坐标，并移动窗口
        /// </summary>
        private void RepositionPopup()
        {
            // 直接获取窗口缩放系数，X与Y绝大多数情况下都是相等的
            double scaleRatioX = 1.0;
            // Both factors stay 1 when the owner has no ScaleTransform.
            double scaleRatioY = 1.0;
            if (Window.GetWindow(this) != null)
            {
                ScaleTransform scaletransform = Window.GetWindow(this).LayoutTransform as ScaleTransform;
                if (scaletransform != null)
                {
                    scaleRatioX = scaletransform.ScaleX;
                    scaleRatioY = scaletransform.ScaleY;
                }
            }

            //获取绑定对象的左上角坐标（相对于桌面的左上角的绝对坐标：注意不是逻辑像素坐标，是屏幕硬件像素坐标）
            Point location = PlacementTarget.PointFromScreen(new Point(0, 0));

            //考虑对象的尺寸、偏移量、PlacementRectangle
            double newXPosition = HorizontalOffset * scaleRatioX;//计算水平偏移量
            double newYPosition = VerticalOffset * scaleRatioY;//计算垂直偏移量

            // NaN offsets become 0 here. This matters because converting NaN to decimal for
            // ModifyWithNativePixelFactor would throw.
            if (double.IsNaN(newXPosition)) newXPosition = 0;
            if (double.IsNaN(newYPosition)) newYPosition = 0;

            #region 计算PlacementRectangle

            // Rect.Empty has an infinite X, so an empty rectangle adds nothing, and the default
            // new Rect() is all zeros and adds zero. Otherwise the rectangle's bottom-right
            // corner, scaled like the offsets, is added.
            if (!double.IsInfinity(PlacementRectangle.X))
            {
                //根据需要，PlacementRectangle需要进行缩放换算
                newXPosition += (PlacementRectangle.X + PlacementRectangle.Width) * scaleRatioX;
                newYPosition += (PlacementRectangle.Y + PlacementRectangle.Height) * scaleRatioY;
            }
            #endregion

            //根据Placement定位，考虑对象宽度、窗口宽度
            switch (Placement)
            {
                //底端右对齐，实际应用中务必保证窗口尾部不能超过窗口或屏幕右边
                case PlacementMode.AlignBottomRight:
                    // PointFromScreen of the screen origin gives the target's top-left negated and
                    // in unscaled local units, so location times -1 times the scale recovers it.
                    // Right edges are aligned by adding the scaled target width and subtracting
                    // the host width. Example at device factor 1: owner scale 1.5, target at
                    // screen x 300, width 100, host width 120 gives 300 + 150 - 120 = 330.
                    newXPosition += location.X * -1 * scaleRatioX - _hostWindow.RenderSize.Width + PlacementTarget.RenderSize.Width * scaleRatioX;//注意基本数据类型数据转换问题，这里没有转换
                    // The same steps for height, so the popup's bottom edge meets the target's
                    // bottom edge.
                    newYPosition += location.Y * -1 * scaleRatioY - _hostWindow.RenderSize.Height + PlacementTarget.RenderSize.Height * scaleRatioY;
                    break;
                //起始端口右对齐
                case PlacementMode.AlignTopRight:
                    newXPosition += location.X * -1 * scaleRatioX - _hostWindow.RenderSize.Width + PlacementTarget.RenderSize.Width * scaleRatioX;
                    // Y uses only the target's top, so the popup's top meets the target's top
                    // while the right edges align.
                    newYPosition += location.Y * -1 * scaleRatioY;
                    break;
                //在控件底部下方,实际应用中务必保证窗口尾部不能超过窗口或屏幕底边或右边
                case PlacementMode.Bottom:
                    newXPosition += location.X * -1 * scaleRatioX;
                    // X matches the target's left edge, and Y adds the scaled target height to
                    // place the popup just under it. Example: top 200 plus height 20 at scale 1.5
                    // gives 230.
                    newYPosition += location.Y * -1 * scaleRatioY + PlacementTarget.RenderSize.Height * scaleRatioY;
                    break;
                case PlacementMode.None:
                    break;

            }
            ModifyWithNativePixelFactor((decimal)newXPosition, (decimal)newYPosition, out int pixelX, out int pixelY);
            //移动窗口
            Move(pixelX, pixelY);
        }


        /// <summary>
        /// 获取桌面真实像素坐标
        /// </summary>
        private void ModifyWithNativePixelFactor(decimal x, decimal y, out int pixelX, out int pixelY)
        {
            // Uses the host window's device transform. When the host has no presentation source, a
            // temporary HwndSource, disposed by the using block, supplies the device transform
            // instead.
            Matrix matrix;
            PresentationSource ps = PresentationSource.FromVisual(_hostWindow);
            if (ps != null)
                matrix = ps.CompositionTarget.TransformToDevice;
            else
            {
                using (var src = new HwndSource(new HwndSourceParameters()))
                    matrix = src.CompositionTarget.TransformToDevice;
            }

            // M11 and M22 are the logical-to-device scales. At 1.25, x 240.4 becomes 300.5 and
            // rounds away from zero to 301 rather than to the even 300.
            pixelX = (int)Math.Round((decimal)matrix.M11 * x, MidpointRounding.AwayFromZero);
            pixelY = (int)Math.Round((decimal)matrix.M22 * y, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 移动窗口
        /// </summary>
        private void Move(int x, int y)
        {
            if (_isMoving) return;
            _isMoving = true;
            try
            {
                // Checked inside the try so that the finally block still clears the flag on this
                // early return.
                if (_hostWindow == null) return;
                // The size passed comes from this control's Width and Height, not from the host
                // window.
                MoveWindow(new WindowInteropHelper(_hostWindow).Handle, x, y, (int)this.Width, (int)this.Height, true);
            }
            finally
            {
                _isMoving = false;
            }
        }


    }
}
