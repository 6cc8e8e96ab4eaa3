using QUAVABEX.Tools;
using System;
using System.Globalization;
using System.Reflection;
using QUAVABEX.LoggingMS;

namespace QUAVABEX.UI.Base.ViewModels
{
    /// <summary>
    /// View Model Locator Class.
    /// </summary>
    public static class ViewModelLocator
    {
        #region Public Static Methods

        /// <summary>
        /// Sucht anhand des <paramref name="viewType"/> den zugehörigen ViewModel-Typ heraus
        /// </summary>
        public static Type LocateViewModelType(Type viewType)
        {
            // Convention is to name the ViewModel the same as the View but appended with ViewModel

            var viewName = viewType.Name;
            var viewNamespace = viewType.Namespace;
            // Example: App.Views.OrderView becomes App.ViewModels.OrderViewModel; every ".Views"
            // in the namespace is replaced.
            var viewModelNamespace = viewNamespace.Replace(".Views", ".ViewModels");
            // A name ending in View gets only "Model", so OrderView gives OrderViewModel, not
            // OrderViewViewModel.
            var viewModelSuffix = viewName.EndsWith("View") ? "Model" : "ViewModel";

            var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", viewModelNamespace, viewName, viewModelSuffix);
            // if we cannot locate the ViewModel first then the ViewModel might be in the same namespace as the view (like RadNavigationView) so we try again
            Type viewModelType = viewType.GetTypeInfo().Assembly.GetType(viewModelName, false);
            if (viewModelType == null)
            {
                // Second try uses the view's own namespace unchanged.
                viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", viewNamespace, viewName, viewModelSuffix);
                viewModelType = viewType.GetTypeInfo().Assembly.GetType(viewModelName, false);
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            if (viewModelType != null)
            {
                return viewModelType;
            }

            // Es kann passieren, dass bestimmte Typen nicht geladen werden.
            // https://stackoverflow.com/questions/1277221/how-can-we-successfully-load-types-in-an-assembly-while-ignoring-the-ones-we-do

            var viewAssembly = viewType.GetTypeInfo().Assembly;
            // Fallback scans only the types that could be loaded; a load failure is logged, not
            // thrown.
            var typesLoadable = viewAssembly.GetLoadableTypes(out System.Reflection.ReflectionTypeLoadException e);
            if (e != null)
            {
                BDSUILog.Logger.LogWarningWC(e, "Nicht alle Typen konnten geladen werden. Es werden nur die " +
                    "geladenen Typen nach dem ViewModel durchsucht.", nameof(LocateViewModelType));
            }

            // Matches by simple name only, so the first type with that name wins regardless of
            // namespace.
            viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", viewName, viewModelSuffix);

            foreach (var type in typesLoadable)
            {
                if (type.Name == viewModelName)
                {
                    viewModelType = type;
                    break;
                }
            }
            // Null when no candidate is found at all.
            return viewModelType;
        }
        #endregion
    }
}
