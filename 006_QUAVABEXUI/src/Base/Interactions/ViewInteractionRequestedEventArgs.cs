/*
 * Event args that carry a notification, a completion callback and a close strategy from a
 * ViewInteractionRequest to a ViewAction. Each concrete kind overrides InvokeAction to call the
 * matching operation on the action it receives. Show args call Show with their data, and close
 * args call Close with their callback.
 */
using QUAVABEX.UI.Base.CloseStrategies;
using Prism.Interactivity.InteractionRequest;
using System;

namespace QUAVABEX.UI.Base.Interactions
{
    public class ShowViewRequestedEventArgs : ViewInteractionRequestedEventArgs
    {
        private Action<bool> _showCallback;

        public ShowViewRequestedEventArgs(INotification notification, Action callback, Action<bool> showCallback, ICloseStrategy closeStrategy) 
            : base(notification, callback, closeStrategy)
        {
            _showCallback = showCallback;
        }

        public override void InvokeAction(ViewAction action)
        {
            // Context and Callback come from Prism's InteractionRequestedEventArgs. Here Callback
            // is the closed-callback built by ViewInteractionRequest.Show.
            action.Show(Context, _showCallback, Callback, CloseStrategy);
        }
    }

    public class CloseViewRequestedEventArgs : ViewInteractionRequestedEventArgs
    {
        private Action<bool> _closeCallback;

        /// <summary>
        /// Carries no notification, completion callback or close strategy, only the callback for
        /// the close result.
        /// </summary>
        public CloseViewRequestedEventArgs(Action<bool> closeCallback)
            : base(null, null, null)
        {
            _closeCallback = closeCallback;
        }

        public override void InvokeAction(ViewAction action)
        {
            action.Close(_closeCallback);
        }
    }
    
    public abstract class ViewInteractionRequestedEventArgs : InteractionRequestedEventArgs
    {
        public ViewInteractionRequestedEventArgs(INotification context, Action callback, ICloseStrategy closeStrategy) 
            : base(context, callback)
        {
            CloseStrategy = closeStrategy;
        }

        /// <summary>
        /// Set only by the constructor. It is null for close requests.
        /// </summary>
        public ICloseStrategy CloseStrategy { get; private set; }

        public abstract void InvokeAction(ViewAction action);

    }
}
