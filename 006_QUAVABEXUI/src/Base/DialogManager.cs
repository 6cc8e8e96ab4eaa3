/*
 * Keeps a lock-guarded registry of dialog windows, each tagged with a process id and a dialog
 * type, and closes those windows on their own dispatchers. AddDialog registers a window and drops
 * it again when its dispatcher finishes shutting down, and GetDialog looks one up by process and
 * type. The closing methods first take matching entries out of the list under the lock. Then,
 * outside the lock, they queue a close on each window's dispatcher and await both that operation
 * and a per-window completion source. Shutdown empties the whole list and ends each window's
 * dispatcher, first waiting for any visible window to close or finish its interaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using QUAVABEX.LoggingMS;
using QUAVABEX.UI.Base.Views;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Base
{
	public class DialogManager
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Every method reads or writes this list only while holding _dialogListSyncLock, including
		/// the ShutdownFinished handler from AddDialog, which runs on the window's dispatcher
		/// thread.
		/// </summary>
		private Collection<DialogEntry> _dialogList;
		private object _dialogListSyncLock = new object();

		/// <summary>
		/// One registration: a window with the process id and generic type argument it was added
		/// under. CloseDialogAsync and RemoveDialog match entries by window reference, and
		/// GetDialog matches by process id and type.
		/// </summary>
		private class DialogEntry
		{
			[Key]
			public virtual int ProcessId { get; set; }

			[Key]
			public virtual Type TypeId { get; set; }

			public virtual BaseWindow Window { get; set; }
		}

		public DialogManager(ILogger logger)
		{
			_logger = logger;
			_dialogList = new Collection<DialogEntry>();
		}

		public async Task CloseDialogsFromProcessAsync(int processId)
		{
			List<DialogEntry> matches;
			lock (_dialogListSyncLock)
			{
				// The matches are materialised before the loop, because removing from _dialogList
				// while a lazy Where still enumerates it would throw.
				matches = _dialogList.ToList()
									 .Where(d => d.ProcessId == processId)
									 .ToList();

				foreach (var match in matches)
				{
					_logger?.LogDebugWC($"Entferne Dialog {match.Window} für Prozess {match.ProcessId}");
					_dialogList.Remove(match);
				}
			}
			// Closing happens after the lock is released, since await is not allowed inside lock.
			// The entries are already removed, so a concurrent call cannot find and close them a
			// second time.
			await CloseDialogsAsync(matches);
		}

		public async Task CloseDialogAsync(BaseWindow window)
		{
			if (window == null)
			{
				return;
			}

			List<DialogEntry> matches;
			lock (_dialogListSyncLock)
			{
				matches = _dialogList.ToList()
								     .Where(d => d.Window == window)
								     .ToList();

				// Every entry for this window is removed here, unlike RemoveDialog, which drops
				// only the first.
				foreach (var match in matches)
				{
					_logger?.LogDebugWC($"Entferne Dialog {match.Window} für Prozess {match.ProcessId}");
					_dialogList.Remove(match);
				}
			}
			await CloseDialogsAsync(matches);
		}

		/// <summary>
		/// Each window is closed on its own dispatcher. The returned task completes only after
		/// every window's close call has run (raising Closed if it closed) or failed.
		/// </summary>
		private async Task CloseDialogsAsync(List<DialogEntry> dialogList)
		{
			var taskList = new List<(TaskCompletionSource<object> tcs, DispatcherOperation opTask, DialogEntry dialog)>();
			foreach (var dialog in dialogList)
			{
				_logger?.LogDebugWC($"Schließe Dialog {dialog.Window} für Prozess {dialog.ProcessId}");
				var tcs = new TaskCompletionSource<object>();
				// Subscribed before the close is queued, so a Closed event raised inside Close
				// completes tcs. TrySetResult keeps the second completion below from throwing.
				dialog.Window.Closed += (sender, e) =>
				{
					tcs.TrySetResult(null);
				};
				var dispatcherTask = dialog.Window.Dispatcher.InvokeAsync(() =>
				{
					// FinishInteraction is cleared before Close, so no interaction callback is
					// left on the view model when the window closes.
					if (dialog.Window.ViewModel is Prism.Interactivity.InteractionRequest.IInteractionRequestAware currentValueRequestAware &&
						currentValueRequestAware.FinishInteraction != null)
					{
						currentValueRequestAware.FinishInteraction = null;
					}
					dialog.Window.Close();
					// Also set here because a Closing handler can cancel Close, in which case
					// Closed never fires and the task would not otherwise complete.
					tcs.TrySetResult(null);
				}, DispatcherPriority.Normal);
				taskList.Add((tcs, dispatcherTask, dialog));
			}
			await WaitForDispatcherExecClose(taskList);
		}

		private async Task WaitForDispatcherExecClose(List<(TaskCompletionSource<object> tcs, DispatcherOperation opTask, DialogEntry dialog)> taskList)
		{
			foreach (var t in taskList)
			{
				try
				{
					// Operations are awaited one after another in list order. An aborted
					// operation, for instance one whose dispatcher was shut down, surfaces as
					// TaskCanceledException.
					await t.opTask;
				}
				catch (TaskCanceledException taskCanceledException)
				{
					// A dispatcher that is shutting down explains the cancellation, so its task
					// completes without a warning.
					if (t.dialog.Window.Dispatcher.HasShutdownStarted)
					{
						t.tcs.TrySetResult(null);
						continue;
					}
					_logger?.LogWarning(taskCanceledException, "Beim Schließen des Dialoges über den Dispatcher kam es zu einem Fehler.");
					t.tcs.TrySetResult(null);
				}
				catch (Exception e)
				{
					_logger?.LogWarning(e, "Beim Schließen des Dialoges über den Dispatcher kam es zu einem Fehler.");
					t.tcs.TrySetResult(null);
				}
			}
			// Every failure path above completes its tcs. Only successful operations whose tcs is
			// still open, such as a visible window in Shutdown, keep this wait pending.
			await Task.WhenAll(taskList.Select(x => x.tcs.Task));
		}

		public void AddDialog<DialogT>(int processId, BaseWindow window)
		{
			lock (_dialogListSyncLock)
			{
				_logger?.LogDebugWC($"Registriere Dialog {window} für Prozess {processId}");
				// There is no duplicate check: a second registration for the same process and type
				// is appended, and GetDialog returns the earlier one.
				_dialogList.Add(
					new DialogEntry
					{
						ProcessId = processId,
						TypeId = typeof(DialogT),
						Window = window
					});
			}

			// The handler holds only a weak reference, so the dispatcher's event does not keep the
			// window alive; once the window is collected, the handler does nothing.
			var wWindow = new WeakReference<BaseWindow>(window);
			window.Dispatcher.ShutdownFinished += (_, __) =>
			{
				if (wWindow.TryGetTarget(out var target))
				{
					_logger?.LogDebugWC($"Dispatcher wurde beendet, Dialog {target} für Prozess {processId} wird entfernt.");
					// If Shutdown has already emptied the list, this finds no entry and changes
					// nothing.
					RemoveDialog(target);
				}
			};
		}

		public void RemoveDialog(BaseWindow window)
		{
			lock (_dialogListSyncLock)
			{
				var match = _dialogList.FirstOrDefault(c => c.Window == window);
				if (match != null)
				{
					_logger?.LogDebugWC($"Entferne Dialog {match.Window} für Prozess {match.ProcessId}");
					_dialogList.Remove(match);
				}
			}
		}

		public BaseWindow GetDialog<DialogT>(int processId)
		{
			lock (_dialogListSyncLock)
			{
				BaseWindow dialogWindow = null;
				// Returns null when nothing is registered for this process and this exact type; a
				// registration under a subtype does not match.
				var match = _dialogList.FirstOrDefault(
					c => c.ProcessId == processId && c.TypeId == typeof(DialogT));
				if (match != null)
				{
					dialogWindow = match.Window;
				}

				return dialogWindow;
			}
		}

		/// <summary>
		/// Schließt alle Dialoge, ohne dass es zu Problemen im Dispatcher oder TaskAwaiter kommt.
		/// </summary>
		public async Task Shutdown()
		{
			List<DialogEntry> dialogList;
			lock (_dialogListSyncLock)
			{
				// The list is copied and cleared under the lock, so windows added after this point
				// are not shut down here.
				dialogList = _dialogList.ToList();
				foreach (var dialog in dialogList)
				{
					_logger?.LogDebugWC($"Entferne Dialog {dialog.Window} für Prozess {dialog.ProcessId}");
					_dialogList.Remove(dialog);
				}
			}

			var taskList = new List<(TaskCompletionSource<object> tcs, DispatcherOperation opTask, DialogEntry dialog)>();
			foreach (var dialog in dialogList)
			{
				var tcs = new TaskCompletionSource<object>();
				// Send priority runs this callback ahead of other queued work on each window's
				// dispatcher.
				var task = dialog.Window.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
				{
					// A visible window is left open: completion waits until its interaction
					// finishes or it closes, and only then is its dispatcher shut down. Hidden or
					// collapsed windows have their dispatcher ended at once.
					if (dialog.Window.Visibility == Visibility.Visible)
					{
						var oldInteraction = (dialog.Window.ViewModel as Prism.Interactivity.InteractionRequest.IInteractionRequestAware)?.FinishInteraction;
						// The existing callback is wrapped so that it still runs before the
						// dispatcher shuts down and the task completes.
						if (oldInteraction != null)
						{
							((Prism.Interactivity.InteractionRequest.IInteractionRequestAware)dialog.Window.ViewModel).FinishInteraction = () =>
							{
								oldInteraction?.Invoke();
								dialog.Window.Dispatcher.InvokeShutdown();
								tcs.SetResult(null);
							};
						}
						else
						{
							dialog.Window.Closed += (sender, e) =>
							{
								dialog.Window.Dispatcher.InvokeShutdown();
								tcs.SetResult(null);
							};
						}
					}
					else
					{
						dialog.Window.Dispatcher.InvokeShutdown();
						tcs.SetResult(null);
					}
				}));
				taskList.Add((tcs, task, dialog));
			}

			await WaitForDispatcherExecClose(taskList);
		}
	}
}
