using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    ///     One link of a property chain watched by <see cref="PropertyObserverTools" />: listens on the object that owns
    ///     <see cref="PropertyName" /> and, when that property changes, moves the next link to the new value and runs the
    ///     action.
    /// </summary>
    internal class PropertyObserverNode
    {
        private readonly Action _action;
        private INotifyPropertyChanged _inpcObject;

        public PropertyObserverNode([NotNull] string propertyName, [NotNull] Action action)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public string PropertyName { get; }

        [CanBeNull] public PropertyObserverNode Next { get; set; }

        public void SubscribeListenerFor([NotNull] INotifyPropertyChanged inpcObject)
        {
            _inpcObject = inpcObject;
            _inpcObject.PropertyChanged += OnPropertyChanged;
            SubscribeNext();
        }

        private void UnsubscribeListener()
        {
            if (_inpcObject != null)
            {
                _inpcObject.PropertyChanged -= OnPropertyChanged;
                _inpcObject = null;
            }

            Next?.UnsubscribeListener();
        }

        private void SubscribeNext()
        {
            if (Next == null)
            {
                return;
            }

            // Only values that report their changes can carry the rest of the chain.
            var value = _inpcObject.GetType().GetProperty(PropertyName)?.GetValue(_inpcObject);
            if (value is INotifyPropertyChanged nextObject)
            {
                Next.SubscribeListenerFor(nextObject);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != PropertyName)
            {
                return;
            }

            Next?.UnsubscribeListener();
            SubscribeNext();
            _action();
        }
    }
}
