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
    public sealed class ValidationMixin<T> : ValidationMixinBase where T : class, INotifyPropertyChanged
    {
        /// <summary>
        /// Builder for creation of pre-build instance.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Validators take the view model as an argument, so one configuration can serve many
            /// view model instances.
            /// </summary>
            private readonly List<ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>> _validators = new List<ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>>();

            /// <summary>
            /// Adds a function that checks validity of values upon updates of the view model's public properties.
            /// </summary>
            /// <param name="validatorMethod">Type of view model object on which validation will be applied.</param>
            public Builder Add(Expression<Func<T, string, Dictionary<string, List<object>>>> validatorMethod)
            {
                // Unlike the non-generic builder, there is no check that the method belongs to T,
                // because the view model comes in as a parameter.
                if (validatorMethod.Body is MethodCallExpression methodExpression)
                {
                    //if so, retrieve all specified dependencies as an array
                    var dependencies = methodExpression.Method.GetCustomAttributes<DataDependencyAttribute>().Select(x => x.PropertyName).ToArray();
                    //and check if any are actually specified
                    if (!dependencies.Any())
                        throw new InvalidOperationException($"Method {methodExpression.Method.Name} does not have any DataDependencyAttribute specified and therefore cannot be used.");
                    // Compiled once per builder; each PreBuilt and mixin shares the delegates.
                    _validators.Add(new ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>(validatorMethod.Compile(), dependencies));
                }
                else
                    throw new InvalidOperationException("This kind of Linq-Expression is not supported.");

                // Allows chaining Add calls before PreBuild.
                return this;
            }

            /// <summary>
            /// Builds and returns a ValidationMixin pre-built object. This object can later became
            /// <see cref="ValidationMixin{T}"/> by using call <see cref="PreBuilt.Build"/> and passing
            /// view model instance.
            /// </summary>
            public PreBuilt PreBuild()
            {
                // The property-to-validator lookup is built once here, so building per view model
                // costs no reflection or compilation.
                var initPrefv = _validators
                    .SelectMany(x =>
                        x.Item2.Select(y => new ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string>(x.Item1, y)))
                    .ToLookup(x => x.Item2, x => x.Item1);

                // The array copy isolates the PreBuilt from later Add calls on this builder.
                return new PreBuilt(_validators.ToArray(), initPrefv);
            }
        }

        /// <summary>
        /// Object encapsulating the results of Builder configuration.
        /// </summary>
        public sealed class PreBuilt
        {
            /// <summary>
            /// These arrays and lookups are shared by every mixin built from this PreBuilt, so they
            /// must not be mutated.
            /// </summary>
            private readonly ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>[] _validators;
            private readonly ILookup<string, Func<T, string, Dictionary<string, List<object>>>> _prop2Validators;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="validators">Validators</param>
            /// <param name="prop2Validators">Mapping of validators</param>
            public PreBuilt(ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>[] validators, ILookup<string, Func<T, string, Dictionary<string, List<object>>>> prop2Validators)
            {
                // Both arguments are required; a null throws before any view model is bound.
                _validators = validators ?? throw new ArgumentNullException(nameof(validators));
                _prop2Validators = prop2Validators ?? throw new ArgumentNullException(nameof(prop2Validators));
            }

            /// <summary>
            /// Builds and returns a <see cref="ValidationMixin{T}"/> instance.
            /// </summary>
            public ValidationMixin<T> Build(T viewModel)
            {
                // Each call yields a new mixin subscribed to the given view model, with its own
                // error store.
                return new ValidationMixin<T>(viewModel, _validators, _prop2Validators);
            }
        }

        /// <summary>
        /// Factory object for <see cref="ValidationMixin{T}"/> pre-build object creating.
        /// </summary>
        public static Builder CreateBuilder()
        {
            // Typically held once per view model type, with PreBuild called once and Build called
            // per instance.
            return new Builder();
        }

        /// <summary>
        /// The typed reference is passed to each validator, so no cast is needed per call.
        /// </summary>
        private readonly T _viewModelTyped;
        private readonly ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>[] _validators;
        private readonly ILookup<string, Func<T, string, Dictionary<string, List<object>>>> _prop2Validators;

        private ValidationMixin(T viewModel, ValueTuple<Func<T, string, Dictionary<string, List<object>>>, string[]>[] validators,
            ILookup<string, Func<T, string, Dictionary<string, List<object>>>> prop2Validators) : base(viewModel)
        {
            // The base constructor also throws on null, but that check runs first and reports the
            // same parameter name.
            _viewModelTyped = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _validators = validators ?? throw new ArgumentNullException(nameof(validators));
            _prop2Validators = prop2Validators ?? throw new ArgumentNullException(nameof(prop2Validators));
        }

        /// <inheritdoc />
        /// <summary>
        /// When new property of our viewmodel is changed, initiate the relevant public validators.
        /// </summary>
        /// <param name="sender">The viewmodel.</param>
        /// <param name="e">PropertyChanged event arguments.</param>
        protected override void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no property name, every validator runs; otherwise only those declared for the
            // named property.
            foreach (var validator in string.IsNullOrWhiteSpace(e.PropertyName) ? _validators.Select(x => x.Item1) : _prop2Validators[e.PropertyName])
            {
                // The instance is passed explicitly because the validators are shared across view
                // models.
                var result = validator.Invoke(_viewModelTyped, e.PropertyName);
                // Skips validators that report no changes.
                if (result == null)
                    continue;
                foreach (var item in result)
                {
                    // Each key names the property whose errors are replaced or cleared.
                    UpdateErrorsInternal(item.Value, item.Key);
                }
            }
        }

        /// <summary>
        /// Returns Type of a view model instance whose property values are subject to validation.
        /// </summary>
        /// <returns>A Type object for typed viewmodel.</returns>
        protected override Type GetValidatedType()
        {
            // Reports the declared type T rather than the runtime type of the instance.
            return typeof(T);
        }
    }
}
