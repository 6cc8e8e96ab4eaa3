using System.Runtime.CompilerServices;
using Prism.Mvvm;
using QUAVABEX.DataModel;
using JALRINIX.Client.Services;
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;
using JALRINIX.Contracts;
using ViewModelBase = Prism.Mvvm.BindableBase;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace JALRINIX.Client.Modules.Common {
    /// <summary>ViewModel-Basisklasse, die ein Poco-Objekt kapselt und dessen berechnete Felder aktualisiert.</summary>
    /// <typeparam name="T">Poco Klasse</typeparam>
    public class BackedViewModel<T> : ViewModelBase {
        private bool _isInUpdateCalcFields = false;

        public T Poco { get; }
        /// <summary>
        /// This call runs before the derived constructor has set its own fields, so derived
        /// constructors call UpdateCalcedFields again.
        /// </summary>
        public BackedViewModel(T data) {
            Poco = data;
            UpdateCalcedFields();
        }

        public void UpdateCalcedFields() {
            // The recalculation itself may set properties that call back here. The flag makes
            // those nested calls return at once, so the steps below run only once per outer call.
            if(_isInUpdateCalcFields) return; // rekursive Aufrufe abfangen
            _isInUpdateCalcFields = true;
            UpdateCalcedFields_ManualPre();
            UpdateCalcedFields_Generated();
            UpdateCalcedFields_ManualPost();
            _isInUpdateCalcFields = false;
        }
        public virtual void UpdateCalcedFields_Generated() { }
        public virtual void UpdateCalcedFields_ManualPre() { }
        public virtual void UpdateCalcedFields_ManualPost() { }

        /// <summary>
        /// Writes value through setter (into the poco) when it differs from current, recalculates
        /// the calculated fields and raises the change of every given property name.
        /// </summary>
        protected bool SetProperty<TValue>(TValue current, TValue value, System.Action<TValue> setter, params string[] propertyNames) {
            if (System.Collections.Generic.EqualityComparer<TValue>.Default.Equals(current, value)) return false;
            setter(value);
            UpdateCalcedFields();
            foreach (var propertyName in propertyNames) RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets the field, runs onChanged and raises the change of the property named by the
        /// expression, e.g. () => Evidenz.
        /// </summary>
        protected bool SetProperty<TValue>(ref TValue storage, TValue value, System.Action onChanged, System.Linq.Expressions.Expression<System.Func<TValue>> propertyExpression) {
            return SetProperty(ref storage, value, onChanged, ((System.Linq.Expressions.MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
