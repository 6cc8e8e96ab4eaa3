/*
 * View-model side of an interaction. Show first asks an optional open strategy, then raises Raised
 * with show args and waits until a bound ViewAction reports whether the view appeared. IsOpen
 * follows the show and close callbacks. Close raises close args and waits for the action's answer.
 * If nothing handles Raised, the returned tasks never complete.
 */
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.OpenStrategies;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace QUAVABEX.UI.Base.Interactions
{
    public class ViewInteractionRequest<T> : Prism.Mvvm.BindableBase, IViewInteractionRequest, IInteractionRequest
        where T : INotification
    {
        private bool _isOpen;

        public event EventHandler<InteractionRequestedEventArgs> Raised;


        private ICloseStrategy _closeStrategy;
        private IOpenStrategy _openStrategy;

        public event EventHandler<EventArgs> Closed;

        public ViewInteractionRequest(ICloseStrategy closeStrategy)
        {
            _closeStrategy = closeStrategy;
        }

        public ViewInteractionRequest(IOpenStrategy openStrategy, ICloseStrategy closeStrategy)
        {            
            _closeStrategy = closeStrategy;
            _openStrategy = openStrategy;
        }

        /// <summary>
        /// Throws InvalidCastException when context is not a T.
        /// </summary>
        public Task Raise(object context)
        {
            return this.Show((T)context);
        }

        public async Task<bool> Show(T context)
        {
            // Without an open strategy, opening is always allowed. Otherwise its Open result
            // decides, and a refusal returns false.
            var canOpen = _openStrategy == null;

            if (!canOpen)
            { canOpen = await _openStrategy.Open(); }

            if (canOpen)
            {
                var tcs = new TaskCompletionSource<bool>();

                Raised?.Invoke(this, new ShowViewRequestedEventArgs(context, () =>
                {
                    //closeCallback
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { this.IsOpen = false; }));

                    Closed?.Invoke(this, new EventArgs());

                }, (b) => //showCallback
                {
                    // A failed show leaves IsOpen unchanged. A second call of this callback
                    // throws, because the TaskCompletionSource is already completed.
                    if (b)
                        this.IsOpen = true;

                    tcs.SetResult(b);
                }, _closeStrategy));

                return await tcs.Task;
            }

            return false;
        }

        public Task<bool> Close()
        {
            var tcs = new TaskCompletionSource<bool>();

            this.Raised?.Invoke(this, new CloseViewRequestedEventArgs((b) =>
            {
                tcs.SetResult(b);
            }));

            return tcs.Task;
        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }
    }
}
