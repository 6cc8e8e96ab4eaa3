using QUAVABEX.UI.Base.Interactions;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Base.ViewModels
{
    public abstract class UndockableSelectWindowViewModel<TNotification> : SelectWindowViewModel<TNotification>, IUndockableWindowViewModel
        where TNotification : Confirmation
    {
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Created after base initialization, so the request is never null once initialized.
            UndockWindowViewRequest = new DialogInteractionRequest<IConfirmation>();
        }

        /// <summary>
        /// Overridden empty on purpose; the base navigation-away handling is not run, and the
        /// content stays in memory.
        /// </summary>
        public override void OnNavigatedFrom(Prism.Regions.NavigationContext navigationContext)
        {
            // Das aktuell dargestellte Verhalten ist nicht Sonderlich schön, aber es hält den Inhalt im Memory, was eigentlich überhaupt nicht notwendig und sogar kontraproduktiv ist.
            // Das Problem hierbei ist auch, dass nicht direkt das ViewModel entschieden verworfen werden kann, wenn es nicht mehr angezeigt wird.
            // Der Grund dafür ist, dass Prism (evtl historisch Wizard-bedingt) sich alle per Navigation angezeigten ViewModels in einer History verwaltet und stur zurückspringen kann.
            // Insofern ist das eine Prism-UI Architektur-Einschränkung.
        }
        #region Properties and Fields
        /// <summary>
        /// Command um das View loszulösen
        /// </summary>
        public System.Windows.Input.ICommand OpenViewInOwnWindowCommand { get; set; }


        /// <summary>
        /// Request zum Öffnen der View als eigenständiges Fenster
        /// </summary>
        public DialogInteractionRequest<IConfirmation> UndockWindowViewRequest { get; set; }

        /// <summary>
        /// Gibt an, ob das Löslösen zugelassen ist
        /// </summary>
        public bool IsUndockAllowed
        {
            get
            {
                // A view already in its own window cannot be detached again.
                return !IsOwnWindow;
            }
        }
        #endregion
    }
}
