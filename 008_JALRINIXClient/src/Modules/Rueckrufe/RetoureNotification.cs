using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Return dialog of a recall: the recall whose return is edited, and the suppliers to return to.
    /// </summary>
    public class RetoureNotification : Confirmation
    {
        public RueckrufVM Rueckruf { get; set; }
        public List<LieferantVM> Lieferanten { get; set; }
    }
}
