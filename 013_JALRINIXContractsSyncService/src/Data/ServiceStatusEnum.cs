/*
 * Lists the states a sync service reports about itself, starting with loading.
 */
namespace JALRINIX.Contracts.SyncService.Data
{
    public enum ServiceStatusEnum
    {
        LoadingService,
        Online,
        Failing
    }
}
