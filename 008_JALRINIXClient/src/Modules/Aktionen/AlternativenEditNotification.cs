/*
 * Carries the alternative to edit, the list it is checked against and the create-or-edit flag into
 * the edit dialog, which returns the result through Confirmed.
 */
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;
using System.Collections.ObjectModel;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AlternativenEditNotification : Confirmation
    {
        public AktionenAlternativeVM SelectedAlternative { get; set; }
        public ObservableCollection<AktionenAlternativeVM> Positionen { get; set; }
        public bool IsCreate { get; set; }
    }
}
