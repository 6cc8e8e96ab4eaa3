using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Controls.Dialogs
{
	/// <summary>
	/// Zeigt die MessageBox eines MessageBoxRequest modal über dem Fenster der View.
	/// </summary>
	public class MessageBoxAction : ViewAction
	{
		public override void Show(INotification notification, ICloseStrategy closeStrategy, IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback)
		{
			if (!(notification is MessageBoxNotification messageBoxNotification))
			{
				showCallback?.Invoke(false);
				return;
			}
			var box = new MessageBox(messageBoxNotification);
			var owner = AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);
			if (owner != null && owner.IsVisible)
				box.Owner = owner;
			else
				box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			showCallback?.Invoke(true);
			box.ShowDialog();
			resultCallback?.Invoke();
		}

		public override void Close(Action<bool> closeCallback)
		{
			closeCallback?.Invoke(false);
		}

		protected override Freezable CreateInstanceCore() => new MessageBoxAction();
	}

	/// <summary>
	/// WaitDialog: führt die Arbeit der WaitViewNotification im Hintergrund aus und zeigt solange ein modales Fenster mit
	/// dem Fortschrittstext und "Abbrechen". Fertig: Confirmed; Fehler: Exception; Abbruch: keins von beiden.
	/// </summary>
	public class WaitDialogAction : ViewAction
	{
		private class ProgressViewModel : IProgressViewModel
		{
			private readonly TextBlock _text;

			public ProgressViewModel(TextBlock text)
			{
				_text = text;
			}

			public void Update(string text)
			{
				_text.Dispatcher.BeginInvoke(new Action(() => _text.Text = text));
			}
		}

		public override void Show(INotification notification, ICloseStrategy closeStrategy, IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback)
		{
			if (!(notification is WaitViewNotification wait))
			{
				showCallback?.Invoke(false);
				return;
			}
			var cts = new CancellationTokenSource();
			var text = new TextBlock { Text = wait.Content as string, Margin = new Thickness(12), TextWrapping = TextWrapping.Wrap, MinWidth = 250 };
			var cancel = new Button { Content = "Abbrechen", Margin = new Thickness(8), MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, IsCancel = true,
				Visibility = wait.CanCancel ? Visibility.Visible : Visibility.Collapsed };
			var panel = new StackPanel();
			panel.Children.Add(text);
			panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 12, Margin = new Thickness(12, 0, 12, 0) });
			panel.Children.Add(cancel);
			var window = new Window
			{
				Title = wait.Title,
				Content = panel,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			var owner = AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);
			if (owner != null && owner.IsVisible)
				window.Owner = owner;
			else
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			bool finished = false;
			cancel.Click += (s, e) => cts.Cancel();
			// Closing before the work is done only asks it to stop; the window closes when it has.
			window.Closing += (s, e) =>
			{
				if (!finished)
				{
					if (wait.CanCancel)
						cts.Cancel();
					e.Cancel = true;
				}
			};
			var progress = new ProgressViewModel(text);
			Task.Run(() => wait.Work?.Invoke(cts.Token, progress)).ContinueWith(t =>
			{
				if (t.IsFaulted)
					wait.Exception = t.Exception?.GetBaseException();
				else if (!cts.IsCancellationRequested)
					wait.Confirmed = true;
				finished = true;
				window.Close();
			}, TaskScheduler.FromCurrentSynchronizationContext());
			showCallback?.Invoke(true);
			window.ShowDialog();
			cts.Dispose();
			resultCallback?.Invoke();
		}

		public override void Close(Action<bool> closeCallback)
		{
			closeCallback?.Invoke(false);
		}

		protected override Freezable CreateInstanceCore() => new WaitDialogAction();
	}

	/// <summary>
	/// Verbindet die Standard-Requests eines ViewModels (MessageBox, WaitDialog) mit ihren Aktionen, einmal je ViewModel:
	/// an der ersten View, die es als DataContext bekommt.
	/// </summary>
	public static class StandardDialogRequests
	{
		private static readonly ConditionalWeakTable<object, object> Wired = new ConditionalWeakTable<object, object>();

		public static void Attach(FrameworkElement view, IWindowViewModel viewModel)
		{
			if (view == null || viewModel?.MessageBoxRequest == null)
				return;
			lock (Wired)
			{
				if (Wired.TryGetValue(viewModel.MessageBoxRequest, out _))
					return;
				Wired.Add(viewModel.MessageBoxRequest, view);
			}
			var triggers = Interaction.GetTriggers(view);
			AddTrigger(triggers, viewModel.MessageBoxRequest, new MessageBoxAction());
			AddTrigger(triggers, viewModel.WaitDialogRequest, new WaitDialogAction());
			AddTrigger(triggers, viewModel.WaitDialogSeparateUIThreadRequest, new WaitDialogAction());
		}

		private static void AddTrigger(System.Windows.Interactivity.TriggerCollection triggers, object request, ViewAction action)
		{
			if (request == null)
				return;
			var trigger = new InteractionRequestTrigger { SourceObject = request };
			trigger.Actions.Add(action);
			triggers.Add(trigger);
		}
	}
}
