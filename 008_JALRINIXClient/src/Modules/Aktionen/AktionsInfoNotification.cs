using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;
namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Notification to show Aktionsinformationen for a KontraktZeile.
    /// </summary>
    public class AktionsInfoNotification : Confirmation
    {
        /// <summary>
        /// The contract line whose offer information is to be shown.
        /// </summary>
        public IKontraktZeileVM KontraktZeile { get; set; }
    }
}
