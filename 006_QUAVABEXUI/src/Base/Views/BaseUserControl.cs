using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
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

		public BaseUserControl()
		{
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
