using QUAVABEX.UI.Controls.Dialogs;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace QUAVABEX.UI.Base.ViewModels
{
    /// <summary>
    /// Enthält das Ergebnis einer Fehlerprüfung. Bei vorhandenen Fehlern muss die Vorgabe über den Titel das Anzeigen einer Message verhindern
    /// und das Anzeigen vom ViewModel übernommen werden.
    /// </summary>
    public class ValidationError
    {
        public ValidationError(string message, string title)
        {
            Message = message;
            Title = title;
        }

        /// <summary>
        /// Fehler (Message) der angezeigt werden soll
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Titel für den Fehler der angezeigt werden soll
        /// </summary>
        public string Title { get; private set; }
    }

    /// <summary>
    /// Template for editable views: validate, optional BeforeSave, save (optionally in the
    /// background), AfterSave, plus exit handling by ExitBehavior.
    /// </summary>
    public abstract class EditWindowViewModel<TNotification, TSaveParameter> : SelectWindowViewModel<TNotification, TSaveParameter>
        where TNotification : Confirmation
    {
        /// <summary>
        /// Muss überschrieben werden wenn Daten geteilt gelesen oder gespeichert werden müssen um einen eventuell vorhandene Wait-Dialog sichtbar
        /// zu machen.
        /// </summary>
        public bool DoesShowWaitDialog { get; set; } = true;
        #region Private Felder

        private IProgressViewModel _saveStatus;
        /// <summary>
        /// Kept from the confirm command because closing with Confirmed gets no parameter of its
        /// own.
        /// </summary>
        private TSaveParameter _currentParameter;

        #endregion

        #region Properties und Methods

        /// <summary>
        /// Gibt an, ob beim Schließen gespeichert werden muss. Bei zusammengesetzten Views müssen hier alle inhalte abgeprüft
        /// werden.
        /// </summary>
        protected abstract bool IsSaveRequiredImpl();

        /// <summary>
        /// Überprüft die aktuellen Eingaben und gibt bei Gültigkeit <c>null</c> zurück
        /// </summary>
        protected abstract Task<ValidationError> OnValidate(TSaveParameter parameter);

        /// <summary>
        /// Wird überschrieben um die Speicherung der Inhalte auszulösen
        /// </summary>
        protected abstract void OnSave(TSaveParameter parameter);

        /// <summary>
        /// Wird überschrieben um die Inhalte auf den zuletzt gültigen Wert zurücksetzen
        /// </summary>
        protected abstract void OnCancel();

        /// <summary>
        /// Gibt an welches Verhalten gewünscht ist wenn nicht gespeichert werden soll.
        /// </summary>
        public ExitBehavior ExitBehavior { get; set; }

        /// <summary>
        /// Gibt an welches Verhalten gewünscht ist wenn der Parent nicht gespeichert werden soll.
        /// </summary>
        public ExitBehavior ParentExitBehavior { get; set; }

        /// <summary>
        /// Standard-Text wenn das Verhalten <c>Prompt</c> eingestellt ist
        /// </summary>
        public string ExitPrompt { get; set; }

        /// <summary>
        /// Gibt an, ob das Speichern nebenläufig ausgeführt werden soll. Normalerweise wird dies ausschließlich für Webservice-Ansteuerung verwendet.
        /// Bei nebenläufiger Ausführung darf auf EF-Ebene keine Zugriff stattfinden.
        /// </summary>
        public bool DoesSaveAsync { get; set; }

        protected virtual Task<bool> BeforeSave(CloseContentReason reason, TSaveParameter parameter)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> AfterSave(CloseContentReason reason, TSaveParameter parameter)
        {
            return Task.FromResult(true);
        }
        /// <summary>
        /// Überschreibbare Methode um ein Cancel abzuprüfen.
        /// </summary>
        protected virtual bool IsCancelRequired()
        {
            return true;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Gibt an, ob gespeichert werden muss
        /// </summary>
        public override bool IsSaveRequired
        {
            get
            {
                return IsSaveRequiredImpl();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected sealed override void OnConfirmed(TSaveParameter parameter)
        {
            // Macht vor der virtuellen Confirmed-Methode Sinn, da die eine Abfrage machen könnte. 
            _currentParameter = parameter;
        }

        protected override async Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (!await base.OnCloseContent(reason))
                return false;

            switch (reason)
            {
                case CloseContentReason.Confirmed:
                    // Nothing to save closes at once; otherwise the close proceeds only if the
                    // save succeeds.
                    return !IsSaveRequired || await DoSave(reason, this._currentParameter);
                case CloseContentReason.Cancel:
                    DoCancel(reason);
                    // Cancel always allows closing; rollback happens only when IsCancelRequired
                    // says so.
                    return true;
                case CloseContentReason.Exit:
                    // this ist nicht der eleternView zuzuordnen, daher exit
                    return await Exit(reason, this.ExitBehavior);
                case CloseContentReason.ParentClose:
                    return await Exit(reason, this.ParentExitBehavior);

                case CloseContentReason.UnloadedContent:
                    return true;
                default:
                    return true;
            }
        }
        #endregion

        #region PrivateOrProtectedMethods
        protected async Task<bool> Exit(CloseContentReason reason, ExitBehavior exitBehavior)
        {
            // Prompt asks Yes/No/Cancel: Yes saves, No rolls back, Cancel keeps the view open by
            // returning false.
            switch (exitBehavior)
            {
                case ExitBehavior.Prompt:
                    if (IsSaveRequired)
                    {
                        var result = await this.ShowMessageBox(ExitPrompt ?? "Wollen Sie die Änderungen speichern?", MessageType.Question, buttons: MessageBoxButton.ButtonsYesNoCancel, defaultButton: MessageBoxButton.ButtonYes);
                        if (result == MessageBoxButton.ButtonYes)
                            return await DoSave(reason, default);
                        if (result == MessageBoxButton.ButtonNo)
                        {
                            DoCancel(reason);
                            return true;
                        }

                        return false;
                    }
                    return true;

                case ExitBehavior.Cancel:
                    DoCancel(reason);
                    return true;

                case ExitBehavior.Save:
                    return !IsSaveRequired || await DoSave(reason, default);

                default:
                    return true;
            }
        }

        /// <summary>
        /// Speichert wenn das per ExitBehavior so eingestellt ist bzw Save aufgerufen wird.
        /// </summary>
        protected async Task<bool> Save(CloseContentReason reason, TSaveParameter parameter)
        {
            return await DoSave(reason, parameter);
        }

        private void DoCancel(CloseContentReason reason)
        {
            if (IsCancelRequired())
                OnCancel();
        }
        private async Task<bool> DoSave(CloseContentReason reason, TSaveParameter parameter)
        {
            var validationError = await OnValidate(parameter);
            // A null result means valid; any error aborts the save and keeps the view open.
            if (validationError != null)
            {
                // Message nur anzeigen wenn vorhanden. Falls es mit Message Probleme geben sollte kann im Titel ein Error
                // übergeben werden um die anderweitige Logik des UIs auszuführen
                if (validationError.Message != null)
                {
                    await this.ShowMessageBox(validationError.Message, MessageType.Error, validationError.Title);
                }
                return false;
            }

            if (!await BeforeSave(reason, parameter))
                return false;

            bool result = false;
            try
            {
                if (this.DoesSaveAsync)
                {
                    if (this.DoesShowWaitDialog)
                        await this.ShowWaitDialog("Die Änderungen werden gespeichert", "Bitte warten...", (token, status) =>
                        {
                            // Kept so UpdateSaveProgress can write into the wait dialog while
                            // OnSave runs.
                            _saveStatus = status;
                            OnSave(parameter);
                            result = true;
                        });
                    else
                    {
                        // Runs OnSave on a pool thread without a dialog, so OnSave must not touch
                        // the UI.
                        await Task.Run(() =>
                        {
                            OnSave(parameter);
                            result = true;
                        });
                    }
                }
                else
                {
                    OnSave(parameter);
                    result = true;
                }
            }
            catch (Exception e)
            {
                // Save exceptions are shown as a message and turn into a false result instead of
                // propagating.
                await this.ShowMessageBox(e.Message, MessageType.Error);
            }

            // Cleared on every path so later progress updates outside a save are ignored.
            _saveStatus = null;
            if (!result)
                return result;

            // AfterSave runs only when OnSave finished without exception.
            return await AfterSave(reason, parameter);

        }


        protected void UpdateSaveProgress(string text)
        {
            // Without an active wait dialog the text is dropped.
            if (_saveStatus != null)
                _saveStatus.Update(text);
        }
        #endregion
    }

    /// <summary>
    /// Variant without a save parameter; the parameterized hooks are sealed and forward to the
    /// parameterless ones.
    /// </summary>
    public abstract class EditWindowViewModel<TNotification> : EditWindowViewModel<TNotification, object>
        where TNotification : Confirmation
    {
        #region Properties und Methods

        /// <summary>
        /// Überprüft die aktuellen Eingaben und gibt bei Gültigkeit <c>null</c> zurück
        /// </summary>
        protected abstract Task<ValidationError> OnValidate();

        /// <summary>
        /// Wird überschrieben um die Speicherung der Inhalte auszulösen
        /// </summary>
        protected abstract void OnSave();
        #endregion

        #region Overrides

        protected virtual Task<bool> BeforeSave(CloseContentReason reason)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> AfterSave(CloseContentReason reason)
        {
            return Task.FromResult(true);
        }
        #endregion

        #region Overrides
        protected sealed override Task<ValidationError> OnValidate(object parameter)
        {
            return OnValidate();
        }

        protected sealed override void OnSave(object parameter)
        {
            OnSave();
        }

        #endregion

        /// <summary>
        /// Speichert wenn das per ExitBehavior so eingestellt ist bzw Save aufgerufen wird.
        /// </summary>
        protected async Task<bool> Save(CloseContentReason reason)
        {
            // Null is the only parameter value in this variant.
            return await Save(reason, null);
        }

        protected sealed override Task<bool> BeforeSave(CloseContentReason reason, object parameter)
        {
            return BeforeSave(reason);
        }

        protected sealed override Task<bool> AfterSave(CloseContentReason reason, object parameter)
        {
            return AfterSave(reason);
        }
    }
}
