// Stand-in for Prism 7 (Prism.Core: Prism.Commands), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// ICommand over delegates. CanExecuteChanged is raised on the thread the command was made on,
    /// and again whenever an observed property changes.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly HashSet<string> _observedPropertiesExpressions = new HashSet<string>();
        private bool _isActive;

        protected DelegateCommandBase()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        public virtual event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler.Invoke(this, EventArgs.Empty), null);
            else
                handler.Invoke(this, EventArgs.Empty);
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>
        /// Re-evaluates CanExecute whenever any property on the path of the expression changes,
        /// e.g. () => RegionContext.SessionViewModel.IsLoading.
        /// </summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            var key = propertyExpression.ToString();
            if (!_observedPropertiesExpressions.Add(key))
                throw new ArgumentException($"{key} wird bereits beobachtet.", nameof(propertyExpression));
            PropertyObserver.Observes(propertyExpression, RaiseCanExecuteChanged);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute()
        {
            _executeMethod();
        }

        public bool CanExecute()
        {
            return _canExecuteMethod();
        }

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod(parameter);
        }

        protected override void Execute(object parameter) => Execute(Convert(parameter));

        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        private static T Convert(object parameter)
        {
            if (parameter == null)
                return default(T);
            return (T)parameter;
        }

        public DelegateCommand<T> ObservesProperty<TP>(Expression<Func<TP>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var compiled = canExecuteExpression.Compile();
            _canExecuteMethod = _ => compiled();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>
    /// Follows a chain of properties (a.B.C) and calls back when any link changes. When an inner
    /// object is replaced, the observers further down move to the new object.
    /// </summary>
    internal sealed class PropertyObserver
    {
        private readonly Action _action;
        private readonly List<PropertyInfo> _chain = new List<PropertyInfo>();
        private readonly List<INotifyPropertyChanged> _subscribed = new List<INotifyPropertyChanged>();
        private object _root;

        private PropertyObserver(Action action)
        {
            _action = action;
        }

        internal static void Observes<T>(Expression<Func<T>> propertyExpression, Action action)
        {
            var observer = new PropertyObserver(action);
            Expression expression = propertyExpression.Body;
            if (expression is UnaryExpression unary)
                expression = unary.Operand;
            var members = new Stack<PropertyInfo>();
            while (expression is MemberExpression member)
            {
                if (member.Member is PropertyInfo property)
                    members.Push(property);
                else
                    throw new NotSupportedException("Nur Eigenschaften können beobachtet werden.");
                expression = member.Expression;
            }
            if (expression is ConstantExpression constant)
                observer._root = constant.Value;
            else if (expression != null)
                throw new NotSupportedException("Der Ausdruck muss bei einem Objekt beginnen.");
            observer._chain.AddRange(members);
            observer.Subscribe();
        }

        private void Subscribe()
        {
            foreach (var s in _subscribed)
                s.PropertyChanged -= OnPropertyChanged;
            _subscribed.Clear();
            object current = _root;
            for (int i = 0; i < _chain.Count && current != null; i++)
            {
                if (current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += OnPropertyChanged;
                    _subscribed.Add(npc);
                }
                if (i < _chain.Count - 1)
                    current = _chain[i].GetValue(current);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int index = _subscribed.IndexOf((INotifyPropertyChanged)sender);
            if (index < 0 || index >= _chain.Count)
                return;
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _chain[index].Name)
                return;
            if (index < _chain.Count - 1)
                Subscribe();
            _action();
        }
    }
}

namespace Prism
{
    /// <summary>Objects that know whether they are active.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}
