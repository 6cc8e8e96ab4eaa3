namespace QUAVABEX.UI.Base
{
	using System.Windows;
	using System;

	/// <summary>
	/// Contains helper methods for performing operations on views and view models without explicit knowledge of the view's datacontext/model.
	/// </summary>
	public static class MvvmHelpersQUAVABEX
	{
		/// <summary>
		/// Executes an action against the IView or IViewModel of the provided view object.
		/// </summary>
		/// <typeparam name="T1">The interface or type contained by the view or the view's datacontext.</typeparam>
		/// <typeparam name="T2">The interface or type contained by the view or the view's datacontext.</typeparam>
		/// <param name="view">The view or an object implementing IHaveDataContext where TModel is IView or IViewModel.</param>
		/// <param name="action">The action to invoke.</param>
		/// <returns>True if the action was executed, otherwise false.</returns>
		public static bool ViewOrViewModelAction<T1, T2>(object view, Action<T1, T2> action)
			where T1 : class
			where T2 : class
		{
			// Only obj1 is checked: both items come from the same object and are either both set
			// or both null.
			var (obj1, obj2) = GetImplementerFromViewOrViewModel<T1, T2>(view);

			if (obj1 != null)
			{
				action(obj1, obj2);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Both types must be implemented by the same object, the view first and then its
		/// DataContext. Otherwise (null, null) is returned.
		/// </summary>
		public static (T1, T2) GetImplementerFromViewOrViewModel<T1, T2>(object view)
			where T1 : class
			where T2 : class
		{
			if (view is T1 && view is T2)
			{
				return ((T1)view, (T2)view);
			}
			else if ((view as FrameworkElement)?.DataContext is T1 && (view as FrameworkElement)?.DataContext is T2)
			{
				var dataContext = ((FrameworkElement)view).DataContext;
				return ((T1)dataContext, (T2)dataContext);
			}

			return (null, null);
		}

		/// <summary>
		/// Executes an action against the IView or IViewModel of the provided view object.
		/// </summary>
		/// <typeparam name="T">The interface or type contained by the view or the view's datacontext.</typeparam>
		/// <param name="view">The view or an object implementing IHaveDataContext where TModel is IView or the type defined in the generic parameter.</param>
		/// <param name="action">The action to invoke.</param>
		/// <returns>True if the action was executed, otherwise false.</returns>
		public static bool ViewOrViewModelAction<T>(object view, Action<T> action)
			where T : class
		{
			// The view itself takes precedence over its DataContext when both match T.
			if (view is T typedView)
			{
				action(typedView);
				return true;
			}
			else if (view is FrameworkElement viewAsFrameworkElement && viewAsFrameworkElement.DataContext is T viewModel)
			{
				action(viewModel);
				return true;
			}

			return false;
		}
	}
}
