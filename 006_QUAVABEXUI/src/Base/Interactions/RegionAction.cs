/*
 * Shows a view by navigating a Prism region, named by RegionName, to the view registered under
 * ViewType.Name. OnAttached queues, at Loaded priority, a step that takes the region manager,
 * container and logger from the associated view and then completes _initializationTcs. Show awaits
 * that task, so early calls wait instead of running with null fields. The notification and result
 * callback travel to the target as RegionNavigationParameters. IsOpen and Close find the open view
 * by looking up the Unity registration with that name and matching its mapped type against the
 * region's views.
 */
using QUAVABEX.LoggingMS;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;
using Unity;

namespace QUAVABEX.UI.Base.Interactions
{
    public class RegionAction : ViewAction
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.Register("RegionName", typeof(string), typeof(RegionAction), new PropertyMetadata(null));

        public string RegionName
        {
            get { return (string)GetValue(RegionNameProperty); }
            set { SetValue(RegionNameProperty, value); }
        }

        /// <summary>
        /// Added to the navigation parameters under _navParamKeyNavigateRefEq. This class does not
        /// act on the flag itself.
        /// </summary>
        public static readonly DependencyProperty OnlyNavigateIfNotificationRefEqProperty =
            DependencyProperty.Register("OnlyNavigateIfNotificationRefEq", typeof(bool), typeof(RegionAction), new PropertyMetadata(false));

        public bool OnlyNavigateIfNotificationRefEq
        {
            get { return (bool)GetValue(OnlyNavigateIfNotificationRefEqProperty); }
            set { SetValue(OnlyNavigateIfNotificationRefEqProperty, value); }
        }

        /// <summary>
        /// True when the region holds a view whose runtime type is the one registered under
        /// ViewType.Name.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return IsViewOpen(RegionName, ViewType.Name);
            }
        }


        private const string _navParamKeyNavigateRefEq = "regionOnlyNavigateIfNotificationRefEq";
        /// <summary>
        /// Completed once by OnAttached's queued step. TrySetResult keeps a repeated attach from
        /// throwing.
        /// </summary>
        protected readonly TaskCompletionSource<object> _initializationTcs = new TaskCompletionSource<object>();
        private IRegionManager _regionManager;        
        private IUnityContainer _unityContainer;
        private ILogger _logger;

        /// <summary>
        /// Being async void, callers cannot await it. Outcomes arrive only through showCallback,
        /// viewModelCallback and resultCallback.
        /// </summary>
        public override async void Show(INotification notification, ICloseStrategy closeStrategy, IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback)
        {
            bool navigatedCalled = false;

            // Marks the associated object as busy for UI automation while navigation is pending.
            // The text is cleared once the first navigation callback gets past its error check.
            AutomationProperties.SetHelpText(AssociatedObject, "Busy");

            await _initializationTcs.Task;
                        

            // resultCallback is handed to the navigation target inside the parameters together
            // with the notification.
            RegionNavigationParameters navParams = new RegionNavigationParameters(notification, () =>
            {
                resultCallback?.Invoke();
            });
                        
            navParams.Add(_navParamKeyNavigateRefEq, OnlyNavigateIfNotificationRefEq);           

            _regionManager.RequestNavigate(RegionName, ViewType.Name, (NavigationResult result) =>
            {
                // On a navigation error: log it, report failure through showCallback, then rethrow
                // it wrapped in a new exception.
                if (result.Error != null)
                {
                    _logger.LogErrorWC(result.Error, "Error in RequestNavigate");
                    showCallback?.Invoke(false);
                    throw new Exception("Fehler bei der Navigation", result.Error);
                }

                // navigatedCalled limits showCallback, modality and view model wiring to the first
                // callback, even if the navigation callback fires again.
                if (!navigatedCalled)
                {                    
                    navigatedCalled = true;
                    showCallback?.Invoke(result.Result == true);

                    //default Inhalt darf kein View sein, der ViewModel-Property besitzt, da sonst der Aufruf nicht funktioniert!
                    var view = _regionManager.Regions[RegionName].ActiveViews.First() as BaseUserControl;

                    // The first active view is null here when it is not a BaseUserControl, and it
                    // is then skipped.
                    if (view != null)
                    {
                        if (IsModal != null)
                        { view.IsModal = IsModal.Value; }
                    }

                    // viewModelCallback and the close strategy are applied only when navigation
                    // reports success and the view has a view model.
                    if (result.Result == true)
                    {
                        if (view?.ViewModel != null)
                        {
                            viewModelCallback?.Invoke(view?.ViewModel);

                            if (view?.ViewModel != null)
                            { view.ViewModel.CloseStrategy = closeStrategy; }
                        }
                    }

                    AutomationProperties.SetHelpText(AssociatedObject, string.Empty);
                }
            }, navParams);
        }

        /// <summary>
        /// Asks the open view's view model to close with reason Exit and forwards its answer, which
        /// may be false. When no such view model is found, it reports true without closing
        /// anything.
        /// </summary>
        public override async void Close(Action<bool> closeCallback)
        {
            var (region, view, viewmodel) = GetRegionViewViewModel(RegionName, ViewType.Name);

            if (viewmodel != null)
            {
                var result = await viewmodel.CloseView(CloseContentReason.Exit);
                closeCallback?.Invoke(result);
            }
            else
            {
                closeCallback?.Invoke(true);
            }
        }

        /// <summary>
        /// A region missing from the region manager is caught, which gives a null region, view and
        /// view model instead of an exception.
        /// </summary>
        private Tuple<IRegion, object, IWindowViewModel> GetRegionViewViewModel(string regionName, string name)
        {
            Type viewType = _unityContainer.Registrations.Where(r => r.Name == name).FirstOrDefault().MappedToType;
                        
            //Regio is not registered
            IRegion region = null;
            try
            { region = _regionManager.Regions[regionName]; }
            catch
            { }

            // Matches the exact runtime type, so views of a derived type are not found.
            object view = region?.Views.Where(v => v.GetType() == viewType).FirstOrDefault();
            var windowViewModel = (view as BaseUserControl)?.DataContext as IWindowViewModel;

            return new Tuple<IRegion, object, IWindowViewModel>(region, view, windowViewModel);
        }

        private void ActivateViewInRegion(IRegion region)
        {
            if (region.Views.Any())
            {
                var view = region.Views.First();
                region.Activate(view);

                var windowViewModel = (view as BaseUserControl)?.DataContext as IWindowViewModel;
                windowViewModel?.LoadContent();
            }
        }

        /// <summary>
        /// Unlike GetRegionViewViewModel, this does not catch a missing region. Prism's region
        /// collection indexer throws in that case.
        /// </summary>
        protected bool IsViewOpen(string regionName, string viewName)
        {
            Type viewType = _unityContainer.Registrations.Where(r => r.Name == viewName).FirstOrDefault().MappedToType;

            var regionview = _regionManager.Regions[regionName].Views.Where(v => v.GetType() == viewType).FirstOrDefault();

            return regionview != null;
        }

        /// <summary>
        /// The task is completed even when AssociatedObject is not an IBaseView, so Show then
        /// proceeds with null fields.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (AssociatedObject is IBaseView v)
                {
                    _regionManager = v.RegionManager;
                    _unityContainer = v.UnityContainer;
                    _logger = v.Logger;
                }

                _initializationTcs.TrySetResult(null);
            }));
        }
    }
}
