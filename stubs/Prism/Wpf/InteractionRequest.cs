// Stand-in for Prism 7 (Prism.Wpf: Prism.Interactivity.InteractionRequest), written for this project from its callers.
using System;
using System.Threading.Tasks;
using Prism.Mvvm;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
        object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Notification : BindableBase, INotification
    {
        private string _title;
        private object _content;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public object Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }
    }

    public class Confirmation : Notification, IConfirmation
    {
        private bool _confirmed;

        public bool Confirmed
        {
            get { return _confirmed; }
            set { SetProperty(ref _confirmed, value); }
        }
    }

    /// <summary>Views and view models shown for a request: get the notification and the way to end it.</summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }
        Action FinishInteraction { get; set; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; private set; }

        public Action Callback { get; private set; }
    }

    /// <summary>Raises an interaction for the view; the callback runs when the view has finished it.</summary>
    public class InteractionRequest<T> : IInteractionRequest where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            Raise(context, c => { });
        }

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }

        public Task<T> RaiseAsync(T context)
        {
            var tcs = new TaskCompletionSource<T>();
            Raise(context, c => tcs.SetResult(c));
            return tcs.Task;
        }
    }
}

namespace Prism.Interactivity.InteractionRequest
{
    /// <summary>Trigger that fires its actions when the bound interaction request raises Raised.</summary>
    public class InteractionRequestTrigger : System.Windows.Interactivity.EventTrigger
    {
        public InteractionRequestTrigger()
        {
            EventName = "Raised";
        }

        protected override System.Windows.Freezable CreateInstanceCore() => new InteractionRequestTrigger();
    }
}
