/*
 * Carries a source and a target AlphascheinPositionVM plus the IstVorschlag flag between a caller
 * and the goods-receipt move dialog.
 */
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public class WareneingangVerschiebenNotification : Confirmation {
        public AlphascheinPositionVM VonPosition { get; set; }
        public AlphascheinPositionVM ZuPosition { get; set; }
        public bool IstVorschlag { get; set; }
    }
}
