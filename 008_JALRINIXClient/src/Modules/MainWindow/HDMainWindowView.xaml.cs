/*
 * Main window code-behind: once loaded, it copies the current zoom factor to the context menu, and
 * an image click either resets the window to a 1920-wide layout at zoom 1 (with Alt+Ctrl held) or
 * runs the view model's program-info command.
 */
using JALRINIX.Client.Modules.Common;
using System.Windows;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.MainWindow
{
    /// <summary>
    /// HDMainWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class HDMainWindowView : HotkeyWindow
    {
        public HDMainWindowView() : base(null)
        {
            InitializeComponent();
            this.Loaded += HDMainWindowView_Loaded;
        }

        private void HDMainWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            // Copied once on load, so later zoom changes are not passed on here.
            ElroZo.UI.TContextMenu.ZoomFactor = ZoomService.ZoomFactor;
        }

        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Both Alt and Ctrl must be held; extra modifiers still match.
            if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                // Uses the screen height not usable by a full-screen window, minus the caption
                // height, to shorten the 1080 target.
                double captionHeight = SystemParameters.PrimaryScreenHeight - SystemParameters.FullPrimaryScreenHeight - SystemParameters.WindowCaptionHeight;
                this.WindowState = WindowState.Normal;
                this.Height = 1080 - captionHeight;
                this.Width = 1920;
                ZoomService.ZoomFactor = 1;
                // Returning skips the program-info command for the reset gesture.
                return;
            }

            (DataContext as HDMainWindowViewModel)?.ProgramInfoShowCommand?.Execute(null);
        }
    }
}
