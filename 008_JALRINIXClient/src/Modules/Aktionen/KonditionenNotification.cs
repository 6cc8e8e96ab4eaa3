/*
 * Confirmation-based notification carrying the AktionenViewModel given to the constructor plus a
 * settable KontraktZeile.
 */
namespace JALRINIX.Client.Modules.Aktionen
{
    using Prism.Interactivity.InteractionRequest;

    public class KonditionenNotification : Confirmation
    {
        public KonditionenNotification(AktionenViewModel _model)
        {
            AktionenViewModel = _model;
        }

        public Common.IKontraktZeileVM KontraktZeile { get; set; }
        public AktionenViewModel AktionenViewModel { get; set; }
    }
}
