/*
 * Generic base for WPF weak event managers. Each concrete TManager gets a single instance, created
 * and registered with WeakEventManager on first use, and the static AddListener and RemoveListener
 * route to that instance. WeakEventManager calls StartListening and StopListening, which forward
 * to the typed Start and Stop where subclasses attach to and detach from the source's event.
 */
using System.Windows;

namespace QUAVABEX.UI.Modules.BackgroundRendering
{
    public abstract class WeakEventManagerBase<TManager, TEventRaiser> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TEventRaiser>, new()
        where TEventRaiser : class
    {
        protected abstract void Start(TEventRaiser eventSource);

        protected abstract void Stop(TEventRaiser eventSource);

        #region Static Stuff
        static TManager Current
        {
            get
            {
                var CurrentManager = GetCurrentManager(typeof(TManager)) as TManager;

                if (CurrentManager == null)
                {
                    CurrentManager = new TManager();
                    SetCurrentManager(typeof(TManager), CurrentManager);
                }

                return CurrentManager;
            }
        }

        public static void AddListener(TEventRaiser source, IWeakEventListener listener)
        {
            Current.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TEventRaiser source, IWeakEventListener listener)
        {
            Current.ProtectedRemoveListener(source, listener);
        }
        #endregion

        protected override void StartListening(object source)
        {
            // The as cast yields null when the source is not a TEventRaiser, so Start and Stop can
            // receive null.
            Start(source as TEventRaiser);
        }

        protected override void StopListening(object source)
        {
            Stop(source as TEventRaiser);
        }
    }
}
