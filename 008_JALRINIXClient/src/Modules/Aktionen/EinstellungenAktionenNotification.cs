/*
 * Carries the settings dialog's confirmation and whether saved data actually changed.
 */
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class EinstellungenAktionenNotification : Confirmation
    {
        public bool DataChanged { get; set; }
    }
}
