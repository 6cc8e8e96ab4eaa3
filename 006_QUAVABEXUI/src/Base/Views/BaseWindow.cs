using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;
using Unity;

namespace QUAVABEX.UI.Base.Views
{
	/// <summary>
	/// Wie der Zoomfaktor auf die Fenstergröße wirkt.
	/// </summary>
	public enum ZoomWindowSizeRelation
	{
		/// <summary>Die Fenstergröße bleibt, nur der Inhalt wird gezoomt.</summary>
		None,
		/// <summary>Das Fenster wächst und schrumpft mit dem Zoomfaktor.</summary>
		ZoomWindowSize
	}

	/// <summary>
	/// Basis aller Fenster: hält ViewModel, Container, RegionManager und Zoom; verteilt Tasten vorab an
	/// registrierte Handler (PreKeyDown) und Zoom-Befehle (Strg + Plus/Minus).
	/// </summary>
	public class BaseWindow : Window, IBaseView
	{
		private static readonly List<WeakReference<BaseWindow>> _openWindows = new List<WeakReference<BaseWindow>>();

		public static readonly RoutedEvent PreKeyDownEvent =
			EventManager.RegisterRoutedEvent("PreKeyDown", RoutingStrategy.Tunnel, typeof(KeyEventHandler), typeof(BaseWindow));

		public static readonly RoutedEvent ZoomInEvent =
			EventManager.RegisterRoutedEvent("ZoomIn", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseWindow));

