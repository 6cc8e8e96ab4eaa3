using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;
using Unity;

namespace QUAVABEX.UI.Base.Views
{
	/// <summary>
	/// Basis der Views in Regionen: das ViewModel ist der DataContext; Container, RegionManager und Logger werden
	/// von Unity gesetzt. Der RegionManager wird auch als Prism-RegionManager am Control gesetzt, damit Regionen
	/// innerhalb der View gefunden werden.
	/// </summary>
	public delegate void ViewModelChangedEventHandler(IWindowViewModel oldValue, IWindowViewModel newValue);

	public class BaseUserControl : UserControl, IBaseView
	{
		private IRegionManager _regionManager;
		private ILogger _logger;

		public static readonly DependencyProperty IsModalProperty =
			DependencyProperty.Register(nameof(IsModal), typeof(bool), typeof(BaseUserControl), new PropertyMetadata(false));

		/// <summary>
		/// Zusätzlicher Zoomfaktor der View (zum Zoom des Fensters), z. B. für Detailansichten auf großen Bildschirmen.
		/// </summary>
		public static readonly DependencyProperty ZoomFactorExtraProperty =
			DependencyProperty.Register(nameof(ZoomFactorExtra), typeof(double), typeof(BaseUserControl), new PropertyMetadata(1d));

		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(nameof(Title), typeof(string), typeof(BaseUserControl), new PropertyMetadata(null));

		public static readonly DependencyProperty WindowWidthProperty =
			DependencyProperty.Register(nameof(WindowWidth), typeof(int?), typeof(BaseUserControl), new PropertyMetadata(null));

		public static readonly DependencyProperty IsSingleInstanceOnlyProperty =
			DependencyProperty.Register(nameof(IsSingleInstanceOnly), typeof(bool), typeof(BaseUserControl), new PropertyMetadata(false));

		public BaseUserControl()
		{
			// ViewModelChanged reports each change of the view model (the DataContext).
			DataContextChanged += (s, e) => ViewModelChanged?.Invoke(e.OldValue as IWindowViewModel, e.NewValue as IWindowViewModel);
			// The view model's message boxes and wait dialogs are shown over this view's window.
			DataContextChanged += (s, e) => QUAVABEX.UI.Controls.Dialogs.StandardDialogRequests.Attach(this, e.NewValue as IWindowViewModel);
			// A view shown in its own (embedded) window shows its content once it is on screen;
			// views in regions are shown by navigation.
			Loaded += (s, e) =>
			{
				var vm = ViewModel;
				if (vm != null && vm.IsOwnWindow && vm.IsContentLoaded && !vm.IsContentShown)
					vm.ShowContent().FireAndLogException(Logger);
			};
		}

		public IWindowViewModel ViewModel => DataContext as IWindowViewModel;

		/// <summary>
		/// Tritt ein, wenn die View ein anderes ViewModel bekommt (altes, neues; je null, wenn keins).
		/// </summary>
		public event ViewModelChangedEventHandler ViewModelChanged;

		/// <summary>
		/// Ruft handler mit jedem neuen ViewModel vom Typ T auf, auch gleich mit dem aktuellen.
		/// </summary>
		protected void ViewModelChangedAdd<T>(Action<T> handler) where T : class
		{
			ViewModelChangedAdd<T>((oldValue, newValue) =>
			{
				if (newValue != null)
					handler(newValue);
			});
		}

		/// <summary>
		/// Ruft handler bei jedem Wechsel des ViewModels mit altem und neuem ViewModel vom Typ T auf (null, wenn
		/// keins bzw. anderen Typs), auch gleich mit dem aktuellen.
		/// </summary>
		protected void ViewModelChangedAdd<T>(Action<T, T> handler) where T : class
		{
			ViewModelChanged += (oldValue, newValue) => handler(oldValue as T, newValue as T);
			if (DataContext is T current)
				handler(null, current);
		}

		/// <summary>
		/// Titel des Fensters, in dem die View eigenständig gezeigt wird.
		/// </summary>
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Gewünschte Breite des Fensters, in dem die View gezeigt wird; null: die Standardbreite.
		/// </summary>
		public int? WindowWidth
		{
			get { return (int?)GetValue(WindowWidthProperty); }
			set { SetValue(WindowWidthProperty, value); }
		}

		/// <summary>
		/// Die View wird nur in einem Fenster zugleich gezeigt.
		/// </summary>
		public bool IsSingleInstanceOnly
		{
			get { return (bool)GetValue(IsSingleInstanceOnlyProperty); }
			set { SetValue(IsSingleInstanceOnlyProperty, value); }
		}

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		public double ZoomFactorExtra
		{
			get { return (double)GetValue(ZoomFactorExtraProperty); }
			set { SetValue(ZoomFactorExtraProperty, value); }
		}

		[Dependency]
		public IUnityContainer UnityContainer { get; set; }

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

		/// <summary>
		/// Die View blockiert, solange sie angezeigt wird, den Rest des Fensters.
		/// </summary>
		public bool IsModal
		{
			get { return (bool)GetValue(IsModalProperty); }
			set { SetValue(IsModalProperty, value); }
		}

		/// <summary>
		/// Wird nach dem Setzen des ViewModels aufgerufen; gibt dem ViewModel den Region-Kontext der View.
		/// </summary>
		public virtual void Initialize()
		{
			// WindowViewModel<,> takes its RegionContext from the view's observable region context.
			var property = (DataContext as IWindowViewModel)?.GetType().GetProperty("ObservableRegionContext");
			if (property != null && property.CanWrite)
			{
				property.SetValue(DataContext, RegionContext.GetObservableContext(this));
			}
			OnInitialize();
		}

		protected virtual void OnInitialize()
		{
		}
	}
}
