using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Prism.Commands;

namespace QUAVABEX.UI.Base.Commands
{
    /// <summary>
    /// DelegateCommand for asynchronous methods. ExecuteAsync gives the Task to await; Execute and
    /// ICommand.Execute start it without waiting. While the command runs, CanExecute is false, so a
    /// button cannot start it a second time.
    /// </summary>
    public class AsyncDelegateCommand : DelegateCommandBase
    {
        private readonly Func<Task> _executeMethod;
        private readonly Func<bool> _canExecuteMethod;
        private bool _isExecuting;

        public AsyncDelegateCommand(Func<Task> executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public AsyncDelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod    = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? (() => true);
        }

        public bool IsExecuting => _isExecuting;

        public async Task ExecuteAsync()
        {
            _isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await _executeMethod();
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public async void Execute()
        {
            await ExecuteAsync();
        }

        public bool CanExecute()
        {
            return !_isExecuting && _canExecuteCondition() && _canExecuteMethod();
        }

        protected override void Execute(object parameter)
        {
            Execute();
        }

        protected override bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public AsyncDelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        /// <summary>
        /// The command can execute only while the observed condition is true as well.
        /// </summary>
        public AsyncDelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteCondition = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }

        private Func<bool> _canExecuteCondition = () => true;
    }

    /// <summary>
    /// AsyncDelegateCommand with a parameter; a parameter of another type counts as default(T).
    /// </summary>
    public class AsyncDelegateCommand<T> : DelegateCommandBase
    {
        private readonly Func<T, Task> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;
        private bool _isExecuting;

        public AsyncDelegateCommand(Func<T, Task> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public AsyncDelegateCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod    = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? (_ => true);
        }

        public bool IsExecuting => _isExecuting;

        public async Task ExecuteAsync(T parameter)
        {
            _isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await _executeMethod(parameter);
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public async void Execute(T parameter)
        {
            await ExecuteAsync(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return !_isExecuting && _canExecuteMethod(parameter);
        }

        protected override void Execute(object parameter)
        {
            Execute(parameter is T p ? p : default(T));
        }

        protected override bool CanExecute(object parameter)
        {
            return CanExecute(parameter is T p ? p : default(T));
        }

        public AsyncDelegateCommand<T> ObservesProperty<TP>(Expression<Func<TP>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }
}
