/*
 * Confirmation payload for the all-conditions panel: the contract positions to show plus the
 * owning AktionenViewModel, which the constructor requires; Aktionen is set afterwards.
 */
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AlleKonditionenNotification : Confirmation
    {
        public AlleKonditionenNotification(AktionenViewModel _model)
        {
            AktionenViewModel = _model;
        }
        public List<KontraktPositionVM> Aktionen { get; set; }
        public AktionenViewModel AktionenViewModel { get; set; }
    }
}
