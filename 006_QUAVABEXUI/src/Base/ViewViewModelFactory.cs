using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using Prism.Interactivity.InteractionRequest;
using System.Windows;
using Unity;
using Prism.Common;
using QUAVABEX.UI.Base.Regions;
using Unity.Resolution;

namespace QUAVABEX.UI.Base
{
	public static class ViewViewModelFactory
	{
		/// <summary>
		/// Create a view and initialize it with ViewModel resolved from container.
		/// </summary>
		/// <param name="container">The Unity container to use</param>
		/// <param name="viewName">Registration name of the View</param>
		/// <returns></returns>
		public static object CreateQuavabexView(this IUnityContainer container, string viewName)
		{
			return CreateQuavabexView(container, viewName, null);
		}

		/// <summary>
		/// Create a view and initialize it with ViewModel resolved from container.
		/// </summary>
		/// <param name="container">The Unity container to use</param>
		/// <param name="viewName">Registration name of the View</param>
		/// <param name="notification">IInteractionRequestAware.Notification property value of the ViewModel</param>
		/// <returns></returns>
		public static object CreateQuavabexView(this IUnityContainer container, string viewName, INotification notification)
		{
			var view = container.Resolve<object>(viewName);
			InitQuavabexView(container, view, notification);
			return view;
		}

		public static T CreateQuavabexView<T>(this IUnityContainer container) where T : BaseUserControl
		{
			return CreateQuavabexView<T>(container, null);
		}

		public static T CreateQuavabexView<T>(this IUnityContainer container, INotification notification) where T : BaseUserControl
		{
			// The view is resolved by the simple type name as registration name, so T must be
			// registered under typeof(T).Name. A resolved object of another type yields null.
			return CreateQuavabexView(container, typeof(T).Name, notification) as T;
		}

		public static void InitQuavabexView(this IUnityContainer container, object view)
		{
			InitQuavabexView(container, view, null);
		}

		/// <summary>
		/// Does nothing for views that are not BaseUserControl.
		/// </summary>
		public static void InitQuavabexView(this IUnityContainer container, object view, INotification notification)
		{
			var control = view as BaseUserControl;
			if (control != null)
			{
				IWindowViewModel viewModel = null;
				var viewType = control.GetType();
				var viewModelType = ViewModelLocator.LocateViewModelType(viewType);
				if (viewModelType != null)
				{
					viewModel = container.Resolve(viewModelType) as IWindowViewModel;
					if (viewModel != null)
					{
						// Notification is set before Initialize so the view model can use it
						// during initialization.
						if (viewModel is IInteractionRequestAware requestAware)
							requestAware.Notification = notification;
						viewModel.Initialize();
					}
					// DataContext is set even when resolution gave no IWindowViewModel, which
					// leaves it null.
					control.DataContext = viewModel;
				}
				// The control initializes after its DataContext is set, and WindowService is
				// notified only when a view model exists.
				control.Initialize();
				if (viewModel != null)
					WindowService.OnControlInitialized(control, viewModel);
			}
		}

		public static void ViewAdded(FrameworkElement view, IWindowViewModel parentViewModel)
		{
			MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view, (IParentViewModelAware i) => i.ViewAdded(null, parentViewModel));
		}

		public static void ViewRemoved(FrameworkElement view)
		{
			MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view, (IParentViewModelAware i) => i.ViewRemoved(null));
		}
	}
}
