using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls.Dialogs
{
	/// <summary>
	/// Modale MessageBox mit den Schaltflächen einer MessageBoxNotification.
	/// </summary>
	public class MessageBox : Window
	{
		private readonly MessageBoxNotification _notification;

		public MessageBox(MessageBoxNotification notification)
		{
			_notification = notification;
			Title = notification.Title;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			MaxWidth = 600;

			var buttons = new StackPanel { Orientation = notification.ButtonPanelOrientation, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
			foreach (var button in notification.Buttons)
			{
				var b = new Button { Content = button.Text, Margin = new Thickness(4), MinWidth = 75, MaxWidth = notification.MaxButtonWidth, Tag = button };
				if (button.AutomationId != null)
					System.Windows.Automation.AutomationProperties.SetAutomationId(b, button.AutomationId);
				b.IsDefault = button == notification.DefaultButton && !notification.DisableEnter;
				b.IsCancel = button == notification.CancelButton;
				b.Click += (s, e) =>
				{
					_notification.Result = (MessageBoxButton)((Button)s).Tag;
					Close();
				};
				buttons.Children.Add(b);
			}
			var panel = new DockPanel();
			DockPanel.SetDock(buttons, Dock.Bottom);
			panel.Children.Add(buttons);
			panel.Children.Add(new TextBlock { Text = notification.Content as string, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) });
			Content = panel;
			PreviewKeyDown += MessageBox_PreviewKeyDown;
		}

		public MessageBoxNotification Notification => _notification;

		/// <summary>
		/// Tastenkürzel der Schaltflächen wählen die Schaltfläche direkt.
		/// </summary>
		private void MessageBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			var text = new KeyConverter().ConvertToString(e.Key);
			var match = _notification.Buttons.FirstOrDefault(b => b.AccessKey.HasValue && text != null && text.Length == 1
				&& char.ToUpperInvariant(b.AccessKey.Value) == char.ToUpperInvariant(text[0]));
			if (match != null)
			{
				_notification.Result = match;
				e.Handled = true;
				Close();
			}
		}

		public static MessageBoxButton Show(Window owner, string text, MessageType messageType, string title = null, List<MessageBoxButton> buttons = null)
		{
			var notification = new MessageBoxNotification(text, messageType, title, buttons);
			var box = new MessageBox(notification);
			if (owner != null && owner.IsVisible)
				box.Owner = owner;
			else
				box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			box.ShowDialog();
			return notification.Result;
		}
	}
}

namespace QUAVABEX.UI.Controls.Dialogs
{
	/// <summary>
	/// MessageBox über dem Fenster eines Elements.
	/// </summary>
	public static class MessageBoxElementExtensions
	{
		public static MessageBoxButton ShowMessageBox(this FrameworkElement element, string text, MessageType messageType, string title = null)
		{
			return MessageBox.Show(element == null ? null : Window.GetWindow(element), text, messageType, title);
		}
	}
}
