/*
 * Base trigger action for the view interactions. When a ViewInteractionRequest raises its event,
 * the trigger calls Invoke with the event args. The args then pick Show or Close on this action,
 * and concrete subclasses implement both. The short Show overload supplies the associated view's
 * view model as the enclosing view model.
 */
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace QUAVABEX.UI.Base.Interactions
{
    public abstract class ViewAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty ViewTypeProperty =
            DependencyProperty.Register("ViewType", typeof(Type), typeof(ViewAction), new PropertyMetadata(null));

        /// <summary>
        /// Null leaves the view's own modality unchanged. RegionAction only sets IsModal on the
        /// view when this has a value.
        /// </summary>
        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register("IsModal", typeof(bool?), typeof(ViewAction), new PropertyMetadata(null));


        public Type ViewType
        {
            get { return (Type)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public bool? IsModal
        {
            get { return (bool?)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        public abstract void Show(INotification notification, ICloseStrategy closeStrategy, Base.ViewModels.IWindowViewModel actionEnclosingVM, Action<bool> showCallback, Action resultCallback, Action<IWindowViewModel> viewModelCallback);
        public abstract void Close(Action<bool> closeCallback);

        /// <summary>
        /// Passes no viewModelCallback. When AssociatedObject is not an IBaseView, the enclosing
        /// view model is null.
        /// </summary>
        public void Show(INotification notification, Action<bool> showCallback, Action resultCallback, ICloseStrategy closeStrategy)
        {
            IWindowViewModel associatedObjectVM = null;
            if (AssociatedObject is IBaseView v)
                associatedObjectVM = v.ViewModel;

            Show(notification, closeStrategy, associatedObjectVM, showCallback, resultCallback, null);
        }
                

        /// <summary>
        /// Any other parameter type is ignored.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (parameter is ViewInteractionRequestedEventArgs viea)
            {
                viea.InvokeAction(this);
            }
        }        
    }
}
