using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QUAVABEX.DataModel;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Mixin class that implements the INotifyDataErrorInfo interface. Composed of calls to static methods that validate
    /// selected ViewModel properties. The static methods are automatically invoked when the ViewModel property changes and 
    /// the change was communicated through the INotifyPropertyChanged interface.
    /// </summary>
    public sealed class ValidationMixin : ValidationMixinBase
    {
        /// <summary>
        /// Builder for creation of ValidationMixin instance.
        /// </summary>
        /// <typeparam name="T">Type of view model object on which validation will be applied.</typeparam>
        public class Builder<T> where T : INotifyPropertyChanged
        {
            /// <summary>
            /// Each entry pairs a compiled validator with the property names from its
            /// DataDependency attributes.
            /// </summary>
            private readonly List<Tuple<Func<string, Dictionary<string, List<object>>>, string[]>> _validators = new List<Tuple<Func<string, Dictionary<string, List<object>>>, string[]>>();
            private readonly T _viewModel;

            /// <summary>
            /// Constructs the builder instance.
            /// </summary>
            /// <param name="viewModel">Instance of the view model on which validation will be applied.</param>
            public Builder(T viewModel)
            {
                // Not null-checked here; a null view model fails in Add's type check or later in
                // the base constructor.
                _viewModel = viewModel;
            }

            /// <summary>
            /// Adds a function that checks validity of values upon updates of the view model's public properties.
            /// </summary>
            /// <param name="validatorMethod">Type of view model object on which validation will be applied.</param>
            public Builder<T> Add(Expression<Func<string, Dictionary<string, List<object>>>> validatorMethod)
            {
                // Only a direct method call body is accepted, e.g. p => ValidateName(p); lambdas
                // or other bodies are rejected.
                var methodExpression = validatorMethod.Body as MethodCallExpression;
                if (methodExpression != null)
                {
                    //check if the called method is a member of the current view model
                    if (!methodExpression.Method.DeclaringType?.IsInstanceOfType(_viewModel) ?? true)
                        throw new InvalidOperationException("The called method is not a member of the specified view model.");

                    //if so, retrieve all specified dependencies as an array
                    var dependencies = methodExpression.Method.GetCustomAttributes<DataDependencyAttribute>().Select(x => x.PropertyName).ToArray();
                    //and check if any are actually specified
                    if (!dependencies.Any())
                        throw new InvalidOperationException($"Method {methodExpression.Method.Name} does not have any DataDependencyAttribute specified and therefore cannot be used.");
                    // The expression is compiled once here rather than at each property change.
                    _validators.Add(new Tuple<Func<string, Dictionary<string, List<object>>>, string[]>(validatorMethod.Compile(), dependencies));
                }
                else
                    throw new InvalidOperationException("This kind of Linq-Expression is not supported.");

                // Returns the builder so Add calls can be chained before Build.
                return this;
            }

            /// <summary>
            /// Builds and returns a ValidationMixin instance.
            /// </summary>
            public ValidationMixin Build()
            {
                // Copies the list so further Add calls do not affect an instance that is already
                // built.
                return new ValidationMixin(_viewModel, _validators.ToArray());
            }
        }

        /// <summary>
        /// Factory object for <see cref="ValidationMixin"/> creating.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="viewModel"></param>
        public static Builder<T> CreateFor<T>(T viewModel) where T : INotifyPropertyChanged
        {
            // T keeps the Add type check against this view model instance.
            return new Builder<T>(viewModel);
        }

        /// <summary>
        /// Kept in full to run every validator when PropertyChanged carries no name.
        /// </summary>
        private readonly Tuple<Func<string, Dictionary<string, List<object>>>, string[]>[] _validators;
        /// <summary>
        /// Maps each dependency property to its validators; a validator with several dependencies
        /// appears under each of them.
        /// </summary>
        private readonly ILookup<string, Func<string, Dictionary<string, List<object>>>> _prop2Validators;

#pragma warning disable S1172 // Unused method parameters should be removed
        /// <summary>
        /// The view model is used by the base constructor, which also subscribes to
        /// PropertyChanged.
        /// </summary>
        private ValidationMixin(INotifyPropertyChanged viewModel, Tuple<Func<string, Dictionary<string, List<object>>>, string[]>[] validators) : base(viewModel)
#pragma warning restore S1172 // Unused method parameters should be removed
        {
            _validators = validators ?? throw new ArgumentNullException(nameof(validators));
            // For example, a validator with dependencies A and B yields entries A to it and B to
            // it.
            _prop2Validators = _validators
                .SelectMany(x => x.Item2.Select(y => new Tuple<Func<string, Dictionary<string, List<object>>>, string>(x.Item1, y)))
                .ToLookup(x => x.Item2, x => x.Item1);
        }

        /// <inheritdoc />
        /// <summary>
        /// When new property of our viewmodel is changed, initiate the relevant public validators.
        /// </summary>
        /// <param name="sender">The viewmodel.</param>
        /// <param name="e">PropertyChanged event arguments.</param>
        protected override void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or whitespace name means "all properties changed", so every validator runs.
            // A name without validators yields an empty sequence from the lookup.
            foreach (var validator in string.IsNullOrWhiteSpace(e.PropertyName) ? _validators.Select(x => x.Item1) : _prop2Validators[e.PropertyName])
            {
                // The validator receives the changed property name and may report errors for any
                // property, not only that one.
                var result = validator.Invoke(e.PropertyName);
                // Null means this validator has nothing to update.
                if (result == null)
                    continue;
                foreach (var item in result)
                {
                    // An empty or null list for a key clears that property's errors.
                    UpdateErrorsInternal(item.Value, item.Key);
                }
            }
        }
    }
}
