using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QUAVABEX.Collections;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Mixin class that implements the INotifyDataErrorInfo interface. Composed of calls to static methods that validate
    /// selected ViewModel properties. The static methods are automatically invoked when the ViewModel property changes and 
    /// the change was communicated through the INotifyPropertyChanged interface.
    /// </summary>
    public abstract class ValidationMixinBase : INotifyDataErrorInfo
    {
        /// <summary>
        /// Holds only properties that currently have errors. A key with an empty list is never
        /// stored, so HasErrors is true exactly when some property is invalid.
        /// </summary>
        private readonly Dictionary<string, List<object>> _errors = new Dictionary<string, List<object>>();

        /// <summary>
        /// The viewmodel that contains validators.
        /// </summary>
        protected readonly INotifyPropertyChanged ViewModel;

        /// <summary>
        /// Initializes the ValidationMixin for a certain view model instance. The instantiated object subscribes for the
        /// PropertyChanged events of the view model and immediately runs all validators when such an event is fired.
        /// </summary>
        /// <param name="viewModel">Instance of the view model whose properties will be subject to validation.</param>
        protected ValidationMixinBase(INotifyPropertyChanged viewModel)
        {
            // The subscription below keeps this mixin alive as long as the view model lives,
            // because no unsubscription exists.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// When implemented, manages invoking validators in response to a 
        /// viewmodel's PropertyChanged event.
        /// </summary>
        /// <param name="sender">The viewmodel.</param>
        /// <param name="e">PropertyChanged event arguments.</param>
        protected abstract void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Returns Type of a view model instance whose property values are subject to validation.
        /// </summary>
        /// <returns>A Type object for the viewmodel.</returns>
        protected virtual Type GetValidatedType()
        {
            // By default this is the runtime type, which can be a subclass of the declared view
            // model type.
            return ViewModel.GetType();
        }

        /// <summary>
        /// Gets whether or not the current object has any validation errors. 
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the object.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Returns the validation errors for a specified property or for the entire object. 
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve validation errors for; or null or String.Empty, to 
        /// retrieve entity-level errors.</param>
        /// <returns>The validation errors for the property or object.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns a new flattened copy of all errors. An unknown name
            // returns an empty list rather than null, as bindings expect.
            return string.IsNullOrEmpty(propertyName)
                ? _errors.Values.SelectMany(x => x).ToList()
                : _errors.GetValueOrDefault(propertyName) ?? new List<object>();
        }

        /// <summary>
        /// Call from the validators to update a property's validation status. Displays a message about an error for a property
        /// whose value is invalid, clears a message about an error for a property whose value has changed to valid or displays
        /// a message about another error for the same valid property.
        /// </summary>
        /// <param name="newErrors"></param>
        /// <param name="propertyName">Name of the property for which to update the error status.</param>
        /// <returns>True if the error message changed. False otherwise.</returns>
        public bool UpdateErrors(List<object> newErrors, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName, so a call from a property setter needs no
            // explicit name.
            return UpdateErrorsInternal(newErrors, propertyName);
        }

        /// <summary>
        /// Implements updating a property's validation status.
        /// </summary>
        /// <param name="newErrors"></param>
        /// <param name="propertyName">Name of the property for which to update the error status.</param>
        /// <returns>True if the error message changes. False otherwise.</returns>
        public bool UpdateErrorsInternal(List<object> newErrors, string propertyName)
        {
            //ignore if 'propertyName' is either an empty string or null
            if (string.IsNullOrEmpty(propertyName))
                return false;

            //if there are errors, update the corresponding list entry in _errors record set
            if ((newErrors?.Count ?? 0) > 0)
            {
                // The caller's list is stored by reference, so mutating it afterwards changes the
                // reported errors without raising ErrorsChanged.
                _errors[propertyName] = newErrors;
                //fire event
                OnErrorsChanged(propertyName);
                // Returns true and raises the event even when the new errors equal the old ones.
                return true;
            }

            //remove the entry from the generic dictionary, determined by 'propertyName', if the property is valid
            //and there exists a dictionary entry already for the active property
            if (_errors.Remove(propertyName))
            {
                //fire event
                OnErrorsChanged(propertyName);
                // Reached only for a null or empty error list, and only when an entry was present,
                // so clearing a valid property raises no event.
                return true;
            }

            // The property was already valid and still is; nothing changed.
            return false;
        }

        /// <summary>
        /// Communicates to the UI that a validation error has occurred.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnErrorsChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The view model, not this mixin, is the sender, so listeners see the object whose
            // property failed.
            ErrorsChanged?.Invoke(ViewModel, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
