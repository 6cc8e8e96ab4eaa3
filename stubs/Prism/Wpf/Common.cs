// Stand-in for Prism 7 (Prism.Wpf: Prism.Common), written for this project from its callers.
using System;
using System.ComponentModel;
using System.Windows;

namespace Prism.Common
{
    /// <summary>A value that can be bound and announces its changes.</summary>
    public class ObservableObject<T> : FrameworkElement, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(ObservableObject<T>), new PropertyMetadata(default(T), ValueChangedCallback));

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ObservableObject<T>)d;
            owner.PropertyChanged?.Invoke(d, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    /// <summary>Runs actions against a view and/or the view model in its DataContext.</summary>
    public static class MvvmHelpers
    {
        /// <summary>Runs the action on the view if it is a T, and on its DataContext if that is a T.</summary>
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is FrameworkElement element && element.DataContext is T viewModelAsT && !ReferenceEquals(viewModelAsT, view))
                action(viewModelAsT);
        }

        /// <summary>The view if it is a T, else its DataContext if that is a T, else null.</summary>
        public static T GetImplementerFromViewOrViewModel<T>(object view) where T : class
        {
            if (view is T viewAsT)
                return viewAsT;
            return (view as FrameworkElement)?.DataContext as T;
        }
    }
}
