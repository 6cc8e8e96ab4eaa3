using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using Unity;

namespace QUAVABEX.UI.Base.Interactions
{
	/// <summary>
	/// Zeigt die View (ViewType) in einem eigenen Fenster. Ein BaseWindow als View wird direkt genommen, ein
	/// BaseUserControl in ein EmptyWindow gelegt. Das ViewModel bekommt die Notification; FinishInteraction schließt
	/// das Fenster und ruft den Ergebnis-Callback.
	/// </summary>
	public class WindowAction : BaseWindowAction
	{
		private IUnityContainer _unityContainer;
		private ILogger _logger;
		private BaseWindow _openWindow;

		/// <summary>
		/// Das Fenster erscheint in der Taskleiste.
		/// </summary>
		public bool ShowInTaskbar { get; set; }

		/// <summary>
		/// Escape schließt das Fenster nicht.
		/// </summary>
		public bool NoEscape { get; set; }

		protected override void OnAttached()
		{
			base.OnAttached();
			Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
			{
				if (AssociatedObject is IBaseView v)
				{
					_unityContainer = v.UnityContainer;
					_logger = v.Logger;
				}
			}));
		}

		private IUnityContainer ParentContainer
		{
			get
			{
				if (_unityContainer != null)
					return _unityContainer;
				if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
					return CommonServiceLocator.ServiceLocator.Current.GetInstance<IUnityContainer>();
				throw new InvalidOperationException("Für die WindowAction ist kein Container vorhanden.");
			}
		}

		private ILogger Logger => _logger ?? BDSUILog.Logger;

		public override void Show(INotification notification, ICloseStrategy closeStrategy, IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback)
		{
			var window = PrepareWindow(notification, () =>
			{
				_openWindow = null;
				resultCallback?.Invoke();
			}) as BaseWindow;

			var viewModel = window.ViewModel;
			if (viewModel != null)
			{
				viewModel.CloseStrategy = closeStrategy;
				viewModel.ViewAdded(null, actionEnclosingVM);
				window.Closed += (s, e) => viewModel.ViewRemoved(null);
				viewModelCallback?.Invoke(viewModel);
			}

			var owner = AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);
			if (owner != null && owner != window)
				window.Owner = owner;
			_openWindow = window;
			showCallback?.Invoke(true);
			if (IsModal == true)
				window.ShowDialog();
			else
				window.Show();
		}

		public override void Close(Action<bool> closeCallback)
		{
			var window = _openWindow;
			if (window == null)
			{
				closeCallback?.Invoke(true);
				return;
			}
			var viewModel = window.ViewModel;
			if (viewModel == null)
			{
				window.Close();
				closeCallback?.Invoke(true);
				return;
			}
			viewModel.CloseView(CloseContentReason.Exit).ContinueWith(t => closeCallback?.Invoke(t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && t.Result),
				System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Erstellt das Fenster samt ViewModel und gibt ihm die Notification.
		/// </summary>
		public Window PrepareWindow(INotification notification, Action callback)
		{
			var window = PrepareCachedWindow(null);
			PrepareContentForWindow(window, notification, callback, ShowInTaskbar);
			return window;
		}

		/// <summary>
		/// Erstellt Fenster, View und ViewModel, noch ohne Notification (so kann es vorab erzeugt werden). Ohne container
		/// wird der der umgebenden View bzw. der Anwendung genommen.
		/// </summary>
		public BaseWindow PrepareCachedWindow(IUnityContainer container)
		{
			var parent = container ?? ParentContainer;
			IUnityContainer unityContainer;
			if (ShareContainer)
			{
				unityContainer = parent;
			}
			else
			{
				unityContainer = parent.CreateChildContainer();
				if (ShareEventAggregator)
					unityContainer.RegisterInstance<IEventAggregator>(parent.Resolve<IEventAggregator>());
			}

			var viewModelType = ViewType == null ? null : ViewModelLocator.LocateViewModelType(ViewType);
			var moduleAttrib = viewModelType?
				.GetCustomAttributes(false)
				.OfType<ModuleAttribute>()
				.FirstOrDefault();
			if (moduleAttrib != null && !ShareContainer)
				unityContainer.RegisterInstance<IModuleService>(new ModuleService(moduleAttrib.Module));

			var view = ViewType == null ? null : unityContainer.Resolve(ViewType);
			IWindowViewModel viewModel = null;
			if (viewModelType != null)
			{
				viewModel = unityContainer.Resolve(viewModelType) as IWindowViewModel;
				if (viewModel != null)
				{
					viewModel.IsOwnWindow = true;
					viewModel.Initialize();
				}
			}

			BaseWindow window = view as BaseWindow;
			if (window == null)
			{
				window = new EmptyWindow();
				unityContainer.BuildUp(window);
				window.Content = view;
				if (view is BaseUserControl control)
				{
					control.DataContext = viewModel;
					control.Initialize();
					WindowService.OnControlInitialized(control, viewModel);
				}
				if (view is FrameworkElement element)
				{
					window.SizeToContent = SizeToContent.WidthAndHeight;
					window.Title = element.Name;
				}
			}
			window.DataContext = viewModel;
			window.UnityContainer = unityContainer;
			window.RegionManager = unityContainer.Resolve<IRegionManager>();
			window.Logger = Logger;
			if (unityContainer.IsRegistered<IZoomService>())
				window.ZoomService = unityContainer.Resolve<IZoomService>();
			if (unityContainer.IsRegistered<IWindowIconService>())
				window.IconService = unityContainer.Resolve<IWindowIconService>();
			if (!NoEscape)
			{
				window.PreviewKeyDown += (s, e) =>
				{
					if (e.Key == Key.Escape && !e.Handled)
					{
						e.Handled = true;
						if (window.ViewModel != null)
							window.ViewModel.CloseView(CloseContentReason.EscapePressed).FireAndLogException(Logger);
						else
							window.Close();
					}
				};
			}
			window.OnInitialize();
			return window;
		}

		/// <summary>
		/// Gibt View und ViewModel die Notification. FinishInteraction schließt das Fenster und ruft danach callback.
		/// </summary>
		public void PrepareContentForWindow(BaseWindow window, INotification notification, Action callback, bool showInTaskbar = false)
		{
			window.ShowInTaskbar = showInTaskbar;
			if (notification?.Title != null)
				window.Title = notification.Title;
			Action<IInteractionRequestAware> action = aware =>
			{
				aware.Notification = notification;
				aware.FinishInteraction = () =>
				{
					if (window.IsLoaded)
						window.Close();
					callback?.Invoke();
				};
			};
			Prism.Common.MvvmHelpers.ViewAndViewModelAction(window, action);
			if (window.Content is FrameworkElement content && !(content.DataContext is IInteractionRequestAware && window.DataContext == content.DataContext))
				Prism.Common.MvvmHelpers.ViewAndViewModelAction(content, action);
		}
	}
}