		public static readonly RoutedEvent ZoomOutEvent =
			EventManager.RegisterRoutedEvent("ZoomOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseWindow));

		private IRegionManager _regionManager;
		private ILogger _logger;
		private IZoomService _zoomService;
		private readonly ScaleTransform _zoomTransform = new ScaleTransform(1, 1);
		private Size? _unzoomedSize;

		public BaseWindow(IWindowViewModel viewModel)
		{
			if (viewModel != null)
				DataContext = viewModel;
			lock (_openWindows)
				_openWindows.Add(new WeakReference<BaseWindow>(this));
			Closed += (s, e) =>
			{
				_isClosed = true;
				lock (_openWindows)
					_openWindows.RemoveAll(w => !w.TryGetTarget(out var t) || t == this);
			};
			// The view model's message boxes and wait dialogs are shown over this window.
			DataContextChanged += (s, e) => QUAVABEX.UI.Controls.Dialogs.StandardDialogRequests.Attach(this, e.NewValue as IWindowViewModel);
			// A window shows its view model's content once it is on screen.
			Loaded += (s, e) =>
			{
				var vm = ViewModel;
				if (vm != null && vm.IsContentLoaded && !vm.IsContentShown)
					vm.ShowContent().FireAndLogException(Logger);
			};
		}

		public IWindowViewModel ViewModel => DataContext as IWindowViewModel;

		[Dependency]
		public IUnityContainer UnityContainer { get; set; }

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		[Dependency]
		public IRegionManager RegionManager
		{
			get { return _regionManager ?? Prism.Regions.RegionManager.GetRegionManager(this); }
			set
			{
				_regionManager = value;
				Prism.Regions.RegionManager.SetRegionManager(this, value);
			}
		}

		public ILogger Logger
		{
			get { return _logger ?? BDSUILog.Logger; }
			set { _logger = value; }
		}

		public IWindowIconService IconService { get; set; }

		/// <summary>
		/// Das Fenster blockiert, solange es offen ist, sein Owner-Fenster.
		/// </summary>
		public bool IsModal { get; set; }

		/// <summary>
		/// Die gezeigte View wird nur in diesem einen Fenster zugleich gezeigt.
		/// </summary>
		public bool IsSingleInstanceOnly { get; set; }

		public ZoomWindowSizeRelation ZoomWindowSizeRelation { get; set; }

		/// <summary>
		/// Tritt ein, nachdem der Zoomfaktor des Fensters angewandt wurde.
		/// </summary>
		public event Action ZoomChanged;

		public IZoomService ZoomService
		{
			get { return _zoomService; }
			set
			{
				if (_zoomService != null)
					_zoomService.ZoomFactorChanged -= ZoomService_ZoomFactorChanged;
				_zoomService = value;
				if (_zoomService != null)
					_zoomService.ZoomFactorChanged += ZoomService_ZoomFactorChanged;
			}
		}

		/// <summary>
		/// Wird nach dem Setzen von DataContext und Diensten aufgerufen: Icon, Zoom und Initialisierungsereignis.
		/// </summary>
		public virtual void OnInitialize()
		{
			if (IconService != null)
				Icon = IconService.GetDefaultIcon();
			if (Content is FrameworkElement content)
				content.LayoutTransform = _zoomTransform;
			RecalcWindowSize(false);
			WindowService.OnWindowInitialized(this, ViewModel);
		}

		private void ZoomService_ZoomFactorChanged(object sender, EventArgs e)
		{
			RecalcWindowSize(true);
		}

		/// <summary>
		/// Wendet den Zoomfaktor an. Mit ZoomWindowSize wächst die Fenstergröße mit (bezogen auf die ungezoomte Größe).
		/// </summary>
		public void RecalcWindowSize(bool zoomChanged)
		{
			double factor = _zoomService?.ZoomFactor ?? 1d;
			if (Content is FrameworkElement content && content.LayoutTransform != _zoomTransform)
				content.LayoutTransform = _zoomTransform;
			double oldFactor = _zoomTransform.ScaleX;
			_zoomTransform.ScaleX = factor;
			_zoomTransform.ScaleY = factor;
			if (ZoomWindowSizeRelation == ZoomWindowSizeRelation.ZoomWindowSize && SizeToContent == SizeToContent.Manual && oldFactor > 0 && !double.IsNaN(Width) && !double.IsNaN(Height))
			{
				if (_unzoomedSize == null)
					_unzoomedSize = new Size(Width / oldFactor, Height / oldFactor);
				Width = _unzoomedSize.Value.Width * factor;
				Height = _unzoomedSize.Value.Height * factor;
			}
			if (zoomChanged || oldFactor != factor)
				ZoomChanged?.Invoke();
		}

		/// <summary>
		/// Berechnet die Größen aller offenen Fenster neu (nach einer Änderung des Zoomfaktors).
		/// </summary>
		public static void RecalcAllSizes()
		{
			List<BaseWindow> windows;
			lock (_openWindows)
				windows = _openWindows.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
			foreach (var window in windows)
			{
				if (window.Dispatcher.CheckAccess())
					window.RecalcWindowSize(true);
				else
					window.Dispatcher.BeginInvoke(new Action(() => window.RecalcWindowSize(true)));
			}
		}

		public static bool IsMainWindow(BaseWindow window)
		{
			return window != null && Application.Current != null && Application.Current.Dispatcher.CheckAccess() && Application.Current.MainWindow == window;
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

		public static void AddPreKeyDownHandler(DependencyObject element, KeyEventHandler handler)
		{
			(element as UIElement)?.AddHandler(PreKeyDownEvent, handler);
		}

		public static void RemovePreKeyDownHandler(DependencyObject element, KeyEventHandler handler)
		{
			(element as UIElement)?.RemoveHandler(PreKeyDownEvent, handler);
		}

		public static void AddZoomInHandler(DependencyObject element, RoutedEventHandler handler)
		{
			(element as UIElement)?.AddHandler(ZoomInEvent, handler);
		}

		public static void AddZoomOutHandler(DependencyObject element, RoutedEventHandler handler)
		{
			(element as UIElement)?.AddHandler(ZoomOutEvent, handler);
		}

		/// <summary>
		/// Gibt die Taste zuerst an die PreKeyDown-Handler auf dem Weg zum fokussierten Element; Strg+Plus/Minus zoomt,
		/// sofern kein Element den Zoom selbst behandelt; Escape schließt über das ViewModel.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (Keyboard.FocusedElement is UIElement focused && IsAncestorOf(focused))
			{
				var preArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = PreKeyDownEvent };
				focused.RaiseEvent(preArgs);
				if (preArgs.Handled)
				{
					e.Handled = true;
					return;
				}
			}
			if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.Subtract || e.Key == Key.OemMinus))
			{
				bool zoomIn = e.Key == Key.Add || e.Key == Key.OemPlus;
				var zoomArgs = new RoutedEventArgs(zoomIn ? ZoomInEvent : ZoomOutEvent);
				(Keyboard.FocusedElement as UIElement ?? this).RaiseEvent(zoomArgs);
				if (!zoomArgs.Handled && _zoomService != null)
					_zoomService.ZoomFactor = Math.Max(0.5, Math.Min(3, _zoomService.ZoomFactor + (zoomIn ? 0.1 : -0.1)));
				e.Handled = true;
				return;
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Schließen über das Fenster fragt zuerst das ViewModel, ob der Inhalt geschlossen werden darf (es kann ablehnen).
		/// Ohne laufende Interaktion (FinishInteraction ist leer, z. B. beim erzwungenen Schließen durch den DialogManager)
		/// wird der Inhalt ohne Rückfrage entladen.
		/// </summary>
		protected override async void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			var vm = ViewModel;
			if (e.Cancel || _closeConfirmed || vm == null || !vm.IsContentShown)
				return;
			if (((IInteractionRequestAware)vm).FinishInteraction == null)
			{
				vm.CloseContent(CloseContentReason.UnloadedContent).FireAndLogException(Logger);
				return;
			}
			e.Cancel = true;
			if (await vm.CloseContent(CloseContentReason.WindowClosed))
			{
				_closeConfirmed = true;
				await vm.CloseView();
				// CloseView may already have closed the window through FinishInteraction.
				if (!_isClosed)
					Close();
			}
		}

		private bool _closeConfirmed;
		private bool _isClosed;
		private bool _isShowingAsDialog;

		/// <summary>
		/// Zeigt das Fenster modal; solange liefert IsShowingAsDialog true.
		/// </summary>
		public new bool? ShowDialog()
		{
			_isShowingAsDialog = true;
			try
			{
				return base.ShowDialog();
			}
			finally
			{
				_isShowingAsDialog = false;
			}
		}

		public bool IsShowingAsDialog() => _isShowingAsDialog;
	}
}
