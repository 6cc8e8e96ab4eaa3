using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Einstellungen
{
    /// <summary>
    /// Opens the settings at the given tab; without one, at the general tab.
    /// </summary>
    public class EinstellungenNotification : Confirmation
    {
        public EinstellungenViewModel.SettingTab? OpenTab { get; set; }
    }
}
