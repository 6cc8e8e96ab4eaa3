using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Threading.Tasks;

namespace QUAVABEX.UI.Base.ViewModels
{
    /// <summary>
    /// Basisklasse für ein Fenster, welches read-only beginnt. Die Ansicht ist nur editierbar wenn der Benutzer auf den EditCommand klickt.
    /// </summary>
    public abstract class EditReadonlyViewModel<TNotification> : EditWindowViewModel<TNotification>
        where TNotification : Confirmation
    {
        private bool _isEditable;

        /// <summary>
        /// Wird aufgerufen, nachdem in den Editier-Modus gewechselt wurde
        /// </summary>
        protected abstract void OnStartEdit();

        /// <summary>
        /// Wird aufgerufen, nachdem der Editier-Modus beendet wurde
        /// </summary>
        protected abstract void OnEndEdit(bool saved);

        public bool IsEditable
        {
            get { return _isEditable; }
            private set { this.SetProperty(ref _isEditable, value); }
        }
        private bool _saved;
        private bool _isNeuanlage;
        /// <summary>
        /// Wenn das Fenster für eine Neuanlage verwendet wird, muss diese Property vor dem Anzeigen auf <c>true</c> gesetzt werden.
        /// </summary>
        public bool IsNeuanlage
        {
            get { return _isNeuanlage; }
            set
            {
                // Set before the flag so listeners on IsNeuanlage already see the matching exit
                // behavior: a new record saves on exit, an existing one cancels.
                ExitBehavior = value ? Base.ViewModels.ExitBehavior.Save : ExitBehavior.Cancel;
                this.SetProperty(ref _isNeuanlage, value);
                // IsNotNeuanlage has no own field, so its change must be raised here by hand.
                RaisePropertyChanged(nameof(IsNotNeuanlage));
            }
        }

        /// <summary>
        /// Hilfsproperty zum Binden an ein AllowModify-Property eines xamTabItems. Im xamTabControl kann es kein AllowModify für ein Item dem im 
        /// MVVM-Fall nur eine Eigenschaft bindet weil dort alle Items an eine ItemsCollection gebunden sind
        /// </summary>
        public bool IsNotNeuanlage
        {
            get { return !this.IsNeuanlage; }
        }

        /// <summary>
        /// Gibt an, ob gespeichert werden muss
        /// </summary>
        public override bool IsSaveRequired
        {
            get
            {
                // A new record always counts as needing a save, even before editing or loading.
                if (IsNeuanlage)
                    return true;

                // Outside edit mode nothing can have changed, so read-only views never ask to
                // save.
                return IsContentLoaded && IsEditable && IsSaveRequiredImpl();
            }
        }

        /// <summary>
        /// Command um in den Editier-Modus zu wechseln
        /// </summary>
        public DelegateCommand EditCommand { get; protected set; }

        /// <summary>
        /// Wechselt in den Editier-Modus
        /// </summary>
        public void StartEdit()
        {
            if (CanEdit())
            {
                this.IsEditable = true;
                this.OnStartEdit();
            }
        }

        /// <summary>
        /// Beendet den Editier-Modus
        /// </summary>
        public void EndEdit()
        {
            this.IsEditable = false;
            // Reads _saved before it is reset below, so OnEndEdit learns whether AfterSave ran
            // during this edit.
            OnEndEdit(_saved);

            // A view opened for a new record stops being modal once its first edit ends.
            if (IsNeuanlage)
                this.IsModal = false;

            // Resetting IsNeuanlage also sets ExitBehavior back to Cancel through the property
            // setter.
            this.IsNeuanlage = false;
            _saved = false;
        }

        /// <summary>
        /// Wird aufgerufen um zu überprüfen, ob die Editier-Ansicht aktiviert werden darf.
        /// </summary>
        protected virtual bool CanEdit()
        {
            return true;
        }

        /// <summary>
        /// Überschreibbare Methode um einen Cancel aufgrund von Unterregionen abzuprüfen.
        /// </summary>
        protected virtual bool IsCancelRequiredEditing()
        {
            return true;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Default for the view itself is to save on exit; a closing parent cancels instead.
            this.ExitBehavior = QUAVABEX.UI.Base.ViewModels.ExitBehavior.Save;
            this.ParentExitBehavior = QUAVABEX.UI.Base.ViewModels.ExitBehavior.Cancel;
            // CanEdit doubles as the command's CanExecute, so overrides also disable the button.
            this.EditCommand = new DelegateCommand(StartEdit, CanEdit);
        }

        #region OverRides
        protected sealed override bool IsCancelRequired()
        {
            // In read-only mode there is nothing to roll back.
            if (!IsEditable)
                return false;

            return this.IsCancelRequiredEditing();
        }

        protected override async Task OnShowContent(bool initialShow)
        {
            await base.OnShowContent(initialShow);
            // CanEdit may depend on the loaded content, so the button state is refreshed after
            // showing.
            this.EditCommand.RaiseCanExecuteChanged();
        }

        protected override Task<bool> AfterSave(CloseContentReason reason)
        {
            // Remembered until EndEdit so OnEndEdit can report the outcome.
            _saved = true;
            return base.AfterSave(reason);
        }

        protected override async Task<bool> OnCloseContent(CloseContentReason reason)
        {
            // Allgemeines Schließen abhängig vom Grund
            bool closeIsAvailable = await base.OnCloseContent(reason);
            // Captured before EndEdit, which clears IsNeuanlage.
            bool isNeuanlage = IsNeuanlage;

            if (IsEditable)
            {
                // Der Editier-Modus muss immer abgeschlossen werden wenn es erlaubt ist
                if (closeIsAvailable)
                    EndEdit();

                switch (reason)
                {
                    case CloseContentReason.Confirmed:
                        // After a confirm the view stays open and simply returns to read-only
                        // mode.
                        return false;
                    case CloseContentReason.Cancel:
                        // Nach einem Cancel ist das Schließen nur im Neuanlage-Fall erlaubt, da dort immer der Exit gerufen wird bevor 
                        // EndEdit aufgerufen wird.
                        return isNeuanlage;
                    case CloseContentReason.Exit:
                    case CloseContentReason.ParentClose:
                        // Beim Exit muss komplett abgebrochen werden wenn es die Basis-Klasse so erwünscht
                        return closeIsAvailable;
                    default:
                        return closeIsAvailable;
                }
            }

            // In read-only mode the base result decides alone.
            return closeIsAvailable;
        }
        #endregion
    }
}
