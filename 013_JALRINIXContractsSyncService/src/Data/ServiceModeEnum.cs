/*
 * Lists the modes a sync service can report, with Unknown as the zero default.
 */
namespace JALRINIX.Contracts.SyncService.Data
{
    public enum ServiceModeEnum
    {
        Unknown,
        AIT1,
        AIT2,
        AVS,
        Apotronik
    }
}
