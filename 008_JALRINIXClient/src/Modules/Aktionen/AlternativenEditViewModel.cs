/*
 * Edit dialog for one alternative: it works on a new AktionenAlternativeVM wrapping CopyDeep of
 * the notification's Poco, checks the PZN range and uniqueness, and only on save hands the edited
 * object back with Confirmed set.
 */
using QUAVABEX.DataModel;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using Prism.Regions;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AlternativenEditViewModel : EditReadonlyViewModel<AlternativenEditNotification>, INavigationAware
    {
        private AktionenAlternativeVM _selectedAlternative;
        private string _tabTitle;
        private bool _isOkEnabled;

        public AktionenAlternativeVM SelectedAlternative
        {
            get => _selectedAlternative;
            set => SetProperty(ref _selectedAlternative, value);
        }
        public string TabTitle
        {
            get => _tabTitle;
            set => SetProperty(ref _tabTitle, value);
        }

        public bool IsOkEnabled
        {
            get => _isOkEnabled;
            set => SetProperty(ref _isOkEnabled, value);
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            if (NotificationTyped.IsCreate)
                TabTitle = "Alternative erstellen";
            else
                TabTitle = "Alternative bearbeiten";

            ExitBehavior = ExitBehavior.AskForVeto;
            ParentExitBehavior = ExitBehavior.Cancel;

            // Because edits go to this separate object, cancelling leaves the notification's
            // SelectedAlternative reference untouched.
            SelectedAlternative = new AktionenAlternativeVM(NotificationTyped.SelectedAlternative.Poco.CopyDeep());
            StartEdit();

            IsOkEnabled = true;
        }

        protected override void OnStartEdit()
        {
        }

        protected override void OnEndEdit(bool saved)
        {
        }

        protected override async Task<ValidationError> OnValidate()
        {
            // Accepted PZNs run from 17 to 7999999; 16 and 8000000 are both rejected.
            if (SelectedAlternative.PZN < 17)
            {
                return new ValidationError(
                    "PZN der Alternative ist zu klein.\nBitte wählen Sie ein PZN größer 16.", "Obleza Digital");
            }

            if (SelectedAlternative.PZN >= 8000000)
            {
                return new ValidationError(
                    "PZN der Alternative ist zu groß.\nBitte wählen Sie ein PZN kleiner 8000000.", "Obleza Digital");
            }

            // A clash needs the same PZN and the same Gruppe; the same PZN in another group is
            // allowed, and entries with the edited alternative's Id are skipped.
            if (NotificationTyped.Positionen.Any(x => x.PZN == SelectedAlternative.PZN &&
                                                            x.Gruppe == SelectedAlternative.Gruppe && x.Id != SelectedAlternative.Id))
            {
                return new ValidationError("Diese PZN ist bereits einer Gruppe zugeordnet.", "Obleza Digital");
            }

            return null;
        }

        protected override void OnSave()
        {
            // Hands the edited object back, confirms, and closes the edit session, in that order.
            NotificationTyped.SelectedAlternative = SelectedAlternative;
            NotificationTyped.Confirmed = true;
            EndEdit();
        }

        protected override bool IsSaveRequiredImpl()
        {
            return true;
        }

        /// <summary>
        /// Marks the dialog as not confirmed; the edit session is ended only when IsEditable is
        /// still true.
        /// </summary>
        protected override void OnCancel()
        {
            NotificationTyped.Confirmed = false;
            if (IsEditable)
                EndEdit();
        }
    }
}
