/*
 * Base view model for windows that end with either a confirm or a cancel, and both paths finish in
 * CloseView. Confirming passes the parameter to OnConfirmed, then marks the notification as
 * confirmed and closes with reason Confirmed. Cancelling closes with reason Cancel. Both commands
 * exist only after OnInitialize has run.
 */
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Threading.Tasks;

namespace QUAVABEX.UI.Base.ViewModels
{

    public abstract class SelectWindowViewModel<TNotification, TConfirmParameter> : WindowViewModel<TNotification>, ISelectWindowViewModel
        where TNotification : Confirmation
    {
        #region Properties und Methods

        protected abstract void OnConfirmed(TConfirmParameter parameter);
        #endregion

        #region Properties and Fields

        /// <summary>
        /// Command um ein View abzubrechen
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Command um eine Änderung in den bereits geladenen Daten der View zu bestätigen
        /// </summary>
        public DelegateCommand<TConfirmParameter> ConfirmCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Confirms with the default of TConfirmParameter, which is null for reference types such
        /// as object.
        /// </summary>
        public virtual void Confirm()
        {
            Confirm(default(TConfirmParameter));
        }


        public void Confirm(TConfirmParameter parameter)
        {
            this.ConfirmCommand.Execute(parameter);
        }


        public async Task Cancel()
        {
            await CloseView(CloseContentReason.Cancel);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Both commands are created without a can-execute check, so Confirm and any bound
            // buttons need OnInitialize to have run first.
            ConfirmCommand = new DelegateCommand<TConfirmParameter>(ConfirmCommand_Execute);
            CancelCommand = new DelegateCommand(CancelCommand_Execute);
        }

        #endregion

        #region Command Executed

        private async void ConfirmCommand_Execute(TConfirmParameter parameter)
        {
            // OnConfirmed runs before CloseView so a subclass can store the parameter first, as
            // EditWindowViewModel does to use it when saving on close.
            OnConfirmed(parameter);
            WindowNotification.Confirmed = true;
            await CloseView(CloseContentReason.Confirmed);
        }

        private async void CancelCommand_Execute()
        {
            await Cancel();
        }

        #endregion
    }

    public abstract class SelectWindowViewModel<TNotification> : SelectWindowViewModel<TNotification, object>
        where TNotification : Confirmation
    {
        #region Propertz Und Methods
        protected abstract void OnConfirmed();
        #endregion

        #region Overrides

        /// <summary>
        /// Discards the parameter, so subclasses of this variant only implement the parameterless
        /// OnConfirmed.
        /// </summary>
        protected override void OnConfirmed(object parameter)
        {
            OnConfirmed();
        }
        #endregion

    }
}
