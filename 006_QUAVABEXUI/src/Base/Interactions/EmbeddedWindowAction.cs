/*
 * Shows a view inside a host element in the current window instead of opening a separate window.
 * OnAttached queues, at Loaded dispatcher priority, a step that takes the Unity container and
 * logger from the associated view, and Show relies on them. Show resolves the view and its view
 * model from that container or from a child of it. It wires the notification and a finish callback
 * into the view and view model, then hands the control to Host. Both Close and the view's own
 * FinishInteraction close the content through Host.CloseEmbeddedWindow.
 */
using QUAVABEX.UI.Base.ViewModels;
using Prism.Common;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Unity;
using Prism.Regions;
using QUAVABEX.UI.Base.Regions;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using QUAVABEX.UI.Base.Views;
using System.Windows.Automation;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.Threading;
using Unity.Resolution;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Base.Interactions
{
    public class EmbeddedWindowAction : BaseWindowAction
    {
        /// <summary>
        /// Must be set before Show, which throws otherwise. Show and Close both delegate the actual
        /// display and removal to it.
        /// </summary>
        public static readonly DependencyProperty HostProperty =
            DependencyProperty.Register("Host", typeof(IEmbeddedWindowHost), typeof(EmbeddedWindowAction), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true and is passed to every show and close call on Host.
        /// </summary>
        public static readonly DependencyProperty ShouldAnimateProperty =
            DependencyProperty.Register("ShouldAnimate", typeof(bool), typeof(EmbeddedWindowAction), new PropertyMetadata(true));

        public IEmbeddedWindowHost Host
        {
            get { return (IEmbeddedWindowHost)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }        
        public bool ShouldAnimate
        {
            get { return (bool)GetValue(ShouldAnimateProperty); }
            set { SetValue(ShouldAnimateProperty, value); }
        }

        /// <summary>
        /// Stays null until the queued step in OnAttached runs, and is set only when
        /// AssociatedObject is an IBaseView.
        /// </summary>
        private IUnityContainer _unityContainer;
        private ILogger _logger;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Queued at Loaded priority rather than run during attach. A Show that runs before
            // this step sees null container and logger fields.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (AssociatedObject is IBaseView v)
                {
                    _unityContainer = v.UnityContainer;
                    _logger = v.Logger;
                }
            }));
        }

        public override void Show(INotification notification, ICloseStrategy closeStrategy, IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback)
        {
            if (this.Host == null)
            { throw new Exception("Das Hostelement für die EmbeddedWindowAction muss vor dem Show gesetzt werden!"); }

            IWindowViewModel viewModel = null;
            FrameworkElement view = null;

            List<DependencyOverride> overrides = new List<DependencyOverride>();
            IUnityContainer unityContainer;
            // With a shared container, any registrations made below land in the parent container.
            // Otherwise they go into a fresh child container, and ShareEventAggregator registers
            // the parent's aggregator instance in that child.
            if (ShareContainer)
            {
                unityContainer = _unityContainer;
            }
            else
            {
                unityContainer = _unityContainer.CreateChildContainer();
                if (ShareEventAggregator)
                {
                    unityContainer.RegisterInstance<IEventAggregator>(_unityContainer.Resolve<IEventAggregator>());
                }
            }

            if (ViewType != null)
            {
                var _singleViewType = ViewType;
                // May be null. In that case the view is resolved without a DataContext and
                // viewModel stays null.
                var viewModelType = QUAVABEX.UI.Base.ViewModels.ViewModelLocator.LocateViewModelType(ViewType);

                // Matches only the exact ModuleAttribute type, because GetType() is compared with
                // ==. Subclasses of the attribute are ignored.
                var moduleAttrib = viewModelType?
                    .GetCustomAttributes(false)
                    .Where(a => a.GetType() == typeof(ModuleAttribute))
                    .Select(a => a as ModuleAttribute)
                    .FirstOrDefault();

                // A view model from a module other than the current one gets its own
                // ModuleService. That registration is only allowed in a child container, so
                // combining it with ShareContainer throws.
                if (moduleAttrib != null && unityContainer.Resolve<IModuleService>().CurrentModule != moduleAttrib.Module)
                {
                    if (ShareContainer)
                    { throw new Exception("An Modulgrenzen, kann ShareContainer nicht true sein!"); }

                    unityContainer.RegisterInstance<IModuleService>(new ModuleService(moduleAttrib.Module));
                }

                // The overrides list is never filled here, so both resolves use the container's
                // registrations alone.
                view = unityContainer.Resolve(_singleViewType, overrides.ToArray()) as FrameworkElement;
                if (viewModelType != null)
                {
                    // The DataContext is set even when the resolved object is not an
                    // IWindowViewModel. In that case it is not initialised and receives no close
                    // strategy.
                    var vm = unityContainer.Resolve(viewModelType, overrides.ToArray());
                    if (vm is IWindowViewModel ivm)
                    {
                        viewModel = ivm;

                        viewModel.IsOwnWindow = true;
                        viewModel.Initialize();
                    }
                    view.DataContext = vm;
                }
            }

            // Also throws when ViewType is null, because view is then still null.
            if (!(view is BaseUserControl))
            { throw new Exception("EmbeddedWindowAction darf nur für Subtypen von BaseUserControl verwendet werden."); }
                      

            var control = view as BaseUserControl;

            control.Initialize();

            WindowService.OnControlInitialized(control, viewModel);

            if (viewModel != null)
            { viewModel.CloseStrategy = closeStrategy; }

            // Tells the view and/or view model that implement IParentViewModelAware who the
            // enclosing view model is. ViewRemoved undoes this when the interaction finishes.
            MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view, 
                i => i.ViewAdded(null, actionEnclosingVM));

                      
            // The callback runs after FinishInteraction has closed the host. Order: host closed,
            // ViewRemoved, then resultCallback.
            PrepareContentForWindow(control, notification, () =>
            {
                MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view, 
                    i => i.ViewRemoved(null));

                resultCallback?.Invoke();
            });

            // The handler unsubscribes itself, so focusing happens only on the first Loaded.
            // ApplicationIdle priority moves focus after layout work. Focus is left alone when it
            // is already inside the control, and exceptions from the queued task are logged.
            RoutedEventHandler loadedHandler = null;
            loadedHandler = (sender, e) =>
            {
                control.Loaded -= loadedHandler;
                control.Dispatcher.InvokeAsync(() =>
                {
                    if (!control.IsKeyboardFocusWithin)
                    { control.FocusBestDescendant(); }
                }, DispatcherPriority.ApplicationIdle).Task.FireAndLogException(_logger);
            };
            control.Loaded += loadedHandler;

            // Success is reported before Host shows the control and does not depend on the host
            // call.
            if (showCallback != null)
                showCallback(true);
            Host.ShowEmbeddedWindow(control, ShouldAnimate);
        }

        /// <summary>
        /// Does not run the FinishInteraction callback, so ViewRemoved and resultCallback are not
        /// invoked on this path. closeCallback always receives true.
        /// </summary>
        public override void Close(Action<bool> closeCallback)
        {
            Host.CloseEmbeddedWindow(ShouldAnimate);
            closeCallback?.Invoke(true);
        }


        /// <summary>
        /// Prism's ViewAndViewModelAction applies the action to the control and to its DataContext,
        /// whichever implement IInteractionRequestAware. Both then share the same notification and
        /// finish delegate.
        /// </summary>
        private void PrepareContentForWindow(BaseUserControl control, INotification notification, Action callback = null)
        {
            Action<IInteractionRequestAware> action = iira =>
            {
                iira.Notification = notification;
                iira.FinishInteraction = () =>
                {
                    this.Host.CloseEmbeddedWindow(ShouldAnimate);
                    callback?.Invoke();
                };
            };

            MvvmHelpers.ViewAndViewModelAction<IInteractionRequestAware>(control, action);            
        }
    }
}
